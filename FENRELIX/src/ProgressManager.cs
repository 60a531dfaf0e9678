/*
 * Keeps game progress as string flags grouped by FlagSet and timestamped integer counters grouped
 * by CounterSet, and writes them into one shared binary buffer with a summary header, Lua state
 * and map state, sent to a local and a remote save device. Reads pass no keys and consume fields
 * in sequence, so every load path must follow the order GatherSaveData writes, with version checks
 * for older layouts. A load runs in stages: Load or LoadAsync checks checksum and version, Restore
 * reads header and globals and requests a map start, PreScriptLoad restores Lua, and
 * PostScriptLoad restores map state.
 */
using FENRELIX.Code.Platform;
using Microsoft.Xna.Framework;
using NLua;
using NLua.Exceptions;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Collections;
using System;
using System.Linq;
using System.IO;
using FENRELIX.Code.Helpers;
using FENRELIX.Code.Things;
using FENRELIX.Code.Helpers.Serialization;
using System.Diagnostics;
using FENRELIX.Code.Players;
using System.Threading.Tasks;

namespace FENRELIX
{
    /// <summary>
    /// ProgressManager holds the flags and counters that describe a game's
    /// progress, and saves and loads that state.
    /// </summary>
    public static partial class ProgressManager
    {
        // must be kept in sync with other code
        public static readonly string NEW_GAME_PLUS = "NEW_GAME_PLUS";
        /// <summary>
        /// Name of the FLAGS entry that setupTrialFlag adds or removes to match
        /// ConfigOptions.TrialMode, at init and again after every completed map restore.
        /// </summary>
        public static readonly string TRIAL_MODE = "TRIAL_MODE";
        /// <summary>
        /// setupPlatformFlags sets this and STEAM in the FLAGS set with no platform test, so both
        /// are present after every init.
        /// </summary>
        public static readonly string WINDOWS = "WINDOWS";
        public static readonly string STEAM = "STEAM";
        public static readonly string DLC = "DLC";

        /// <summary>
        /// Force-hides the cursor. Used in slideshow videos, for instance.
        /// </summary>
        public static readonly string HIDE_CURSOR = "HIDE_CURSOR";

        /// <summary>
        /// Appended to every save name passed to save and HasSave, so callers pass bare names such
        /// as SAVE_NAME.
        /// </summary>
        public const string SaveExtension = ".sav";
        /// <summary>
        /// Wildcard that GetSaves hands to each device to list save files.
        /// </summary>
        public const string SAVE_PATTERN = "*.sav";
        public const string SAVE_NAME = "save";
        /// <summary>
        /// Parameters of the most recent regular save; save rebuilds them each time and Resave
        /// reuses them, returning NOSAVE while Container is still null.
        /// </summary>
        public static FENRELIX.Code.Platform.SaveParams SaveParams;

        /// <summary>
        /// Writes always stamp MaxSaveVersion. Reads gate optional fields on the stored version:
        /// NextOpponent from 5, the two season counts from 2, TitanMode from 7, the random seeds
        /// from 6, old world states up to 3, active things up to 2, and the first player's deck
        /// from 8. Load and LoadAsync report anything outside MinSaveVersion..MaxSaveVersion as
        /// Corrupt.
        /// </summary>
        public const int MaxSaveVersion = 8;
        public const int MinSaveVersion = 1;

        /// <summary>
        /// 3 * 1024 * 1024 = 3145728 bytes, the size given to the shared save buffer m_saveData.
        /// </summary>
        public const int SAVE_SIZE = 3145728; // 3MB

        /// <summary>
        /// One-shot name for the next developer save; it is used only when
        /// ConfigOptions.DevSaveCustomName is on, then cleared, and init also clears it.
        /// </summary>
        public static string NextDevSaveName { get; set; }

        public static string NextSaveName { get; set; }

        private static Dictionary<string, World.State> m_worldStates = new Dictionary<string, World.State>();

        /// <summary>
        /// Each value keys one independent set of flag strings in m_flagSets; a name may be present
        /// in several sets at once.
        /// </summary>
        public enum FlagSet
        {
            NULL,
            //Mutually exclusive progression which can be used to determine matches/levels complete
            MAPS_COMPLETE,

            //Mutually exclusive progression which can be used to determine matches/levels unlocked for each player
            MAPS_UNLOCKED,

            //Mutually exclusive progression which can be used to mark matches/levels viewed but not unlocked
            MAPS_VIEWED,

            MAPS_SAVED,

            //used by the active mission for things specific to it, such as turning on/off mission specific dialogue
            LOCAL_SCRIPTS,

            //global flags that can be checked at any mission for trigger purposes
            GLOBAL_SCRIPTS,

            //save-based flags like GiftStability
            FLAGS,

            AUDIO_CUES_PLAYED,

            INFO_PANELS,

            ITEMS_VIEWED,

            SCREENS_VIEWED,

            // cards and limiters (deck, hand, store and limiter screens)
            ACTIVES_USED, UPGRADES_USED, PASSIVES_USED, COMBOS_USED, CARDS_VIEWED, UPGRADES_VIEWED, STORE_ITEMS_VIEWED,
            LIMITERS_UNLOCKED, LIMITERS_USED, LIMITERS_VIEWED, UPGRADES_PURCHASABLE, META_UPGRADES_PURCHASABLE, META_UPGRADES_UNLOCKED
        }

        /// <summary>
        /// This FlagSetEqualityComparer must be used for all dictionaries keyed
        /// by FlagSet. Without it, the enum keys are boxed for hashing,
        /// which adds significant overhead.
        /// </summary>
        public class FlagSetEqualityComparer : IEqualityComparer<FlagSet>
        {
            /// <summary>
            /// Created on first use of Default and then shared by every dictionary keyed by
            /// FlagSet.
            /// </summary>
            private static FlagSetEqualityComparer defaultInstance;

            public static FlagSetEqualityComparer Default
            {
                get
                {
                    if (defaultInstance == null) defaultInstance = new FlagSetEqualityComparer();
                    return defaultInstance;
                }
            }

            public bool Equals(FlagSet x, FlagSet y) { return x == y; }

            /// <summary>
            /// The enum's integer value is its hash, so distinct values never collide.
            /// </summary>
            public int GetHashCode(FlagSet obj) { return (int)obj; }
        }

        /// <summary>
        /// The CounterSetEqualityComparer is as FlagSetEqualityComparer, but
        /// for CounterSets.
        /// </summary>
        public class CounterSetEqualityComparer : IEqualityComparer<CounterSet>
        {
            /// <summary>
            /// Created on first use of Default and shared by every dictionary keyed by CounterSet.
            /// </summary>
            private static CounterSetEqualityComparer defaultInstance;

            public static CounterSetEqualityComparer Default
            {
                get
                {
                    if (defaultInstance == null) defaultInstance = new CounterSetEqualityComparer();
                    return defaultInstance;
                }
            }

            public bool Equals(CounterSet x, CounterSet y) { return x == y; }

            public int GetHashCode(CounterSet obj) { return (int)obj; }
        }

        /// <summary>
        /// Sets are created on first setFlag and never removed by the flag methods; restoreSnapshot
        /// replaces the whole dictionary, so the field is not readonly.
        /// </summary>
        private static Dictionary<FlagSet, HashSet<string>> m_flagSets = new Dictionary<FlagSet, HashSet<string>>(FlagSetEqualityComparer.Default);

        /// <summary>
        /// Each value keys one dictionary of named counters in m_counterSets.
        /// </summary>
        public enum CounterSet
        {
            GENERAL,
            SCRIPTS,
            LOCAL_SCRIPTS,
            GLOBAL_SCRIPTS,
            UPGRADE_RANKS,
            MAP_LOADS,
            MAP_STARTS,
            UNIT_DEATHS,
            // cards and limiters
            ACTIVES_USED, UPGRADES_USED, PASSIVES_USED, COMBOS_USED, CARD_USAGE_VIEWED, LIMITER_USAGE_VIEWED,
            UPGRADES_PURCHASABLE, META_UPGRADES_PURCHASABLE
        }

