/*
 * Shows a bio for whichever entry is selected in the roster pane: a header, a scrollable
 * description and a backstory, with up and down arrows that fade in only while the description can
 * scroll that way. Init adds all components and sets up the info panel before loading the layout
 * file. Each Update compares the selected roster entry with the one seen on the previous frame. A
 * change fades the texts out. While the same entry stays selected, the title's fade target is 0
 * and the entry is at its destination, the texts are refilled through the Lua global Char and
 * faded back in. HandleInput scrolls the description and then updates tooltips for text in it.
 */
using FENRELIX.Code;
using FENRELIX.Code.GUI;
using FENRELIX.Code.GUI.Input;
using FENRELIX.Code.Helpers;
using Microsoft.Xna.Framework;
using System;
using System.Text;
using Keys = Microsoft.Xna.Framework.Input.Keys;
using Buttons = Microsoft.Xna.Framework.Input.Buttons;


namespace FENRELIX.Code.GUI
{
    public class CharacterBioScreen : MenuScreen
    {
        public GUIComponentTextBox BioHeader { get; set; }
        public GUIComponentTextBox ActiveDescription { get; set; }
        public GUIComponentTextBox Backstory { get; set; }
        public GUIComponentImage Weathering { get; set; }
        public GUIComponentAnimation UpArrow { get; set; }
        public GUIComponentAnimation DownArrow { get; set; }

        /// <summary>
        /// Entry selected during the previous Update, compared by reference each frame. A pass
        /// through no selection also counts as a change, so reselecting the same entry fades the
        /// texts out again.
        /// </summary>
        private InventoryComponent _prevSelectedCharacter = null;

        public CharacterBioScreen()
            : base()
        {

        }

        public override void Init(ScreenManager screenManager, String styleXML = null)
        {

            base.Init(screenManager, styleXML);
            CreateSharedComponents();
            CancelButton = createCancelButton(this);
            RosterScreen.Fill();

            addComponent(BioHeader = new GUIComponentTextBox());
            addComponent(ActiveDescription = new GUIComponentTextBox());
            addComponent(Backstory = new GUIComponentTextBox());

            addComponent(Weathering = new GUIComponentImage());
            addComponent(UpArrow = new GUIComponentAnimation());
            addComponent(DownArrow = new GUIComponentAnimation());

            setupInfoPanel();

            Load("Content\\Game\\GUI\\CharacterBioScreen.xml");
        }

        public override void Update(float elapsedSeconds, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(elapsedSeconds, otherScreenHasFocus, coveredByOtherScreen);

            // Update the scroll buttons
            UpArrow.FadeTarget = 0;
            DownArrow.FadeTarget = 0;

            // The checks treat offsets as running from 0 down to -GetMaxScrollOffset(). Example
            // with a maximum of 120: offset 0 shows only the down arrow, -50 shows both, and -120
            // shows only the up arrow.
            if (ActiveDescription.GetScrollOffset() < 0)
            {
                UpArrow.FadeTarget = 1;
            }

            if (ActiveDescription.GetScrollOffset() > -ActiveDescription.GetMaxScrollOffset())
            {
                DownArrow.FadeTarget = 1;
            }

            // Update the character's bio
            InventoryComponent activeC = RosterScreen.RosterPane.getSelected() as InventoryComponent;
            if (activeC != null)
            {
                // A new selection only fades out on this frame. The branch below refills the texts
                // on a later frame, once the selection is unchanged.
                if (activeC != _prevSelectedCharacter)
                {
                    TitleText.FadeOut();
                    ActiveDescription.FadeOut();
                    Backstory.FadeOut();
                }
                else if (TitleText.FadeTarget == 0 && activeC.IsAtDestination())
                { // is active character and is done moving
                    // Char is assigned before the texts are set and re-read, so they are built
                    // while it holds this entry's Lua data.
                    ScriptManager.LuaInterface["Char"] = activeC.LuaData;
                    ActiveDescription.SetText(GameDataManager.GetDisplayName("Roster_CharacterBio"));
                    Backstory.SetText(GameDataManager.GetDisplayName("Roster_CharacterBio_Backstory"));
                    MenuScreen.SetTooltipData(activeC.LuaData);

                    BioHeader.ReReadText();
                    ActiveDescription.ReReadText();
                    Backstory.ReReadText();

                    string fname = ScriptManager.GetStringValue(activeC.LuaData, "FirstName");
                    TitleText.ShowDisplayName(fname);

                    TitleText.FadeIn();
                    ActiveDescription.FadeIn();
                    Backstory.FadeIn();
                }
            }
            _prevSelectedCharacter = activeC;
        }

