using System;
using FENRELIX.Code.GUI.Input;
using FENRELIX.Code.Players;

namespace FENRELIX.Code.GUI
{
    /// <summary>
    /// Opened when a player presses start: reads the active profile's control bindings behind a
    /// loading title, then closes. Layout: Content\Game\GUI\GameStartScreen.xml.
    /// </summary>
    public class GameStartScreen : MenuScreen
    {
        private bool m_loaded;

        public GameStartScreen(ScreenManager screenManager) : base(screenManager)
        {
            BlockLowerInput = true;
            TransitionOnTime = TimeSpan.Zero;
            CreateBack();
            TitleText = createTitleText(this);
            TitleText.setText(GameDataManager.GetDisplayName("Loading"));
            Load("Content\\Game\\GUI\\GameStartScreen.xml");
        }

        public override void Update(float elapsedSeconds, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(elapsedSeconds, otherScreenHasFocus, coveredByOtherScreen);
            if (m_loaded || ScreenState != ScreenState.Active) return;
            m_loaded = true;
            Controls.LoadControls(ProfileManager.ActiveProfile);
            ExitScreen();
        }
    }
}
