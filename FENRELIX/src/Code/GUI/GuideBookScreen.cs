/*
 * Runs a paged guide book screen whose chapters and entries come from the Lua table "GuideBook",
 * one chapter button per top-level table. The constructor binds each chapter table to a button and
 * restores the last chapter and entry from ConfigOptions, where the selection is kept. Navigation
 * (OpenChapter, PrevPage, NextPage) only changes the selected indices and fades content out
 * through OnPageChange. Update then waits for the title to finish fading out, calls ShowEntry to
 * fill in the new page, and sets the arrows. Exit, fade-in and reveal are requested through flags
 * that Update and ShowEntry act on in later frames.
 */
#region

using System;
using System.Collections.Generic;
using FENRELIX.Code.GUI.Input;
using Microsoft.Xna.Framework;
using NLua;

#endregion

namespace FENRELIX.Code.GUI
{
    public class GuideBookScreen : MenuScreen
    {
        #region Properties
        public GUIComponentTextBox ActiveItemDescriptionA { get; set; }

        public GUIComponentTextBox ActiveItemDescriptionB { get; set; }

        public GUIComponentImage Illustration { get; set; }

        public GUIComponentImage Illustration2 { get; set; }

        public GUIComponentImage Illustration3 { get; set; }

        public GUIComponentTextBox EntryNumberText { get; set; }

        public GUIComponentAnimation Weathering { get; set; }

        /// <summary>
        /// Holds the ten chapter buttons in order, so list position k matches key k+1 of the Lua
        /// "GuideBook" table and ConfigOptions.SelectedChapterIndex is a 0-based position in this
        /// list.
        /// </summary>
        private List<GUIComponentButton> Chapters { get; set; }

        public GUIComponentButton Chapter1 { get; set; }

        public GUIComponentButton Chapter2 { get; set; }

        public GUIComponentButton Chapter3 { get; set; }

        public GUIComponentButton Chapter4 { get; set; }

        public GUIComponentButton Chapter5 { get; set; }

        public GUIComponentButton Chapter6 { get; set; }

        public GUIComponentButton Chapter7 { get; set; }

        public GUIComponentButton Chapter8 { get; set; }

        public GUIComponentButton Chapter9 { get; set; }

        public GUIComponentButton Chapter10 { get; set; }

        /// <summary>
        /// The chapter whose entries are shown; the constructor restores it from
        /// ConfigOptions.SelectedChapterIndex, and OpenChapter changes it.
        /// </summary>
        private GUIComponentButton SelectedChapter { get; set; }

        public GUIComponentAnimation SelectionHighlight { get; set; }

        public GUIComponentButton LeftArrow { get; set; }

        public GUIComponentButton RightArrow { get; set; }

        public GUIComponentButton SimpleView { get; set; }

        public GUIComponentAnimation NewPageLeft { get; set; }

        public GUIComponentAnimation NewPageRight { get; set; }
        #endregion

        /// <summary>
        /// Set by Resume so that Update calls ExitScreen on a later frame, once the background
        /// check at the top of Update lets it through.
        /// </summary>
        private bool _queueExit = false;
        /// <summary>
        /// Set at the end of the constructor; the first Update that gets past the background check
        /// fades in the chapter buttons and the cancel button, then clears it.
        /// </summary>
        private bool _queueFadeIn = false;
        /// <summary>
        /// Set by Reveal and read on the next ShowEntry call, which switches the description, title
        /// and entry number to reveal mode once and then clears it.
        /// </summary>
        private bool _queueReveal = false;



