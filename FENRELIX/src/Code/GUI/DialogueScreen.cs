/*
 * Plays a conversation as a full-screen dialogue. Init builds the backings, portraits, dialogue
 * box, name plate and eight hotkeyed choice buttons, then loads a layout file named by styleXML.
 * It then takes the first conversation from GameDataManager that has lines and shows its graphics,
 * title and first line. The confirm button steps through the lines and closes the screen after the
 * last one. Update counts the visible choices to drive the choice marker, and counts down the
 * confirm repeat timer that ShouldActivateConfirm arms. HandleInput routes a select press over a
 * dialogue-box tooltip to the script manager, lets the base class handle components, then maps
 * confirm and cancel keys onto a lone choice or the confirm button.
 */
using FENRELIX.Code;
using FENRELIX.Code.GUI;
using FENRELIX.Code.GUI.Input;
using FENRELIX.Code.Helpers;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Text;
using Keys = Microsoft.Xna.Framework.Input.Keys;
using Buttons = Microsoft.Xna.Framework.Input.Buttons;


namespace FENRELIX.Code.GUI
{
    class DialogueScreen : MenuScreen
    {
        public GUIComponentAnimation LeftBacking { get; set; }
        public GUIComponentAnimation RightBacking { get; set; }
        public GUIComponentAnimation CharacterSplitter { get; set; }

        public GUIComponentAnimation LeftCharacter { get; set; }
        public GUIComponentAnimation RightCharacter { get; set; }
        public GUIComponentAnimation LeftMidCharacter { get; set; }
        public GUIComponentAnimation RightMidCharacter { get; set; }

        public GUIComponentAnimation DialogueBoxBack { get; set; }
        public GUIComponentAnimation DialogueBoxFront { get; set; }
        public GUIComponentAnimation DialogueBoxDecoration { get; set; }
        public GUIComponentTextBox DialogueBox { get; set; }
        public GUIComponentAnimation DialogueBoxHeaderBack { get; set; }
        public GUIComponentImage DialogueBoxHeaderIcon { get; set; }
        public GUIComponentTextBox DialogueBoxHeader { get; set; }
        public GUIComponentAnimation NamePlateBack { get; set; }
        public GUIComponentTextBox NamePlate { get; set; }

        public GUIComponentAnimation ChoiceMarker { get; set; }

        public GUIComponentText PrefixChoiceA { get; set; }
        public GUIComponentText PrefixChoiceB { get; set; }
        public GUIComponentText PrefixChoiceC { get; set; }
        public GUIComponentText PrefixChoiceD { get; set; }
        public GUIComponentText PrefixChoiceE { get; set; }
        public GUIComponentText PrefixChoiceF { get; set; }
        public GUIComponentText PrefixChoiceG { get; set; }
        public GUIComponentText PrefixChoiceH { get; set; }
        public GUIComponentButton TextChoiceA { get; set; }
        public GUIComponentButton TextChoiceB { get; set; }
        public GUIComponentButton TextChoiceC { get; set; }
        public GUIComponentButton TextChoiceD { get; set; }
        public GUIComponentButton TextChoiceE { get; set; }
        public GUIComponentButton TextChoiceF { get; set; }
        public GUIComponentButton TextChoiceG { get; set; }
        public GUIComponentButton TextChoiceH { get; set; }

        /// <summary>
        /// Holds the choice buttons in hotkey order, A on 1 through H on 8. When at most one choice
        /// is showing, this order decides which button the confirm keys pick (the first) and which
        /// cancel picks (the last).
        /// </summary>
        private List<GUIComponentButton> ChoiceButtons;

        /// <summary>
        /// Seconds left before a held confirm key starts repeating. float.MaxValue means disarmed:
        /// Update subtracts elapsed time, which keeps it far above zero. ShouldActivateConfirm arms
        /// it on a fresh press and disarms it on release.
        /// </summary>
        private float _nextRepeatTime = float.MaxValue;
        /// <summary>
        /// Line index of the last choice tooltip shown, written by UpdateTooltip; it is -1 before
        /// any tooltip is shown.
        /// </summary>
        private int _prevLine = -1;

