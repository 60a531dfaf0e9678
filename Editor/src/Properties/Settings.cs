/*
 * Typed, per-user editor settings live in one process-wide instance reached through Default, and
 * each property is a thin wrapper over the string-keyed indexer of ApplicationSettingsBase. Reads
 * cast the stored object back to the declared type, and writes replace it in memory until the base
 * class persists the whole set. Text settings start empty, while the int and bool ones have their
 * defaults converted from the attribute strings. Properties marked Browsable(false) stay hidden in
 * a property grid, and those carrying a Description show there with that text as help.
 */
namespace Editor.Properties
{
    /// <summary>
    /// The editor's user settings (window places, open windows and files, view options), kept
    /// per user by the application settings provider and written by Save.
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        /// <summary>
        /// Created once, when the type is first used. Synchronized returns a wrapper whose value
        /// access is synchronized, so windows running on different threads can read and write
        /// settings through the one instance.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        /// <summary>
        /// Every caller gets the same object, so a value set from one window is seen by all the
        /// others and is saved with them in one go.
        /// </summary>
        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        /// <summary>
        /// UserScopedSetting stores the value per user rather than per application, so one user's
        /// saved layout does not change another user's.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public string WindowGeometry
        {
            // The key text must match the setting name exactly. An unknown key makes the indexer
            // throw at run time instead of failing to compile. Until a value has been saved, the
            // read returns the empty default from the attribute.
            get { return ((string)(this["WindowGeometry"])); }
            // Only the in-memory value changes here, and the base class raises its changing and
            // changed events around the assignment. Nothing is written to disk until the whole set
            // is saved.
            set { this["WindowGeometry"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public string AssetSwatchWindowGeometry
        {
            get { return ((string)(this["AssetSwatchWindowGeometry"])); }
            set { this["AssetSwatchWindowGeometry"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public string MapAreaWindowGeometry
        {
            get { return ((string)(this["MapAreaWindowGeometry"])); }
            set { this["MapAreaWindowGeometry"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public string MapPropertiesWindowGeometry
        {
            get { return ((string)(this["MapPropertiesWindowGeometry"])); }
            set { this["MapPropertiesWindowGeometry"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public string PhysicalWindowGeometry
        {
            get { return ((string)(this["PhysicalWindowGeometry"])); }
            set { this["PhysicalWindowGeometry"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public string RenderControlsGeometry
        {
            get { return ((string)(this["RenderControlsGeometry"])); }
            set { this["RenderControlsGeometry"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public string ScriptWindowGeometry
        {
            get { return ((string)(this["ScriptWindowGeometry"])); }
            set { this["ScriptWindowGeometry"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public string SoundBrowserGeometry
        {
            get { return ((string)(this["SoundBrowserGeometry"])); }
            set { this["SoundBrowserGeometry"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public string TerrainWindowGeometry
        {
            get { return ((string)(this["TerrainWindowGeometry"])); }
            set { this["TerrainWindowGeometry"] = value; }
        }

        /// <summary>
        /// Several windows share one string. This class does no splitting or parsing, so the layout
        /// of the text is set entirely by the code that writes and reads it.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public string OpenWindows
        {
            get { return ((string)(this["OpenWindows"])); }
            set { this["OpenWindows"] = value; }
        }

        /// <summary>
        /// Like OpenWindows, this is one string whose inner layout this class neither checks nor
        /// parses.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public string OpenScriptFiles
        {
            get { return ((string)(this["OpenScriptFiles"])); }
            set { this["OpenScriptFiles"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public string LastOpenedMap
        {
            get { return ((string)(this["LastOpenedMap"])); }
            set { this["LastOpenedMap"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public string RenderSettings
        {
            get { return ((string)(this["RenderSettings"])); }
            set { this["RenderSettings"] = value; }
        }

        /// <summary>
        /// With no stored value, the settings provider converts the attribute text "235" into the
        /// int 235.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("235")]
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public int GroupSplitterLocation
        {
            // The (int) cast unboxes the stored object, so it must really be an int; any other
            // boxed type throws InvalidCastException.
            get { return ((int)(this["GroupSplitterLocation"])); }
            set { this["GroupSplitterLocation"] = value; }
        }

        /// <summary>
        /// Unlike the geometry strings, this stays visible in a property grid, with its description
        /// as help. With the default of 64, grid lines fall every 64 world units. The property
        /// makes no range check, so zero or a negative value is stored as given.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("64")]
        [global::System.ComponentModel.DescriptionAttribute("Spacing of the isometric grid lines, in world units.")]
        public int GridSize
        {
            get { return ((int)(this["GridSize"])); }
            set { this["GridSize"] = value; }
        }

        /// <summary>
        /// The default is 100, and the setter accepts any int without clamping.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public int EditorLod
        {
            get { return ((int)(this["EditorLod"])); }
            set { this["EditorLod"] = value; }
        }

        /// <summary>
        /// The attribute text "True" is converted to the bool true, so this option starts on until
        /// the user changes and saves it.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.ComponentModel.DescriptionAttribute("A click without Shift selects every thing of the clicked name; with Shift only the clicked thing.")]
        public bool ShiftTypeSelect
        {
            // As with the int settings, the cast unboxes and needs a stored bool.
            get { return ((bool)(this["ShiftTypeSelect"])); }
            set { this["ShiftTypeSelect"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.ComponentModel.DescriptionAttribute("Outline the thing under the cursor before it is clicked.")]
        public bool SelectionPreview
        {
            get { return ((bool)(this["SelectionPreview"])); }
            set { this["SelectionPreview"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.ComponentModel.DescriptionAttribute("Draw the editor comments of things on the map.")]
        public bool ShowEditorComments
        {
            get { return ((bool)(this["ShowEditorComments"])); }
            set { this["ShowEditorComments"] = value; }
        }

        /// <summary>
        /// SelectionRelative and ValueRelative are separate flags that both start on, and either
        /// can be changed without the other.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.ComponentModel.DescriptionAttribute("Physical property edits on several things keep their positions relative to each other.")]
        public bool SelectionRelative
        {
            get { return ((bool)(this["SelectionRelative"])); }
            set { this["SelectionRelative"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.ComponentModel.DescriptionAttribute("Physical property edits add to each thing's value rather than replace it.")]
        public bool ValueRelative
        {
            get { return ((bool)(this["ValueRelative"])); }
            set { this["ValueRelative"] = value; }
        }
    }
}
