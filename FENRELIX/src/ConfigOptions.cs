using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using FENRELIX.Code.Network;
using FENRELIX.Code.Platform;

namespace FENRELIX
{
    /// <summary>
    /// Settings read all over the game and tools, each a public static property with its default.
    /// SetConfigOptions reads them from config files of "Name = value" lines; the command line
    /// (ParseCommandLineOptions) then overrides them, and the debug console can change any of them
    /// while running.
    /// </summary>
    public static class ConfigOptions
    {
        /// <summary>Folder holding Default.cfg and the per-machine config files.</summary>
        public static readonly string ConfigDirectory = Path.Combine("Content", "Config");
        private const string DefaultConfigFile = "Default.cfg";
        private const string ConfigExtension = ".cfg";

        // Names set from a config file or the command line, so automatic settings leave them be.
        private static readonly HashSet<string> s_explicit = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Names the player's profile set (SetProfileOption); the config files leave them be.</summary>
        internal static readonly HashSet<string> ProfileOptionNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        #region Start-up and files

        /// <summary>Config file name without extension; the host name unless --config says otherwise.</summary>
        public static string ConfigFileName { get; set; }
        public static string MachineName { get; set; } = Environment.MachineName;
        public static ConfigOptionsSet OptionSet { get; set; }
        /// <summary>Command-line arguments that are not options; "Name=value" ones set options.</summary>
        public static List<string> OptionArgs { get; set; }
        /// <summary>Log file the game writes; null (an empty value in a config file) for none.</summary>
        public static string DebugLog { get; set; } = "DebugLog.txt";
        public static bool Logging { get; set; } = true;
        public static bool OutputWindowLogging { get; set; }
        public static string UserName { get; set; } = Environment.UserName;
        public static string DevSavePath { get; set; }
        public static bool DevSaveCustomName { get; set; }
        public static bool KeepAllSaves { get; set; }
        public static bool ResetProgress { get; set; }
        public static bool ResetRoomData { get; set; }
        public static bool LoadSavedControls { get; set; } = true;
        public static string Language { get; set; }
        public static bool TrialMode { get; set; }
        public static bool KioskMode { get; set; }
        public static string DirectLoad { get; set; }
        public static string DirectLoadSave { get; set; }
        public static int LoadingSkipRenderFrames { get; set; }

        #endregion

        #region Window and graphics

        public static bool FullScreen { get; set; } = true;
        public static bool NoBorder { get; set; }
        public static bool NoFixedStep { get; set; }
        /// <summary>Window size; 0 or the display size or more means the whole display.</summary>
        public static int X { get; set; } = 1280;
        public static int Y { get; set; } = 720;
        /// <summary>Window position; a value off the display centres the window.</summary>
        public static int WindowX { get; set; } = -1;
        public static int WindowY { get; set; } = -1;
        public static int DisplayIndex { get; set; }
        public static bool AttemptHighDPI { get; set; }
        public static bool Vsync { get; set; } = true;
        /// <summary>Frames per buffer swap; follows Vsync unless set explicitly.</summary>
        public static int SwapInterval { get; set; } = 1;
        public static bool LockInputToWindow { get; set; } = true;
        public static bool RequireFocusToUpdate { get; set; } = true;
        public static bool PerformanceMode { get; set; }
        public static bool DrawBloom { get; set; } = true;
        public static bool UseOcclusion { get; set; } = true;
        public static bool UseBc3Assets { get; set; }
        public static bool UseLowResAssets { get; set; }
        public static bool ShowUIAnimations { get; set; } = true;
        public static bool ParseTextMarkup { get; set; } = true;
        public static string RallyPointAnimation { get; set; }
        /// <summary>Bytes kept for streaming movies.</summary>
        public static int BinkStreamCacheSize { get; set; } = 16 * 1024 * 1024;

        #endregion

        #region Audio

        public static float MasterVolume { get; set; } = 1f;
        public static float MusicVolume { get; set; } = 1f;
        public static bool PlatformAudioAlloc { get; set; } = true;
        public static bool ProfileAudio { get; set; }

        #endregion

        #region Input

        public static bool UseMouse { get; set; } = true;
        public static bool KeyboardMenuControl { get; set; }
        public static bool GamepadCursorControl { get; set; }
        public static float GamepadCursorRadius { get; set; } = 100f;
        /// <summary>1-based pad slot of the first player.</summary>
        public static int GamepadSlot { get; set; } = 1;
        public static bool PS4Gamepad { get; set; }
        public static int SteamGamepadCount { get; set; }
        public static float DeadZone { get; set; } = 0.25f;
        public static bool Rumble { get; set; } = true;
        public static float PS4GamepadRumbleMultiplier { get; set; } = 1f;
        public static float NonPS4GamepadRumbleMultiplier { get; set; } = 1f;
        public static bool AllowControlHotSwap { get; set; } = true;
        public static bool DirectControl { get; set; }
        public static bool IsometricMovement { get; set; }
        public static bool FireOnSelect { get; set; }
        public static bool AutoLock { get; set; }
        public static bool MousePassing { get; set; } = true;
        public static bool AllowUnitInput { get; set; } = true;
        public static bool AllowPause { get; set; } = true;
        public static bool AllowScreenshots { get; set; }
        public static bool AllowLockedMenuEscape { get; set; }
        public static float TooltipsOnPlayerRadius { get; set; }
        public static float DialogueConfirmRepeatDelay { get; set; } = 0.5f;
        public static bool UseDialogueConfirmRepeatDelay { get; set; } = true;

