using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using FENRELIX.Code.GUI;
using FENRELIX.Code.GUI.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using MouseButtons = FENRELIX.Code.GUI.Input.Controls.MouseButtons;
using GrapeFruit.Tools.Tools;

namespace FENRELIX
{
    /// <summary>
    /// Developer tools: debug key and mouse bindings, logging, value checks, debug circles and the
    /// content watcher. Inside the FENRELIX namespaces this class hides System.Diagnostics.Debug,
    /// so it also carries the Assert and AutoFlush members that code expects from there.
    /// </summary>
    public static class Debug
    {
        [Flags]
        public enum KeyModifier
        {
            None = 0,
            Shift = 1,
            Control = 2,
            Alt = 4,
            ControlShift = Control | Shift,
            ControlAlt = Control | Alt,
            ShiftAlt = Shift | Alt,
            ControlAltShift = Control | Alt | Shift,
        }

        /// <summary>
        /// Compares modifiers without boxing, for dictionaries keyed by KeyModifier.
        /// </summary>
        public sealed class KeyModifierEqualityComparer : IEqualityComparer<KeyModifier>
        {
            public static readonly KeyModifierEqualityComparer Default = new KeyModifierEqualityComparer();

            public bool Equals(KeyModifier x, KeyModifier y)
            {
                return x == y;
            }

            public int GetHashCode(KeyModifier obj)
            {
                return (int)obj;
            }
        }

        public enum ResetRequest
        {
            None,
            CurrentMap,
        }

        /// <summary>
        /// A reset asked for while a script was running; it is carried out by HandleDebugKeys once
        /// no script runs.
        /// </summary>
        public static ResetRequest WipeProgressAndResetRequest = ResetRequest.None;

        /// <summary>
        /// When true, a world reset puts the time scale back to 1; changing the scale by hand
        /// turns this off.
        /// </summary>
        public static bool s_autoResetTimeScale = true;

        /// <summary>
        /// Set by the content watcher when a content file changes; the editor reloads and clears it.
        /// </summary>
        public static volatile bool s_doHotLoad;

        /// <summary>
        /// Distinct colours for telling debug shapes apart; index with i % Colors.Length.
        /// </summary>
        public static readonly Color[] Colors =
        {
            Color.Red, Color.Orange, Color.Yellow, Color.GreenYellow, Color.Cyan, Color.Blue, Color.Violet, Color.HotPink,
        };

        public static readonly Dictionary<KeyModifier, Dictionary<Keys, DebugAction>> DebugKeyMap =
            new Dictionary<KeyModifier, Dictionary<Keys, DebugAction>>(KeyModifierEqualityComparer.Default);

        private static readonly Dictionary<KeyModifier, Dictionary<MouseButtons, DebugAction>> s_debugMouseButtons =
            new Dictionary<KeyModifier, Dictionary<MouseButtons, DebugAction>>(KeyModifierEqualityComparer.Default);

        // Seconds each repeating key has been held; a held key fires again after RepeatDelay, then
        // every RepeatInterval.
        private static readonly Dictionary<Keys, float> s_heldKeys = new Dictionary<Keys, float>();
        private const float RepeatDelay = 0.4f;
        private const float RepeatInterval = 0.05f;

        // Frames between fast-forward pulses.
        private const int FastForwardPulseFrames = 10;

        private static FileSystemWatcher s_contentWatcher;

        #region Key bindings

        /// <summary>
        /// Binds key with the modifiers to callback in keyMap (the game's map when null), replacing
        /// any earlier binding. id names the action on the console and the debug key screen; with
        /// allowRepeat a held key repeats; resetsZTesting turns ConfigOptions.ZTesting off before
        /// the callback runs.
        /// </summary>
        public static void RegisterDebugKey(KeyModifier modifier, Keys key, Action callback, string id,
            DebugAction.Source from = DebugAction.Source.Code,
            Dictionary<KeyModifier, Dictionary<Keys, DebugAction>> keyMap = null,
            bool allowRepeat = false, bool resetsZTesting = false)
        {
            keyMap = keyMap ?? DebugKeyMap;
            Dictionary<Keys, DebugAction> keys;
            if (!keyMap.TryGetValue(modifier, out keys))
            {
                keys = new Dictionary<Keys, DebugAction>();
                keyMap[modifier] = keys;
            }
            keys[key] = new DebugAction(Wrap(callback, resetsZTesting), id ?? callback?.Method.Name, from, allowRepeat);
        }

