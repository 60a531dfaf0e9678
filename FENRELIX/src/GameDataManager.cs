/*
 * Loads game data from XML into one in-memory table per GameDataType and serves lookups from those
 * tables. ReadGameData clears the tables under s_lock, reads the colours and then each type's
 * folder in a fixed order, one file at a time in name order, and afterwards swaps in new text.
 * ReadSubtitles later layers subtitles onto a copy of that text. Get records every hit in s_used;
 * after MarkCachesPermanent has taken a snapshot of the loaded keys, DumpUnusedData logs the ones
 * never asked for. Text lookups fall back to the id for display names and to an empty string for
 * descriptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using FENRELIX.Code;
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.Helpers;
using FENRELIX.Code.Helpers.Serialization;
using FENRELIX.Code.Platform;
using Microsoft.Xna.Framework;
using Valvanix.DataDef.AnimationDataDef;

namespace FENRELIX
{
    /// <summary>
    /// Loads all game data from Content/Game at start and looks it up by type and name. Each data
    /// type has a folder of XML files (Content/Game/Units/*.xml, ...); the text of the current
    /// language comes from Content/Game/Text/&lt;lang&gt;/*.xml over the English text.
    /// </summary>
    public static class GameDataManager
    {
        /// <summary>
        /// A relative root, so every path built from it is relative too.
        /// </summary>
        public const string ContentDirectory = "Content";
        public const string DefaultLanguage = "en";

        /// <summary>
        /// One text id's strings; a field left null makes its lookup fall back.
        /// </summary>
        private class TextEntry
        {
            public string DisplayName;
            public string Description;
            public string ShortDescription;
            public string AdditionalDescription;

            public object MemberwiseCopy()
            {
                // A shallow copy is enough because all fields are strings; ReadSubtitles changes
                // only these copies.
                return MemberwiseClone();
            }
        }

        /// <summary>
        /// Guards s_data, s_bloom, s_used and s_permanent. Text lookups take no lock, because
        /// s_text is only ever replaced as a whole, never edited.
        /// </summary>
        private static readonly object s_lock = new object();
        /// <summary>
        /// For each type, name to entry; a later entry with the same name replaces the earlier one.
        /// </summary>
        private static readonly Dictionary<GameDataType, Dictionary<string, object>> s_data = new Dictionary<GameDataType, Dictionary<string, object>>();
        /// <summary>
        /// Bloom entries in file order, used for cycling; entries that share a name all stay here,
        /// while the table keeps only the last.
        /// </summary>
        private static readonly List<BloomData> s_bloom = new List<BloomData>();
        /// <summary>
        /// Names in Colors.xml are matched ignoring case.
        /// </summary>
        private static readonly Dictionary<string, Color> s_colors = new Dictionary<string, Color>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Not readonly because ReadTextData and ReadSubtitles replace it.
        /// </summary>
        private static Dictionary<string, TextEntry> s_text = new Dictionary<string, TextEntry>();
        /// <summary>
        /// "Type:Name" keys of entries found through Get; misses are not recorded.
        /// </summary>
        private static readonly HashSet<string> s_used = new HashSet<string>();
        private static HashSet<string> s_permanent = new HashSet<string>();

        /// <summary>
        /// An exact type match is needed: a class not listed here, a subclass included, maps to
        /// Invalid.
        /// </summary>
        private static readonly Dictionary<System.Type, GameDataType> s_types = new Dictionary<System.Type, GameDataType>
        {
            { typeof(AnimationData), GameDataType.Animation },
            { typeof(ObstacleData), GameDataType.Obstacle },
            { typeof(UnitData), GameDataType.Unit },
            { typeof(WeaponData), GameDataType.Weapon },
            { typeof(ProjectileData), GameDataType.Projectile },
            { typeof(DamageFieldData), GameDataType.DamageField },
            { typeof(LootTableData), GameDataType.Loot },
            { typeof(BloomData), GameDataType.Bloom },
            { typeof(FlyerData), GameDataType.Flyer },
            { typeof(MapAreaData), GameDataType.MapArea },
            { typeof(ConversationData), GameDataType.Conversation },
            { typeof(ConnectedPathsData), GameDataType.ConnectedPaths },
            { typeof(LivePlayerData), GameDataType.LivePlayer },
        };

        /// <summary>
        /// ReadFolder indexes this directly, so a type read without an entry here throws.
        /// </summary>
        private static readonly Dictionary<GameDataType, string> s_folders = new Dictionary<GameDataType, string>
        {
            { GameDataType.Animation, "Animations" },
            { GameDataType.Obstacle, "Obstacles" },
            { GameDataType.Unit, "Units" },
            { GameDataType.Weapon, "Weapons" },
            { GameDataType.Projectile, "Projectiles" },
            { GameDataType.DamageField, "DamageFields" },
            { GameDataType.Loot, "Loot" },
            { GameDataType.Bloom, "Bloom" },
            { GameDataType.Flyer, "Flyers" },
            { GameDataType.MapArea, "MapAreas" },
            { GameDataType.Conversation, "Conversations" },
            { GameDataType.ConnectedPaths, "ConnectedPaths" },
            { GameDataType.LivePlayer, "LivePlayer" },
        };

        public static string GameDirectory
        {
            get { return Path.Combine(ContentDirectory, "Game"); }
        }

        #region Loading

        /// <summary>
        /// Reads every data folder, in an order where referenced data comes first, then the text.
        /// Parents named by InheritFrom must be in an earlier file or earlier in the same file.
        /// </summary>
        public static void ReadGameData()
        {
            lock (s_lock)
            {
                // s_permanent is not cleared and keeps the previous snapshot until
                // MarkCachesPermanent runs again.
                s_data.Clear();
                s_bloom.Clear();
                s_used.Clear();
                ReadColors(Path.Combine(GameDirectory, "Colors.xml"));

                ReadFolder(GameDataType.Animation, f =>
                {
                    var defs = new Dictionary<string, AnimationDataDef>();
                    GameDataReader.ReadDefs(f, "Animation", defs);
                    // Each animation definition is wrapped in an AnimationData under its key.
                    return defs.Select(d => new KeyValuePair<string, object>(d.Key, new AnimationData(d.Key, d.Value)));
                });
                ReadFolder(GameDataType.Projectile, f => Named(ProjectileData.ReadXml(f)));
                ReadFolder(GameDataType.Weapon, f => Named(WeaponData.ReadXml(f)));
                ReadFolder(GameDataType.DamageField, f => Named(DamageFieldData.readDamageFieldXml(f)));
                ReadFolder(GameDataType.Obstacle, f => Named(ObstacleData.ReadXml(f)));
                ReadFolder(GameDataType.Unit, f => Named(UnitData.ReadXml(f)));
                ReadFolder(GameDataType.Loot, f => Named(LootTableData.readLootXml(f)));
                ReadFolder(GameDataType.Bloom, f =>
                {
                    List<BloomData> bloom = BloomData.read(f);
                    // Bloom entries also go to s_bloom in file order for GetNextBloomData.
                    s_bloom.AddRange(bloom);
                    return Named(bloom);
                });
                ReadFolder(GameDataType.Flyer, f => Named(FlyerData.read(f)));
                ReadFolder(GameDataType.MapArea, f => Named(MapAreaData.ReadXml(f)));
                ReadFolder(GameDataType.Conversation, f => Named(ConversationData.read(f)));
                // These entries are paired with their Name directly instead of through Named.
                ReadFolder(GameDataType.ConnectedPaths, f => ConnectedPathsData.ReadXml(f).Select(d => new KeyValuePair<string, object>(d.Name, d)));
                ReadFolder(GameDataType.LivePlayer, f => LivePlayerData.ReadXml(f).Select(d => new KeyValuePair<string, object>(d.Name, d)));
            }
            // Text is read outside the lock; ReadTextData builds a complete table before putting
            // it in place.
            ReadTextData();
        }

        public static void readGameData()
        {
            ReadGameData();
        }

        private static IEnumerable<KeyValuePair<string, object>> Named<T>(List<T> list) where T : GameData
        {
            return list.Select(d => new KeyValuePair<string, object>(d.Name, d));
        }

        private static string[] GetFiles(string directory, string pattern)
        {
            // A missing folder gives no files, so that type's table stays empty.
            if (!PlatformFile.DirectoryExists(directory)) return new string[0];
            string[] files = PlatformFile.DirectoryGetFiles(directory, pattern);
            // Sorted ignoring case so files load in the same order on every platform ("a.xml"
            // before "B.xml"); inheritance and same-name replacement depend on that order.
            Array.Sort(files, StringComparer.OrdinalIgnoreCase);
            return files;
        }

        /// <summary>
        /// Reads each file of the type's folder and stores its entries before the next file, so a
        /// later file can inherit from them.
        /// </summary>
        private static void ReadFolder(GameDataType type, Func<string, IEnumerable<KeyValuePair<string, object>>> read)
        {
            Dictionary<string, object> table;
            if (!s_data.TryGetValue(type, out table))
            {
                // The table exists even when there are no files, so Find and GetAll see an empty
                // table rather than none.
                s_data[type] = table = new Dictionary<string, object>();
            }
            foreach (string file in GetFiles(Path.Combine(GameDirectory, s_folders[type]), "*.xml"))
            {
                try
                {
                    foreach (var entry in read(file))
                    {
                        // Entries become visible before the next file is read; an entry with no
                        // name is dropped, and a repeated name keeps the later entry.
                        if (entry.Key != null) table[entry.Key] = entry.Value;
                    }
                }
                catch (XmlException e)
                {
                    // Only XML errors are wrapped with the file name, logged and rethrown, which
                    // ends the load with the entries read so far; other exceptions pass through
                    // unchanged.
                    var error = new InvalidGameXmlDebugException(file, e);
                    Log.Error(error.ErrorContext);
                    throw error;
                }
            }
            Log.Info("GameDataManager: {0} {1} entries", table.Count, type);
        }

        private static void ReadColors(string fileName)
        {
            // Cleared first so a reload without Colors.xml leaves no named colours.
            s_colors.Clear();
            if (!PlatformFile.FileExists(fileName)) return;
            using (XmlTextReader reader = PlatformFile.CreateXmlTextReader(fileName))
            {
                while (reader.Read())
                {
                    // Color elements at any depth count; one without a Name is read but not
                    // stored, and a repeated name keeps the last.
                    if (reader.NodeType == XmlNodeType.Element && reader.Name == "Color")
                    {
                        string name = reader.GetAttribute("Name");
                        Color color = reader.ReadColor(Color.White);
                        if (name != null) s_colors[name] = color;
                    }
                }
            }
        }

        /// <summary>
        /// Reloads the text: the English entries, then the current language's over them.
        /// </summary>
        public static void ReadTextData()
        {
            // A fresh table, so readers see either the old text or the complete new one; subtitles
            // added earlier are dropped until ReadSubtitles runs again.
            var text = new Dictionary<string, TextEntry>();
            ReadText(Path.Combine(GameDirectory, "Text"), "Text", text);
            s_text = text;
        }

        /// <summary>
        /// Adds the subtitle lines of the current language (Content/Game/Subtitles/&lt;lang&gt;)
        /// to the text, keyed by their sound cue, as display names.
        /// </summary>
        public static void ReadSubtitles()
        {
            // Each entry is copied, so the subtitle pass never changes entries that the table in
            // use still holds.
            var text = s_text.ToDictionary(t => t.Key, t => (TextEntry)t.Value.MemberwiseCopy());
            ReadText(Path.Combine(GameDirectory, "Subtitles"), "Subtitle", text);
            s_text = text;
        }

        private static void ReadText(string directory, string elementName, Dictionary<string, TextEntry> text)
        {
            string lang = Localization.Lang;
            var languages = new List<string> { DefaultLanguage };
            // English is always read first; the current language is added only when it is set and
            // differs, so its values are applied last and win.
            if (!string.IsNullOrEmpty(lang) && lang != DefaultLanguage) languages.Add(lang);
            foreach (string language in languages)
            {
                // Files of a language are read in sorted name order, so a later file overrides an
                // earlier one for the same id.
                foreach (string file in GetFiles(Path.Combine(directory, language), "*.xml"))
                {
                    using (XmlTextReader reader = PlatformFile.CreateXmlTextReader(file))
                    {
                        while (reader.Read())
                        {
                            if (reader.NodeType != XmlNodeType.Element || reader.Name != elementName) continue;
                            string id = reader.GetAttribute("Id");
                            // Elements without an Id are skipped.
                            if (id == null) continue;
                            // A translation keeps the English value of any text it leaves out.
                            TextEntry entry;
                            if (!text.TryGetValue(id, out entry)) text[id] = entry = new TextEntry();
                            // Takes the DisplayName attribute, else the Text attribute, else keeps
                            // what the entry already had.
                            entry.DisplayName = reader.GetAttribute("DisplayName") ?? reader.GetAttribute("Text") ?? entry.DisplayName;
                            entry.Description = reader.GetAttribute("Description") ?? entry.Description;
                            entry.ShortDescription = reader.GetAttribute("ShortDescription") ?? entry.ShortDescription;
                            entry.AdditionalDescription = reader.GetAttribute("AdditionalDescription") ?? entry.AdditionalDescription;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Marks everything loaded so far as the permanent data set; DumpUnusedData reports the
        /// permanent entries nothing has looked up.
        /// </summary>
        public static void MarkCachesPermanent()
        {
            lock (s_lock)
            {
                // Keys take the same "Type:Name" form as s_used, so the two sets can be compared
                // directly.
                s_permanent = new HashSet<string>(s_data.SelectMany(t => t.Value.Keys.Select(k => Key(t.Key, k))));
            }
        }

        public static void DumpUnusedData()
        {
            lock (s_lock)
            {
                // Permanent keys that Get never recorded, sorted for the log.
                IEnumerable<string> unused = s_permanent.Where(k => !s_used.Contains(k)).OrderBy(k => k);
                Log.Info("Unused game data: {0}", string.Join(", ", unused));
            }
        }

        #endregion

        #region Lookup

        private static string Key(GameDataType type, string name)
        {
            // The enum's name is the prefix: type Unit and name X give "Unit:X".
            return type + ":" + name;
        }

        /// <summary>
        /// The entry of the given type and name, or null; the entry counts as used.
        /// </summary>
        public static object Get(GameDataType type, string name)
        {
            // Looks the entry up without marking it, then records only a hit.
            object data = Find(type, name);
            if (data != null)
            {
                lock (s_lock) s_used.Add(Key(type, name));
            }
            return data;
        }

        /// <summary>
        /// The entry of the given type and name, or null, for the readers (not counted as used).
        /// </summary>
        public static object Find(GameDataType type, string name)
        {
            // A null name returns before the dictionary is touched, since a null key would throw
            // there.
            if (name == null) return null;
            lock (s_lock)
            {
                Dictionary<string, object> table;
                object data;
                return s_data.TryGetValue(type, out table) && table.TryGetValue(name, out data) ? data : null;
            }
        }

        private static List<T> GetAll<T>(GameDataType type)
        {
            lock (s_lock)
            {
                Dictionary<string, object> table;
                // OfType skips entries of other classes, and the list is new, so changing it
                // leaves the table alone.
                return s_data.TryGetValue(type, out table) ? table.Values.OfType<T>().ToList() : new List<T>();
            }
        }

        public static GameDataType GetType(System.Type type)
        {
            GameDataType result;
            return s_types.TryGetValue(type, out result) ? result : GameDataType.Invalid;
        }

        /// <summary>
        /// The thing type a name stands for, case ignored: "UNIT", "Units", "Spawn Points", ...
        /// </summary>
        public static GameData.Type getType(string typeName)
        {
            if (string.IsNullOrEmpty(typeName)) return GameData.Type.INVALID;
            // Spaces go first, so "Spawn Points" is tried as "SpawnPoints" and then as
            // "SpawnPoint", ignoring case. A numeric string also parses, since Enum.TryParse
            // accepts numbers.
            string name = typeName.Replace(" ", "");
            GameData.Type type;
            if (Enum.TryParse(name, true, out type)) return type;
            if (name.EndsWith("s", StringComparison.OrdinalIgnoreCase) && Enum.TryParse(name.Substring(0, name.Length - 1), true, out type)) return type;
            return GameData.Type.INVALID;
        }

        public static GameData getData(GameData.Type type, string name)
        {
            // Only these three thing types can be looked up here; any other gives null.
            switch (type)
            {
                case GameData.Type.OBSTACLE: return getObstacleData(name);
                case GameData.Type.UNIT: return getUnitData(name);
                case GameData.Type.MapArea: return Get(GameDataType.MapArea, name) as GameData;
                default: return null;
            }
        }

        public static UnitData getUnitData(string name) { return Get(GameDataType.Unit, name) as UnitData; }
        public static List<UnitData> getUnitData() { return GetAll<UnitData>(GameDataType.Unit); }
        public static ObstacleData getObstacleData(string name) { return Get(GameDataType.Obstacle, name) as ObstacleData; }
        public static ObstacleData GetObstacleData(string name) { return getObstacleData(name); }
        public static List<ObstacleData> getObstacleData() { return GetAll<ObstacleData>(GameDataType.Obstacle); }
        public static List<ConversationData> getConversationData() { return GetAll<ConversationData>(GameDataType.Conversation); }
        public static WeaponData getWeaponData(string name) { return Get(GameDataType.Weapon, name) as WeaponData; }
        public static ProjectileData GetProjectileData(string name) { return Get(GameDataType.Projectile, name) as ProjectileData; }
        public static AnimationData getAnimationData(string name) { return Get(GameDataType.Animation, name) as AnimationData; }
        public static AnimationData GetAnimationData(string name) { return getAnimationData(name); }
        public static BloomData GetBloomData(string name) { return Get(GameDataType.Bloom, name) as BloomData; }

        public static List<BloomData> getAllBloomData()
        {
            // A copy taken under the lock, so callers can iterate while a reload runs.
            lock (s_lock) return new List<BloomData>(s_bloom);
        }

        /// <summary>
        /// The bloom setting after (or before) the named one in file order, wrapping around.
        /// </summary>
        public static BloomData GetNextBloomData(string name, bool backwards)
        {
            lock (s_lock)
            {
                if (s_bloom.Count == 0) return null;
                int index = s_bloom.FindIndex(b => b.Name == name);
                // With 5 entries, forward from index 4 gives (4+1+5)%5 = 0. An unknown name has
                // index -1, so forward gives 0 and backward gives (-1-1+5)%5 = 3.
                index = (index + (backwards ? -1 : 1) + s_bloom.Count) % s_bloom.Count;
                return s_bloom[index];
            }
        }

        public static MapAreaData GetMapAreaData(string name)
        {
            // An unknown name gives the shared default, and only a hit counts as used.
            return Get(GameDataType.MapArea, name) as MapAreaData ?? MapAreaData.Default;
        }

        public static ConnectedPathsData GetConnectedPathsData(string name)
        {
            return Get(GameDataType.ConnectedPaths, name) as ConnectedPathsData ?? ConnectedPathsData.Default;
        }

        public static LivePlayerData GetLivePlayerData(string name)
        {
            return Get(GameDataType.LivePlayer, name) as LivePlayerData ?? LivePlayerData.Default;
        }

        /// <summary>
        /// The player-controlled unit of that name, or null.
        /// </summary>
        public static UnitData getPlayerData(string name)
        {
            UnitData data = getUnitData(name);
            // A unit without PlayerUnitData counts as missing.
            return data != null && data.PlayerUnitData != null ? data : null;
        }

        /// <summary>
        /// A tint named in Colors.xml, else the framework colour of that name, else white.
        /// </summary>
        public static Color GetColor(string name)
        {
            Color color;
            if (name != null && s_colors.TryGetValue(name, out color)) return color;
            // Otherwise a public static property of Color whose name matches ignoring case, so
            // "red" finds Color.Red; any other name, or null, gives white.
            PropertyInfo property = name == null ? null : typeof(Color).GetProperty(name, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            return property != null && property.PropertyType == typeof(Color) ? (Color)property.GetValue(null, null) : Color.White;
        }

        /// <summary>
        /// The texture a file path names: the cleaned path without its extension.
        /// </summary>
        public static string GetTextureName(string filePath)
        {
            if (string.IsNullOrEmpty(filePath)) return null;
            // The extension is removed before AssetManager cleans the path.
            return AssetManager.CleanPath(Path.ChangeExtension(filePath, null));
        }

        /// <summary>
        /// Adds the resources the named data needs; a name that is no loaded animation is a
        /// texture.
        /// </summary>
        public static void GetResources(GameDataType type, string name, Dictionary<string, ResourceInfo> resources, HashSet<IPackageInfo> visited)
        {
            // Uses Find, not Get, so gathering resources does not mark entries as used.
            IPackageInfo data = Find(type, name) as IPackageInfo;
            if (data != null)
            {
                data.GetResources(resources, visited);
            }
            else if (type == GameDataType.Animation)
            {
                string texture = GetTextureName(name);
                // A texture is added only once per name.
                if (texture != null && !resources.ContainsKey(texture)) resources[texture] = new TextureResource(texture);
            }
        }

        /// <summary>
        /// The file and line where the entry is defined: the file named by its organization in its
        /// type's folder, at the element carrying its name.
        /// </summary>
        public static Tuple<string, int> LocateDataDefinition(GameData data)
        {
            if (data == null) return null;
            string folder;
            // A data class with no folder has no file to point at.
            if (!s_folders.TryGetValue(GetType(data.GetType()), out folder)) return null;
            // The entry's Organization names the file inside its type's folder.
            string file = Path.GetFullPath(Path.Combine(Path.Combine(GameDirectory, folder), data.Organization + ".xml"));
            if (!File.Exists(file)) return null;
            // Matches only this exact spelling, so an attribute written with other spacing or
            // quotes is not found and the result falls back to the first line.
            string needle = "Name=\"" + data.Name + "\"";
            string[] lines = File.ReadAllLines(file);
            for (int i = 0; i < lines.Length; ++i)
            {
                // Line numbers start at one.
                if (lines[i].Contains(needle)) return Tuple.Create(file, i + 1);
            }
            return Tuple.Create(file, 1);
        }

        public static void setPropertyByName(object data, XmlReader reader)
        {
            reader.SetPropertyByName(data, string.Empty);
        }

        #endregion

        #region Text

        private static TextEntry GetText(string id)
        {
            TextEntry entry;
            // A null id, or one with no text, gives null.
            return id != null && s_text.TryGetValue(id, out entry) ? entry : null;
        }

        /// <summary>
        /// The display name of a text id; an id with no text shows as itself.
        /// </summary>
        public static string GetDisplayName(string id)
        {
            TextEntry entry = GetText(id);
            // Missing text shows as its id, so a display name is never null unless the id is.
            return entry != null && entry.DisplayName != null ? entry.DisplayName : id;
        }

        public static string getDisplayName(string id) { return GetDisplayName(id); }

        public static string GetDescription(string id)
        {
            TextEntry entry = GetText(id);
            // Unlike display names, a missing description is empty, not the id.
            return entry != null && entry.Description != null ? entry.Description : string.Empty;
        }

        public static string getDescription(string id) { return GetDescription(id); }

        public static string GetShortDescription(string id)
        {
            TextEntry entry = GetText(id);
            return entry != null && entry.ShortDescription != null ? entry.ShortDescription : string.Empty;
        }

        public static string GetAdditionalDescription(string id)
        {
            TextEntry entry = GetText(id);
            return entry != null && entry.AdditionalDescription != null ? entry.AdditionalDescription : string.Empty;
        }

        #endregion
    }
}
