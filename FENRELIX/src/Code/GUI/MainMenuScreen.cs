using System;
using Microsoft.Xna.Framework;

namespace FENRELIX.Code.GUI
{
    /// <summary>
    /// A full menu of option buttons in a column. The constructor builds the components
    /// (CreateComponents, by default createComponents) unless the subclass builds them itself.
    /// </summary>
    public class MainMenuScreen : MenuScreen
    {
        public MainMenuScreen(ScreenManager screenManager) : this(screenManager, false)
        {
        }

        /// <param name="createsOwnComponents">The subclass builds its components itself.</param>
        public MainMenuScreen(ScreenManager screenManager, bool createsOwnComponents) : base(screenManager)
        {
            if (!createsOwnComponents) CreateComponents();
        }

        protected override void CreateComponents()
        {
            createComponents();
        }

        protected virtual void createComponents()
        {
        }

        private const float OptionSpacing = 80f;
        private int m_optionButtons;

        /// <summary>
        /// A button named OptionButton showing text that runs onActivated; at a zero location it
        /// goes into a column below the title until the layout places it.
        /// </summary>
        public GUIComponentButton createOptionButton(string text, Vector2 location, Action onActivated)
        {
            if (location == Vector2.Zero) location = new Vector2(GUIConstants.SCREEN_WIDTH / 2f, 300f + m_optionButtons * OptionSpacing);
            m_optionButtons++;
            var button = new GUIComponentButton(location) { Name = "OptionButton", Owner = this };
            button.setText(text);
            button.OnActivated = onActivated;
            addComponent(button);
            if (m_selectedComponent == null) selectComponent(button);
            return button;
        }

        public GUIComponentButton CreateOptionButton(string text, Vector2 location, Action onActivated)
        {
            return createOptionButton(text, location, onActivated);
        }
    }
}