        /// <summary>
        /// Binds a mouse button or wheel direction with the modifiers. With requiredConfigOption
        /// set, the binding only works while that boolean ConfigOptions property is true.
        /// </summary>
        public static void RegisterDebugMouseButton(KeyModifier modifier, MouseButtons button, Action callback, string id,
            string requiredConfigOption, DebugAction.Source from = DebugAction.Source.Code, bool resetsZTesting = false)
        {
            Dictionary<MouseButtons, DebugAction> buttons;
            if (!s_debugMouseButtons.TryGetValue(modifier, out buttons))
            {
                buttons = new Dictionary<MouseButtons, DebugAction>();
                s_debugMouseButtons[modifier] = buttons;
            }
            buttons[button] = new DebugAction(Wrap(callback, resetsZTesting), id ?? callback?.Method.Name, from, false, requiredConfigOption);
        }

        public static void UnregisterDebugKey(KeyModifier modifier, Keys key)
        {
            Dictionary<Keys, DebugAction> keys;
            if (DebugKeyMap.TryGetValue(modifier, out keys))
            {
                keys.Remove(key);
            }
        }

        private static Action Wrap(Action callback, bool resetsZTesting)
        {
            if (!resetsZTesting || callback == null)
            {
                return callback;
            }
            return () =>
            {
                ConfigOptions.ZTesting = false;
                callback();
            };
        }

        private static KeyModifier GetKeyModifier(InputHandler input)
        {
            KeyModifier modifier = KeyModifier.None;
            if (input.IsShiftDown()) modifier |= KeyModifier.Shift;
            if (input.IsCtrlDown()) modifier |= KeyModifier.Control;
            if (input.IsAltDown()) modifier |= KeyModifier.Alt;
            return modifier;
        }

        /// <summary>
        /// Runs the bindings of keyMap (the game's map, and then the mouse bindings, when null)
        /// that this frame's input triggers, for the modifiers held now. Bindings only work with
        /// ConfigOptions.DebugKeysEnabled, unless ignoreDebugKeysEnabled is set or the action is
        /// marked safe. Returns true when an action ran.
        /// </summary>
        public static bool HandleDebugKeys(InputHandler input, float elapsedSeconds,
            Dictionary<KeyModifier, Dictionary<Keys, DebugAction>> keyMap = null, bool ignoreDebugKeysEnabled = false)
        {
            bool gameMap = keyMap == null || keyMap == DebugKeyMap;
            if (gameMap && WipeProgressAndResetRequest == ResetRequest.CurrentMap && !ScriptManager.RunningScript)
            {
                WipeProgressAndResetRequest = ResetRequest.None;
                App.Reset();
                DebugFunctions.RestartWorld(true);
            }

            keyMap = keyMap ?? DebugKeyMap;
            KeyModifier modifier = GetKeyModifier(input);
            bool handled = false;

            Dictionary<Keys, DebugAction> keys;
            if (keyMap.TryGetValue(modifier, out keys))
            {
                foreach (KeyValuePair<Keys, DebugAction> binding in keys)
                {
                    bool fire = input.WasKeyPressed(binding.Key);
                    if (fire)
                    {
                        s_heldKeys[binding.Key] = 0f;
                    }
                    else if (binding.Value.AllowRepeat && input.IsKeyDown(binding.Key))
                    {
                        float held;
                        s_heldKeys.TryGetValue(binding.Key, out held);
                        float next = held + elapsedSeconds;
                        s_heldKeys[binding.Key] = next;
                        if (next >= RepeatDelay)
                        {
                            // Each repeat steps back one interval, so the next one comes
                            // RepeatInterval later.
                            s_heldKeys[binding.Key] = RepeatDelay - RepeatInterval;
                            fire = true;
                        }
                    }
                    if (fire && Run(binding.Value, ignoreDebugKeysEnabled))
                    {
                        handled = true;
                        // A callback may change the bindings, so stop walking them.
                        break;
                    }
                }
            }

            Dictionary<MouseButtons, DebugAction> buttons;
            if (!handled && gameMap && s_debugMouseButtons.TryGetValue(modifier, out buttons))
            {
                int wheel = input.GetScrollWheelChange();
                foreach (KeyValuePair<MouseButtons, DebugAction> binding in buttons)
                {
                    bool fire;
                    switch (binding.Key)
                    {
                        case MouseButtons.WheelUp: fire = wheel > 0; break;
                        case MouseButtons.WheelDown: fire = wheel < 0; break;
                        default: fire = input.WasMouseButtonPressed(binding.Key); break;
                    }
                    if (fire && Run(binding.Value, ignoreDebugKeysEnabled))
                    {
                        handled = true;
                        break;
                    }
                }
            }
            return handled;
        }