        /// <summary>
        /// Counter is a struct, so a stored entry cannot be edited in place; changeCounter and
        /// setCounter replace the whole entry, which also refreshes LastTimeChanged.
        /// </summary>
        public struct Counter
        {
            public int Value;
            public long LastTimeChanged;

            /// <summary>
            /// Stamps the current App.getTime() value, so every change made through this
            /// constructor counts as a change now.
            /// </summary>
            public Counter(int value)
            {
                Value = value;
                LastTimeChanged = App.getTime();
            }

            /// <summary>
            /// Keeps a given timestamp; RestoreGlobalState uses it so loaded counters keep the
            /// times they had when saved.
            /// </summary>
            public Counter(int value, long lastTimeChanged)
            {
                Value = value;
                LastTimeChanged = lastTimeChanged;
            }
        }

        /// <summary>
        /// A counter set is created on first change or set and removed entirely by clearCounterSet.
        /// </summary>
        private static Dictionary<CounterSet, Dictionary<string, Counter>> m_counterSets = new Dictionary<CounterSet, Dictionary<string, Counter>>(CounterSetEqualityComparer.Default);

        /// <summary>
        /// Null until takeSnapshot runs and reset to null by init; restoreSnapshot swaps this in as
        /// the live flag state.
        /// </summary>
        private static Dictionary<FlagSet, HashSet<string>> m_snapshotFlagSets = null;

        /// <summary>
        /// Counter half of the snapshot, with the same lifetime as m_snapshotFlagSets.
        /// </summary>
        private static Dictionary<CounterSet, Dictionary<string, Counter>> m_snapshotCounterSets = null;

        /// <summary>
        /// Public list of flag names; AddSaveImmuneFlag keeps it free of duplicates, and init does
        /// not clear it.
        /// </summary>
        public static List<string> SaveImmuneFlags = new List<string>();

        /// <summary>
        /// One buffer shared by every save: save clears and refills it, then Resave and the
        /// developer save write the same bytes again.
        /// </summary>
        private static BinarySaveData m_saveData = new BinarySaveData(SAVE_SIZE, true);

        #region ProgressManager
        /// <summary>
        /// Resets progress to a fresh state, then rebuilds the trial and platform flags. It leaves
        /// SaveImmuneFlags, SaveParams, m_saveData and any pending restore data untouched.
        /// </summary>
        public static void init()
        {
            // Clear content and structures

            m_worldStates.Clear();
            m_flagSets.Clear();
            m_counterSets.Clear();
            m_snapshotFlagSets = null;
            m_snapshotCounterSets = null;

            // Runs after the clears so the rebuilt flags are not wiped, and with triggerScripts
            // on, so scripts are told about them.
            setupTrialFlag();
            setupPlatformFlags();
            NextDevSaveName = null;
        }

        /// <summary>
        /// Calls to this method are compiled out unless the DLC conditional symbol is defined where
        /// the call is compiled.
        /// </summary>
        [Conditional("DLC")]
        public static void setupDlcFlag()
        {
            setFlag(FlagSet.FLAGS, DLC, true);
        }

        /// <summary>
        /// Removes and then adds each flag, so ScriptManager first sees it go false and then sees
        /// it set, even if it was already present.
        /// </summary>
        public static void setupPlatformFlags()
        {
            // reset back to false
            removeFlag(FlagSet.FLAGS, WINDOWS);
            removeFlag(FlagSet.FLAGS, STEAM);

            setFlag(FlagSet.FLAGS, WINDOWS, true);
            setFlag(FlagSet.FLAGS, STEAM, true);
        }

        public static void setupTrialFlag()
        {
            // The flag follows the current config rather than the save, which is why
            // PostScriptLoad calls this again after loading flags.
            if (ConfigOptions.TrialMode)
            {
                setFlag(FlagSet.FLAGS, TRIAL_MODE, true);
            }
            else
            {
                removeFlag(FlagSet.FLAGS, TRIAL_MODE);
            }
        }

        /// <summary>
        /// Same as init; kept as a second entry point.
        /// </summary>
        public static void Reset()
        {
            init();
        }

        /// <summary>
        /// Contains check keeps each name once, however often it is added.
        /// </summary>
        public static void AddSaveImmuneFlag(string flag)
        {
            if (!SaveImmuneFlags.Contains(flag))
            {
                SaveImmuneFlags.Add(flag);
            }
        }

        /// <summary>
        /// Representing a flag which is immune from being saved,
        /// or isn't needed to be loaded from a save.
        /// Checks against the save-immune flags added
        /// through AddSaveImmuneFlag.
        /// </summary>
        /// <param name="flag"></param>
        /// <returns></returns>
        public static bool HasSaveImmuneFlag(string flag)
        {
            //for things that should never be saved or restored (such as the loading mission script)
            if (SaveImmuneFlags.Contains(flag)) return true;

            return false;
        }

        /// <summary>
        /// Sets each name with scripts triggered; null names are skipped by setFlag.
        /// </summary>
        public static void setFlags(FlagSet set, List<string> names)
        {
            foreach (string name in names)
            {
                setFlag(set, name, true);
            }
        }

        /// <summary>
        /// A null name is ignored. The set is created on first use, and with triggerScripts
        /// ScriptManager.checkFlag runs even when the flag was already present.
        /// </summary>
        public static void setFlag(FlagSet set, string name, bool triggerScripts = true)
        {
            if (name == null)
            {
                return;
            }

            HashSet<string> flags;
            if (m_flagSets.TryGetValue(set, out flags))
            {
                if (!flags.Contains(name))
                {
                    flags.Add(name);
                }
            }
            else
            {
                flags = new HashSet<string>();
                flags.Add(name);
                m_flagSets.Add(set, flags);
            }

            // RestoreGlobalState passes false so loading a save fires no flag scripts.
            if (triggerScripts)
            {
                ScriptManager.checkFlag(set, name);
            }
        }

        public static void removeFlags(FlagSet set, List<string> names)
        {
            foreach (string name in names)
            {
                removeFlag(set, name);
            }
        }

        /// <summary>
        /// ScriptManager.onFlagFalse runs whenever the set exists, even if the name was not in it;
        /// if the set was never created nothing is called.
        /// </summary>
        public static void removeFlag(FlagSet set, string name)
        {
            HashSet<string> flags;
            if (m_flagSets.TryGetValue(set, out flags))
            {
                flags.Remove(name);
                ScriptManager.onFlagFalse(set, name);
            }
        }

        /// <summary>
        /// A missing set reads as false, not as an error.
        /// </summary>
        public static bool hasFlag(FlagSet set, string name)
        {
            HashSet<string> flags;
            if (m_flagSets.TryGetValue(set, out flags))
            {
                return flags.Contains(name);
            }
            return false;
        }

        /// <summary>
		/// Gets the flag set, or returns null if it does not exist
		/// </summary>
        public static HashSet<string> getFlagSet(FlagSet set)
        {
            HashSet<string> flags;
            if(m_flagSets.TryGetValue(set, out flags))
            {
                return flags;
            }
            return flags;
        }

        /// <summary>
		/// Gets the flag set, or return 0 id it does not exist
		/// </summary>
        public static int getFlagSetCount(FlagSet set)
        {
            HashSet<string> flags;
            if(m_flagSets.TryGetValue(set, out flags))
            {
                return flags.Count;
            }
            return 0;
        }

