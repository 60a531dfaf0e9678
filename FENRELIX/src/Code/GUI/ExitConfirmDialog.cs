using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace FENRELIX.Code.GUI
{
    /// <summary>
    /// A question over the other screens with confirm and cancel buttons (and an option button
    /// once setOptionText gives it a label). Each button runs its handlers and closes the dialog;
    /// a cancel press counts as the cancel button. The back behind it is drawn at backOpacity.
    /// Layout: Content\Game\GUI\ExitConfirmDialog.xml (TitleText, PromptText, ConfirmButton,
    /// CancelButton, OptionButton, Back).
    /// </summary>
    public class ExitConfirmDialog : MenuScreen
    {
        public Action OnConfirmButton;
        public Action OnCancelButton;
        public Action OnOptionButton;

        public GUIComponentTextBox PromptText { get; set; }
        public GUIComponentButton OptionButton { get; set; }

        public ExitConfirmDialog(ScreenManager screenManager, string prompt) : this(screenManager, prompt, 0.75f)
        {
        }

        public ExitConfirmDialog(ScreenManager screenManager, string prompt, float backOpacity) : base(screenManager)
        {
            BlockLowerInput = true;
            m_buttonArrangement = ButtonArrangement.HORIZONTAL;
            CreateBack(backOpacity);
            TitleText = createTitleText(this);
            TitleText.setLocation(new Vector2(GUIConstants.SCREEN_WIDTH / 2f, 380f));

            addComponent(PromptText = new GUIComponentTextBox(new Vector2(GUIConstants.SCREEN_WIDTH / 2f, 500f)) { Name = "PromptText" });
            PromptText.setJustification(Justification.CENTER);
            PromptText.Data.Width = 1200f;
            if (prompt != null) PromptText.setText(prompt);

            ConfirmButton = new GUIComponentButton(new Vector2(GUIConstants.SCREEN_WIDTH / 2f - 250f, 700f)) { Name = "ConfirmButton", Owner = this };
            ConfirmButton.setText(GameDataManager.GetDisplayName("Confirm"));
            ConfirmButton.OnActivated = () => Press(OnConfirmButton);
            addComponent(ConfirmButton);

            OptionButton = new GUIComponentButton(new Vector2(GUIConstants.SCREEN_WIDTH / 2f, 700f)) { Name = "OptionButton", Owner = this };
            OptionButton.OnActivated = () => Press(OnOptionButton);
            OptionButton.HideAndDisable();
            addComponent(OptionButton);

            CancelButton = new GUIComponentButton(new Vector2(GUIConstants.SCREEN_WIDTH / 2f + 250f, 700f)) { Name = "CancelButton", Owner = this };
            CancelButton.setText(GameDataManager.GetDisplayName("Cancel"));
            CancelButton.OnActivated = () => Press(OnCancelButton);
            addComponent(CancelButton);

            Load("Content\\Game\\GUI\\ExitConfirmDialog.xml");
            selectComponent(ConfirmButton);
        }

        public string Title
        {
            get { return TitleText.RawText; }
            set { TitleText.setText(value); }
        }

        public void setOptionText(string text)
        {
            OptionButton.setText(text);
            OptionButton.ShowAndEnable();
        }

        private void Press(Action handler)
        {
            if (IsExiting) return;
            if (handler != null) handler();
            ExitScreen();
        }

        /// <summary>
        /// A cancel press works as the cancel button, or closes a dialog without one.
        /// </summary>
        protected override void OnCancel()
        {
            if (CancelButton.isUseable()) CancelButton.activate();
            else ExitScreen();
        }
    }
}