        /// <summary>
        /// The conversation played (the first with lines in Content/Game/Conversations) and the
        /// index of its line shown; the confirm button shows the next line and closes the screen
        /// after the last.
        /// </summary>
        public ConversationData Conversation { get; private set; }
        /// <summary>
        /// Index into Conversation.m_lines of the line shown in DialogueBox. It starts at 0,
        /// matching the line Init shows, and only the confirm handler advances it.
        /// </summary>
        private int _line;

        public DialogueScreen()
        {
            // Because the cutscene will block all input, we don't want anything under us responding to any of that input either
            // For example, the choice buttons are right where you would click to skip
            BlockLowerInput = true;
        }

        public override void Init(ScreenManager screenManager, String styleXML = null)
        {
            base.Init(screenManager, styleXML);
            CreateBack(1.0f);
            CreateBackground(null);
            addComponent(LeftBacking = new GUIComponentAnimation());
            addComponent(RightBacking = new GUIComponentAnimation());
            addComponent(CharacterSplitter = new GUIComponentAnimation());
            addComponent(LeftCharacter = new GUIComponentAnimation());
            addComponent(RightCharacter = new GUIComponentAnimation());
            addComponent(LeftMidCharacter = new GUIComponentAnimation());
            addComponent(RightMidCharacter = new GUIComponentAnimation());
            addComponent(DialogueBoxBack = new GUIComponentAnimation());
            addComponent(DialogueBoxFront = new GUIComponentAnimation());
            addComponent(DialogueBox = new GUIComponentTextBox());
            addComponent(DialogueBoxDecoration = new GUIComponentAnimation());
            DialogueBoxDecoration.enable();
            addComponent(DialogueBoxHeaderBack = new GUIComponentAnimation());
            addComponent(DialogueBoxHeaderIcon = new GUIComponentImage());
            addComponent(DialogueBoxHeader = new GUIComponentTextBox());
            addComponent(NamePlateBack = new GUIComponentAnimation());
            addComponent(NamePlate = new GUIComponentTextBox());

            addComponent(ChoiceMarker = new GUIComponentAnimation());

            ConfirmButton = createConfirmButton(this);
            // One button for each possible choice
            addComponent(TextChoiceA = new GUIComponentButton(this));
            addComponent(TextChoiceB = new GUIComponentButton(this));
            addComponent(TextChoiceC = new GUIComponentButton(this));
            addComponent(TextChoiceD = new GUIComponentButton(this));
            addComponent(TextChoiceE = new GUIComponentButton(this));
            addComponent(TextChoiceF = new GUIComponentButton(this));
            addComponent(TextChoiceG = new GUIComponentButton(this));
            addComponent(TextChoiceH = new GUIComponentButton(this));

            TextChoiceA.setHotkey(Keys.D1);
            TextChoiceB.setHotkey(Keys.D2);
            TextChoiceC.setHotkey(Keys.D3);
            TextChoiceD.setHotkey(Keys.D4);
            TextChoiceE.setHotkey(Keys.D5);
            TextChoiceF.setHotkey(Keys.D6);
            TextChoiceG.setHotkey(Keys.D7);
            TextChoiceH.setHotkey(Keys.D8);

            // This list is used to iterate through the buttons and see which
            // ones are visible
            ChoiceButtons = new List<GUIComponentButton>();
            ChoiceButtons.Add(TextChoiceA);
            ChoiceButtons.Add(TextChoiceB);
            ChoiceButtons.Add(TextChoiceC);
            ChoiceButtons.Add(TextChoiceD);
            ChoiceButtons.Add(TextChoiceE);
            ChoiceButtons.Add(TextChoiceF);
            ChoiceButtons.Add(TextChoiceG);
            ChoiceButtons.Add(TextChoiceH);

            addComponent(PrefixChoiceA = new GUIComponentText(Vector2.Zero));
            addComponent(PrefixChoiceB = new GUIComponentText(Vector2.Zero));
            addComponent(PrefixChoiceC = new GUIComponentText(Vector2.Zero));
            addComponent(PrefixChoiceD = new GUIComponentText(Vector2.Zero));
            addComponent(PrefixChoiceE = new GUIComponentText(Vector2.Zero));
            addComponent(PrefixChoiceF = new GUIComponentText(Vector2.Zero));
            addComponent(PrefixChoiceG = new GUIComponentText(Vector2.Zero));
            addComponent(PrefixChoiceH = new GUIComponentText(Vector2.Zero));

            foreach (GUIComponentButton button in ChoiceButtons)
            {
                button.TextBox.LockInLua = true;
                button.Owner = this;
            }

            setupInfoPanel();

            // Layout file is named by styleXML; a null or empty style name falls back to the
            // default DialogueScreen file.
            if (string.IsNullOrEmpty(styleXML))
                styleXML = "DialogueScreen";
            Load("Content\\Game\\GUI\\" + styleXML + ".xml");

            LeftCharacter.SetDefaultMoveTarget();
            LeftMidCharacter.SetDefaultMoveTarget();
            RightMidCharacter.SetDefaultMoveTarget();
            RightCharacter.SetDefaultMoveTarget();

            NamePlateBack.SetDefaultMoveTarget();
            NamePlate.SetDefaultMoveTarget();

            // Takes the first conversation whose m_lines is non-empty, so index 0 below is valid.
            // When no conversation has lines, Conversation stays null, no line is shown, and the
            // first confirm closes the screen.
            Conversation = GameDataManager.getConversationData().Find(c => c.m_lines.Count > 0);
            if (Conversation != null)
            {
                LeftCharacter.setAnimation(Conversation.LeftGraphic);
                RightCharacter.setAnimation(Conversation.RightGraphic);
                NamePlate.ShowDisplayName(Conversation.Title);
                DialogueBox.ShowDisplayName(Conversation.m_lines[0].Text);
            }
            ConfirmButton.OnActivated = () =>
            {
                if (Conversation != null && ++_line < Conversation.m_lines.Count)
                    DialogueBox.ShowDisplayName(Conversation.m_lines[_line].Text);
                else
                    ExitScreen();
            };
        }