        #endregion

        #region Gameplay

        public static bool AllowDeckUnloads { get; set; } = true;
        public static bool LoadoutWarnings { get; set; } = true;
        public static bool PlayerOneAI { get; set; }
        public static bool PlayerTwoAI { get; set; }
        /// <summary>Health fraction at which the low-health shroud starts.</summary>
        public static float ShroudHealthThreshold { get; set; } = 0.3f;
        public static int SelectedChapterIndex { get; set; }
        public static int SelectedEntryIndex { get; set; } = 1;

        #endregion

        #region Network, analytics and bug reports

        public static bool EnableNetwork { get; set; }
        public static int ListenPort { get; set; } = 27015;
        /// <summary>Address to listen on; when not an IP address the first IPv4 address is used.</summary>
        public static string LocalAddress { get; set; }
        public static string ServerAddress { get; set; }
        public static IPlatformNetworkAddress Server { get; set; }
        public static bool UseAnalytics { get; set; }
        public static bool DisableAnalyticsInDebug { get; set; } = true;
        public static string BasecampProject { get; set; } = "Game";
        public static bool AuthBasecampOnStartup { get; set; }
        public static string DefaultTodoList { get; set; } = "Bugs";
        public static string DefaultAssignee { get; set; }
        /// <summary>Most bytes of a log file attached to a bug report; 0 for all of it.</summary>
        public static int BasecampMaxLogSize { get; set; } = 1024 * 1024;

        #endregion

        #region Debugging

        public static bool DebugKeysEnabled { get; set; }
        public static bool UnsafeDebugKeysEnabled { get; set; }
        /// <summary>Lets the mouse wheel and middle button zoom the camera (a debug key binding).</summary>
        public static bool DebugCameraZoom { get; set; }
        public static DebugOverlay.Category DebugDisplay { get; set; } = DebugOverlay.Category.None;
        public static bool DebugOverlayFilterEdit { get; set; }
        public static bool DebugMessages { get; set; }
        public static bool DebugDraw { get; set; }
        public static bool DebugDrawAllCursors { get; set; }
        public static bool DrawExtents { get; set; }
        public static bool DrawInteract { get; set; }
        public static bool DrawPlayerPathfinding { get; set; }
        public static bool PerfDashWarnings { get; set; }
        public static bool TextDebugShowIds { get; set; }
        public static bool ZTesting { get; set; }
        public static bool LogRandomDebug { get; set; }
        public static int ProfileZoneUsecThreshold { get; set; } = 100;
        public static bool FastForward { get; set; }
        public static bool GodMode { get; set; }
        public static float DamageMultiplier { get; set; } = 1f;
        public static float DamageTakenMultiplier { get; set; } = 1f;
        public static float SpeedMultiplier { get; set; } = 1f;
        public static bool SkipCollisionCheck { get; set; }
        public static bool ForceFlipMapThings { get; set; }
        public static bool LuaBreakpointEdit { get; set; }
        public static string LuaWatchList { get; set; } = "LuaWatchList.txt";
        public static string LuaIgnoreList { get; set; } = "LuaIgnoreList.txt";

        #endregion

        #region Live editor

        public static bool EditingMode { get; set; }
        public static bool AttachmentMode { get; set; }
        public static bool SelectionRelativeEditing { get; set; }
        public static bool ValueRelativeEditing { get; set; }
        public static bool EditorSelectionAsHighlight { get; set; }
        public static bool EditorPreviewNameAndId { get; set; } = true;
        public static bool DebugDrawLiveEditorQuadTree { get; set; }
        public static float EditorOutlineThickness { get; set; } = 2f;
        public static float EditorOutlineThreshold { get; set; } = 0.5f;
        public static int EditorGridSize { get; set; } = 64;
        /// <summary>Draw group the editor grid is drawn before; null for no grid.</summary>
        public static string EditorDrawGridBeforeGroup { get; set; }
        public static string TerrainFxGroup { get; set; } = "TerrainFx";
        /// <summary>Degrees a rotation snaps to; 0 for free rotation.</summary>
        public static float EditorAngleSnapping { get; set; } = 15f;
        public static float EditorCameraScrollSpeed { get; set; } = 1f;
        /// <summary>Seconds between editor autosaves.</summary>
        public static float EditorAutoSaveInterval { get; set; } = 300f;
        public static int EditorAutoSaveBackups { get; set; } = 5;
        public static bool EnableEditorTimeLapse { get; set; }
        public static float EditorTimeLapseInterval { get; set; } = 60f;