        public GuideBookScreen(ScreenManager screenManager) : base(screenManager)
        {
            // Input is not passed down to screens beneath this one while it is open.
            BlockLowerInput = true;

            CreateBack();
            CreateBackground(null);

            TitleText = createTitleText(this);

            CancelButton = createCancelButton(this);
            // Closing through the cancel button runs Resume, which plays the closing animation and
            // queues the exit.
            CancelButton.OnActivated = Resume;

            ActiveItemDescriptionA = new GUIComponentTextBox();
            addComponent(ActiveItemDescriptionA);
            ActiveItemDescriptionB = new GUIComponentTextBox();
            addComponent(ActiveItemDescriptionB);

            Illustration = new GUIComponentImage();
            addComponent(Illustration);
            Illustration2 = new GUIComponentImage();
            addComponent(Illustration2);
            Illustration3 = new GUIComponentImage();
            addComponent(Illustration3);

            EntryNumberText = new GUIComponentTextBox();
            addComponent(EntryNumberText);

            Weathering = new GUIComponentAnimation();
            addComponent(Weathering);
            
            // Each button is added as a component and also to Chapters, so that Chapters keeps the
            // fixed order Chapter1..Chapter10 that the Lua keys map onto.
            Chapters = new List<GUIComponentButton>();
            Chapter1 = new GUIComponentButton(this);
            addComponent(Chapter1);
            Chapters.Add(Chapter1);
            Chapter2 = new GUIComponentButton(this);
            addComponent(Chapter2);
            Chapters.Add(Chapter2);
            Chapter3 = new GUIComponentButton(this);
            addComponent(Chapter3);
            Chapters.Add(Chapter3);
            Chapter4 = new GUIComponentButton(this);
            addComponent(Chapter4);
            Chapters.Add(Chapter4);
            Chapter5 = new GUIComponentButton(this);
            addComponent(Chapter5);
            Chapters.Add(Chapter5);
            Chapter6 = new GUIComponentButton(this);
            addComponent(Chapter6);
            Chapters.Add(Chapter6);
            Chapter7 = new GUIComponentButton(this);
            addComponent(Chapter7);
            Chapters.Add(Chapter7);
            Chapter8 = new GUIComponentButton(this);
            addComponent(Chapter8);
            Chapters.Add(Chapter8);
            Chapter9 = new GUIComponentButton(this);
            addComponent(Chapter9);
            Chapters.Add(Chapter9);
            Chapter10 = new GUIComponentButton(this);
            addComponent(Chapter10);
            Chapters.Add(Chapter10);
            foreach (GUIComponentButton chapter in Chapters)
            {
                // SelfOnActivated passes the activated button itself, so a single OpenChapter
                // handler serves all ten chapters.
                chapter.SelfOnActivated = OpenChapter;
            }
            SelectionHighlight = new GUIComponentAnimation();
            addComponent(SelectionHighlight);

            // Binds Lua chapters to buttons: chapterIndex walks integer keys 1, 2, 3... and
            // totalChapters counts only the keys that hold tables, stopping once it reaches the
            // number of values in the table. Lua key n goes to Chapters[n - 1]; for example, a
            // table with keys 1 and 2 fills Chapter1 and Chapter2 and leaves the other buttons
            // with null LuaData.
            LuaTable chapterList = ScriptManager.LuaInterface["GuideBook"] as LuaTable;
            if (chapterList != null)
            {
                int totalChapters = 0;
                int chapterIndex = 0;
                while (totalChapters < chapterList.Values.Count)
                {
                    chapterIndex++;
                    LuaTable chapterTable = chapterList[chapterIndex] as LuaTable;
                    // A key that holds no table is skipped without counting, so the loop moves on
                    // to the next integer key.
                    if (chapterTable == null)
                        continue;
                    totalChapters++;
                    
                    Chapters[chapterIndex - 1].LuaData = chapterTable;
                }
            }

            LeftArrow = new GUIComponentButton();
            addComponent(LeftArrow);
            LeftArrow.OnActivated = PrevPage;

            RightArrow = new GUIComponentButton();
            addComponent(RightArrow);
            RightArrow.OnActivated = NextPage;
            
            NewPageLeft = new GUIComponentAnimation();
            addComponent(NewPageLeft);

            NewPageRight = new GUIComponentAnimation();
            addComponent(NewPageRight);

            SimpleView = new GUIComponentButton(this);
            addComponent(SimpleView);
            SimpleView.OnActivated = OpenSimpleView;

            // Layout is loaded from the XML only after every component has been created and added.
            setupInfoPanel();
            Load("Content\\Game\\GUI\\GuideBookScreen.xml");

            // SelectedChapter is still null here, so every decipherable chapter is enabled and
            // gets the non-"_Alt" tooltip.
            UpdateChapterButtons();
            // Restores the chapter from the saved 0-based index; the entry index is 1-based (a Lua
            // array key), so 0 or below is raised to 1.
            SelectedChapter = Chapters[ConfigOptions.SelectedChapterIndex];
            if (ConfigOptions.SelectedEntryIndex <= 0)
                ConfigOptions.SelectedEntryIndex = 1;

            //skip to first unviewed entry
            foreach (GUIComponentButton chapter in Chapters)
            {
                // Only chapters with Lua data are checked; the first one with an unlocked but
                // unviewed entry is opened and the loop stops, so at most one chapter is opened
                // here.
                if (chapter.LuaData == null || HasUnviewedEntry(chapter.LuaData) == false) continue;
                OpenChapter(chapter);
                break;
            }

            _queueFadeIn = true;
        }