        public override void Update(float elapsedSeconds, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(elapsedSeconds, otherScreenHasFocus, coveredByOtherScreen);

            // How many choices are available
            int VisChoiceCount = 0;
            foreach (GUIComponentButton choice in ChoiceButtons)
            {
                if (!choice.IsPhysicallyVisible()) continue;
                if (choice.HasText())
                    VisChoiceCount++;
            }
            // While the header has text, the icon follows the header's fade target; otherwise the
            // icon fades out.
            if (DialogueBoxHeader.HasText())  // Control header icon visibility
            {
                DialogueBoxHeaderIcon.FadeTarget = DialogueBoxHeader.FadeTarget;
            }
            else
            {
                DialogueBoxHeaderIcon.FadeOut();
            }
            // Update marker for any highlighted choice text
            if (VisChoiceCount >= 2)
            {
                if (m_selectedComponent != null && m_selectedComponent.isUseable() && m_selectedComponent.isUnderCursor())
                {
                    ChoiceMarker.setAnimation(ChoiceMarker.Data.FadeInAnimation);
                    GUIComponentButton button = m_selectedComponent as GUIComponentButton;
                    if (button != null && !button.TextBox.InvertCharacterFade)
                    {
                        ChoiceMarker.InitMoveTarget(m_selectedComponent.getLocation() + ChoiceMarker.Data.GetOffset());
                    }

                }
                else
                {
                    ChoiceMarker.setAnimation(ChoiceMarker.Data.FadeOutAnimation);
                }
            }
            else
            {
                ChoiceMarker.setAnimation(ChoiceMarker.Data.FadeOutAnimation);
            }

            // Counts the repeat delay down; ShouldActivateConfirm treats a value below zero as the
            // delay having passed.
            _nextRepeatTime -= elapsedSeconds;
        }

