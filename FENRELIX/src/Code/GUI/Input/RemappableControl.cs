/*
 * Holds one remappable input binding: any number of keyboard keys that each trigger it, one mouse
 * button and an optional gamepad button, plus a snapshot of default values. Most constructors set
 * the current mapping and then call SetDefaults to copy it into the Default fields, and
 * RestoreDefaults copies those back later. The remapping methods record the current ScreenManager
 * frame in LastMappingTime. Display names and prompt textures prefer mouse and keyboard when
 * ConfigOptions.UseMouse is set and fall back to the gamepad otherwise. Save writes the mapping in
 * a fixed order, and Load reads it back in the same order, rejecting any other version.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Input;

namespace FENRELIX.Code.GUI.Input
{
    public class RemappableControl
    {
        /// <summary>
        /// Written first by Save and checked first by Load, which returns null on a mismatch.
        /// Changing the saved fields or their order needs a new value here.
        /// </summary>
        private const int Version = 1;
        /// <summary>
        /// Shown in place of a name when the relevant device has no mapping.
        /// </summary>
        public const string NoMappingName = "--";
        public const float ControlScale = 0.5538462f;

        /// <summary>
        /// Alternative keys: any of them triggers the control. Names and textures use only the
        /// first one.
        /// </summary>
        public List<Keys> OrKeys;
        public Buttons GamepadButton;
        public Controls.MouseButtons MouseButton;
        /// <summary>
        /// The gamepad mapping counts only while this is true. GamepadButton keeps its value even
        /// when it is false.
        /// </summary>
        public bool UseGamepadButton;

        public List<Keys> DefaultOrKeys;
        public Buttons DefaultGamepadButton;
        public Controls.MouseButtons DefaultMouseButton;
        public bool DefaultUseGamepadButton;

        public bool Enabled { get; set; }
        public string ControlName { get; set; }
        public string MouseControlName { get; set; }
        public string TextSymbol { get; set; }
        public bool RequiresShift { get; set; }
        public bool AllowMouseDoubleMapping { get; set; }
        public bool AllowGamepadDoubleMapping { get; set; }
        public int LastMappingTime { get; set; }
        public int Index { get; set; }

        public RemappableControl(string name)
        {
            Enabled = true;
            ControlName = name;
            OrKeys = new List<Keys>();
            // The string and parameterless constructors do not call SetDefaults. DefaultOrKeys
            // stays null until SetDefaults or SetMouseAndKeyDefaults runs, and RestoreDefaults
            // reads it.
            GamepadButton = Buttons.Back;
            MouseButton = Controls.MouseButtons.None;
            UseGamepadButton = false;
        }

        public RemappableControl()
        {
            Enabled = true;
            OrKeys = new List<Keys>();
            GamepadButton = Buttons.Back;
            MouseButton = Controls.MouseButtons.None;
            UseGamepadButton = false;
        }

        /// <summary>
        /// OrKeys is not assigned here; SetDefaults creates it as an empty list before taking the
        /// snapshot.
        /// </summary>
        public RemappableControl(string name, Buttons gamepadButton)
        {
            Enabled = true;
            ControlName = name;
            GamepadButton = gamepadButton;
            UseGamepadButton = true;
            SetDefaults();
        }

        /// <summary>
        /// UseGamepadButton stays false, so this control starts with no gamepad mapping.
        /// </summary>
        public RemappableControl(string name, Controls.MouseButtons mouseButton)
        {
            Enabled = true;
            ControlName = name;
            MouseButton = mouseButton;
            SetDefaults();
        }

        public RemappableControl(string name, Controls.MouseButtons mouseButton, Buttons gamepadButton)
        {
            Enabled = true;
            ControlName = name;
            MouseButton = mouseButton;
            GamepadButton = gamepadButton;
            UseGamepadButton = true;
            SetDefaults();
        }

        public RemappableControl(string name, Keys key, Buttons gamepadButton, Controls.MouseButtons mouseButton)
        {
            Enabled = true;
            ControlName = name;
            OrKeys = new List<Keys>();
            // Keys.None means no key, leaving the list empty.
            if (key != Keys.None)
                OrKeys.Add(key);
            GamepadButton = gamepadButton;
            UseGamepadButton = true;
            MouseButton = mouseButton;
            SetDefaults();
        }

        public string GetDisplayName()
        {
            // The mouse-specific name is used only while mouse input is on and such a name has
            // been set.
            if (ConfigOptions.UseMouse && !string.IsNullOrEmpty(MouseControlName))
                return GameDataManager.GetDisplayName(MouseControlName);

            return GameDataManager.GetDisplayName(ControlName);
        }

        public bool HasMouseButton()
        {
            return MouseButton != Controls.MouseButtons.None;
        }

        /// <summary>
        /// True when the first key's display name is longer than two characters. With no keys
        /// GetKeyString returns an empty string, so the result is false.
        /// </summary>
        public bool HasLongButtonName()
        {
            return GetKeyString().Length > 2;
        }

        public string GetMouseOrKeyButtonName()
        {
            // The loop returns on its first element, so only the first key is named, and keys take
            // precedence over the mouse button.
            foreach (Keys key in OrKeys)
                return GameDataManager.GetDisplayName(key.ToString());

            if (HasMouseButton())
                return GameDataManager.GetDisplayName(Controls.GetMouseButtonString(MouseButton));

            return NoMappingName;
        }

        public string GetMouseButtonName()
        {
            if (HasMouseButton())
                return GameDataManager.GetDisplayName(Controls.GetMouseButtonString(MouseButton));

            return NoMappingName;
        }

        public string GetGamepadButtonName()
        {
            if (UseGamepadButton)
                return GameDataManager.GetDisplayName(GamepadButton.ToString());

            return NoMappingName;
        }

        /// <summary>
        /// Compares only the gamepad mapping; keys and mouse button are ignored.
        /// </summary>
        public bool HasDefaultButton()
        {
            return DefaultGamepadButton == GamepadButton && DefaultUseGamepadButton == UseGamepadButton;
        }

        public bool IsMouseAndKeyboardUnmapped()
        {
            return OrKeys.Count == 0 && !HasMouseButton();
        }

        /// <summary>
        /// True only when a gamepad default existed and the current mapping has been cleared. A
        /// control with no default gamepad button never counts as unmapped.
        /// </summary>
        public bool IsGamepadUnmapped()
        {
            return !UseGamepadButton && DefaultUseGamepadButton;
        }

        /// <summary>
        /// Snapshots the whole current mapping. Keys are copied into a separate list, so later key
        /// edits do not change the defaults.
        /// </summary>
        public void SetDefaults()
        {
            if (OrKeys == null)
                OrKeys = new List<Keys>();
            if (DefaultOrKeys == null)
                DefaultOrKeys = new List<Keys>();

            DefaultOrKeys.Clear();
            DefaultOrKeys.AddRange(OrKeys);
            DefaultMouseButton = MouseButton;
            DefaultGamepadButton = GamepadButton;
            DefaultUseGamepadButton = UseGamepadButton;
        }

        /// <summary>
        /// Like SetDefaults but leaves the gamepad defaults as they were.
        /// </summary>
        public void SetMouseAndKeyDefaults()
        {
            if (OrKeys == null)
                OrKeys = new List<Keys>();
            if (DefaultOrKeys == null)
                DefaultOrKeys = new List<Keys>();

            DefaultOrKeys.Clear();
            DefaultOrKeys.AddRange(OrKeys);
            DefaultMouseButton = MouseButton;
        }

        public void RestoreDefaults()
        {
            OrKeys.Clear();
            OrKeys.AddRange(DefaultOrKeys);
            MouseButton = DefaultMouseButton;
            GamepadButton = DefaultGamepadButton;
            UseGamepadButton = DefaultUseGamepadButton;
        }

        /// <summary>
        /// There is no duplicate check, so the same key can be added twice.
        /// </summary>
        public void AddKey(Keys key)
        {
            OrKeys.Add(key);
            LastMappingTime = ScreenManager.Frame;
        }

        public void UseMouseButton(Controls.MouseButtons mouseButton)
        {
            MouseButton = mouseButton;
            LastMappingTime = ScreenManager.Frame;
        }

        public void useGamepadButton(Buttons gamepadButton)
        {
            GamepadButton = gamepadButton;
            UseGamepadButton = true;
            LastMappingTime = ScreenManager.Frame;
        }

        /// <summary>
        /// Gamepad clearing only drops the flag and keeps the old GamepadButton value.
        /// </summary>
        public void Clear()
        {
            OrKeys.Clear();
            MouseButton = Controls.MouseButtons.None;
            UseGamepadButton = false;
        }

        public void ClearGamepad()
        {
            UseGamepadButton = false;
        }

        public void ClearMouseAndKeyboard()
        {
            OrKeys.Clear();
            MouseButton = Controls.MouseButtons.None;
        }

        public string GetKeyString()
        {
            foreach (Keys key in OrKeys)
                return GameDataManager.GetDisplayName(key.ToString());

            return string.Empty;
        }

        /// <summary>
        /// Gamepad buttons match only when both controls use one. Mouse buttons match only when
        /// both have one. Any shared key also counts. checkMouse covers keys as well, so {W, Up}
        /// against {Up} is a duplicate unless checkMouse is false.
        /// </summary>
        public bool HasDuplicateMapping(RemappableControl other, bool checkMouse = true, bool checkGamepad = true)
        {
            if (checkGamepad)
            {
                if (UseGamepadButton && other.UseGamepadButton && GamepadButton == other.GamepadButton)
                    return true;
            }

            if (checkMouse)
            {
                if (HasMouseButton() && other.HasMouseButton() && MouseButton == other.MouseButton)
                    return true;

                foreach (Keys key in OrKeys)
                {
                    if (other.OrKeys.Contains(key))
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// spacingX is always 0, and scale stays ControlScale whenever an image path is returned.
        /// In mouse mode a listed mouse button wins, then the first key, with unlisted keys getting
        /// the blank key image. Otherwise, or with nothing found, the gamepad is used. No usable
        /// gamepad button gives an empty path with scale 1.
        /// </summary>
        public string GetTexturePath(out float scale, out float spacingX)
        {
            spacingX = 0f;
            scale = ControlScale;

            if (ConfigOptions.UseMouse)
            {
                if (HasMouseButton())
                {
                    // A mouse button not listed here falls through to the key check below.
                    switch (MouseButton)
                    {
                        case Controls.MouseButtons.Left:
                            return "GUI\\LeftMouse";
                        case Controls.MouseButtons.Right:
                            return "GUI\\RightMouse";
                        case Controls.MouseButtons.Middle:
                            return "GUI\\MiddleMouse";
                        case Controls.MouseButtons.XButton1:
                            return "GUI\\MB4";
                        case Controls.MouseButtons.XButton2:
                            return "GUI\\MB5";
                        case Controls.MouseButtons.WheelUp:
                            return "GUI\\MiddleMouse_Up";
                        case Controls.MouseButtons.WheelDown:
                            return "GUI\\MiddleMouse_Down";
                    }
                }

                if (OrKeys.Count > 0)
                {
                    switch (OrKeys[0])
                    {
                        case Keys.Back:
                            return "GUI\\Key_Backspace";
                        case Keys.Tab:
                            return "GUI\\Key_Tab";
                        case Keys.Enter:
                            return "GUI\\Key_Enter";
                        case Keys.LeftAlt:
                        case Keys.RightAlt:
                            return "GUI\\Key_Alt";
                        case Keys.LeftControl:
                        case Keys.RightControl:
                            return "GUI\\Key_Ctrl";
                        case Keys.LeftShift:
                        case Keys.RightShift:
                            return "GUI\\Key_Shift";
                        case Keys.PageUp:
                            return "GUI\\Key_PgUp";
                        case Keys.PageDown:
                            return "GUI\\Key_PgDn";
                        case Keys.Up:
                            return "GUI\\Key_Up";
                        case Keys.Down:
                            return "GUI\\Key_Down";
                        case Keys.Left:
                            return "GUI\\Key_Left";
                        case Keys.Right:
                            return "GUI\\Key_Right";
                        case Keys.Delete:
                            return "GUI\\Key_Del";
                        case Keys.Home:
                            return "GUI\\Key_Home";
                        case Keys.End:
                            return "GUI\\Key_End";
                        case Keys.Space:
                            return "GUI\\Key_Space";
                        default:
                            return "GUI\\BlankKey";
                    }
                }
            }

            if (!UseGamepadButton)
            {
                scale = 1f;
                return string.Empty;
            }

            // Only the listed buttons get a platform graphic; any other button yields no texture.
            switch (GamepadButton)
            {
                case Buttons.A:
                case Buttons.B:
                case Buttons.X:
                case Buttons.Y:
                case Buttons.LeftTrigger:
                case Buttons.RightTrigger:
                case Buttons.LeftShoulder:
                case Buttons.RightShoulder:
                case Buttons.Back:
                case Buttons.Start:
                case Buttons.LeftStick:
                case Buttons.LeftThumbstickDown:
                case Buttons.RightStick:
                case Buttons.RightThumbstickDown:
                case Buttons.DPadDown:
                case Buttons.DPadUp:
                case Buttons.DPadLeft:
                case Buttons.DPadRight:
                    return Controls.GetPlatformGraphic(GamepadButton);
                default:
                    scale = 1f;
                    return string.Empty;
            }
        }

        /// <summary>
        /// Load reads values by position, so this write order is the on-disk format. Default
        /// fields, Enabled and the display names are not saved.
        /// </summary>
        public void Save(ISaveData saveData)
        {
            saveData.saveInt("Version", Version);
            saveData.saveString("ControlName", ControlName);
            saveData.saveEnumList("OrKeys", OrKeys.Cast<object>().ToList());
            saveData.saveEnum("GamepadButton", GamepadButton);
            saveData.saveEnum("MouseButton", MouseButton);
            saveData.saveBool("UseGamepadButton", UseGamepadButton);
            saveData.saveBool("RequireShift", RequiresShift);
        }

        /// <summary>
        /// Copies the mapping and RequiresShift only. ControlName, the defaults and LastMappingTime
        /// keep their own values.
        /// </summary>
        public void Copy(RemappableControl other)
        {
            OrKeys.Clear();
            OrKeys.AddRange(other.OrKeys);
            GamepadButton = other.GamepadButton;
            MouseButton = other.MouseButton;
            UseGamepadButton = other.UseGamepadButton;
            RequiresShift = other.RequiresShift;
        }

        public static RemappableControl Load(ILoadData loadData)
        {
            int version = loadData.loadInt();
            if (version != Version)
                return null;

            // Object initializers run in textual order, so these reads follow Save's write order.
            // The Default fields stay unset until SetDefaults is called.
            return new RemappableControl
            {
                ControlName = loadData.loadString(),
                OrKeys = loadData.loadEnumList(typeof(Keys)).Cast<Keys>().ToList(),
                GamepadButton = (Buttons)loadData.loadEnum(typeof(Buttons)),
                MouseButton = (Controls.MouseButtons)loadData.loadEnum(typeof(Controls.MouseButtons)),
                UseGamepadButton = loadData.loadBool(),
                RequiresShift = loadData.loadBool()
            };
        }
    }
}
