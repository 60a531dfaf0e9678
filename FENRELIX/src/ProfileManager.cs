using System;
using System.IO;
using System.Text;
using FENRELIX.Code.Platform;
using Newtonsoft.Json.Linq;

namespace FENRELIX
{
    /// <summary>
    /// The active player profile and the save devices. A profile is a small JSON file named after
    /// the profile ("Profile1") on the local save device, holding the profile's language and
    /// settings (ProfileOptions); its progress is saved beside it as "Profile1.sav" by
    /// ProgressManager.
    /// </summary>
    public static class ProfileManager
    {
        public const string ProfileBaseName = "Profile";
        public const string ProfileContainer = "Profiles";
        public const string DefaultProfile = ProfileBaseName + "1";

        /// <summary>
        /// The summary stored at the head of a progress save.
        /// </summary>
        public class SaveInfo
        {
            public bool Exists;
            public string CurrentLocation = "";
            public string NextMatchSite = "";
            public string NextOpponent = "";
            public int MatchesPlayed;
            public int MovesAvailable;
            public int AscensionMatchesPlayed;
            public int MatchesPlayedThisSeason;
            public bool TitanMode;
        }

        /// <summary>
        /// The config options a saved profile keeps beside its language: what the display
        /// settings screen and the Lua debug toggles change before they save the profile.
        /// </summary>
        private static readonly string[] ProfileOptions = { "FullScreen", "Vsync", "DebugOverlayFilterEdit", "LuaBreakpointEdit" };

        public static string ActiveProfile { get; private set; }

        /// <summary>
        /// Full path of the progress save last written or read.
        /// </summary>
        public static string ActiveSaveFilePath { get; set; }

        public static IPlatformSaveDevice LocalSaveDevice { get { return PlatformService.LocalSaveDevice; } }

        /// <summary>
        /// The cloud device, only while Steam is running.
        /// </summary>
        public static IPlatformSaveDevice RemoteSaveDevice { get { return SteamWrapper.Initialized ? PlatformService.RemoteSaveDevice : null; } }

        public static IPlatformSaveDevice DevSaveDevice { get { return PlatformService.DevSaveDevice; } }

        public static void Initialize()
        {
            ActiveProfile = null;
            ActiveSaveFilePath = null;
            ConfigOptions.ProfileOptionNames.Clear();
        }

        /// <summary>
        /// There is a profile to save for and a device to save to.
        /// </summary>
        public static bool canSaveLoad()
        {
            return ActiveProfile != null && (LocalSaveDevice != null || RemoteSaveDevice != null);
        }

        /// <summary>
        /// Makes the default profile active and reads it: its values become config options that the
        /// config files read after it leave be. A missing profile is created with its name only
        /// (NotFound), so the config's settings stand until the player saves some;
        /// an unreadable one stays active with its defaults and returns Corrupt, so the caller can
        /// report it.
        /// </summary>
        public static LoadResult LoadDefault()
        {
            ActiveProfile = DefaultProfile;
            IPlatformSaveDevice device = LocalSaveDevice;
            if (device == null)
                return LoadResult.NotLoaded;

            JObject profile = null;
            LoadResult result = device.Load(ProfileContainer, null, ActiveProfile, stream =>
            {
                using (var reader = new StreamReader(stream, Encoding.UTF8))
                {
                    profile = JObject.Parse(reader.ReadToEnd());
                }
            });

            switch (result)
            {
                case LoadResult.Loaded:
                    foreach (JProperty option in profile.Properties())
                    {
                        if (option.Name != "Name")
                            ConfigOptions.SetProfileOption(option.Name, (string)option.Value);
                    }
                    Localization.SetLang(ConfigOptions.Language);
                    Log.Info("Loaded profile {0}", ActiveProfile);
                    break;
                case LoadResult.NotFound:
                    writeProfile(ActiveProfile, new JObject(new JProperty("Name", ActiveProfile)), false);
                    break;
                case LoadResult.Corrupt:
                    Log.Error("Profile {0} is corrupt", ActiveProfile);
                    break;
            }
            return result;
        }

        /// <summary>
        /// Writes the profile (its name, language and ProfileOptions) to the local save device.
        /// </summary>
        public static bool saveProfile(string profileName, bool showSaveSpinner = false)
        {
            var profile = new JObject(new JProperty("Name", profileName), new JProperty("Language", Localization.Lang));
            foreach (string option in ProfileOptions)
                profile[option] = JToken.FromObject(typeof(ConfigOptions).GetProperty(option).GetValue(null, null));
            return writeProfile(profileName, profile, showSaveSpinner);
        }

        private static bool writeProfile(string profileName, JObject profile, bool showSaveSpinner)
        {
            IPlatformSaveDevice device = LocalSaveDevice;
            if (device == null || string.IsNullOrEmpty(profileName))
                return false;
            if (showSaveSpinner)
                App.ShowSaveSpinner();

            byte[] bytes = Encoding.UTF8.GetBytes(profile.ToString());
            var saveParams = new SaveParams { Container = ProfileContainer, FileName = profileName, Title = ProfileBaseName };
            return device.Save(saveParams, stream => stream.Write(bytes, 0, bytes.Length));
        }
    }
}