        public override void HandleInput(FENRELIX.Code.GUI.Input.InputHandler input)
        {
            // A select press, or the debug fast-forward pulse, while DialogueBox is the in-game
            // UI's tooltipped component goes to OnTooltipClicked with the last help text id. The
            // method then returns before base handling and the choice code see the press.
            if (input.WasSelectPressed() || Debug.CheckFastForwardPulse(input))
            {
                InGameUI screen = ScreenManager.GetInGameUI();
                if (screen != null)
                {
                    if (screen.TooltippedComponent != null && screen.TooltippedComponent == DialogueBox)
                    {
                        ScriptManager.OnTooltipClicked(screen.TooltipText.LastHelpTextId);
                        return; // Don't let the normal choice code detect this hotkey stuff as they don't expect to get it while the mouse is hovering over help text, and they could advance the cutscene
                    }
                }
            }

            // Base handling runs before the choice checks; the key mapping below runs only if
            // _somethingActivated is still false afterwards.
            base.HandleInput(input);

            // How many choices are available
            int VisChoiceCount = 0;
            foreach (GUIComponentButton choice in ChoiceButtons)
            {
                if (!choice.IsPhysicallyVisible()) continue;
                if (choice.HasText())
                    VisChoiceCount++;
            }

            if (_somethingActivated == false)
            {
                // At most one choice: the confirm keys pick it directly
                if (VisChoiceCount <= 1)
                {
                    // Enter, Space, A or X clicks the lowest-index visible choice with text, and
                    // cancel clicks the highest. With exactly one such choice, both pick it. With
                    // none, the loops find nothing and control falls through to the confirm check.
                    // With two or more choices this block is skipped, so Enter, Space and X reach
                    // the confirm check instead.
                    if (input.WasKeyPressed(Keys.Enter) || input.WasKeyPressed(Keys.Space) ||
                        (input.WasButtonPressed(Buttons.A)) || ((input.WasButtonPressed(Buttons.X))))
                    {
                        for (int choiceI = 0; choiceI < ChoiceButtons.Count; choiceI++)
                        {
                            GUIComponentButton choice = ChoiceButtons[choiceI];
                            if (choice.IsPhysicallyVisible() && choice.TextBox.HasText())
                            {
                                choice.OnClicked(input.ControllerIndex, input.GetMenuCursorLocation());
                                return;
                            }
                        }
                    }
                    else if (input.WasCancelPressed())
                    {
                        for (int choiceI = ChoiceButtons.Count - 1; choiceI >= 0; choiceI--)
                        {
                            GUIComponentButton choice = ChoiceButtons[choiceI];
                            if (choice.IsPhysicallyVisible() && choice.TextBox.HasText())
                            {
                                choice.OnClicked(input.ControllerIndex, input.GetMenuCursorLocation());
                                return;
                            }
                        }
                    }
                }
                // Tell the game that the player wants to continue
                if (ShouldActivateConfirm(input))
                {
                    // Reached only when nothing was activated and no lone choice was clicked; the
                    // call may also arm or disarm the repeat timer.
                    ConfirmButton.OnClicked(input.ControllerIndex, input.GetMenuCursorLocation());
                    return;
                }
            }
            // Reached only when nothing above returned, so tooltips are not updated on a frame
            // that clicked a choice or the confirm button.
            UpdateTooltip(input);
        }

