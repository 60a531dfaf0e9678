/*
 * Shows patch notes built from message ids in a scrollable text box, with a scroll bar whose
 * tracker follows the scroll position. Construction, Load and message filling work as on the
 * announcement screen, but exit always saves the active profile. Each HandleInput frame applies
 * wheel, key or arrow scrolling first. A mouse press inside the bar then jumps to the matching
 * position, and the screen may close. Last, UpdateArrows shows or hides the scroll controls and
 * moves the tracker.
 */
using System;
using FENRELIX.Code.GUI.Input;
using FENRELIX.Code.Players;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace FENRELIX.Code.GUI {
    public sealed class PatchNotesScreen : ShellScreen {
        /// <summary>
        /// Kept so Load can apply the same sub-header again after the layout data loads; null means
        /// none.
        /// </summary>
        private string _subHeaderId;

        private string[] _messageIds;

        public GUIComponentTextBox SubHeader { get; set; }

        public GUIComponentTextBox AnnouncementText { get; set; }

        public GUIComponentAnimation ScrollBar { get; set; }

        public GUIComponentAnimation ScrollBarTracker { get; set; }

        public GUIComponentButton UpArrow { get; set; }

        public GUIComponentButton DownArrow { get; set; }

        public PatchNotesScreen(ScreenManager screenManager, string[] messageIds, string subHeaderId = null,
            float closeDelay = 0f) : base(screenManager) {
            // Stored before filling the text so that Load, which runs SetMesssages again, uses the
            // same ids.
            _messageIds = messageIds;
            _subHeaderId = subHeaderId;
            SetMesssages(_messageIds, _subHeaderId);

            // The cancel button stays hidden until the delay passes, and Confirm, Space and A only
            // close the screen while it is physically visible.
            if (closeDelay > 0f) {
                CancelButton.ZeroFade();
                CancelButton.FadeInDelay = closeDelay;
            }
        }

        private void SetMesssages(string[] messageIds, string subHeaderId = null) {
            if (messageIds != null) {
                // Ids {a, b} give a's description, three line breaks, then b's description, and
                // the title shows b's display name.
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
            addComponent(ScrollBar = new GUIComponentAnimation());
            addComponent(ScrollBarTracker = new GUIComponentAnimation());
            addComponent(UpArrow = new GUIComponentButton(this));
            addComponent(DownArrow = new GUIComponentButton(this));
            CancelButton = createCancelButton(this);
            CancelButton.OnActivated = ExitScreen;
            // The arrows are zeroed after Load so they stay hidden until UpdateArrows decides
            // whether the text overflows.
            Load("Content\\Game\\GUI\\PatchNotesScreen.sjson");
            UpArrow.ZeroFade();
            DownArrow.ZeroFade();
        }

        public override void Load(string dataPath) {
            base.Load(dataPath);
            SetMesssages(_messageIds, _subHeaderId);
        }

        private void UpdateArrows() {
            // The scroll controls appear only when the text overflows; with a max offset of 0 all
            // four fade out and the division below is never reached.
            if (AnnouncementText.GetMaxScrollOffset() > 0f) {
                UpArrow.FadeIn();
                DownArrow.FadeIn();
                ScrollBar.FadeIn();
                ScrollBarTracker.FadeIn();

                // With an offset of -100 and a max of 200 the fraction is 0.5, and the lerp keeps
                // it at 0.5, so the tracker sits midway between the arrows. At offset 0 it sits 9%
                // of the way along, so it stays within the 9% to 91% span.
                float normalizedTrackerPos =
                    Math.Abs(AnnouncementText.GetScrollOffset() / AnnouncementText.GetMaxScrollOffset());

                float trackerPos = MathHelper.Lerp(
                    0.09f,
                    0.91f,
                    normalizedTrackerPos
                );

                Vector2 trackerPoint = Vector2.Lerp(
                    UpArrow.getLocation(),
                    DownArrow.getLocation(),
                    trackerPos
                );

                ScrollBarTracker.setLocation(trackerPoint);
            } else {
                UpArrow.FadeOut();
                DownArrow.FadeOut();
                ScrollBar.FadeOut();
                ScrollBarTracker.FadeOut();
            }
        }

        public override void HandleInput(InputHandler input, float elapsedSeconds) {
            base.HandleInput(input, elapsedSeconds);

            int scrollWheelChange = input.GetScrollWheelChange();
            if (scrollWheelChange != 0) {
                float amount = scrollWheelChange * AnnouncementText.Data.MouseWheelScrollSpeed;
                AnnouncementText.Scroll(amount * elapsedSeconds);
            } else if (input.IsUpPressed() || (input.IsSelectDown() && UpArrow.isUnderCursor())) {
                AnnouncementText.ScrollUp(AnnouncementText.Data.ScrollSpeed * elapsedSeconds);
            } else if (input.IsDownPressed() || (input.IsSelectDown() && DownArrow.isUnderCursor())) {
                AnnouncementText.ScrollDown(AnnouncementText.Data.ScrollSpeed * elapsedSeconds);
            }

            // The tracker graphic resets to normal every frame and switches to the selected
            // graphic only while a mouse button is held inside the bar.
            ScrollBarTracker.setAnimation(ScrollBarTracker.Data.Graphic, 0, true);

            if (input.IsLeftOrRightMouseButtonDown()) {
                if (ScrollBar.GetArea().Contains(input.GetCursorLocation())) {
                    // The track ends sit 50 units inside the arrows. With arrows at Y 100 and 500
                    // the span is 150 to 450, so a cursor at Y 300 scrolls to fraction 0.5. A
                    // cursor inside the bar but beyond those ends gives a value below 0 or above
                    // 1.
                    float locationA = UpArrow.getLocation().Y + 50f;
                    float locationB = DownArrow.getLocation().Y - 50f;
                    float cursorLocation = (input.GetCursorLocation().Y - locationA) / (locationB - locationA);
                    AnnouncementText.ScrollToFraction(cursorLocation);
                    ScrollBarTracker.setAnimation(ScrollBarTracker.Data.SelectedGraphic, 0, true);
                }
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
            // This guard keeps a repeated call from saving and exiting twice.
            if (IsExiting) {
                return;
            }

            // There is no kiosk branch here, so the active profile is saved before every exit.
            ProfileManager.saveProfile(ProfileManager.ActiveProfile, true);
            base.ExitScreen();
        }
    }
}
