/*
 * A settings screen that lists one button per supported language code and switches the game to the
 * language whose button is activated. CreateComponents builds the buttons, lays them out and
 * places the marker; LoadContent then selects the button for the current language, so the button
 * array must already be filled. Switching reloads fonts, text data and subtitles, refreshes the
 * in-game UI if one exists, tells the screen manager and relabels every button. On exit the
 * profile named at construction is saved so the choice is kept.
 */
using System;
using FENRELIX.Code.Helpers;
using FENRELIX.Code.Players;
using Microsoft.Xna.Framework;

namespace FENRELIX.Code.GUI {
    /// <summary>
    /// Gives the player the opportunity to change languages.
    /// </summary>
    public class LanguageScreen : MainMenuScreen {
        /// <summary>
        /// Index i here matches index i in _languageButtons; layout, selection and the marker all
        /// rely on that pairing.
        /// </summary>
        public static string[] LanguageValues = Localization.SupportedLanguageCodes;

        private string _profileName;
        private GUIComponentButton[] _languageButtons;
        public GUIComponentAnimation ActiveMarker { get; set; }
        public GUIComponentImage Weathering { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        public LanguageScreen(ScreenManager screenManager, string profileName)
            : base(screenManager) {
            _profileName = profileName;	// Needed for save on exit.
        }

        public override void LoadContent() {
            string currentLang = Localization.Lang;
            for (int i = 0; i < LanguageValues.Length; i++) {
                if (LanguageValues[i] == currentLang) {
                    // If no code matches the current language, no button is selected.
                    selectComponent(_languageButtons[i]);
                }
            }
        }

        protected override void CreateComponents() {
            CreateBack();
            CreateBackground();
            TitleText = createTitleText(this);

            // Create the language buttons
            _languageButtons = new GUIComponentButton[LanguageValues.Length];
            for (int i = 0; i < LanguageValues.Length; ++i) {
                // A for loop shares one variable across iterations, so each lambda needs its own
                // copy or every button would call SetLanguage with the final count.
                int index = i;
                var button = CreateOptionButton(GameDataManager.GetDisplayName(LanguageValues[i]), Vector2.Zero, () => SetLanguage(index));
                button.Name = "LanguageButton";
                _languageButtons[i] = button;
            }
            addComponent(ActiveMarker = new GUIComponentAnimation(Vector2.Zero));
            addComponent(Weathering = new GUIComponentImage());
            CancelButton = createCancelButton(this);
            CancelButton.OnActivated = ExitScreen;
            Load(@"Content\Game\GUI\LanguageScreen.xml");
            // Layout based on option button spacing.
            float y = 0;
            // Each button is shifted by the sum of the spacings before it; with a spacing of 40
            // per button the offsets are 0, 40, 80, so the first button keeps its loaded position.
            foreach (var b in _languageButtons) {
                b.shiftLocation(new Vector2(0, y));
                y += b.Data.Spacing;
            }
            UpdateActiveMarker(Localization.Lang);
        }

        private void UpdateActiveMarker(string lang) {
            for (var i = 0; i < LanguageValues.Length; ++i) {
                if (LanguageValues[i] == lang) {
                    var button = _languageButtons[i];

                    Vector2 pos = button.getLocation();
                    // The marker goes to the button's location plus the offset from its own data,
                    // then fades in.
                    ActiveMarker.InitMoveTarget(pos + ActiveMarker.Data.GetOffset(), false);
                    ActiveMarker.FadeTarget = 1;
                    return;
                }
            }

            // An unknown language hides the marker instead of leaving it on a stale button.
            ActiveMarker.FadeTarget = 0;
        }

        private void SetLanguage(int index) {
            if (index < 0 || index >= LanguageValues.Length) throw new IndexOutOfRangeException();

            string oldLang = Localization.Lang;
            string newLang = LanguageValues[index];

            // The option is written even when the language is unchanged.
            ConfigOptions.Language = newLang;
            if (oldLang != newLang) {
                Localization.SetLang(newLang);      // Redefine the localization!!

                // Fonts are rebuilt from Localization.Lang, so SetLang must run first; the text
                // and subtitles are then read again in the new language.
                Fonts.ReInit(Localization.Lang);
                GameDataManager.ReadTextData();
                GameDataManager.ReadSubtitles();

                var inGame = App.GetScreenManager().GetInGameUI();
                if (inGame != null) {
                    inGame.ResetText();
                    inGame.Load();
                    inGame.SaveText.UseDefaultText(true);
                    inGame.SaveText.UseDefaultScale();
                    inGame.SaveText.UseDefaultFont();
                }
                ScreenManager.OnLanguageChanged();

                // Display names come from the text data just reloaded, so the labels are set
                // again.
                for (int i = 0; i < LanguageValues.Length; ++i) {
                    _languageButtons[i].setText(GameDataManager.GetDisplayName(LanguageValues[i]));
                }
            }

            UpdateActiveMarker(newLang);
        }
        protected override void onExit() {
            base.onExit();
            // Have to save again so that language options are saved.
            ProfileManager.saveProfile(_profileName);
        }
    }
}
