/*
 * Shows the end-of-game menu with an exit button and a new-game-plus button, each of which opens a
 * confirmation dialog before acting. The constructor loads the screen layout and stops the first
 * player unit, and createComponents builds the title and the two buttons in a horizontal row.
 * Confirming new-game-plus closes both screens, prepares the active profile and requests the world
 * to begin on the Welcome01 map. Confirming exit shuts the app down, and cancelling either dialog
 * only closes that dialog.
 */
using FENRELIX.Code.GUI.Input;
using FENRELIX.Code.Helpers;
using FENRELIX.Code.Players;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FENRELIX.Code.Things;

namespace FENRELIX.Code.GUI 
{
    public class GameEndScreen : MainMenuScreen
    {
        #region GUI Component Definitions

        public GUIComponentButton NewGamePlusButton { get; set; }

        public GUIComponentButton NewGameButton { get; set; }
        public GUIComponentButton LoadCheckpointButton { get; set; }
        public GUIComponentButton ExitButton { get; set; }

        #endregion

        protected override void createComponents()
        {
            CreateBack();
            CreateBackground(null);

            TitleText = createTitleText(this);

            m_buttonArrangement = ButtonArrangement.HORIZONTAL;

            addComponent(ExitButton = new GUIComponentButton(Vector2.Zero));
            ExitButton.OnActivated = ExitPressed;

            addComponent(NewGamePlusButton = new GUIComponentButton(Vector2.Zero));
            NewGamePlusButton.OnActivated = NewGamePlusPressed;
            // New-game-plus is selected rather than exit, so a plain confirm input lands on the
            // non-destructive choice.
            selectComponent(NewGamePlusButton);

            setupControls();
            setupInfoPanel();
        }

        #region "Constructors"

        public GameEndScreen(ScreenManager screenManager)
            : base(screenManager)
        {
            Load("Content\\Game\\GUI\\GameEndScreen.xml");
            AudioManager.SetPauseEffects(false);

            // stop the player
            PlayerUnit player = PlayerManager.getFirstPlayerUnit();
            // A movement target set by a script is left running, so scripted end sequences keep
            // moving the player; only free movement is halted.
            if (!player.wasMoveTargeSetByScript())
            {
                player.stop();
            }
        }

        #endregion

        #region "Event Handlers"

        private void NewGamePlusPressed()
        {
            ExitConfirmDialog screen = new ExitConfirmDialog(ScreenManager, null, 1f);
            screen.Title = "";
            screen.PromptText.setText(GameDataManager.getDisplayName("GameEndScreen_NewGamePlusConfirmAlt"));
            screen.OnConfirmButton += () =>
                {
                    // Both screens are closed before the profile is changed and the world begins,
                    // so neither menu stays stacked over the new game.
                    screen.ExitScreen();
                    ExitScreen();

                    var currentProfile = ProfileManager.ActiveProfile;
                    ProgressHelper.setupNewGamePlus(currentProfile);

                    string mapName = Map.getFullName("Welcome01");
                    World.RequestBegin(mapName, World.BeginRequest.NORMAL);
                };
            screen.OnCancelButton += () =>
                {
                    screen.ExitScreen();
                };

            ScreenManager.AddScreen(screen);
        }

        private void ExitPressed()
        {
            ExitConfirmDialog screen = new ExitConfirmDialog(ScreenManager, null, 1f);
            screen.Title = "";
            screen.PromptText.setText(GameDataManager.getDisplayName("GameEndScreen_ExitConfirmAlt"));
            screen.OnConfirmButton += () =>
            {
                // The cancel handler is the only path that closes this dialog; confirming ends the
                // app instead.
                App.Shutdown();
            };
            screen.OnCancelButton += () =>
            {
                screen.ExitScreen();
            };

            ScreenManager.AddScreen(screen);
        }

        #endregion
    }
}