        #endregion

        /// <summary>
        /// Reads Content/Config/Default.cfg and then the file for configFileName (the host name
        /// by default): Content/Config/&lt;name&gt;.cfg, or the path itself when it names an
        /// existing file. Later values win. A missing file is skipped.
        /// </summary>
        public static void SetConfigOptions(string configFileName)
        {
            ConfigFileName = configFileName;
            ReadConfigFile(Path.Combine(ConfigDirectory, DefaultConfigFile));
            if (!string.IsNullOrEmpty(configFileName))
            {
                string path = File.Exists(configFileName) ? configFileName : Path.Combine(ConfigDirectory, configFileName + ConfigExtension);
                ReadConfigFile(path);
            }
            if (!string.IsNullOrEmpty(Language))
            {
                Localization.SetLang(Language);
            }
        }

        /// <summary>
        /// Applies the command line again over the config files: every option given to the option
        /// set, then each leftover "Name=value" argument.
        /// </summary>
        public static void ParseCommandLineOptions()
        {
            if (OptionSet != null)
            {
                OptionSet.Reparse();
            }
            if (OptionArgs == null)
            {
                return;
            }
            foreach (string argument in OptionArgs)
            {
                int equals = argument.IndexOf('=');
                if (equals <= 0)
                {
                    Log.Error("Ignoring command line argument {0}", argument);
                    continue;
                }
                TrySetOption(argument.Substring(0, equals).TrimStart('-', '/').Trim(), argument.Substring(equals + 1), "command line");
            }
        }

        /// <summary>
        /// Fills in what depends on the machine and was not set explicitly: performance mode on
        /// single-core machines and the swap interval from Vsync.
        /// </summary>
        public static void AutoDetectSystemSettings()
        {
            if (!s_explicit.Contains(nameof(PerformanceMode)))
            {
                PerformanceMode = Environment.ProcessorCount < 2;
            }
            if (!s_explicit.Contains(nameof(SwapInterval)))
            {
                SwapInterval = Vsync ? 1 : 0;
            }
        }

        /// <summary>
        /// Sets option name (any case) from value, converted to its type, and marks it as set
        /// explicitly. Throws when there is no such option or the value does not convert.
        /// </summary>
        internal static void SetOption(string name, object value)
        {
            PropertyInfo property = typeof(ConfigOptions).GetProperty(name, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (property == null || !property.CanWrite)
            {
                throw new ArgumentException("Unknown config option " + name, "name");
            }
            if (value is string text)
            {
                // An empty value clears a string option; other types get the trimmed text.
                value = text.Length == 0 && property.PropertyType == typeof(string) ? null
                    : property.PropertyType == typeof(string) ? text : text.Trim();
            }
            property.SetValue(null, ReflectionHelper.ConvertValue(value, property.PropertyType), null);
            s_explicit.Add(property.Name);
        }

        /// <summary>
        /// Sets an option from the player's profile, which is read before the config files: they
        /// leave it be, and the command line still overrides it.
        /// </summary>
        internal static void SetProfileOption(string name, string value)
        {
            TrySetOption(name, value, "profile");
            ProfileOptionNames.Add(name);
        }

        private static void TrySetOption(string name, string value, string source)
        {
            try
            {
                SetOption(name, value);
            }
            catch (Exception e)
            {
                Log.Error("{0}: cannot set {1} to '{2}': {3}", source, name, value, e.InnerException?.Message ?? e.Message);
            }
        }

        /// <summary>
        /// One "Name = value" per line; blank lines and lines starting with # or // are skipped.
        /// A value in double quotes keeps its spaces; an empty value clears a string option.
        /// </summary>
        private static void ReadConfigFile(string path)
        {
            if (!File.Exists(path))
            {
                return;
            }
            Log.Info("Reading config {0}", path);
            int lineNumber = 0;
            foreach (string rawLine in File.ReadAllLines(path))
            {
                lineNumber++;
                string line = rawLine.Trim();
                if (line.Length == 0 || line.StartsWith("#") || line.StartsWith("//"))
                {
                    continue;
                }
                int equals = line.IndexOf('=');
                if (equals <= 0)
                {
                    Log.Error("{0}({1}): expected Name = value", path, lineNumber);
                    continue;
                }
                string value = line.Substring(equals + 1).Trim();
                if (value.Length >= 2 && value[0] == '"' && value[value.Length - 1] == '"')
                {
                    value = value.Substring(1, value.Length - 2);
                }
                string name = line.Substring(0, equals).Trim();
                if (!ProfileOptionNames.Contains(name))
                    TrySetOption(name, value, string.Format("{0}({1})", path, lineNumber));
            }
        }
    }
}