        private static bool Run(DebugAction action, bool ignoreDebugKeysEnabled)
        {
            if (action.Callback == null)
            {
                return false;
            }
            if (!ignoreDebugKeysEnabled && !action.Safe && !ConfigOptions.DebugKeysEnabled)
            {
                return false;
            }
            if (action.RequiredConfigOption != null && !IsOptionOn(action.RequiredConfigOption))
            {
                return false;
            }
            if (action.RequiredFalseConfigOption != null && IsOptionOn(action.RequiredFalseConfigOption))
            {
                return false;
            }
            action.Callback();
            return true;
        }

        private static bool IsOptionOn(string option)
        {
            return ReflectionHelper.GetStaticValue(typeof(ConfigOptions), option) is bool on && on;
        }

        /// <summary>
        /// True on every tenth frame while ConfigOptions.FastForward is on: fast-forward presses
        /// select on that pulse to click through screens and dialogue.
        /// </summary>
        public static bool CheckFastForwardPulse(InputHandler input)
        {
            return ConfigOptions.FastForward && World.getFrame() % FastForwardPulseFrames == 0;
        }

        /// <summary>
        /// Lets the keyboard edit a text box: typed characters (through ConsoleKeyMap) go in at the
        /// caret, Backspace and Delete remove, Left, Right, Home and End move the caret.
        /// </summary>
        public static void HandleTextInput(InputHandler input, float elapsedSeconds, GUIComponentTextBox textBox, ref int caretPosition)
        {
            string text = textBox.RawText ?? string.Empty;
            int caret = Math.Max(0, Math.Min(caretPosition, text.Length));
            KeyModifier modifier = GetKeyModifier(input) & KeyModifier.Shift;

            if (input.WasKeyPressed(Keys.Left)) caret = Math.Max(0, caret - 1);
            if (input.WasKeyPressed(Keys.Right)) caret = Math.Min(text.Length, caret + 1);
            if (input.WasKeyPressed(Keys.Home)) caret = 0;
            if (input.WasKeyPressed(Keys.End)) caret = text.Length;
            if (input.WasKeyPressed(Keys.Back) && caret > 0)
            {
                text = text.Remove(caret - 1, 1);
                caret--;
            }
            if (input.WasKeyPressed(Keys.Delete) && caret < text.Length)
            {
                text = text.Remove(caret, 1);
            }
            foreach (Keys key in s_allKeys)
            {
                char ch = '\0';
                if (input.WasKeyPressed(key) && ConsoleKeyMap.GetCharacter(key, modifier, ref ch))
                {
                    text = text.Insert(caret, ch.ToString());
                    caret++;
                }
            }

            if (text != (textBox.RawText ?? string.Empty))
            {
                textBox.SetText(text);
            }
            caretPosition = caret;
        }

        private static readonly Keys[] s_allKeys = (Keys[])Enum.GetValues(typeof(Keys));

        #endregion

        #region Logging

        /// <summary>
        /// Starts logging to logFile, replacing its old contents.
        /// </summary>
        public static void initLog(string logFile)
        {
            Log.Init(logFile, FileMode.Create, true);
        }

        public static void logMessage(string message)
        {
            Log.Info(message);
        }

        public static void logMessage(string format, params object[] args)
        {
            Log.Info(format, args);
        }

        /// <summary>
        /// Logs even when ConfigOptions.Logging is off.
        /// </summary>
        public static void logMessageUnconditional(string format, params object[] args)
        {
            Trace.WriteLine(FENRELIX.Assert.Format(format, args));
        }

        public static void logError(string message)
        {
            Log.Error(message);
        }

        public static void logError(string format, params object[] args)
        {
            Log.Error(format, args);
        }

        /// <summary>
        /// The shared trace auto-flush setting, as System.Diagnostics.Debug.AutoFlush.
        /// </summary>
        public static bool AutoFlush
        {
            get { return Trace.AutoFlush; }
            set { Trace.AutoFlush = value; }
        }