        public override void HandleInput(FENRELIX.Code.GUI.Input.InputHandler input)
        {
            base.HandleInput(input);

            // Let the mouse wheel and hotkeys do their own thing
            float scrollSpeed = ActiveDescription.Data.ScrollSpeed;
            int wheelDir = input.GetScrollWheelChange();
            if (wheelDir != 0)
            {
                scrollSpeed = Math.Abs(wheelDir * ActiveDescription.Data.MouseWheelScrollSpeed);
            }
            if (wheelDir > 0 || ShouldScrollUp(input))
            {
                ActiveDescription.ScrollUp(scrollSpeed);
            }
            else if (wheelDir < 0 || ShouldScrollDown(input))
            {
                ActiveDescription.ScrollDown(scrollSpeed);
            }

            UpdateTooltip(input);
        }

        /// <summary>
        /// Shows a tooltip centred on the rectangle that GetTooltipData returns and marks the
        /// description as the in-game UI's tooltipped component. It defers to the base handler when
        /// there is no tooltip text or an info panel is open.
        /// </summary>
        protected override bool UpdateTooltip(FENRELIX.Code.GUI.Input.InputHandler input)
        {
            int tooltipedLine;
            StringBuilder tooltipedLink;
            Rectangle controlRect;

            string tooltipText = ActiveDescription.GetTooltipData(input.GetCursorLocation(), out tooltipedLine, out tooltipedLink, out controlRect);
            if (tooltipText != null && !App.GetScreenManager().HasAnyInfoPanel())
            {
                InGameUI screen = ScreenManager.GetInGameUI();
                if (screen != null)
                {
                    screen.SetTooltipedComponent(ActiveDescription);
                }
                DisplayTooltipOnTop(Functions.getVector2(controlRect.Center), tooltipText, true, null);
                return true;
            }

            return base.UpdateTooltip(input);
        }

        /// <summary>
        /// Uses held state rather than presses, so scrolling repeats on every frame the input stays
        /// down. The mouse case needs the arrow under the cursor and either mouse button held.
        /// </summary>
        private bool ShouldScrollUp(FENRELIX.Code.GUI.Input.InputHandler input)
        {
            if (input.IsButtonDown(Buttons.DPadUp))
                return true; // X360 d-pad up
            if (input.IsButtonDown(Buttons.RightThumbstickUp))
                return true; // X360 right stick up
            if (input.IsKeyDown(Keys.Up))
                return true; // Keyboard up arrow

            if (UpArrow.isUnderCursor()
                && input.IsLeftOrRightMouseButtonDown())
                return true; // Mouse up arrow

            return false;
        }

        private bool ShouldScrollDown(FENRELIX.Code.GUI.Input.InputHandler input)
        {
            if (input.IsButtonDown(Buttons.DPadDown))
                return true; // X360 d-pad down
            if (input.IsButtonDown(Buttons.RightThumbstickDown))
                return true; // X360 right stick down
            if (input.IsKeyDown(Keys.Down))
                return true; // Keyboard down arrow

            if (DownArrow.isUnderCursor()
                && input.IsLeftOrRightMouseButtonDown())
                return true; // Mouse down arrow

            return false;
        }
    }
}
