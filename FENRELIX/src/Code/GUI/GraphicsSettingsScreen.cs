/*
 * Lets the player switch full-screen and vertical sync with text sliders that mirror
 * ConfigOptions. settingsFromProfile copies the stored flags into the sliders, where index 0 means
 * on and 1 means off. Confirming a slider first applies the choice to the running App and then
 * writes it back to ConfigOptions. The bottom buttons are rebuilt whenever the control scheme
 * changes, because the mouse and pad layouts differ.
 */
using Microsoft.Xna.Framework;

namespace FENRELIX.Code.GUI
{
    /*
     * Allows the user to change Shell settings related to the game's presentation, such as window
     * mode and vertical sync.
     */
    public sealed class GraphicsSettingsScreen : SettingsScreen
    {
        /// <summary>
        /// Slider ids index m_textSliders, and the switches below act only on these two ids, so any
        /// other id falls to the default case.
        /// </summary>
        private const int FULLSCREEN = 0;

        private const int VSYNC = 2;

        /// <summary>
        /// Three text slots are allocated and no numeric sliders, so confirmSlider and
        /// handleSliderFocusInput have nothing to act on.
        /// </summary>
        private const int TEXT_SLIDER_COUNT = 3;
        private const int SLIDER_COUNT = 0;

        public GraphicsSettingsScreen(ScreenManager screenManager, string profile) : base(screenManager, profile)
        {
        }

        protected override void settingsFromProfile()
        {
            // Index 0 is the "on" entry, so full-screen true selects 0 and false selects 1.
            m_textSliders[FULLSCREEN].set(ConfigOptions.FullScreen ? 0 : 1);
            m_textSliders[VSYNC].set(ConfigOptions.Vsync ? 0 : 1);
        }

        protected override void defaultProfileSettings()
        {
            // Both options default to on, and this method writes ConfigOptions only, without
            // touching the sliders or the window.
            ConfigOptions.FullScreen = true;
            ConfigOptions.Vsync = true;
        }

        protected override void confirmSlider(GUIComponentSlider slider)
        {
        }

        protected override void confirmTextSlider(GUIComponentButton value)
        {
            int idx = getTextSliderId(value);
            // The running app is changed before ConfigOptions, and index 0 again maps to true.
            applyTextSliderChanges(idx);

            switch (idx)
            {
                case FULLSCREEN:
                    ConfigOptions.FullScreen = (m_textSliders[idx].Index == 0);
                    break;
                case VSYNC:
                    ConfigOptions.Vsync = (m_textSliders[idx].Index == 0);
                    break;
                default:
                    break;
            }
        }

        protected override void applyTextSliderChanges(int id)
        {
            switch (id)
            {
                case FULLSCREEN:
                    App.FullScreen(m_textSliders[id].Index == 0);
                    break;
                case VSYNC:
                    // SwapInterval 1 waits for one vertical refresh per swap, which turns vsync
                    // on, while 0 swaps at once.
                    App.Instance.SwapInterval = m_textSliders[id].Index == 0 ? 1 : 0;
                    break;
                default:
                    break;
            }
        }

        protected override void handleSliderFocusInput(Input.InputHandler input)
        {
        }

        protected override void createComponents()
        {
            m_textSliders = new TextSlider[TEXT_SLIDER_COUNT];
            m_sliders = new GUIComponentSlider[SLIDER_COUNT];

            TitleText = createTitleText(this);
            TitleText.setLocation(new Vector2(960f, 172f));
            TitleText.setText(GameDataManager.getDisplayName("Display"));
            TitleText.toUpperAlways();

            Vector2 textSliderPos = getOptionStartLocation();
            textSliderPos.Y += OPTION_BUTTON_SPACING;
            setupControls();
        }

        protected override void setupControls()
        {
            base.setupControls();

            XButton = createButtonX(this);
            XButton.setText(GameDataManager.getDisplayName("Restore Defaults"));
            XButton.OnActivated = restoreDefaults;
            XButton.enable();

            CancelButton = createCancelButton(this);
            CancelButton.setText(GameDataManager.getDisplayName("Shell_Back"));
            CancelButton.OnActivated = handleCancel;

            // With the mouse, the cancel button becomes a textured Confirm button and no Y or
            // confirm prompts are created, while a pad gets Y and Select prompts instead.
            if (ConfigOptions.UseMouse)
            {
                CancelButton.setText(GameDataManager.getDisplayName("Confirm"));
                CancelButton.setNormalTexture("GUI\\Shell\\button_backing01");
                CancelButton.setSelectedTexture("GUI\\Shell\\button_backing01", GUIComponentButton.SelectionTextureType.REPLACE, Vector2.Zero);
            }
            else
            {
                YButton = createButtonY(this);

                ConfirmButton = createConfirmButtonOnly(this);
                ConfirmButton.setText(GameDataManager.getDisplayName("Select"));
            }
        }

        public override void onControlSchemeChanged()
        {
            base.onControlSchemeChanged();
            // Rebuilds the buttons because which ones exist and their labels depend on
            // ConfigOptions.UseMouse.
            setupControls();
        }

        protected override void onExit()
        {
            base.onExit();
        }
    }
}