        public override void Update(float elapsedSeconds, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Base update runs every frame; everything below it is skipped while the world isn't
            // running.
            base.Update(elapsedSeconds, otherScreenHasFocus, coveredByOtherScreen);

            if (World.isRunning() == false) return;

            // The simple view button takes the cancel button's current opacity, so the two fade
            // together.
            SimpleView.SetFade(CancelButton.FadeOpacity);

            //check if we're done animating
            if (AnimatedBackground.Anim != null && AnimatedBackground.GetAnimName() != "GuidebookOpened")
            {
                // While the background plays anything other than the opened-book animation
                // (opening, page turn or closing), navigation is hidden and disabled and the
                // new-page markers are zeroed, and the rest of Update is skipped until the book is
                // open again.
                LeftArrow.FadeOut();
                LeftArrow.disable();

                RightArrow.FadeOut();
                RightArrow.disable();

                SelectionHighlight.FadeOut();

                NewPageLeft.FadeOpacity = 0;
                NewPageRight.FadeOpacity = 0;
                return;
            }


            // The exit request from Resume is handled only after the background check above has
            // passed.
            if (_queueExit)
            {
                LeftArrow.FadeOut();
                LeftArrow.disable();

                RightArrow.FadeOut();
                RightArrow.disable();

                ExitScreen();
                return;
            }


            if (_queueFadeIn)
            {
                foreach (GUIComponentButton chapter in Chapters)
                    chapter.FadeIn();

                CancelButton.FadeIn();

                _queueFadeIn = false;
            }


            // Page refresh is keyed to the title: OnPageChange and OpenChapter fade the title out,
            // and only when it has fully reached opacity 0 is ShowEntry called. ShowEntry fades
            // the title back in, so this block runs once per page change and not every frame.
            if (SelectedChapter != null && SelectedChapter.LuaData.IsValid())
            {
                if (TitleText.FadeOpacity == TitleText.FadeTarget && TitleText.FadeTarget == 0)
                {
                    ShowEntry();

                    NewPageLeft.PlayDefaultAnimation();

                    // The left arrow shows only when the current entry is after the first unlocked
                    // entry. For example, with entries 2 and 4 unlocked, it is shown on entry 4
                    // and hidden on entry 2.
                    if (ConfigOptions.SelectedEntryIndex > GetFirstUnlockedEntryIndex(SelectedChapter.LuaData))
                    {
                        //show left
                        LeftArrow.FadeIn();
                        LeftArrow.enable();
                    }
                    else
                    {
                        LeftArrow.FadeOut();
                        LeftArrow.disable();
                    }

                    // The right arrow shows only before the last unlocked entry. With entries 2
                    // and 4 unlocked, it is shown on entry 2 and hidden on entry 4.
                    if (ConfigOptions.SelectedEntryIndex < GetLastUnlockedEntryIndex(SelectedChapter.LuaData))
                    {
                        //show right
                        RightArrow.FadeIn();
                        RightArrow.enable();
                    }
                    else
                    {
                        RightArrow.FadeOut();
                        RightArrow.disable();
                    }
                }
                
                //show selected chapter
                Vector2 location = SelectedChapter.getLocation();
                // The highlight follows the selected button; for Chapter1 the X position is
                // shifted by Chapter2's layout OffsetX. Its opacity tracks Chapter1's fade.
                if (SelectedChapter == Chapter1)
                    location.X += Chapter2.Data.OffsetX;
                SelectionHighlight.InitMoveTarget(location, false);
                SelectionHighlight.FadeOpacity = Chapter1.FadeOpacity;
                
            }
            else //hide all
            {
                // With no selected chapter or no valid Lua data, navigation, the entry number and
                // the highlight are faded out.
                LeftArrow.FadeOut();
                RightArrow.FadeOut();
                EntryNumberText.FadeOut();
                SelectionHighlight.FadeOut();
            }
        }
        
