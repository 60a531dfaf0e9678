/*
 * Builds a personal terminal menu screen. The constructor creates every text, button and animation
 * component, loads their layout from a style XML file, then fills up to four choice buttons from
 * the script's Terminal table. Update picks a starting selection when none is set, keeping
 * navigation in either the choice buttons or the vote buttons. It also fades the scroll arrows in
 * or out based on how far the news body is scrolled. While the news body is visible, HandleInput
 * scrolls it by keys, mouse wheel or held clicks on the arrows.
 */
using FENRELIX.Code.GUI;
using FENRELIX.Code.Helpers;
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using NLua;

namespace FENRELIX.Code.GUI
{
    // Style of screen used to display stuff in a personal terminal - used for voting, messages, etc
    internal class TerminalScreen : MenuScreen
    {
        public GUIComponentAnimation BackgroundScreen { get; set; }
        public GUIComponentText TextHeaderLeft { get; set; }
        public GUIComponentText TextHeaderRight { get; set; }
        public GUIComponentText TextHeader1 { get; set; }
        public GUIComponentText TextHeader2 { get; set; }
        public GUIComponentText TextHeader3 { get; set; }
        public GUIComponentText TextTicker { get; set; }
        public GUIComponentAnimation HeaderImage { get; set; }
        public GUIComponentAnimation VoiceIndicator { get; set; }
        public GUIComponentTextBox TextVoteQuestion { get; set; }
        public GUIComponentText TextVoteResultsHeader1 { get; set; }
        public GUIComponentText TextVoteResultsHeader2 { get; set; }
        public GUIComponentText TextVoteResultA { get; set; }
        public GUIComponentText TextVoteResultB { get; set; }
        public GUIComponentButton ButtonVoteChoiceA { get; set; }
        public GUIComponentButton ButtonVoteChoiceB { get; set; }
        public GUIComponentTextBox TextNewsBody { get; set; }
        public GUIComponentTextBox TextNewsBodyTitleFmt { get; set; }
        public GUIComponentTextBox TextNewsBodySubTitleFmt { get; set; }
        public GUIComponentTextBox TextNewsBodyTextAFmt { get; set; }
        public GUIComponentTextBox TextNewsBodyTextBFmt { get; set; }
        public GUIComponentTextBox TextNewsReply { get; set; }
        public GUIComponentTextBox TextNewsReplyBodyFmt {get;set;}
        public GUIComponentTextBox TextNewsReplyThanksFmt { get; set; }
        public GUIComponentAnimation NewsBodyImage { get; set; }
        public GUIComponentText TextChoiceHeader { get; set; }
        public GUIComponentButton TextChoiceA { get; set; }
        public GUIComponentButton TextChoiceB { get; set; }
        public GUIComponentButton TextChoiceC { get; set; }
        public GUIComponentButton TextChoiceD { get; set; }
        public GUIComponentText TextChoiceResult { get; set; }
        public GUIComponentText TextChoiceFooter1 { get; set; }
        public GUIComponentText TextChoiceFooter2 { get; set; }
        public GUIComponentText TextChoiceFooter3 { get; set; }
        public GUIComponentAnimation UpArrow { get; set; }
        public GUIComponentAnimation DownArrow { get; set; }