        /// <summary>
        /// Like System.Diagnostics.Debug.Assert, compiled only into DEBUG builds, but reported
        /// through AssertHandler.
        /// </summary>
        [Conditional("DEBUG"), DebuggerHidden]
        public static void Assert(bool condition)
        {
            if (!condition)
            {
                AssertHandler.Report("Assertion failed", null);
            }
        }

        [Conditional("DEBUG"), DebuggerHidden]
        public static void Assert(bool condition, string message)
        {
            if (!condition)
            {
                AssertHandler.Report(message, null);
            }
        }

        #endregion

        #region Checks

        public static bool IsValid(float value)
        {
            return !float.IsNaN(value) && !float.IsInfinity(value);
        }

        public static bool IsValid(Vector2 value)
        {
            return IsValid(value.X) && IsValid(value.Y);
        }

        #endregion

        #region Fading circles

        private struct FadingCircle
        {
            public Vector2 Location;
            public Color Color;
            public string Text;
            public float Thickness;
            public float Radius;
            public double Start;
            public float Duration;
        }

        private static readonly List<FadingCircle> s_fadingCircles = new List<FadingCircle>();
        private static readonly Stopwatch s_clock = Stopwatch.StartNew();
        private const int CircleSegments = 24;

        /// <summary>
        /// Marks a world location with a ring of the given radius, its width thickness times the
        /// radius, that fades out over duration seconds, with optional text beside it. The rings
        /// are drawn by DrawFadingCircles.
        /// </summary>
        public static void DrawFadingCircle(Vector2 location, Color color, string text, float thickness = 0.25f, float duration = 2f, float radius = 16f)
        {
            lock (s_fadingCircles)
            {
                s_fadingCircles.Add(new FadingCircle
                {
                    Location = location, Color = color, Text = text, Thickness = thickness,
                    Radius = radius, Start = s_clock.Elapsed.TotalSeconds, Duration = Math.Max(duration, 0.01f),
                });
            }
        }

        /// <summary>
        /// Draws the live fading circles in world space and drops the ones that have faded.
        /// </summary>
        public static void DrawFadingCircles()
        {
            double now = s_clock.Elapsed.TotalSeconds;
            lock (s_fadingCircles)
            {
                s_fadingCircles.RemoveAll(c => now - c.Start >= c.Duration);
                foreach (FadingCircle circle in s_fadingCircles)
                {
                    float fade = 1f - (float)((now - circle.Start) / circle.Duration);
                    Color color = Functions.setOpacity(circle.Color, circle.Color.A / 255f * fade);
                    float width = Math.Max(1f, circle.Radius * circle.Thickness);
                    Vector2 previous = circle.Location + new Vector2(circle.Radius, 0f);
                    for (int i = 1; i <= CircleSegments; i++)
                    {
                        Vector2 next = Functions.shift(circle.Location, Constants.TWO_PI_F * i / CircleSegments, circle.Radius);
                        DrawManager.DrawLine(previous, next, width, color, false);
                        previous = next;
                    }
                    if (!string.IsNullOrEmpty(circle.Text))
                    {
                        DebugGui.DrawString(circle.Text, Functions.worldToScreenLocation(circle.Location), color);
                    }
                }
            }
        }

        /// <summary>
        /// Called when the world resets: clears the debug circles and, unless the time scale was
        /// set by hand, puts it back to 1.
        /// </summary>
        public static void onWorldReset()
        {
            lock (s_fadingCircles)
            {
                s_fadingCircles.Clear();
            }
            if (s_autoResetTimeScale && App.Instance != null)
            {
                App.Instance.TimeScale = 1f;
            }
        }

        #endregion

        /// <summary>
        /// Watches the content folder; any change sets s_doHotLoad so the editor reloads.
        /// </summary>
        public static void SetupContentWatcher()
        {
            if (s_contentWatcher != null || !Directory.Exists(GameDataManager.ContentDirectory))
            {
                return;
            }
            s_contentWatcher = new FileSystemWatcher(GameDataManager.ContentDirectory)
            {
                IncludeSubdirectories = true,
                NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.FileName | NotifyFilters.Size,
            };
            FileSystemEventHandler changed = (sender, e) => s_doHotLoad = true;
            s_contentWatcher.Changed += changed;
            s_contentWatcher.Created += changed;
            s_contentWatcher.Deleted += changed;
            s_contentWatcher.Renamed += (sender, e) => s_doHotLoad = true;
            s_contentWatcher.EnableRaisingEvents = true;
        }
    }
}