        /// <summary>
        /// Counts the entries of Lua chapters 1..chapterIndex. Given a 0-based button index k, that
        /// covers exactly the chapters before button k: index 0 runs no iterations and returns 0,
        /// and index 2 sums the "Entries" of Lua chapters 1 and 2, for example 4 + 3 = 7.
        /// </summary>
        public static int CountPreceedingChapterEntries(int chapterIndex)
        {
            int totalEntries = 0;
            LuaTable chapterList = ScriptManager.LuaInterface["GuideBook"] as LuaTable;
            for (int i = 1; i <= chapterIndex; i++)
            {
                LuaTable chapterTable = chapterList[i] as LuaTable;
                LuaTable entryTable = chapterTable["Entries"] as LuaTable;
                totalEntries += entryTable.Keys.Count;
            }
            return totalEntries;
        }


        /// <summary>
        /// Fills the page from the entry at ConfigOptions.SelectedEntryIndex in the selected
        /// chapter's "Entries" table. It returns early if the chapter has no entries table or the
        /// index is below 1.
        /// </summary>
        private void ShowEntry()
        {
            string chapterTitle = SelectedChapter.LuaData["ChapterTitle"].ToString();
            LuaTable entryTable = SelectedChapter.LuaData["Entries"] as LuaTable;
            if (entryTable == null)
                return;

            if (ConfigOptions.SelectedEntryIndex < 1)
                return;

            LuaTable curEntryTable = entryTable[ConfigOptions.SelectedEntryIndex] as LuaTable;

            TitleText.FadeIn();
            // The first description box is put back at its layout Y before any new text is shown.
            ActiveItemDescriptionA.SetLocationY(ActiveItemDescriptionA.Data.Y);

            if (_queueReveal)
            {
                //show reveal on A
                ActiveItemDescriptionA.UseReveal();
                TitleText.UseReveal();
                EntryNumberText.UseReveal();

                _queueReveal = false;
            }


            // Each component is refilled only once its fade has settled, so text and textures do
            // not change while that component is still fading.
            if (ActiveItemDescriptionA.FadeOpacity == ActiveItemDescriptionA.FadeTarget)
            {
                if (curEntryTable["TextA"] != null)
                {
                    string text = curEntryTable["TextA"].ToString();

                    ActiveItemDescriptionA.ShowDescription(text);
                    // The title shows TextA through ShowDisplayName, with any extra text that
                    // GameDataManager gives for the chapter title appended.
                    TitleText.ShowDisplayName(text);

                    //check for additional title info
                    TitleText.AddText(GameDataManager.GetAdditionalDescription(chapterTitle));

                    Weathering.FadeIn();


                    // The displayed number is global across chapters and always odd: (entries
                    // before this chapter + entry index) * 2 - 1. For example, with 7 earlier
                    // entries and entry 2, (2 + 7) * 2 - 1 = 17; the very first entry shows 1.
                    int entryNumber = ConfigOptions.SelectedEntryIndex + CountPreceedingChapterEntries(ConfigOptions.SelectedChapterIndex);
                    entryNumber = entryNumber * 2 - 1;
                    EntryNumberText.SetNumber(entryNumber);
                    EntryNumberText.FadeIn();
                }
                else
                {
                    ActiveItemDescriptionA.Clear();
                }
            }

            if (ActiveItemDescriptionB.FadeOpacity == ActiveItemDescriptionB.FadeTarget)
            {
                if (curEntryTable["TextB"] != null)
                {
                    String text = curEntryTable["TextB"].ToString();
                    ActiveItemDescriptionB.ShowDescription(text);
                }
                else
                {
                    ActiveItemDescriptionB.Clear();
                }
            }

            //Illustration 1, 2 and 3
            if (Illustration.FadeOpacity == Illustration.FadeTarget)
            {
                if (curEntryTable["Illustration"] != null)
                {
                    string text = curEntryTable["Illustration"].ToString();
                    Illustration.setTexture(text);
                    Illustration.FadeIn();


                }
                else
                {
                    Illustration.Clear();
                }

                if (curEntryTable["Illustration2"] != null)
                {
                    string text = curEntryTable["Illustration2"].ToString();
                    Illustration2.setTexture(text);
                    Illustration2.FadeIn();
                }
                else
                {
                    Illustration2.Clear();
                }

                if (curEntryTable["Illustration3"] != null)
                {
                    string text = curEntryTable["Illustration3"].ToString();
                    Illustration3.setTexture(text);
                    Illustration3.FadeIn();
                }
                else
                {
                    Illustration3.Clear();
                }

                // Chapter buttons faded out by OnPageChange fade back in here, once the new page
                // has been filled.
                foreach (GUIComponentButton chapter in Chapters)
                    chapter.FadeIn();
            }
        }

