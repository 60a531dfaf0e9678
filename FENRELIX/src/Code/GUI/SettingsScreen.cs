using FENRELIX.Code.GUI.Input;
using FENRELIX.Code.Players;
using Microsoft.Xna.Framework;

namespace FENRELIX.Code.GUI
{
    /// <summary>
    /// A page of settings: on/off text sliders (option buttons; left, right or a press changes
    /// them and the change is applied at once) and value sliders. Leaving through the cancel
    /// button keeps the settings: each is confirmed into the config and the profile is saved.
    /// Subclasses say how settings map to the sliders. Layout: Content\Game\GUI\ + class name +
    /// .xml (TextSlider0, TextSlider1, ... with the option's Text id).
    /// </summary>
    public class SettingsScreen : MenuScreen
    {
        public const float OPTION_BUTTON_SPACING = 80f;

        protected TextSlider[] m_textSliders = new TextSlider[0];
        protected GUIComponentSlider[] m_sliders = new GUIComponentSlider[0];
        protected readonly string m_profile;

        public SettingsScreen(ScreenManager screenManager, string profile) : base(screenManager)
        {
            m_profile = profile;
            BlockLowerInput = true;
            CreateBack();
            CreateBackground();
            createComponents();
            Load("Content\\Game\\GUI\\" + GetType().Name + ".xml");
            settingsFromProfile();
            foreach (TextSlider slider in m_textSliders)
            {
                if (slider != null) slider.set(slider.Index);
            }
            if (m_textSliders.Length > 0 && m_textSliders[0] != null) selectComponent(m_textSliders[0].Button);
        }

        protected virtual void createComponents()
        {
        }

        /// <summary>
        /// Sets the sliders from the current settings.
        /// </summary>
        protected virtual void settingsFromProfile()
        {
        }

        /// <summary>
        /// Puts the default settings into the config.
        /// </summary>
        protected virtual void defaultProfileSettings()
        {
        }

        protected virtual void confirmSlider(GUIComponentSlider slider)
        {
        }

        protected virtual void confirmTextSlider(GUIComponentButton value)
        {
        }

        protected virtual void applyTextSliderChanges(int id)
        {
        }

        /// <summary>
        /// Input while a value slider is selected.
        /// </summary>
        protected virtual void handleSliderFocusInput(InputHandler input)
        {
        }

        protected Vector2 getOptionStartLocation()
        {
            return new Vector2(GUIConstants.SCREEN_WIDTH / 2f, 300f);
        }

        /// <summary>
        /// The index of the text slider shown on that button, or -1.
        /// </summary>
        protected int getTextSliderId(GUIComponentButton button)
        {
            for (int i = 0; i < m_textSliders.Length; i++)
            {
                if (m_textSliders[i] != null && m_textSliders[i].Button == button) return i;
            }
            return -1;
        }

        /// <summary>
        /// Creates the text sliders the array has room for (once), as on/off option buttons.
        /// </summary>
        protected override void setupControls()
        {
            string[] onOff = { GameDataManager.GetDisplayName("On"), GameDataManager.GetDisplayName("Off") };
            Vector2 location = getOptionStartLocation();
            for (int i = 0; i < m_textSliders.Length; i++)
            {
                if (m_textSliders[i] == null)
                {
                    var button = new GUIComponentButton(location + new Vector2(0f, i * OPTION_BUTTON_SPACING)) { Name = "TextSlider" + i, Owner = this };
                    int id = i;
                    button.OnActivated = () => ChangeTextSlider(id, 1);
                    addComponent(button);
                    m_textSliders[i] = new TextSlider(button, GameDataManager.GetDisplayName("Settings_Option" + i), onOff);
                }
            }
        }

        private void ChangeTextSlider(int id, int direction)
        {
            m_textSliders[id].change(direction);
            applyTextSliderChanges(id);
        }

        public override void HandleInput(InputHandler input)
        {
            base.HandleInput(input);
            if (IsExiting) return;
            var button = m_selectedComponent as GUIComponentButton;
            int id = button != null ? getTextSliderId(button) : -1;
            if (id >= 0)
            {
                if (input.wasLeftPressed()) ChangeTextSlider(id, -1);
                else if (input.wasRightPressed()) ChangeTextSlider(id, 1);
            }
            else if (m_selectedComponent is GUIComponentSlider)
            {
                handleSliderFocusInput(input);
            }
        }

        /// <summary>
        /// Keeps the settings: confirms every slider, saves the profile and leaves.
        /// </summary>
        protected void handleCancel()
        {
            foreach (TextSlider slider in m_textSliders)
            {
                if (slider != null) confirmTextSlider(slider.Button);
            }
            foreach (GUIComponentSlider slider in m_sliders)
            {
                if (slider != null) confirmSlider(slider);
            }
            if (m_profile != null) ProfileManager.saveProfile(m_profile);
            ExitScreen();
        }

        /// <summary>
        /// Puts the defaults into the config, the sliders and the running game.
        /// </summary>
        protected void restoreDefaults()
        {
            defaultProfileSettings();
            settingsFromProfile();
            for (int i = 0; i < m_textSliders.Length; i++)
            {
                if (m_textSliders[i] != null) applyTextSliderChanges(i);
            }
        }
    }
}
