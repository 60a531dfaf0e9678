using System;
using System.Collections.Generic;
using System.Reflection;
using FENRELIX.Code.GUI;
using FENRELIX.Code.GUI.Input;
using FENRELIX.Code.Players;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FENRELIX
{
    /// <summary>
    /// The stack of screens. Each frame Update reads every controller's input, then updates the
    /// screens from the top down: the first screen that is on (not fading off) gets the input of
    /// its controlling player (the mouse controller's by default; a menu only on frames with some
    /// input, the gameplay screen and HUD every frame) and, unless it is the gameplay screen or
    /// the HUD or lets players keep unit control, screens below it are told another screen has
    /// focus and get no input. Draw draws them from the bottom up. Gameplay screens
    /// stay at the bottom, the HUD right above them, others are stacked in the order added.
    /// Errors added with AddError are shown one at a time in a dialog while CanProcessErrors.
    /// Screen time (ElapsedTime) runs with the frames and is saved with the progress.
    /// </summary>
    public class ScreenManager
    {
        private readonly List<MenuScreen> m_screens = new List<MenuScreen>();
        private readonly Queue<ErrorInfo> m_errors = new Queue<ErrorInfo>();
        private ExitConfirmDialog m_errorDialog;
        private TimeSpan m_totalTime;

        /// <summary>
        /// Seconds of screen time.
        /// </summary>
        public static double ElapsedTime { get; private set; }

        /// <summary>
        /// Frames updated so far.
        /// </summary>
        public static int Frame { get; private set; }

        public SpriteBatch SpriteBatch { get; private set; }

        /// <summary>
        /// While false, added errors wait (the launch clears it while loading).
        /// </summary>
        public bool CanProcessErrors { get; set; }

        /// <summary>
        /// Set when a screen wants the platform user's sign-in checked.
        /// </summary>
        public bool CheckSignOut { get; set; }

        /// <summary>
        /// The scene behind the menus, handed to their CustomDraw; NULL when there is none.
        /// </summary>
        public TextureHandle BackgroundTexture { get; set; }

        public ScreenManager(IGame game)
        {
            SpriteBatch = new SpriteBatch(game.GraphicsDevice);
            CanProcessErrors = true;
            BackgroundTexture = TextureHandle.NULL;
            for (int i = 0; i < PlayerManager.Inputs.Length; i++)
            {
                if (PlayerManager.Inputs[i] == null) PlayerManager.Inputs[i] = new InputHandler((ControllerIndex)i);
            }
        }

        #region Clock

        public static float getElapsedTime()
        {
            return (float)ElapsedTime;
        }

        public static bool isTimePast(float time)
        {
            return ElapsedTime >= time;
        }

        /// <summary>
        /// Sets the screen time (from a saved game).
        /// </summary>
        public static void LoadClock(float time)
        {
            ElapsedTime = time;
        }

        #endregion

        #region Screens

        private static bool IsGameplay(MenuScreen screen)
        {
            return screen.StackLayer < MenuScreen.MenuLayer;
        }

        /// <summary>
        /// Puts the screen on top of the screens of its layer (gameplay, HUD, menus) and loads it.
        /// </summary>
        public void AddScreen(MenuScreen screen)
        {
            screen.ScreenManager = this;
            screen.OpenTime = getElapsedTime();
            int index = m_screens.Count;
            while (index > 0 && m_screens[index - 1].StackLayer > screen.StackLayer) index--;
            m_screens.Insert(index, screen);
            screen.LoadContent();
        }

        /// <summary>
        /// Opens the screen class of that name (in FENRELIX.Code.GUI or elsewhere in the game),
        /// built with its (manager, styleXML) or (manager) constructor, with Init(manager, styleXML)
        /// after a parameterless one, or else with the manager and default values; null and an
        /// error logged when there is no such screen.
        /// </summary>
        public MenuScreen AddScreen(string screenName, string styleXML, PlayerIndex? controllingPlayer)
        {
            Type type = FindScreenType(screenName);
            if (type == null)
            {
                Log.Error("AddScreen: no screen named {0}", screenName);
                return null;
            }
            MenuScreen screen;
            if (type.GetConstructor(new[] { typeof(ScreenManager), typeof(string) }) != null)
            {
                screen = (MenuScreen)Activator.CreateInstance(type, this, styleXML);
            }
            else if (type.GetConstructor(new[] { typeof(ScreenManager) }) != null)
            {
                screen = (MenuScreen)Activator.CreateInstance(type, this);
            }
            else if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                screen = (MenuScreen)Activator.CreateInstance(type, true);
                screen.Init(this, styleXML);
            }
            else
            {
                screen = CreateWithDefaults(type);
                if (screen == null)
                {
                    Log.Error("AddScreen: {0} cannot be built by name", screenName);
                    return null;
                }
            }
            screen.ControllingPlayer = controllingPlayer;
            AddScreen(screen);
            return screen;
        }

        /// <summary>
        /// Builds the screen with a public constructor whose first parameter is the manager; the
        /// other parameters get their default values (null, zero) as a screen opened by name has
        /// nothing else to give (a message screen shows its layout's text). Null when there is none.
        /// </summary>
        private MenuScreen CreateWithDefaults(Type type)
        {
            foreach (ConstructorInfo constructor in type.GetConstructors())
            {
                ParameterInfo[] parameters = constructor.GetParameters();
                if (parameters.Length == 0 || parameters[0].ParameterType != typeof(ScreenManager)) continue;
                var args = new object[parameters.Length];
                args[0] = this;
                for (int i = 1; i < parameters.Length; i++)
                {
                    Type parameterType = parameters[i].ParameterType;
                    if (parameters[i].HasDefaultValue) args[i] = parameters[i].DefaultValue;
                    else if (parameterType.IsValueType) args[i] = Activator.CreateInstance(parameterType);
                }
                return (MenuScreen)constructor.Invoke(args);
            }
            return null;
        }

        private static Type FindScreenType(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            Assembly assembly = typeof(MenuScreen).Assembly;
            Type type = assembly.GetType("FENRELIX.Code.GUI." + name) ?? assembly.GetType(name);
            if (type == null)
            {
                foreach (Type candidate in assembly.GetTypes())
                {
                    if (candidate.Name == name)
                    {
                        type = candidate;
                        break;
                    }
                }
            }
            return type != null && typeof(MenuScreen).IsAssignableFrom(type) && !type.IsAbstract ? type : null;
        }

        /// <summary>
        /// Takes the screen off the stack at once and calls its onExit.
        /// </summary>
        public void RemoveScreen(MenuScreen screen)
        {
            if (m_screens.Remove(screen)) screen.OnRemoved();
        }

        public bool HasScreen(Type type)
        {
            foreach (MenuScreen screen in m_screens)
            {
                if (type.IsInstanceOfType(screen) && !screen.IsExiting) return true;
            }
            return false;
        }

        /// <summary>
        /// A screen of the type with that full name is open.
        /// </summary>
        public bool hasScreen(string typeName)
        {
            foreach (MenuScreen screen in m_screens)
            {
                if (screen.GetType().ToString() == typeName && !screen.IsExiting) return true;
            }
            return false;
        }

        public InGameUI GetInGameUI()
        {
            foreach (MenuScreen screen in m_screens)
            {
                var ui = screen as InGameUI;
                if (ui != null) return ui;
            }
            return null;
        }

        /// <summary>
        /// The topmost open screen, leaving out the gameplay screen and the HUD unless
        /// includeGameplay.
        /// </summary>
        public MenuScreen GetTopMenuScreen(bool includeGameplay)
        {
            for (int i = m_screens.Count - 1; i >= 0; i--)
            {
                MenuScreen screen = m_screens[i];
                if (screen.IsExiting) continue;
                if (!includeGameplay && IsGameplay(screen)) continue;
                return screen;
            }
            return null;
        }

        public bool HasNonGameplayScreen()
        {
            return GetTopMenuScreen(false) != null;
        }

        /// <summary>
        /// Closes every screen but the gameplay screen and the HUD: at once when immediately,
        /// otherwise by fading them off; dialogs and the error dialog stay when asked to.
        /// </summary>
        public void removeAllNonGameplayScreens(bool immediately, bool keepDialogs = false, bool keepErrors = false)
        {
            foreach (MenuScreen screen in m_screens.ToArray())
            {
                if (IsGameplay(screen)) continue;
                if (keepErrors && screen == m_errorDialog) continue;
                if (keepDialogs && screen is ExitConfirmDialog && screen != m_errorDialog) continue;
                if (immediately) RemoveScreen(screen);
                else screen.ExitScreen();
            }
        }

        public bool HasAnyInfoPanel()
        {
            foreach (MenuScreen screen in m_screens)
            {
                if (screen.IsInfoPanelShown) return true;
            }
            return false;
        }

        /// <summary>
        /// Whether a tooltip is up, the component it belongs to, and whether the cursor is over
        /// that component.
        /// </summary>
        public bool HasAnyTooltip(out GUIComponent owner, out bool cursorInTextBox)
        {
            InGameUI ui = GetInGameUI();
            owner = ui != null && ui.IsTooltipShown ? ui.TooltippedComponent : null;
            cursorInTextBox = owner != null && owner.isUnderCursor();
            return owner != null;
        }

        /// <summary>
        /// Every screen reads its texts again in the new language.
        /// </summary>
        public void OnLanguageChanged()
        {
            ResetAllText();
        }

        public void ResetAllText()
        {
            foreach (MenuScreen screen in m_screens.ToArray()) screen.ResetText();
        }

        /// <summary>
        /// Tells every screen that the control scheme (mouse or gamepad, bindings) changed.
        /// </summary>
        public void OnControlSchemeChanged()
        {
            foreach (MenuScreen screen in m_screens.ToArray()) screen.onControlSchemeChanged();
        }

        #endregion

        #region Errors

        public void AddError(ErrorInfo error)
        {
            Log.Error("Error {0}: {1} {2}", error.ErrorCode, error.FileName, error.ErrorMessage);
            m_errors.Enqueue(error);
        }

        private void ProcessErrors()
        {
            if (!CanProcessErrors || m_errors.Count == 0) return;
            if (m_errorDialog != null && m_screens.Contains(m_errorDialog)) return;
            ErrorInfo error = m_errors.Dequeue();
            string prompt = GameDataManager.GetDescription(error.ErrorCode);
            if (string.IsNullOrEmpty(prompt)) prompt = error.ErrorCode;
            if (!string.IsNullOrEmpty(error.ErrorMessage)) prompt += "\\n" + error.ErrorMessage;
            var dialog = new ExitConfirmDialog(this, prompt);
            dialog.Title = GameDataManager.GetDisplayName(error.ErrorCode);
            dialog.CancelButton.HideAndDisable();
            if (error.SaveDevice != null) dialog.OnConfirmButton = () => RestoreBackup(error);
            m_errorDialog = dialog;
            AddScreen(dialog);
        }

        /// <summary>
        /// Confirm on a damaged save: its backup goes back in its place and is loaded (a profile
        /// is read again). With no usable backup the damaged file goes and the new game stands.
        /// </summary>
        private static void RestoreBackup(ErrorInfo error)
        {
            Code.Platform.RestoreResult result = ProgressManager.RestoreBackupAsync(error.Container, null, error.FileName, error.SaveDevice);
            Log.Info("Restore of {0}: {1}", error.FileName, result);
            if (result != Code.Platform.RestoreResult.Restored)
                error.SaveDevice.Delete(error.Container, null, error.FileName);
            else if (error.Container == ProfileManager.ProfileContainer)
                ProfileManager.LoadDefault();
            else
                ScriptManager.StartDevLoad(error.SaveDevice.FilePath(error.Container, null, error.FileName));
        }

        #endregion

        #region Frame

        private InputHandler InputFor(MenuScreen screen)
        {
            int index = screen.ControllingPlayer.HasValue ? (int)screen.ControllingPlayer.Value : (int)InputHandler.MouseControllerIndex;
            return PlayerManager.Inputs[Math.Min(index, PlayerManager.Inputs.Length - 1)];
        }

        public void Update(float elapsedSeconds)
        {
            ElapsedTime += elapsedSeconds;
            Frame++;
            m_totalTime += TimeSpan.FromSeconds(elapsedSeconds);
            var gameTime = new GameTime(m_totalTime, TimeSpan.FromSeconds(elapsedSeconds));

            foreach (InputHandler input in PlayerManager.Inputs)
            {
                if (input != null) input.Update();
            }

            MenuScreen[] screens = m_screens.ToArray();
            bool otherScreenHasFocus = false;
            for (int i = screens.Length - 1; i >= 0; i--)
            {
                MenuScreen screen = screens[i];
                if (!m_screens.Contains(screen)) continue;
                screen.Update(gameTime, otherScreenHasFocus, false);
                if (screen.IsExiting || (screen.ScreenState != ScreenState.TransitionOn && screen.ScreenState != ScreenState.Active)) continue;
                // While the debug console is open, its keys are for it alone.
                if (!otherScreenHasFocus && ConfigOptions.DebugDisplay != DebugOverlay.Category.Console)
                {
                    InputHandler input = InputFor(screen);
                    if (IsGameplay(screen) || input.WasAnyInputGiven() || input.ForceSelectPressFrames > 0)
                    {
                        screen.HandleInput(input, elapsedSeconds);
                    }
                    if (screen.BlockLowerInput || (!IsGameplay(screen) && !screen.Data.AllowUnitInput)) otherScreenHasFocus = true;
                }
            }

            ProcessErrors();
        }

        public void Draw(float elapsedSeconds)
        {
            var gameTime = new GameTime(m_totalTime, TimeSpan.FromSeconds(elapsedSeconds));
            foreach (MenuScreen screen in m_screens.ToArray())
            {
                if (screen.ScreenState != ScreenState.Hidden) screen.Draw(elapsedSeconds);
            }
            InGameUI ui = GetInGameUI();
            if (ui != null) ui.DrawOverScreensPass(gameTime);
            // What the screens show over the HUD (Draw(GameTime)), after it.
            foreach (MenuScreen screen in m_screens.ToArray())
            {
                if (screen.ScreenState != ScreenState.Hidden) screen.Draw(gameTime);
            }
        }

        #endregion
    }
}