        public override void HandleInput(InputHandler input)
        {
            base.HandleInput(input);

            // Hardware buttons act through the on-screen buttons' OnClicked, so they go through
            // the same path as a click. The else-if chain handles at most one of the three per
            // frame, and Taunt takes priority.
            if (input.WasPressed(Controls.Taunt))
            {
                SimpleView.OnClicked(input.ControllerIndex, Vector2.Zero);
            }
            else if (input.WasPressed(Controls.GuideBookLeft))
            {
                LeftArrow.OnClicked(input.ControllerIndex, Vector2.Zero);
            }
            else if (input.WasPressed(Controls.GuideBookRight))
            {
                RightArrow.OnClicked(input.ControllerIndex, Vector2.Zero);
            }

            UpdateTooltip(input);
        }



        /// <summary>
        /// Fades out every component except the animated background, disables the simple view, and
        /// plays the background's tertiary animation. The actual exit waits for Update through
        /// _queueExit.
        /// </summary>
        public void Resume()
        {
            //play the cover screen closing animation
            foreach (GUIComponent comp in m_components)
            {
                if (comp == AnimatedBackground)
                    continue;
                comp.FadeOut();
            }

            SimpleView.disable();

            AnimatedBackground.PlayTertiaryAnimation();

            _queueExit = true;
        }

        /// <summary>
        /// Selects a chapter, picks its entry and starts a page change. The chosen button is
        /// disabled so it cannot be reopened, and UpdateChapterButtons re-enables all the other
        /// decipherable chapters.
        /// </summary>
        public void OpenChapter(GUIComponent component)
        {
            GUIComponentButton oldChapter = SelectedChapter;
            SelectedChapter = component as GUIComponentButton;
            SelectedChapter.disable();

            // The 0-based list position is saved so the constructor can restore this chapter next
            // time; the chapter's Lua data is also published as the Lua global "SelectedChapter".
            ConfigOptions.SelectedChapterIndex = Chapters.IndexOf(SelectedChapter);

            ScriptManager.LuaInterface["SelectedChapter"] = SelectedChapter.LuaData;

            //check if this chapter has an unviewed entry
            bool forceReload = false;
            // Opens at the first unlocked but unviewed entry if there is one; otherwise it opens
            // at the first unlocked entry. Either helper returns -1 when nothing matches, and that
            // is raised to 1.
            if (HasUnviewedEntry(SelectedChapter.LuaData))
            {
                ConfigOptions.SelectedEntryIndex = GetNextUnviewedEntryIndex(SelectedChapter.LuaData);
                if (ConfigOptions.SelectedEntryIndex <= 0)
                    ConfigOptions.SelectedEntryIndex = 1;

                UpdateChapterButtons();

                // An unviewed entry forces a page change even when the same chapter is reopened.
                forceReload = true;
            }
            else
            {
                ConfigOptions.SelectedEntryIndex = GetFirstUnlockedEntryIndex(SelectedChapter.LuaData);
                if (ConfigOptions.SelectedEntryIndex <= 0)
                    ConfigOptions.SelectedEntryIndex = 1;

                UpdateChapterButtons();
            }

            //hide the old selected chapter, if we switched chapters
            if (forceReload || SelectedChapter != oldChapter)
            {
                TitleText.FadeOut();

                bool backwards = (Chapters.IndexOf(SelectedChapter) < Chapters.IndexOf(oldChapter));
                OnPageChange(backwards);

                SelectionHighlight.FadeOut();
            }
        }