        /// <summary>
        /// Empties the set but keeps its entry, so getFlagSet then returns an empty set rather than
        /// null, unlike clearCounterSet.
        /// </summary>
        public static void clearFlagSet(FlagSet set)
        {
            HashSet<string> flags;
            if (m_flagSets.TryGetValue(set, out flags))
            {
                flags.Clear();
            }
        }

        /// <summary>
        /// Adds amount and returns the new value, treating a missing counter as zero. Example: a
        /// counter at 5 changed by -2 stores 3 with a fresh timestamp and returns 3; an unknown
        /// name changed by 4 is created at 4 and returns 4.
        /// </summary>
        public static int changeCounter(CounterSet set, string name, int amount)
        {
            int final = amount;
            Dictionary<string, Counter> counters;
            if (m_counterSets.TryGetValue(set, out counters))
            {
                if (counters.ContainsKey(name))
                {
                    final = counters[name].Value + amount;
                    counters[name] = new Counter(final);
                }
                else
                {
                    counters.Add(name, new Counter(amount));
                }
            }
            else
            {
                counters = new Dictionary<string, Counter>();
                counters.Add(name, new Counter(amount));
                m_counterSets.Add(set, counters);
            }

            return final;
        }

        /// <summary>
        /// Stamps the counter with the current App.getTime() value.
        /// </summary>
        public static void setCounter(CounterSet set, string name, int amount)
        {
            setCounter(set, name, amount, App.getTime());
        }

        /// <summary>
        /// Overwrites or creates the counter with the given value and timestamp; unlike
        /// changeCounter it ignores the old value.
        /// </summary>
        public static void setCounter(CounterSet set, string name, int amount, long lastTimeChanged)
        {
            Dictionary<string, Counter> counters;
            if (m_counterSets.TryGetValue(set, out counters))
            {
                if (counters.ContainsKey(name))
                {
                    counters[name] = new Counter(amount, lastTimeChanged);
                }
                else
                {
                    counters.Add(name, new Counter(amount, lastTimeChanged));
                }
            }
            else
            {
                counters = new Dictionary<string, Counter>();
                counters.Add(name, new Counter(amount, lastTimeChanged));
                m_counterSets.Add(set, counters);
            }
        }

