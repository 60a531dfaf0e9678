/*
 * Pauses the game while open. The constructor stops the world and turns on pause audio effects,
 * and onExit undoes both, so every way out of the screen resumes play. Resume, Cancel and the
 * pause control all close it through ExitScreen; the other options open further screens on top,
 * and Quit asks for confirmation before shutting down.
 */
using FENRELIX.Code.GUI.Input;
using FENRELIX.Code.Players;
using Microsoft.Xna.Framework;

namespace FENRELIX.Code.GUI
{
    /// <summary>
    /// Stops the world while open, for the player who paused: resume, language, display
    /// settings and quit (after a confirmation). The pause control or a cancel press resumes.
    /// Layout: Content\Game\GUI\ + styleXML + .xml (ResumeButton, LanguageButton,
    /// DisplayButton, QuitButton).
    /// </summary>
    public class PauseScreen : MenuScreen
    {
        public GUIComponentButton ResumeButton { get; set; }
        public GUIComponentButton LanguageButton { get; set; }
        public GUIComponentButton DisplayButton { get; set; }
        public GUIComponentButton QuitButton { get; set; }

        public PauseScreen(ScreenManager screenManager, ControllerIndex pausingPlayer, string styleXML) : base(screenManager)
        {
            BlockLowerInput = true;
            // Only ControllerIndex values below None are cast to a PlayerIndex; None or higher
            // leaves ControllingPlayer as it was.
            if (pausingPlayer < ControllerIndex.None) ControllingPlayer = (PlayerIndex)(int)pausingPlayer;
            World.stop();
            AudioManager.SetPauseEffects(true);

            CreateSharedComponents();
            TitleText.setText(GameDataManager.GetDisplayName("Paused"));
            // Options stack downward from y 400 at the screen's centre, 90 pixels apart.
            Vector2 location = new Vector2(GUIConstants.SCREEN_WIDTH / 2f, 400f);
            ResumeButton = AddOption("ResumeButton", "Resume", location, ExitScreen);
            LanguageButton = AddOption("LanguageButton", "Language", location + new Vector2(0f, 90f),
                () => ScreenManager.AddScreen(new LanguageScreen(ScreenManager, ProfileManager.ActiveProfile)));
            DisplayButton = AddOption("DisplayButton", "Display", location + new Vector2(0f, 180f),
                () => ScreenManager.AddScreen(new GraphicsSettingsScreen(ScreenManager, ProfileManager.ActiveProfile)));
            QuitButton = AddOption("QuitButton", "Quit", location + new Vector2(0f, 270f), ConfirmQuit);
            CancelButton = createCancelButton(this);
            CancelButton.OnActivated = ExitScreen;
            // A null or empty styleXML loads PauseScreen.xml.
            Load("Content\\Game\\GUI\\" + (string.IsNullOrEmpty(styleXML) ? "PauseScreen" : styleXML) + ".xml");
            selectComponent(ResumeButton);
        }

        private GUIComponentButton AddOption(string name, string textId, Vector2 location, System.Action onActivated)
        {
            var button = new GUIComponentButton(location) { Name = name, Owner = this };
            button.setText(GameDataManager.GetDisplayName(textId));
            button.OnActivated = onActivated;
            addComponent(button);
            return button;
        }

        private void ConfirmQuit()
        {
            var dialog = new ExitConfirmDialog(ScreenManager, GameDataManager.GetDisplayName("QuitConfirm"));
            // App.Shutdown runs only when the dialog is confirmed; declining leaves the pause
            // screen open.
            dialog.OnConfirmButton += App.Shutdown;
            ScreenManager.AddScreen(dialog);
        }

        public override void HandleInput(InputHandler input)
        {
            // This is checked before base.HandleInput, so pressing the pause control again closes
            // the screen.
            if (input.WasPressed(Controls.Pause))
            {
                ExitScreen();
                return;
            }
            base.HandleInput(input);
        }

        protected override void onExit()
        {
            // Effects are removed before the world resumes, the reverse of the order the
            // constructor set them in.
            base.onExit();
            AudioManager.SetPauseEffects(false);
            World.resume();
        }
    }
}