        /// <summary>
        /// Requests the reveal effect for the next ShowEntry call.
        /// </summary>
        public void Reveal()
        {
            _queueReveal = true;
        }

        /// <summary>
        /// Sets each bound chapter button's enabled state, graphic, tooltip and top animation from
        /// its Lua "Decipherable" flag and the unlock and viewed state of its entries. Tooltip ids
        /// ending in "_Alt" (or "_ALt") are used for the selected chapter.
        /// </summary>
        public void UpdateChapterButtons()
        {
            foreach (GUIComponentButton chapter in Chapters)
            {
                LuaTable chapterTable = chapter.LuaData;
                if (chapterTable == null)
                    continue;

                if (Convert.ToBoolean(chapterTable["Decipherable"]))
                {
                    // The selected chapter stays disabled, as OpenChapter left it.
                    if (chapter != SelectedChapter)
                        chapter.enable();
                    chapter.UseAlternateGraphic();

                    //check if there are any unviewed entries
                    if (HasUnlockableEntry(chapterTable) == false)
                    {
                        if (SelectedChapter == chapter)
                            chapter.Data.TooltipId = "GuideBookFullyUnlocked_Alt";
                        else
                            chapter.Data.TooltipId = "GuideBookFullyUnlocked";
                        if (HasUnviewedEntry(chapterTable) == false)
                            chapter.TopAnim.cancelAnimation();
                    }
                    else
                    {
                        // With some entries still locked, the tooltip depends on whether an
                        // unlocked entry is still unviewed. The top animation is cancelled only
                        // when none is.
                        if (HasUnviewedEntry(chapterTable))
                        {
                            if (SelectedChapter == chapter)
                                chapter.Data.TooltipId = "GuideBookAvailable_ChooseUnlock_ALt";
                            else
                                chapter.Data.TooltipId = "GuideBookAvailable_ChooseUnlock";
                        }
                        else
                        {
                            chapter.TopAnim.cancelAnimation();
                            if (SelectedChapter == chapter)
                                chapter.Data.TooltipId = "GuideBookAvailable_Alt";
                            else
                                chapter.Data.TooltipId = "GuideBookAvailable";
                        }
                    }
                }
                else
                {
                    // A chapter that isn't decipherable is disabled, loses its top animation and
                    // gets the unavailable tooltip.
                    chapter.disable();
                    chapter.TopAnim.cancelAnimation();
                    chapter.Data.TooltipId = "GuideBookUnavailable";
                }
            }
        }

        /// <summary>
        /// Steps back to the nearest earlier unlocked entry. For example, with entries 2 and 4
        /// unlocked and entry 4 shown, it tries 3 (locked) and stops at 2. An index that drops to 0
        /// is held at 1. A page change fires only if the index actually moved.
        /// </summary>
        public void PrevPage()
        {
            if (SelectedChapter == null)
                return;

            int oldEntry = ConfigOptions.SelectedEntryIndex;
            while (ConfigOptions.SelectedEntryIndex >= GetFirstUnlockedEntryIndex(SelectedChapter.LuaData))
            {
                ConfigOptions.SelectedEntryIndex--;
                if (ConfigOptions.SelectedEntryIndex <= 0)
                {
                    ConfigOptions.SelectedEntryIndex = 1;
                    break;
                }

                //check if valid
                if (IsEntryUnlocked(SelectedChapter.LuaData, ConfigOptions.SelectedEntryIndex))
                    break;
            }
            if (ConfigOptions.SelectedEntryIndex != oldEntry)
            {
                bool backwards = (ConfigOptions.SelectedEntryIndex < oldEntry);
                OnPageChange(backwards);
            }
        }