        /// <summary>
        /// True only if both the set and the name exist; an entry with value 0 still counts.
        /// </summary>
        public static bool hasCounter(CounterSet set, string name)
        {
            Dictionary<string, Counter> counters;
            if (m_counterSets.TryGetValue(set, out counters))
            {
                if (counters.ContainsKey(name))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Missing set or name reads as 0, so callers cannot tell a zero counter from an absent one
        /// without hasCounter.
        /// </summary>
        public static int getCounterValue(CounterSet set, string name)
        {
            Dictionary<string, Counter> counters;
            if (m_counterSets.TryGetValue(set, out counters))
            {
                if (counters.ContainsKey(name))
                {
                    return counters[name].Value;
                }
            }
            return 0;
        }

        /// <summary>
		/// Gets the counter set, or returns null if it does not exist
		/// </summary>
        public static Dictionary<string, Counter> getCounterSet(CounterSet set)
        {
            Dictionary<string, Counter> counters;
            if (m_counterSets.TryGetValue(set, out counters))
            {
                return counters;
            }
            return null;
        }

        /// <summary>
		/// Removes all counters in the specified counterset
		/// </summary>
        public static void clearCounterSet(CounterSet set)
        {
            m_counterSets.Remove(set);
        }
        #endregion ProgressManager

        #region save

        /// <summary>
        /// Minimum gap enforced by save; a second save inside this window returns NOSAVE without
        /// writing.
        /// </summary>
        public static TimeSpan MinTimeBetweenSaves = TimeSpan.FromSeconds(3);
        /// <summary>
        /// Starts at DateTime.MinValue so the first save is never throttled.
        /// </summary>
        static DateTime s_lastSaveTime = DateTime.MinValue;
        
        /// <summary>
        /// Writes the most recently gathered save data again to the
        /// local and remote save devices, without gathering new state.
        /// </summary>
        /// <returns></returns>
        public static SaveResult Resave()
        {
            if (!ProfileManager.canSaveLoad()) return SaveResult.NOSAVE;
            IPlatformSaveDevice local = ProfileManager.LocalSaveDevice;
            IPlatformSaveDevice cloud = ProfileManager.RemoteSaveDevice;

            // Container is null until a regular save has filled SaveParams, so there is nothing to
            // rewrite yet.
            if ((local == null && cloud == null) || SaveParams.Container == null)
            {
                return SaveResult.NOSAVE;
            }

            SaveResult result = SaveToDevice(local, ref SaveParams, m_saveData.toStream);
            SaveResult result2 = SaveToDevice(cloud, ref SaveParams, m_saveData.toStream);

            if (result != SaveResult.SUCCESS) return result;
            if (result2 != SaveResult.SUCCESS && cloud != null) return result2;
            return SaveResult.SUCCESS;
        }

        /// <summary>
        /// Public entry that writes to the profile's local and remote devices; the device order
        /// decides which result is reported first.
        /// </summary>
        public static SaveResult save(string saveFileName, string startNextMap = "", bool suspendNonPersisted = false, bool showSaveSpinner = true)
        {
            return save(saveFileName, ProfileManager.LocalSaveDevice, ProfileManager.RemoteSaveDevice, startNextMap, suspendNonPersisted, showSaveSpinner);
        }

        /// <summary>
        /// Gathers the current game state and writes it to both save devices,
        /// and also to a developer save when all saves are kept.
        /// </summary>
        private static SaveResult save(string saveFileName, IPlatformSaveDevice saveDevice1, IPlatformSaveDevice saveDevice2, string startNextMap = "", bool suspendNonPersisted = false, bool showSaveSpinner = true)
        {
            if (!ProfileManager.canSaveLoad()) return SaveResult.NOSAVE;

            // Only when neither device exists is nothing written; one missing device still lets
            // the other save.
            if (saveDevice1 == null && saveDevice2 == null)
            {
                return SaveResult.NOSAVE;
            }

            // Do not save in quick succession, it has the potential to destroy the
            // previously written save file.
            DateTime now = DateTime.UtcNow;
            // The last save time is updated before writing, so a failed write also starts the
            // 3-second window. Example: a save at 10.0 s blocks calls until 13.0 s, when the gap
            // equals MinTimeBetweenSaves and is no longer smaller.
            if (now - s_lastSaveTime < MinTimeBetweenSaves) return SaveResult.NOSAVE;
            s_lastSaveTime = now;
            if (showSaveSpinner)
            {
                App.ShowSaveSpinner();
            }

            string fileName = saveFileName + SaveExtension;
            ProfileManager.SaveInfo saveInfo = new ProfileManager.SaveInfo();
            
            // The summary comes from Lua globals: NodeData indexed by currentNodeId gives the
            // location, and League[1] is the team holding the next venue and ascension count.
            int currentNodeId = ScriptManager.GetIntegerValue("currentNodeId");
            var dict = ScriptManager.LuaInterface["NodeData"] as LuaTable;

            // Without NodeData the summary keeps its default values, but the save still proceeds.
            if (dict != null)
            {
                var node = dict[currentNodeId] as LuaTable;
                var lg = ScriptManager.LuaInterface["League"] as LuaTable;
                var stated_team = lg[1] as LuaTable;

                saveInfo.CurrentLocation = ScriptManager.GetStringValue(node, "Location");
                if (String.IsNullOrEmpty(saveInfo.CurrentLocation))
                {
                    saveInfo.CurrentLocation = "UnknownCurrentLocation";
                }

                saveInfo.NextMatchSite = ScriptManager.GetStringValue(stated_team, "TeamNextMatchVenue");
                if (String.IsNullOrEmpty(saveInfo.NextMatchSite))
                {
                    saveInfo.NextMatchSite = "UnknownNextMatchVenue";
                }

                var nextTeam = ScriptManager.LuaInterface["NextTeam"] as LuaTable;
                if (nextTeam != null)
                {
                    saveInfo.NextOpponent = Convert.ToString(nextTeam["TeamName"]);
                }

                if (String.IsNullOrEmpty(saveInfo.NextOpponent))
                {
                    saveInfo.NextOpponent = "UnknownNextOpponent";
                }

                saveInfo.MatchesPlayed = ScriptManager.GetIntegerValue("matchesPlayed");
                saveInfo.MovesAvailable = ScriptManager.GetIntegerValue("movesAvailable");
                saveInfo.AscensionMatchesPlayed = ScriptManager.GetIntegerValue(stated_team, "AscensionMatchesPlayed");
                saveInfo.MatchesPlayedThisSeason = ScriptManager.GetIntegerValue("MatchesPlayedThisSeason");
                saveInfo.TitanMode = ScriptManager.GetBoolValue("TitanMode");
            }

            // Title and SubTitle are display names for the location and next venue, shown by the
            // device for this save.
            SaveParams = new SaveParams()
            {
                Container = ProfileManager.ActiveProfile,
                Directory = null,
                FileName = fileName,
                Title = GameDataManager.GetDisplayName(saveInfo.CurrentLocation),
                SubTitle = GameDataManager.GetDisplayName(saveInfo.NextMatchSite)
            };

            // Clearing first matters because the buffer is shared; otherwise data from the
            // previous save would remain ahead of the new data.
            m_saveData.clear();
            GatherSaveData(m_saveData, saveInfo, startNextMap, suspendNonPersisted);

            SaveResult result = SaveToDevice(saveDevice1, ref SaveParams, m_saveData.toStream);
            SaveResult result2 = SaveToDevice(saveDevice2, ref SaveParams, m_saveData.toStream);

            // Always store the path, even though the next launch may restore another save.
            String savePath = (saveDevice1 ?? saveDevice2).FilePath(null, null, fileName);
            // The path is taken from the first device that exists.
            ProfileManager.ActiveSaveFilePath = savePath;

            // Keep this code after the writing to the regular save file,
            // in case the code below fails.
            // Never throw NRE or an exception here.
            if (ConfigOptions.KeepAllSaves)
            {
                // Developer copies use the one-shot NextDevSaveName when allowed, otherwise the
                // machine name plus local time, e.g. name followed by 2024-05-01 13-45-09 in the
                // yyyy-MM-dd HH-mm-ss pattern.
                string developerSaveName = null;
                if (ConfigOptions.DevSaveCustomName && NextDevSaveName != null)
                {
                    developerSaveName = NextDevSaveName;
                    NextDevSaveName = null;
                }
                else
                {
                    developerSaveName = ConfigOptions.MachineName + " " + String.Format("{0:yyyy-MM-dd HH-mm-ss}", DateTime.Now);
                }
                SaveParams devSaveParams = new SaveParams()
                {
                    Container = ProfileManager.ActiveProfile,
                    Directory = null,
                    FileName = developerSaveName + SaveExtension,
                    Title = ProfileManager.ActiveProfile
                };
                // The developer result is not part of the returned result.
                var devSaveResult = SaveToDevice(ProfileManager.DevSaveDevice, ref devSaveParams, m_saveData.toStream);
            }

            // Reporting follows the same precedence as Resave: device one first, device two only
            // when it exists.
            if (result != SaveResult.SUCCESS) return result;
            if (result2 != SaveResult.SUCCESS && saveDevice2 != null) return result2;
            return SaveResult.SUCCESS;
        }

        /// <summary>
        /// Reads the summary and the timestamp of a save file.
        /// </summary>
		public static LoadResult GetSaveInfo(string profile, string saveFileName, IPlatformSaveDevice saveDevice, out ProfileManager.SaveInfo saveInfo, out DateTime timestamp)
        {
            saveInfo = new ProfileManager.SaveInfo();
            timestamp = DateTime.MinValue;

            ILoadData loadData;
            // Checksum is verified here too, so a damaged file reports no summary.
            LoadResult result = Load(profile, saveFileName, saveDevice, true, out loadData);

            if (result == LoadResult.Loaded)
            {
                saveInfo.Exists = true;
                saveInfo.CurrentLocation = loadData.loadString();
                saveInfo.NextMatchSite = loadData.loadString();

                // Example: a version 4 save has no NextOpponent string, so the next read is
                // MatchesPlayed; a version 2 save also has the two season counts but no TitanMode.
                if (loadData.Version >= 5)
                {
                    saveInfo.NextOpponent = loadData.loadString();
                }

                saveInfo.MatchesPlayed = loadData.loadInt();
                saveInfo.MovesAvailable = loadData.loadInt();
                if (loadData.Version >= 2)
                {
                    saveInfo.AscensionMatchesPlayed = loadData.loadInt();
                    saveInfo.MatchesPlayedThisSeason = loadData.loadInt();
                }
                if (loadData.Version >= 7)
                {
                    saveInfo.TitanMode = loadData.loadBool();
                }

                // The container passed for the timestamp is the file name without its extension.
                string saveContainer = PlatformFile.GetFileNameWithoutExtension(saveFileName);
                timestamp = saveDevice.FileTimestamp(saveContainer, null, saveFileName);
            }
            return result;
        }

        /// <summary>
        /// Converts a device's outcome to SaveResult: no device is NOSAVE, a false return or any
        /// exception is ERROR, and the exception message is logged.
        /// </summary>
        private static SaveResult SaveToDevice(IPlatformSaveDevice device, ref SaveParams saveParams, FileAction action)
        {
            if (device == null)
                return SaveResult.NOSAVE;

            try
            {
                if (!device.Save(saveParams, action))
                    return SaveResult.ERROR;
            }
            catch (Exception e)
            {
                Log.Error(e.Message);
                return SaveResult.ERROR;
            }

            return SaveResult.SUCCESS;
        }
        #endregion save

        #region read/write
        /// <summary>
        /// Lists save files from the local then the remote device; a failure on one device is
        /// logged and the other is still tried.
        /// </summary>
        public static string[] GetSaves()
        {
            if (!ProfileManager.canSaveLoad()) return null;
            List<String> files = new List<String>();

            IPlatformSaveDevice saveDevice = ProfileManager.LocalSaveDevice;
            try
            {
                if (saveDevice != null)
                    files.AddRange(saveDevice.GetFiles(null, null, SAVE_PATTERN));
            }
            catch (Exception e)
            {
                Log.Error(e.ToString());
            }

            saveDevice = ProfileManager.RemoteSaveDevice;
            try
            {
                if (saveDevice != null)
                {
                    files.AddRange(saveDevice.GetFiles(null, null, SAVE_PATTERN));
                }
            }
            catch (Exception e)
            {
                Log.Error(e.ToString());
            }

            // Null, not an empty array, when nothing was found; a file on both devices is listed
            // twice because results are simply appended.
            return files.Count > 0 ? files.ToArray() : null;
        }

        /// <summary>
        /// Checks on the device GetMostRecentSaveDevice picks, using the bare name as the container
        /// and the name plus extension as the file; any exception counts as no save.
        /// </summary>
        public static bool HasSave(string saveFileName)
        {
            if (!ProfileManager.canSaveLoad()) return false;
            string fileName = saveFileName + SaveExtension;
            IPlatformSaveDevice saveDevice = GetMostRecentSaveDevice(null, fileName);
            if (saveDevice == null)
            {
                return false;
            }
            try
            {
                return saveDevice.FileExists(saveFileName, null, fileName);
            }
            catch (Exception)
            {
                return false;
            }

        }

        public static bool HasSave(Profile profile)
        {
            // The profile's save name comes from ProgressHelper and gets the extension added by
            // the string overload.
            return HasSave(ProgressHelper.getSaveGameFileName(profile));
        }

        /// <summary>
        /// Picks the device with the newer file timestamp, with the remote one winning ties. With
        /// no remote device the local one is returned, possibly null; with a remote but no local
        /// device, null is returned.
        /// </summary>
        public static IPlatformSaveDevice GetMostRecentSaveDevice(string container, string filePath)
        {
            IPlatformSaveDevice cloud = ProfileManager.RemoteSaveDevice;
            if (cloud == null)
            {
                IPlatformSaveDevice localOnly = ProfileManager.LocalSaveDevice;
                Log.Info("Most recent save device is " + (localOnly != null ? localOnly.GetType().Name : "unavailable"));
                return localOnly;
            }
            DateTime cloudTimestamp = cloud.FileTimestamp(container, null, filePath);

            IPlatformSaveDevice local = ProfileManager.LocalSaveDevice;
            if (local == null)
            {
                Log.Info("Most recent save device is unavailable");
                return null;
            }
            DateTime localTimestamp = local.FileTimestamp(container, null, filePath);

            if (cloudTimestamp >= localTimestamp)
            {
                Log.Info("Most recent save device is " + cloud.GetType().Name);
                return cloud;
            }

            Log.Info("Most recent save device is " + local.GetType().Name);
            return local;
        }

        #region Loading

        /// <summary>
        /// Synchronous load that returns the buffer positioned just after the version, ready for
        /// GetSaveInfo or Restore to read the header. Any exception is reported as Corrupt.
        /// </summary>
        public static LoadResult Load(string profile, string filePath, IPlatformSaveDevice saveDevice, bool checksum, out ILoadData loadData)
        {
            loadData = null;

            if (saveDevice == null)
            {
                return LoadResult.NotLoaded;
            }

            // ResetProgress makes every load report NotLoaded, so the game starts without saved
            // progress.
            if (ConfigOptions.ResetProgress)
            {
                return LoadResult.NotLoaded;
            }

            if (ProfileManager.ActiveProfile == null) return LoadResult.NotLoaded;

            if (!ProfileManager.canSaveLoad()) return LoadResult.NotLoaded;
            Log.Info("ProgressManager.load {0} {1}", filePath, saveDevice.GetType().Name);
            try
            {
                BinaryLoadData binaryLoadData = new BinaryLoadData(checksum);
                // A failed read is Corrupt when the file still exists and NotFound when it does
                // not.
                if (saveDevice.Load(profile, null, filePath, binaryLoadData.fromStream) != LoadResult.Loaded)
                {
                    if (saveDevice.FileExists(profile, null, filePath))
                    {
                        Log.Error("saveDevice.Load failed");
                        return LoadResult.Corrupt;
                    }

                    Log.Error("Missing save " + filePath);
                    return LoadResult.NotFound;
                }

                // check checksum
                if (checksum && binaryLoadData.ChecksumFailed)
                {
                    Log.Error("saveDevice.Load checksum failed");
                    return LoadResult.Corrupt;
                }

                // check version
                int version = binaryLoadData.loadInt();
                if (version < MinSaveVersion || version > MaxSaveVersion)
                {
                    Log.Error("Save game is unsupported version, expecting {0} - {1}, got {2}", MinSaveVersion, MaxSaveVersion, version);
                    return LoadResult.Corrupt;
                }

                binaryLoadData.Version = version;
                loadData = binaryLoadData;

                Log.Info("Load succeeded");
            }
            catch (Exception e)
            {
                Log.Error(e.Message);
                return LoadResult.Corrupt;
            }

            return LoadResult.Loaded;
        }
        #region Async
        /// <summary>
        /// Runs the device's Restore on a worker thread while App.MiniTick keeps the app ticking
        /// until the task ends; the result is then read synchronously.
        /// </summary>
        public static RestoreResult RestoreBackupAsync(string container, string directory, string fileName, IPlatformSaveDevice saveDevice)
        {

            Log.Info("Restoring backup: {0}", fileName);

            Task<RestoreResult> task = Task<RestoreResult>.Factory.StartNew(() =>
                        {
                            PlatformService.ThreadSetAffinityAndPriority(ThreadAffinity.Worker, ThreadPriority.Worker);
                            RestoreResult result = saveDevice.Restore(container, directory, fileName);
                            return result;
                        });

            App.MiniTick(task);
            return task.Result;
        }

        /// <summary>
        /// Same checks and result mapping as Load, but the device read runs on a worker task.
        /// Unlike Load it does not test FileExists: a Corrupt result from the device is passed
        /// through, and any other non-Loaded result becomes NotLoaded.
        /// </summary>
        public static LoadResult LoadAsync(string profileName, string fileName, IPlatformSaveDevice saveDevice, bool checksum, out ILoadData loadData)
        {

            loadData = null;

            if (saveDevice == null)
            {
                return LoadResult.NotLoaded;
            }

            if (ConfigOptions.ResetProgress)
            {
                return LoadResult.NotLoaded;
            }

            if (ProfileManager.ActiveProfile == null) return LoadResult.NotLoaded;

            if (!ProfileManager.canSaveLoad()) return LoadResult.NotLoaded;
            Log.Info("ProgressManager.load {0} {1}", fileName, saveDevice.GetType().Name);
            try
            {
                BinaryLoadData binaryLoadData = new BinaryLoadData(checksum);

                Task<LoadResult> task = Task<LoadResult>.Factory.StartNew(() =>
                    {
                        PlatformService.ThreadSetAffinityAndPriority(ThreadAffinity.Worker, ThreadPriority.Worker);
                        // On the worker thread: reads the file into binaryLoadData and checks the
                        // checksum there, and on success records the file's path as the active
                        // save path.
                        LoadResult result = saveDevice.Load(profileName, null, fileName, binaryLoadData.fromStream);
                        switch (result)
                        {
                            case LoadResult.Corrupt:
                                Log.Info("saveDevice.Load failed");
                                return result;
                            case LoadResult.NotFound:
                                Log.Info("Missing save {0}", fileName);
                                return LoadResult.NotFound;
                            case LoadResult.Loaded:
                                if (checksum && binaryLoadData.ChecksumFailed)
                                {
                                    Log.Info("saveDevice.Load checksum failed");
                                    return LoadResult.Corrupt;
                                }
                                // restore path we've used to save restored game.
                                String savePath = saveDevice.FilePath(profileName, null, fileName);
                                ProfileManager.ActiveSaveFilePath = savePath;
                                return LoadResult.Loaded;
                            default:
                                return LoadResult.NotLoaded;
                        }
                    });

                // Blocks the caller but keeps the app ticking until the worker finishes, so
                // task.Result does not wait again.
                App.MiniTick(task);
                LoadResult loadResult = task.Result;

                if (loadResult == LoadResult.Loaded)
                {
                    // check version
                    int version = binaryLoadData.loadInt();
                    if (version < MinSaveVersion || version > MaxSaveVersion)
                    {
                        Log.Error("Save game is unsupported version, expecting {0} - {1}, got {2}", MinSaveVersion, MaxSaveVersion, version);
                        return LoadResult.Corrupt;
                    }

                    binaryLoadData.Version = version;
                    loadData = binaryLoadData;

                    Log.Info("Load succeeded");
                }

                return loadResult;
            }
            catch (AggregateException ae)
            {
                foreach (var ax in ae.InnerExceptions)
                {
                    Log.Error(ax.Message);
                }

                return LoadResult.Corrupt;
            }
            catch (Exception e)
            {
                Log.Error(e.Message);
                return LoadResult.Corrupt;
            }
        }

        /// <summary>
        /// <para>Deletes a file from the container, returning whether the file was deleted, or if it didn't exist in the first place.</para>
        /// <para>When deleting from android, this can take an extremely long time (.5+ seconds) so we'll be loading it through a thread.</para>
        /// </summary>
        /// <param name="container"></param>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static bool Delete(string container, string filePath)
        {
            Task<bool> task = Task<bool>.Factory.StartNew(() =>
                        {
                            PlatformService.ThreadSetAffinityAndPriority(ThreadAffinity.Worker, ThreadPriority.Worker);

                            if (String.IsNullOrEmpty(container))
                                return false;

                            // Deletes only from the device holding the newer copy, not from both.
                            IPlatformSaveDevice saveDevice = GetMostRecentSaveDevice(container, filePath);
                            if (saveDevice == null)
                                return false;
                            return saveDevice.Delete(container, null, filePath);
                        });

            App.MiniTick(task);
            return task.Result;
        }

        #endregion
        /// <summary>
        /// Chooses the device with the newer file, returns it through saveDevice, then loads with
        /// the checksum checked.
        /// </summary>
        public static LoadResult Load(string profileName, string filePath, out ILoadData loadData, out IPlatformSaveDevice saveDevice)
        {
            saveDevice = GetMostRecentSaveDevice(null, filePath);
            return LoadAsync(profileName, filePath, saveDevice, true, out loadData);
        }

        /// <summary>
        /// Reads from the developer save device that save writes when ConfigOptions.KeepAllSaves is
        /// on.
        /// </summary>
        public static LoadResult DevLoad(string profileName, string filePath, out ILoadData loadData)
        {
            Log.Info("DevLoad of " + filePath);
            return LoadAsync(profileName, filePath, ProfileManager.DevSaveDevice, true, out loadData);
        }

        #endregion read/write

        #region data saving
        /// <summary>
        /// Gathers all data to save.
        /// </summary>
        private static void GatherSaveData(ISaveData saveData, ProfileManager.SaveInfo saveInfo, string startNextMap, bool suspendNonPersisted = false)
        {
            Stopwatch stopWatch = Stopwatch.StartNew();
            saveData.saveInt("Version", MaxSaveVersion);
            // SaveInfo
            saveData.saveString("CurrentLocation", saveInfo.CurrentLocation);
            saveData.saveString("NextMatchSite", saveInfo.NextMatchSite);
            saveData.saveString("NextOpponent", saveInfo.NextOpponent);
            saveData.saveInt("MatchesPlayed", saveInfo.MatchesPlayed);
            // MovesAvailable is stored under the key DaysRemaining; readers pass no key, so only
            // the position matters.
            saveData.saveInt("DaysRemaining", saveInfo.MovesAvailable);
            saveData.saveInt("AscensionMatchesPlayed", saveInfo.AscensionMatchesPlayed);
            saveData.saveInt("MatchesPlayedThisSeason", saveInfo.MatchesPlayedThisSeason);
            saveData.saveBool("TitanMode", saveInfo.TitanMode);

            GatherGlobalState(saveData);

            // Draws a new SpecialRandomSeed from the current deterministic stream before it is
            // reseeded, so saving changes the live random sequence.
            World.SpecialRandomSeed = Deterministic.RandomInt(1, 9999999, 253);
            // Environment.TickCount is the system uptime in milliseconds as an int and can be
            // negative; the same value both reseeds the running game and is written, so a load
            // restarts from the seed the game continued with.
            int randomSeed = Environment.TickCount;
            Log.Info("Setting RandomSeed: {0}", randomSeed);
            Deterministic.RandomSeed(randomSeed);

            saveData.saveInt("RandomSeed", randomSeed);
            saveData.saveInt("SpecialRandomSeed", World.SpecialRandomSeed);
            saveData.saveString("CurrentMapName", World.getMap().Data.Name);
            saveData.saveString("StartNextMap", startNextMap);

            // The Lua snapshot is taken between the suspend and restore calls, so the suspension
            // lasts only for the gather.
            if (suspendNonPersisted)
            {
                ScriptManager.SuspendNonPersisted();
            }
            GatherLuaState(saveData);
            if (suspendNonPersisted)
            {
                ScriptManager.RestoreNonPersisted();
            }

            // if we're in the middle of moving to a new map don't bother with this
            if (String.IsNullOrEmpty(startNextMap) || startNextMap == "")
            {
                // When a next map is named, map state is left out; Restore then takes the
                // globals-only path, so PostScriptLoad never reads this missing block.
                GatherMapState(saveData);
            }

            stopWatch.Stop();
            Console.WriteLine("GatherSaveData in {0} ms", stopWatch.ElapsedMilliseconds);
        }

        /// <summary>
        /// Layout: flag set count, then per set its key, flag count and names; counter set count,
        /// then per set its key, counter count and per counter name, value and timestamp; then the
        /// persisted Lua variable names and the first player's deck.
        /// </summary>
        private static void GatherGlobalState(ISaveData saveData)
        {
            Stopwatch stopWatch = Stopwatch.StartNew();

            saveData.saveInt("FlagSetsCount", m_flagSets.Count);
            foreach (KeyValuePair<FlagSet, HashSet<string>> set in m_flagSets)
            {
                saveData.saveEnum("Key", set.Key);
                HashSet<string> flags = set.Value;
                saveData.saveInt("FlagCount", flags.Count);
                foreach (string flag in flags)
                {
                    saveData.saveString("Flag", flag);
                }
            }

            saveData.saveInt("CounterSetsCount", m_counterSets.Count);
            foreach (KeyValuePair<CounterSet, Dictionary<string, Counter>> set in m_counterSets)
            {
                saveData.saveEnum("Key", set.Key);
                Dictionary<string, Counter> counters = set.Value;
                // A null counter set is written with a count of 0 so the reader's layout stays the
                // same.
                if (counters == null)
                {
                    saveData.saveInt("CounterCount", 0);
                    continue;
                }

                saveData.saveInt("CounterCount", counters.Count);
                foreach (KeyValuePair<string, Counter> counter in counters)
                {
                    saveData.saveString("Counter", counter.Key);
                    saveData.saveInt("Value", counter.Value.Value);
                    saveData.saveLong("LastTimeChanged", counter.Value.LastTimeChanged);
                }
            }

            // RestoreGlobalState replaces ScriptManager.s_variablesToPersist with this list, and
            // LoadLua uses it to pick which Lua variables a globals-only load keeps.
            saveData.saveStringList("PersistedVariables", ScriptManager.s_variablesToPersist);
            // From version 8 on, the first player's deck follows.
            PlayerManager.getPlayer().Deck.Save(saveData);

            stopWatch.Stop();
            Console.WriteLine("Gather global state in {0}ms", stopWatch.ElapsedMilliseconds);
        }
        
        /// <summary>
        /// Map state is only loaded at a game load, so things which should not
        /// persist after scene changes should be specified here.
        /// </summary>
        private static void GatherMapState(ISaveData saveData)
        {
            Stopwatch stopWatch = Stopwatch.StartNew();

            saveData.saveFloat("WorldTime", World.ElapsedTime);
            saveData.saveFloat("ScreenTime", (float)ScreenManager.ElapsedTime);

            PlayerUnit player = PlayerManager.GetFirstPlayerUnit();
            Vector2 playerLocation = Vector2.Zero;
            float playerAngle = 0;
            if (player != null)
            {
                playerLocation = player.getLocation();
                playerAngle = (float)player.getAngle();
            }
            saveData.saveVector2("PlayerLocation", playerLocation);
            saveData.saveFloat("PlayerAngle", playerAngle);
            // Camera target, clamp corners and rail ends follow in this order; PostScriptLoad
            // reads them back in the same order.
            saveData.saveVector2("CameraLocation", Camera.getLocation());
            saveData.saveVector2("UpperLeftClamp", Camera.UpperLeftClamp);
            saveData.saveVector2("LowerRightClamp", Camera.LowerRightClamp);
            saveData.saveVector2("RailStart", Camera.RailStart);
            saveData.saveVector2("RailEnd", Camera.RailEnd);

            stopWatch.Stop();
            Console.WriteLine("GatherMapState in {0}ms", stopWatch.ElapsedMilliseconds);
        }

        /// <summary>
        /// Runs the Lua function Save, then copies the bytes of the Lua global _saveData into the
        /// buffer, followed by the names of removed triggers. Save must run first so _saveData is
        /// filled before it is read.
        /// </summary>
        private static void GatherLuaState(ISaveData saveData)
        {
            Stopwatch stopWatch = Stopwatch.StartNew();
            try
            {
                Lua lua = ScriptManager.LuaInterface;
                LuaFunction luaFunc = lua.GetFunction("Save");
                luaFunc.Call();
                UInt32 len;
                IntPtr ptr = lua.GetRawPtr("_saveData", out len);
                saveData.saveRawBytes("LuaState", ptr, len);

                saveData.saveStringList("RemovedTriggers", ScriptManager.RemovedScripts.ToList());
            }
            catch (LuaScriptException e)
            {
                // Script errors are logged, with the inner exception when it came from .NET code,
                // and rethrown, so the whole save call fails rather than write a partial Lua
                // block.
                if (e.IsNetException) Log.Error(e.InnerException.ToString());
                else Log.Error(e.ToString());
                throw;
            }
            finally
            {
                stopWatch.Stop();
                Console.WriteLine("GatherLuaState in {0}ms", stopWatch.ElapsedMilliseconds);
            }
        }
        #endregion data saving

        #region data loading
        /// <summary>
        /// Reads back the data gathered in GatherSaveData.
        /// </summary>
        public static void Restore(ILoadData loadData)
        {

            if (loadData.Version < MinSaveVersion && loadData.Version > MaxSaveVersion)
                throw new Exception(
                    String.Format("Save game is unsupported version, expecting {0} - {1}, got {2}", MinSaveVersion, MaxSaveVersion, loadData.Version));

            // The summary header is read and discarded just to advance the stream; GetSaveInfo
            // reads the same fields when it needs them.
            loadData.loadString();
            loadData.loadString();

            if (loadData.Version >= 5)
            {
                loadData.loadString();
            }

            loadData.loadInt();
            loadData.loadInt();

            if (loadData.Version >= 2)
            {
                loadData.loadInt();
                loadData.loadInt();
            }

            if (loadData.Version >= 7)
            {
                loadData.loadBool();
            }

            // Global state merges into the current flag and counter sets; it does not clear them
            // first.
            RestoreGlobalState(loadData);

            // Saves before version 6 carry no seeds, so the random state is left as it is.
            if (loadData.Version >= 6)
            {
                int randomSeed = loadData.loadInt();
                Log.Info("Setting RandomSeed: {0}", randomSeed);
                Deterministic.RandomSeed(randomSeed);
                World.SpecialRandomSeed = loadData.loadInt();
            }

            string currentMap = loadData.loadString();
            string startNextMap = loadData.loadString();

            // A save with no pending next map reloads its current map and restores everything; a
            // save made during a map change starts the next map and restores globals only.
            if (String.IsNullOrEmpty(startNextMap) || startNextMap == "")
            {
                // Nothing is requested and no load data is kept when no map is present.
                if (World.getMap() != null)
                {
                    World.BeginRequest beginType = World.BeginRequest.NORMAL;
                    // NOLOAD is used when the target map is already the one loaded, so it begins
                    // without being loaded again.
                    if (World.getMap().getName() == currentMap)
                    {
                        beginType = World.BeginRequest.NOLOAD;
                    }
                    World.RequestBegin(Map.getFullName(currentMap), beginType);
                    // The remaining stream, starting with the Lua state, is kept for PreScriptLoad
                    // and PostScriptLoad, which run during the requested begin.
                    s_currentLoadData = loadData;
                    // A developer load that resets the room (WipeProgressAndRestartCurrentMap)
                    // restores the globals only, so the map starts over.
                    s_globalsOnly = ConfigOptions.ResetRoomData;
                    ConfigOptions.ResetRoomData = false;
                }
            }
            else
            {
                if (World.getMap() != null)
                {
                    World.BeginRequest beginType = World.BeginRequest.NORMAL;
                    if (World.getMap().getName() == startNextMap)
                    {
                        beginType = World.BeginRequest.NOLOAD;
                    }
                    World.RequestBegin(Map.getFullName(startNextMap), beginType);
                    s_currentLoadData = loadData;
                    s_globalsOnly = true;
                }
            }
        }

        /// <summary>
        /// Reads what GatherGlobalState writes, plus world states found only in saves up to version
        /// 3, which are read into a throwaway State and discarded.
        /// </summary>
        private static void RestoreGlobalState(ILoadData loadData)
        {
            if (loadData.Version <= 3)
            {
                int worldStatesCount = loadData.loadInt();
                for (int i = 0; i < worldStatesCount; i++)
                {
                    loadData.loadString();
                    World.State state = new World.State(null);
                    state.load(loadData);
                }
            }

            int flagSetsCount = loadData.loadInt();
            for (int i = 0; i < flagSetsCount; i++)
            {
                // FlagSet.FLAGS.GetType() only supplies the enum type for loadEnum.
                FlagSet flagSet = (FlagSet)loadData.loadEnum(FlagSet.FLAGS.GetType());
                // Local script flags are also kept aside so PreScriptLoad can install exactly the
                // saved set once scripts are loading.
                if (flagSet == FlagSet.LOCAL_SCRIPTS)
                {
                    s_currentLocalFlags = new HashSet<string>();
                }

                int flagCount = loadData.loadInt();
                for (int j = 0; j < flagCount; j++)
                {
                    string flag = loadData.loadString();
                    // triggerScripts is false so loading flags fires no flag scripts.
                    setFlag(flagSet, flag, false);

                    if (flagSet == FlagSet.LOCAL_SCRIPTS)
                    {
                        s_currentLocalFlags.Add(flag);
                    }
                }
            }

            int counterSetsCount = loadData.loadInt();
            for (int i = 0; i < counterSetsCount; i++)
            {
                CounterSet counterSet = (CounterSet)loadData.loadEnum(CounterSet.GENERAL.GetType());
                if (counterSet == CounterSet.LOCAL_SCRIPTS)
                {
                    s_currentLocalCounters = new Dictionary<string, Counter>();
                }

                int counterCount = loadData.loadInt();
                for (int j = 0; j < counterCount; j++)
                {
                    string counter = loadData.loadString();
                    int val = loadData.loadInt();
                    long lastTimeChanged = loadData.loadLong();

                    // The saved timestamp is kept rather than stamped with the load time.
                    setCounter(counterSet, counter, val, lastTimeChanged);
                    if (counterSet == CounterSet.LOCAL_SCRIPTS)
                    {
                        s_currentLocalCounters[counter] = new Counter(val, lastTimeChanged);
                    }
                }
            }
            ScriptManager.s_variablesToPersist = loadData.loadStringList();
            if (loadData.Version >= 8)
            {
                // From version 8 the first player's deck is rebuilt from the save; older saves
                // keep the current deck.
                Player player = PlayerManager.getPlayer();
                player.Deck = new Deck(player);
                player.Deck.Load(loadData);
            }
        }

        /// <summary>
        /// Load data waiting between Restore and the script-load hooks; PreScriptLoad and
        /// PostScriptLoad do nothing while it is null.
        /// </summary>
        private static ILoadData s_currentLoadData = null;
        /// <summary>
        /// Saved LOCAL_SCRIPTS flags waiting to replace the live set in PreScriptLoad.
        /// </summary>
        private static HashSet<string> s_currentLocalFlags = null;
        /// <summary>
        /// Saved LOCAL_SCRIPTS counters waiting to replace the live set in PreScriptLoad.
        /// </summary>
        private static Dictionary<string, Counter> s_currentLocalCounters = null;
        /// <summary>
        /// True for a restore that must keep only globals: a pending next map, or
        /// ConfigOptions.ResetRoomData at load time.
        /// </summary>
        private static bool s_globalsOnly = false;

        /// <summary>
        /// This class only ever sets it to true, at the end of PostScriptLoad.
        /// </summary>
        public static bool SuppressLoadScripts { get; set; }

        /// <summary>
        /// First hook of a restore: reads the Lua state and removed triggers, then installs the
        /// saved local sets. Must run before PostScriptLoad, which reads the map block that
        /// follows.
        /// </summary>
        public static void PreScriptLoad()
        {
            if (s_currentLoadData == null) return;

            ILoadData loadData = s_currentLoadData;

            // truncated restore when transitioning to a new world
            if (s_globalsOnly)
            {
                // A globals-only restore loads persisted Lua variables and clears all pending
                // data, so PostScriptLoad returns at once and the saved local sets are not
                // installed.
                LoadLua(loadData, true);
                s_currentLoadData = null;
                s_currentLocalFlags = null;
                s_currentLocalCounters = null;
                s_globalsOnly = false;
                return;
            }

            LoadLua(loadData, false);
            if (s_currentLocalFlags != null)
            {
                // Replacing rather than merging leaves the local set holding exactly the saved
                // flags, without any already present.
                m_flagSets[FlagSet.LOCAL_SCRIPTS] = s_currentLocalFlags;
                s_currentLocalFlags = null;
            }
            if (s_currentLocalCounters != null)
            {
                m_counterSets[CounterSet.LOCAL_SCRIPTS] = s_currentLocalCounters;
                s_currentLocalCounters = null;
            }
        }

        /// <summary>
        /// Second hook: reads the map block in the order GatherMapState wrote it and applies
        /// clocks, player position and angle, and camera target, clamp and rail.
        /// </summary>
        public static void PostScriptLoad()
        {
            if (s_currentLoadData == null) return;

            ILoadData loadData = s_currentLoadData;

            float worldTime = loadData.loadFloat();
            World.LoadClocks(worldTime);

            float screenTime = loadData.loadFloat();
            ScreenManager.LoadClock(screenTime);

            PlayerUnit player = PlayerManager.GetFirstPlayerUnit();
            // Location and angle are read even when no player unit exists, to keep the stream
            // aligned.
            Vector2 playerLocation = loadData.loadVector2();
            float playerAngle = loadData.loadFloat();
            if (player != null)
            {
                player.TeleportTo(playerLocation, false);

                player.SetCompleteAngle(playerAngle);
            }

            Vector2 cameraTarget = loadData.loadVector2();
            Camera.moveTo(cameraTarget);

            Vector2 upperLeftClamp = loadData.loadVector2();
            Vector2 lowerRightClamp = loadData.loadVector2();
            // The clamp is passed as the two X values first, then the two Y values.
            Camera.setClamp(upperLeftClamp.X, lowerRightClamp.X, upperLeftClamp.Y, lowerRightClamp.Y);

            Vector2 railStart = loadData.loadVector2();
            Vector2 railEnd = loadData.loadVector2();
            Camera.setRail(railStart, railEnd);

            // Saves up to version 2 also stored active things after the camera data.
            if (loadData.Version <= 2)
            {
                ThingManager.ActiveThingLoad(loadData);
            }

            // The trial flag is rebuilt from the current config, overriding any value that came
            // from the save.
            setupTrialFlag();

            s_currentLoadData = null;
            s_globalsOnly = false;

            SuppressLoadScripts = true;
        }

        /// <summary>
        /// Feeds the saved Lua bytes to the Lua function Load, then appends the saved
        /// removed-trigger names to ScriptManager.RemovedScripts. With persistedOnly, a Lua table
        /// mapping each persisted variable name to true is passed too; otherwise null.
        /// </summary>
        public static void LoadLua(ILoadData loadData, bool persistedOnly)
        {
            Stopwatch stopWatch = Stopwatch.StartNew();
            LuaTable whiteTable = null;

            if (persistedOnly)
            {
                ScriptManager.LuaInterface.NewTable("_persistedTable");
                whiteTable = ScriptManager.LuaInterface.GetTable("_persistedTable");

                foreach (string varName in ScriptManager.s_variablesToPersist)
                    whiteTable[varName] = true;
            }

            // This read must follow the header, globals and map names in order, since the Lua
            // bytes come next in the stream.
            byte[] str = loadData.loadLuaString();
            LuaFunction luaFunc = ScriptManager.LuaInterface.GetFunction("Load");
            luaFunc.Call(str, whiteTable);

            // load our removed triggers
            ScriptManager.RemovedScripts.AddList(loadData.loadStringList());

            stopWatch.Stop();
            Console.WriteLine("LoadLua: {0}ms", stopWatch.ElapsedMilliseconds);
        }
        #endregion data loading

        /// <summary>
        /// Copies each set into a new HashSet or Dictionary; Counter is a struct, so counter values
        /// are copied, and later live changes leave the snapshot unchanged.
        /// </summary>
        public static void takeSnapshot()
        {
            m_snapshotFlagSets = new Dictionary<FlagSet, HashSet<string>>(FlagSetEqualityComparer.Default);
            foreach (KeyValuePair<FlagSet, HashSet<string>> kvp in m_flagSets)
            {
                m_snapshotFlagSets.Add(kvp.Key, new HashSet<string>(kvp.Value));
            }

            m_snapshotCounterSets = new Dictionary<CounterSet, Dictionary<string, Counter>>(CounterSetEqualityComparer.Default);
            foreach (KeyValuePair<CounterSet, Dictionary<string, Counter>> kvp in m_counterSets)
            {
                m_snapshotCounterSets.Add(kvp.Key, new Dictionary<string, Counter>(kvp.Value));
            }
        }

        /// <summary>
        /// Requires a prior takeSnapshot since init, and non-null exemption lists. The snapshot
        /// dictionaries become the live ones, so both fields then refer to the same objects.
        /// Example: with MAP_LOADS exempt, live {a: 3} and snapshot {a: 1}, MAP_LOADS stays {a: 3}
        /// while every other set reverts.
        /// </summary>
        public static void restoreSnapshot(List<CounterSet> exemptions, List<FlagSet> flagExemptions)
        {
            // Exempt sets are captured from the live state before the swap and put back
            // afterwards, so they keep their current contents. A counter exemption with no live
            // set is left without an entry. Null flag exemptions are skipped.
            List<Dictionary<string, Counter>> savedSets = new List<Dictionary<string, Counter>>();
            foreach (CounterSet counter in exemptions)
            {
                CounterSet set = counter;
                savedSets.Add(getCounterSet(set));
            }

            List<HashSet<string>> savedFlagSets = new List<HashSet<string>>();
            foreach (FlagSet flags in flagExemptions)
            {
                FlagSet set = flags;
                HashSet<string> flagsSet = getFlagSet(set);
                savedFlagSets.Add(flagsSet);
            }

            // From here on the live fields and the snapshot fields share the same dictionaries.
            m_counterSets = m_snapshotCounterSets;
            m_flagSets = m_snapshotFlagSets;

            int index = 0;
            foreach (CounterSet counter in exemptions)
            {
                CounterSet set = counter;
                if (savedSets[index] != null)
                    m_counterSets[set] = savedSets[index];
                else
                    m_counterSets.Remove(set);
                index++;
            }

            index = 0;
            foreach (FlagSet flags in flagExemptions)
            {
                FlagSet set = flags;
                if (savedFlagSets[index] != null)
                {
                    m_flagSets[set] = savedFlagSets[index];
                }
                index++;
            }
        }
        #endregion
    }
}