        /// <summary>
        /// A fresh press of Space, Enter or X confirms and arms the timer with
        /// DialogueConfirmRepeatDelay. With UseDialogueConfirmRepeatDelay on, releasing all three
        /// disarms the timer. Holding any of them after the timer drops below zero confirms on
        /// every frame whose World.getFrame() is a multiple of 3, such as 300, 303 and 306, for as
        /// long as the key is held, because repeats do not rearm the timer. With the option off,
        /// holding never repeats, and the A button is not tested here.
        /// </summary>
        private bool ShouldActivateConfirm(FENRELIX.Code.GUI.Input.InputHandler input)
        {
            if (input.WasKeyPressed(Keys.Space) ||
                input.WasKeyPressed(Keys.Enter) ||
                (input.WasButtonPressed(Buttons.X)))
            {
                _nextRepeatTime = ConfigOptions.DialogueConfirmRepeatDelay;
                return true;
            }

            // Only check the 'holdDelay' if the player isn't pressing anything
            if (ConfigOptions.UseDialogueConfirmRepeatDelay)
            {
                if (!input.IsKeyDown(Keys.Space) && !input.IsKeyDown(Keys.Enter) && !input.IsButtonDown(Buttons.X)) // Keyboard spacebar, enter, and X360 X button
                {
                    _nextRepeatTime = float.MaxValue;
                }
                else if (_nextRepeatTime < 0f)
                {
                    // Only do it every 3 frames
                    if ((World.getFrame() % 3) == 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Asks each visible choice's text box for tooltip data at the cursor and keeps the one
        /// whose rectangle centre is vertically closest. The strict comparison keeps the earlier
        /// button on a tie. Example: with the cursor at y 300 and candidates centred at 290 and
        /// 320, the distances are 10 and 20, so the first wins. The winner's UseTooltipHeader
        /// decides whether the header shows.
        /// </summary>
        protected override bool UpdateTooltip(FENRELIX.Code.GUI.Input.InputHandler input)
        {
            int tooltipedLine = -1;
            StringBuilder tooltipedLink = null;
            string tooltipText = null;
            Rectangle controlRect = Rectangle.Empty;
            bool headerVisible = true;

            GUIComponent tooltippedComponent = null;
            float closestDistance = float.MaxValue;

            foreach (GUIComponentButton choice in ChoiceButtons)
            {
                if (!choice.IsPhysicallyVisible()) continue;

                int choiceTooltipedLine;
                StringBuilder choiceTooltipedLink;
                Rectangle choiceControlRect;
                Vector2 cursorLoc = input.GetCursorLocation();
                string choiceTooltipText = choice.TextBox.GetTooltipData(input.GetCursorLocation(), out choiceTooltipedLine, out choiceTooltipedLink, out choiceControlRect);
                if (choiceTooltipText != null)
                {
                    float closeness = Math.Abs((float)(choiceControlRect.Center.Y - cursorLoc.Y));
                    if (closeness < closestDistance)
                    {
                        tooltipText = choiceTooltipText;
                        tooltippedComponent = choice.TextBox;
                        tooltipedLine = choiceTooltipedLine;
                        tooltipedLink = choiceTooltipedLink;
                        controlRect = choiceControlRect;
                        headerVisible = tooltippedComponent.Data.UseTooltipHeader;
                        closestDistance = closeness;
                    }
                }
            }

            // When no choice supplied tooltip text, or any info panel is open, the base handler
            // decides instead.
            if (tooltipText != null && !App.GetScreenManager().HasAnyInfoPanel())
            {
                _prevLine = tooltipedLine;

                InGameUI screen = ScreenManager.GetInGameUI();
                if (screen != null)
                {
                    // Registers the chosen choice's text box, not the button, as the in-game UI's
                    // tooltipped component.
                    screen.SetTooltipedComponent(tooltippedComponent);
                }

                Vector2 pos = Functions.getVector2(controlRect.Center);
                // The link is passed as a string only when GetTooltipData returned one; otherwise
                // null goes to DisplayTooltipOnTop.
                string tooltipLink = null;
                if (tooltipedLink != null)
                {
                    tooltipLink = tooltipedLink.ToString();
                }
                DisplayTooltipOnTop(pos, tooltipText, headerVisible, tooltipLink);
                return true;
            }

            return base.UpdateTooltip(input);
        }
    }
}