        /// <summary>
        /// Steps forward to the nearest later unlocked entry. For example, with entries 2 and 4
        /// unlocked and entry 2 shown, it tries 3 (locked) and stops at 4. The page turns forwards
        /// or backwards depending on how the index compares with the old one.
        /// </summary>
        public void NextPage()
        {
            if (SelectedChapter == null)
                return;

            int oldEntry = ConfigOptions.SelectedEntryIndex;

            while (ConfigOptions.SelectedEntryIndex <= GetLastUnlockedEntryIndex(SelectedChapter.LuaData))
            {
                ConfigOptions.SelectedEntryIndex++;

                //check if valid
                if (IsEntryUnlocked(SelectedChapter.LuaData, ConfigOptions.SelectedEntryIndex))
                    break;
            }

            if (ConfigOptions.SelectedEntryIndex != oldEntry)
            {
                bool backwards = (ConfigOptions.SelectedEntryIndex < oldEntry);
                OnPageChange(backwards);
            }
        }

        /// <summary>
        /// Fades out all page content and the chapter buttons. The title fading to 0 is what makes
        /// Update call ShowEntry for the new entry once the fade completes.
        /// </summary>
        private void OnPageChange(bool backwards = false)
        {
            foreach (GUIComponentButton chapter in Chapters)
                chapter.FadeOut();

            EntryNumberText.FadeOut();

            TitleText.FadeOut();
            ActiveItemDescriptionA.FadeOut();
            ActiveItemDescriptionB.FadeOut();
            Illustration.FadeOut();
            Illustration2.FadeOut();
            Illustration3.FadeOut();
            Weathering.FadeOut();

            // A page-turn animation plays only when the background isn't showing its default
            // graphic. Already viewed entries get the fast page turn with the new-page markers
            // hidden; new entries get the alternate animation with the markers faded in. Either
            // one plays in reverse when turning backwards.
            if (AnimatedBackground.GetAnimName() != AnimatedBackground.Data.Graphic)
            {
                //play page turn
                if (IsEntryViewed(SelectedChapter.LuaData, ConfigOptions.SelectedEntryIndex))
                {
                    AnimatedBackground.setAnimation("GuidebookPageTurnFast", 0, false);
                    NewPageLeft.FadeOut();
                    NewPageRight.FadeOut();
                }
                else
                {
                    AnimatedBackground.PlayAlternateAnimation();
                    NewPageLeft.FadeIn();
                    NewPageRight.FadeIn();
                }

                AnimatedBackground.Anim.PlayBackwards = backwards;
            }
            // Fires the Lua trigger "ViewGuideBookEntry" on every page change, whether or not an
            // animation played.
            ScriptManager.onTriggerFired("ViewGuideBookEntry", null);
        }

        /// <summary>
        /// Opens the named simple guide book screen, but only when a chapter is selected.
        /// </summary>
        public void OpenSimpleView()
        {
            if (SelectedChapter == null)
                return;
            ScreenManager.AddScreen("GuideBookSimpleScreen", null, null);
        }