        public TerminalScreen(ScreenManager screenManager, string styleXML)
            : base(screenManager)
        {
            // A null or empty style falls back to TerminalScreen, so the layout loaded is
            // Content\Game\GUI\TerminalScreen.xml.
            if(string.IsNullOrEmpty(styleXML))
            {
                styleXML = "TerminalScreen";
            }

            CreateBack(1f);
            CreateBackground();

            // create gui components
            addComponent(BackgroundScreen = new GUIComponentAnimation(Vector2.Zero));
            // move the animated bg behind the screen.
            m_components.Remove(AnimatedBackground);
            // Removing and then re-adding places AnimatedBackground after BackgroundScreen in
            // m_components.
            addComponent(AnimatedBackground);

            addComponent(TextHeaderLeft = new GUIComponentText());
            addComponent(TextHeaderRight = new GUIComponentText());
            addComponent(TextHeader1 = new GUIComponentText());
            addComponent(TextHeader2 = new GUIComponentText());
            addComponent(TextHeader3 = new GUIComponentText());
            addComponent(TextTicker = new GUIComponentText());
            addComponent(HeaderImage = new GUIComponentAnimation(Vector2.Zero));
            addComponent(VoiceIndicator = new GUIComponentAnimation(Vector2.Zero));
            // Confirm and cancel buttons come from base helpers with this screen passed in, rather
            // than from addComponent calls here.
            ConfirmButton = createConfirmButtonOnly(this);
            CancelButton = createCancelButton(this);

            addComponent(TextNewsBody = new GUIComponentTextBox());
            addComponent(TextNewsBodyTitleFmt = new GUIComponentTextBox());
            addComponent(TextNewsBodySubTitleFmt = new GUIComponentTextBox());
            addComponent(TextNewsBodyTextAFmt = new GUIComponentTextBox());
            addComponent(TextNewsBodyTextBFmt = new GUIComponentTextBox());
            addComponent(TextNewsReply = new GUIComponentTextBox());
            addComponent(TextNewsReplyBodyFmt = new GUIComponentTextBox());
            addComponent(TextNewsReplyThanksFmt = new GUIComponentTextBox());
            addComponent(NewsBodyImage = new GUIComponentAnimation(Vector2.Zero));
            addComponent(TextVoteQuestion = new GUIComponentTextBox());
            addComponent(TextVoteResultsHeader1 = new GUIComponentText());
            addComponent(TextVoteResultsHeader2 = new GUIComponentText());
            addComponent(TextVoteResultA = new GUIComponentText());
            addComponent(TextVoteResultB = new GUIComponentText());
            addComponent(ButtonVoteChoiceA = new GUIComponentButton(Vector2.Zero));
            addComponent(ButtonVoteChoiceB = new GUIComponentButton(Vector2.Zero));

            addComponent(TextChoiceHeader = new GUIComponentText());
            addComponent(TextChoiceA = new GUIComponentButton(Vector2.Zero));
            addComponent(TextChoiceB = new GUIComponentButton(Vector2.Zero));
            addComponent(TextChoiceC = new GUIComponentButton(Vector2.Zero));
            addComponent(TextChoiceD = new GUIComponentButton(Vector2.Zero));
            addComponent(TextChoiceResult = new GUIComponentText());
            addComponent(TextChoiceFooter1 = new GUIComponentText());
            addComponent(TextChoiceFooter2 = new GUIComponentText());
            addComponent(TextChoiceFooter3 = new GUIComponentText());
            addComponent(UpArrow = new GUIComponentAnimation());
            addComponent(DownArrow = new GUIComponentAnimation());


            // Load runs only after every component exists, so the style file can configure all of
            // them; the settings on the next lines come after it and override anything the file
            // sets.
            Load("Content\\Game\\GUI\\" + styleXML + ".xml");
            ButtonVoteChoiceA.SelectionDisplayType = GUIComponentButton.SelectionTextureType.OVERLAY;
            ButtonVoteChoiceB.SelectionDisplayType = GUIComponentButton.SelectionTextureType.OVERLAY;

            // With zero auto-scroll, the news body moves only through HandleInput.
            TextNewsBody.AutoScrollSpeed = 0;

            // The script's terminal (Main.lua's Terminal): its question over a choice button for each
            // of its Choices; the choice made is kept in TerminalChoice and its result shown.
            LuaTable terminal = ScriptManager.LuaInterface["Terminal"] as LuaTable;
            // If Terminal is missing or is not a Lua table, choices stays null and no choice
            // button or header is set up here.
            LuaTable choices = terminal != null ? terminal["Choices"] as LuaTable : null;
            GUIComponentButton[] choiceButtons = { TextChoiceA, TextChoiceB, TextChoiceC, TextChoiceD };
            if (choices != null) TextChoiceHeader.ShowDisplayName(terminal["Question"].ToString());
            // The loop stops at whichever is smaller, the four buttons or the script's choice
            // count; with six choices only the first four get buttons, and with two only A and B.
            for (int i = 0; choices != null && i < choiceButtons.Length && i < choices.Values.Count; i++)
            {
                // Lua lists start at 1, so button index 0 reads choices[1]. Declaring choice
                // inside the loop gives each OnActivated lambda its own copy, so button B always
                // reports 2 rather than the final loop value.
                int choice = i + 1;
                string choiceId = choices[choice].ToString();
                choiceButtons[i].setText(GameDataManager.GetDisplayName(choiceId));
                choiceButtons[i].Owner = this;
                choiceButtons[i].show();
                choiceButtons[i].OnActivated = () =>
                {
                    // Stores the 1-based number in the Lua global TerminalChoice for the script to
                    // read, then shows the display name keyed by the choice id plus _Result.
                    ScriptManager.LuaInterface["TerminalChoice"] = choice;
                    TextChoiceResult.ShowDisplayName(choiceId + "_Result");
                };
            }

            // start the arrows flashing
            UpArrow.DefaultFlash();
            DownArrow.DefaultFlash();
            // Fade targets of 0 keep both arrows hidden until Update finds that the news body can
            // scroll.
            UpArrow.FadeTarget = 0;
            DownArrow.FadeTarget = 0;
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            
            // Runs only while nothing is selected. Choice buttons win over vote buttons when both
            // are visible, and the group not chosen is disabled so selection cannot move into it.
            if (m_selectedComponent == null)
            {
                if (TextChoiceA.IsVisible)
                {
                    selectComponent(TextChoiceA);
                    ButtonVoteChoiceA.disable();
                    ButtonVoteChoiceB.disable();                    
                }
                else if (ButtonVoteChoiceA.IsVisible)
                {
                    selectComponent(ButtonVoteChoiceA);
                    TextChoiceA.disable();
                    TextChoiceB.disable();
                    TextChoiceC.disable();
                    TextChoiceD.disable();                    
                }
            }

            // deal with displaying up and down array
            if (TextNewsBody.IsVisible)
            {
                UpArrow.FadeTarget = 0;
                DownArrow.FadeTarget = 0;

                // The offset is 0 at the top and negative when scrolled down, reaching minus the
                // maximum at the bottom. With a maximum of 100, offset 0 shows only the down
                // arrow, -40 shows both, and -100 shows only the up arrow.
                if(TextNewsBody.getScrollOffset() < 0)
                    UpArrow.FadeTarget = 1;

                if(TextNewsBody.getScrollOffset() > -TextNewsBody.getMaxScrollOffset())
                    DownArrow.FadeTarget = 1;
            }
            else // else fade the arrows out
            {
                UpArrow.FadeTarget = 0;
                DownArrow.FadeTarget = 0;
            }
        }

        public override void HandleInput(FENRELIX.Code.GUI.Input.InputHandler input)
        {
            base.HandleInput(input);
            if (TextNewsBody.IsVisible)
            {
                // A positive wheel change scrolls up, a negative one scrolls down, and zero means
                // the wheel did not move.
                int sbOff = input.getScrollWheelChange();
                // && binds tighter than ||, so an arrow counts only when the cursor is over it and
                // a mouse button is down. Up is tested first, so when both directions are pressed
                // the body scrolls up, one ScrollSpeed step each time this runs.
                if (input.isUpPressed() || sbOff > 0 ||UpArrow.isUnderCursor() && input.isLeftOrRightMouseButtonDown())
                {
                    TextNewsBody.scrollUp(TextNewsBody.Data.ScrollSpeed);
                }
                else if (input.isDownPressed() || sbOff < 0 || DownArrow.isUnderCursor() && input.isLeftOrRightMouseButtonDown())
                {
                    TextNewsBody.scrollDown(TextNewsBody.Data.ScrollSpeed);
                }
            }
        }
    }
}
