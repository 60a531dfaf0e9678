/*
 * Shows a scrollable announcement built from one or more message ids, with a title, an optional
 * sub-header, up and down arrows and a cancel button. The constructor stores the ids and fills the
 * text, and Load fills it again after the layout data is read. Each frame HandleInput scrolls the
 * text, may close the screen, then refreshes arrow visibility. ExitScreen either saves the active
 * profile or, in kiosk mode, starts a direct map or save load.
 */
using System;
using FENRELIX.Code.GUI.Input;
using FENRELIX.Code.Players;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace FENRELIX.Code.GUI {
    public sealed class AnnouncementScreen : ShellScreen {
        /// <summary>
        /// Kept so Load can apply the same sub-header again after the layout data loads; null means
        /// no sub-header is shown.
        /// </summary>
        private string _subHeaderId;

        private string[] _messageIds;

        public GUIComponentTextBox SubHeader { get; set; }

        public GUIComponentTextBox AnnouncementText { get; set; }

        public GUIComponentButton UpArrow { get; set; }

        public GUIComponentButton DownArrow { get; set; }

        public AnnouncementScreen(ScreenManager screenManager, string[] messageIds, string subHeaderId = null,
            float closeDelay = 0f) : base(screenManager) {
            // The ids are stored before SetMesssages runs so that a later Load call fills the text
            // with the same messages.
            _messageIds = messageIds;
            _subHeaderId = subHeaderId;
            SetMesssages(_messageIds, _subHeaderId);

            // A positive delay hides the cancel button and fades it in only after the delay;
            // HandleInput accepts Confirm, Space or A only while the button is physically visible,
            // so the delay also blocks closing by key or pad.
            if (closeDelay > 0f) {
                CancelButton.ZeroFade();
                CancelButton.FadeInDelay = closeDelay;
            }
        }

        private void SetMesssages(string[] messageIds, string subHeaderId = null) {
            if (messageIds != null) {
                // The first id sets the description, each later id is appended after three line
                // breaks, and the title takes the display name of the last id: ids {a, b} give a's
                // text, a gap, b's text, and b's name as title. A null array leaves text and title
                // unchanged.
                for (int i = 0; i < messageIds.Length; i++) {
                    string messageId = messageIds[i];

                    if (i == 0) {
                        AnnouncementText.ShowDescription(messageId);
                    } else {
                        AnnouncementText.AddLineBreak();
                        AnnouncementText.AddLineBreak();
                        AnnouncementText.AddLineBreak();
                        AnnouncementText.AddText(GameDataManager.GetDescription(messageId));
                    }

                    if (i == messageIds.Length - 1) {
                        TitleText.ShowDisplayName(messageId);
                    }
                }
            }

            if (subHeaderId != null) {
                SubHeader.ShowDisplayName(subHeaderId);
            }
        }

        protected override void CreateComponents() {
            CreateBack();
            CreateBackground(null);
            TitleText = createTitleText(this);
            setupControls();
            addComponent(SubHeader = new GUIComponentTextBox(Vector2.Zero));
            addComponent(AnnouncementText = new GUIComponentTextBox(Vector2.Zero));
            addComponent(UpArrow = new GUIComponentButton(this));
            addComponent(DownArrow = new GUIComponentButton(this));
            CancelButton = createCancelButton(this);
            CancelButton.OnActivated = ExitScreen;
            // Load runs only after every component exists; the arrows are zeroed afterwards so
            // they start hidden until UpdateArrows fades them in.
            Load("Content\\Game\\GUI\\AnnouncementScreen.sjson");
            UpArrow.ZeroFade();
            DownArrow.ZeroFade();
        }

        public override void Load(string dataPath) {
            base.Load(dataPath);
            SetMesssages(_messageIds, _subHeaderId);
        }

        private void UpdateArrows() {
            // The up arrow hides only at an offset of exactly 0. The down check compares
            // magnitudes, so with a max of 200 an offset of -200 counts as the bottom and hides
            // the down arrow.
            if (AnnouncementText.GetScrollOffset() == 0f) {
                UpArrow.FadeOut();
            } else {
                UpArrow.FadeIn();
            }

            if (Math.Abs(AnnouncementText.GetScrollOffset()) >= AnnouncementText.GetMaxScrollOffset()) {
                DownArrow.FadeOut();
            } else {
                DownArrow.FadeIn();
            }
        }

        public override void HandleInput(InputHandler input, float elapsedSeconds) {
            base.HandleInput(input, elapsedSeconds);

            // The wheel takes priority over keys and held arrows, and up is checked before down. A
            // wheel change of 120 at speed 2 over 0.016 s scrolls 3.84.
            int scrollWheelChange = input.GetScrollWheelChange();
            if (scrollWheelChange != 0) {
                float amount = scrollWheelChange * AnnouncementText.Data.MouseWheelScrollSpeed;
                AnnouncementText.Scroll(amount * elapsedSeconds);
            } else if (input.IsUpPressed() || (input.IsSelectDown() && UpArrow.isUnderCursor())) {
                AnnouncementText.ScrollUp(AnnouncementText.Data.ScrollSpeed * elapsedSeconds);
            } else if (input.IsDownPressed() || (input.IsSelectDown() && DownArrow.isUnderCursor())) {
                AnnouncementText.ScrollDown(AnnouncementText.Data.ScrollSpeed * elapsedSeconds);
            }

            if (CancelButton.IsPhysicallyVisible()) {
                if (input.WasPressed(Controls.Confirm) || input.WasKeyPressed(Keys.Space) ||
                    input.WasButtonPressed(Buttons.A)) {
                    ExitScreen();
                }
            }

            UpdateArrows();
        }

        public override void ExitScreen() {
            // This guard keeps a second call from exiting twice, since both the cancel button and
            // a confirm press call this method.
            if (IsExiting) {
                return;
            }

            // Kiosk mode skips the profile save. After exiting, DirectLoad takes precedence over
            // DirectLoadSave, and with neither set the screen just closes.
            if (ConfigOptions.KioskMode) {
                base.ExitScreen();

                if (!string.IsNullOrEmpty(ConfigOptions.DirectLoad)) {
                    App.Reset(false, null);
                    World.RequestBegin(Map.getFullName(ConfigOptions.DirectLoad), World.BeginRequest.NORMAL, false, true, true);
                } else if (!string.IsNullOrEmpty(ConfigOptions.DirectLoadSave)) {
                    ScriptManager.StartDevLoad(ConfigOptions.DirectLoadSave);
                }
            } else {
                ProfileManager.saveProfile(ProfileManager.ActiveProfile, true);
                base.ExitScreen();
            }
        }
    }
}