        /// <summary>
        /// Returns true only if the entry at entryIndex in the selected chapter's "Entries" table
        /// exists and its "Unlocked" flag is true.
        /// </summary>
        public bool IsEntryUnlocked(LuaTable chapterTable, int entryIndex)
        {
            LuaTable entryTable = SelectedChapter.LuaData["Entries"] as LuaTable;
            if (entryTable != null)
            {
                LuaTable curEntryTable = entryTable[entryIndex] as LuaTable;
                if (curEntryTable != null && Convert.ToBoolean(curEntryTable["Unlocked"]))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Scans entries from 1 up to the entry count and returns the first index whose "Unlocked"
        /// is true, or -1 if none is. The scan treats the entries as a 1-based array with no gaps.
        /// </summary>
        private int GetFirstUnlockedEntryIndex(LuaTable chapterTable)
        {
            LuaTable entryTable = (LuaTable)chapterTable["Entries"];
            if (entryTable != null)
            {
                for (int i = 1; i <= entryTable.Values.Count; i++)
                {
                    LuaTable curEntryTable = (LuaTable)entryTable[i];
                    if (Convert.ToBoolean(curEntryTable["Unlocked"]))
                        return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Same scan as above, but it keeps the last unlocked index it finds. For example, with
        /// entries 1 and 3 unlocked out of 4, it returns 3; with none unlocked it returns -1.
        /// </summary>
        private int GetLastUnlockedEntryIndex(LuaTable chapterTable)
        {
            int latest = -1;
            LuaTable entryTable = (LuaTable)chapterTable["Entries"];
            if (entryTable != null)
            {
                for (int i = 1; i <= entryTable.Values.Count; i++)
                {
                    LuaTable curEntryTable = (LuaTable)entryTable[i];
                    if (Convert.ToBoolean(curEntryTable["Unlocked"]))
                        latest = i;
                }
            }
            return latest;
        }

        /// <summary>
        /// Returns true as soon as an entry is found whose "Unlocked" flag is false, meaning
        /// something in the chapter can still be unlocked.
        /// </summary>
        public bool HasUnlockableEntry(LuaTable chapterTable)
        {
            LuaTable entryTable = (LuaTable)chapterTable["Entries"];
            if (entryTable != null)
            {
                for (int i = 1; i <= entryTable.Values.Count; i++)
                {
                    LuaTable curEntryTable = (LuaTable)entryTable[i];
                    if (Convert.ToBoolean(curEntryTable["Unlocked"]) == false)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the first index that is unlocked but not yet "Viewed", or -1. OpenChapter uses
        /// it to jump straight to new content.
        /// </summary>
        private int GetNextUnviewedEntryIndex(LuaTable chapterTable)
        {
            LuaTable entryTable = (LuaTable)chapterTable["Entries"];
            if (entryTable != null)
            {
                for (int i = 1; i <= entryTable.Values.Count; i++)
                {
                    LuaTable curEntryTable = (LuaTable)entryTable[i];
                    if (Convert.ToBoolean(curEntryTable["Unlocked"]) == true && Convert.ToBoolean(curEntryTable["Viewed"]) == false)
                        return i;
                }
            }
            return -1;
        }


        /// <summary>
        /// Returns true if any entry is unlocked but unviewed. In TitanMode it always returns
        /// false, so chapters are never auto-opened for new entries.
        /// </summary>
        public bool HasUnviewedEntry(LuaTable chapterTable)
        {
            if (ScriptManager.GetBoolValue("TitanMode"))
                return false;

            LuaTable entryTable = (LuaTable)chapterTable["Entries"];
            if (entryTable != null)
            {
                for (int i = 1; i <= entryTable.Values.Count; i++)
                {
                    LuaTable curEntryTable = (LuaTable)entryTable[i];
                    if (Convert.ToBoolean(curEntryTable["Unlocked"]) == true && Convert.ToBoolean(curEntryTable["Viewed"]) == false)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true only for an entry that is both unlocked and viewed. In TitanMode every
        /// entry counts as viewed, so page changes always use the fast page turn.
        /// </summary>
        public bool IsEntryViewed(LuaTable chapterTable, int entryIndex)
        {
            if (ScriptManager.GetBoolValue("TitanMode"))
                return true;

            LuaTable entryTable = (LuaTable)chapterTable["Entries"];
            if (entryTable != null)
            {
                LuaTable curEntryTable = (LuaTable)entryTable[entryIndex];
                if (curEntryTable != null && Convert.ToBoolean(curEntryTable["Unlocked"]) == true && Convert.ToBoolean(curEntryTable["Viewed"]) == true)
                    return true;
            }
            return false;
        }
    }
}
