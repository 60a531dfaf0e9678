using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Newtonsoft.Json;

namespace FENRELIX.Code.DataStructures
{
    /// <summary>
    /// A map as saved in Content/Maps: the map settings, terrain layers, groups and spawn points
    /// in &lt;name&gt;.map_text and its things in &lt;name&gt;.thing_text, both JSON written by
    /// Serializer. Things are added after loading (AddThings) and are not part of the map text.
    /// </summary>
    public class MapData
    {
        public enum SaveStatus
        {
            Saved,
            Unsaved,
            UNSAVED = Unsaved,
        }

        public const string MapExtension = ".map_text";
        public const string ThingExtension = ".thing_text";

        public static JsonSerializer Serializer { get; private set; }

        static MapData()
        {
            Serializer = JsonSerializer.Create(new JsonSerializerSettings
            {
                Formatting = Formatting.Indented,
                MissingMemberHandling = MissingMemberHandling.Ignore,
                ObjectCreationHandling = ObjectCreationHandling.Replace,
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            });
        }

        public string Name { get; set; }
        public string TitleId { get; set; }
        public Point Size;
        public Color BackdropColor { get; set; }
        public Vector3 AmbientLightColor { get; set; }
        public float Brightness { get; set; }
        public float PathfinderBonus { get; set; }
        public bool PlayerStartFall { get; set; }
        public float TimeLapseCameraZoom { get; set; }
        public Vector2 TimeLapseCameraLocation { get; set; }
        public List<TerrainLayerData> TerrainLayerData { get; set; }
        public List<MapThingGroup> ThingGroups { get; set; }
        public List<SpawnPointData> SpawnPointData { get; set; }
        public List<string> HintTextData { get; set; }

        /// <summary>
        /// Names of prefab thing files (Content/Maps/Prefabs/&lt;name&gt;.thing_text) whose things
        /// LoadPrefabs adds to the map's own.
        /// </summary>
        public List<string> Prefabs { get; set; }

        [JsonIgnore]
        public List<Imposter> Imposters { get; private set; }

        private readonly List<MapThing> m_things = new List<MapThing>();
        private readonly Dictionary<int, MapThing> m_thingsById = new Dictionary<int, MapThing>();

        public MapData()
        {
            Size = new Point(1024, 1024);
            BackdropColor = Terrain.DEFAULT_TERRAIN_COLOR;
            AmbientLightColor = Vector3.One;
            Brightness = 1f;
            PathfinderBonus = 1f;
            TimeLapseCameraZoom = 1f;
            TerrainLayerData = new List<TerrainLayerData>();
            ThingGroups = new List<MapThingGroup>();
            SpawnPointData = new List<SpawnPointData>();
            HintTextData = new List<string>();
            Prefabs = new List<string>();
            Imposters = new List<Imposter>();
        }

        public static string getDefaultMapPath()
        {
            return Path.Combine(GameDataManager.ContentDirectory, "Maps") + Path.DirectorySeparatorChar;
        }

        #region Loading

        private static T Load<T>(JsonSerializer serializer, string fileName) where T : class
        {
            using (StreamReader sr = new StreamReader(fileName))
            using (JsonTextReader reader = new JsonTextReader(sr))
            {
                try
                {
                    return serializer.Deserialize<T>(reader);
                }
                catch (JsonReaderException e)
                {
                    var error = new InvalidJsonDebugException(fileName, e);
                    Log.Error(error.ErrorContext);
                    throw error;
                }
            }
        }

        public static MapData LoadMapData(JsonSerializer serializer, string fileName)
        {
            return Load<MapData>(serializer, fileName) ?? new MapData();
        }

        public static MapData LoadMapText(JsonSerializer serializer, string fileName)
        {
            return LoadMapData(serializer, fileName);
        }

        /// <summary>
        /// The things of a thing file; a map without one has none.
        /// </summary>
        public static List<MapThing> LoadMapThings(JsonSerializer serializer, string fileName)
        {
            if (!File.Exists(fileName)) return new List<MapThing>();
            return Load<List<MapThing>>(serializer, fileName) ?? new List<MapThing>();
        }

        public static List<MapThing> LoadThingText(JsonSerializer serializer, string fileName)
        {
            return LoadMapThings(serializer, fileName);
        }

        /// <summary>
        /// Adds the things of each prefab the map names to things and returns the whole list.
        /// </summary>
        public static List<MapThing> LoadPrefabs(JsonSerializer serializer, MapData data, List<MapThing> things)
        {
            var all = new List<MapThing>(things);
            foreach (string prefab in data.Prefabs)
            {
                string fileName = Path.Combine(Path.Combine(getDefaultMapPath(), "Prefabs"), prefab + ThingExtension);
                if (!File.Exists(fileName))
                {
                    Log.Error("Map {0}: prefab {1} not found", data.Name, fileName);
                    continue;
                }
                all.AddRange(LoadMapThings(serializer, fileName));
            }
            return all;
        }

        /// <summary>
        /// Moves the imposter things out of things into data.Imposters; the world applies them
        /// (their group stands in for the groups they replace) once the map is up.
        /// </summary>
        public static void RemoveImposters(MapData data, List<MapThing> things)
        {
            foreach (MapThing thing in things)
            {
                if (Imposter.IsImposter(thing)) data.Imposters.Add(new Imposter(thing));
            }
            things.RemoveAll(Imposter.IsImposter);
        }

        #endregion

        #region Things and groups

        /// <summary>
        /// Adds things to the map and to the groups they name, creating any group the map lacks.
        /// A thing whose Id is already in the map replaces the earlier one.
        /// </summary>
        public void AddThings(IEnumerable<MapThing> things)
        {
            foreach (MapThing thing in things)
            {
                if (thing == null) continue;
                MapThing old;
                if (m_thingsById.TryGetValue(thing.Id, out old))
                {
                    m_things.Remove(old);
                    foreach (MapThingGroup group in ThingGroups) group.Things.Remove(old.Id);
                }
                m_thingsById[thing.Id] = thing;
                m_things.Add(thing);
                foreach (string groupName in thing.GroupNames)
                {
                    MapThingGroup group = ThingGroups.Find(g => g.Name == groupName);
                    if (group == null)
                    {
                        group = new MapThingGroup(groupName);
                        ThingGroups.Add(group);
                    }
                    if (!group.Has(thing)) group.Add(thing);
                }
            }
        }

        /// <summary>
        /// The editors add and delete things through the groups (group.add/remove), so the list
        /// follows them: a grouped thing no group holds is dropped, a thing new to a group joins.
        /// </summary>
        public List<MapThing> getAllThings()
        {
            var inGroups = new Dictionary<int, MapThing>();
            foreach (MapThingGroup group in ThingGroups)
                foreach (MapThing thing in group.Things.Values) inGroups[thing.Id] = thing;
            MapThing held;
            m_things.RemoveAll(t => t.GroupNames.Count > 0 && !(inGroups.TryGetValue(t.Id, out held) && held == t));
            var listed = new HashSet<MapThing>(m_things);
            m_things.AddRange(inGroups.Values.Where(t => !listed.Contains(t)));
            m_thingsById.Clear();
            foreach (MapThing thing in m_things) m_thingsById[thing.Id] = thing;
            return m_things;
        }

        public MapThing getMapThing(int id)
        {
            MapThing thing;
            foreach (MapThingGroup group in ThingGroups)
                if (group.Things.TryGetValue(id, out thing)) return thing;
            m_thingsById.TryGetValue(id, out thing);
            return thing != null && thing.GroupNames.Count == 0 ? thing : null;
        }

        public bool HasGroup(string name)
        {
            return ThingGroups != null && ThingGroups.Any(g => g.Name == name);
        }

        #endregion

        #region Saving

        private static string SavePath(string fileName, string extension, string extraExtension)
        {
            return Path.ChangeExtension(fileName, extension) + (extraExtension ?? string.Empty);
        }

        private static void Save(JsonSerializer serializer, object value, string fileName)
        {
            using (StreamWriter sw = new StreamWriter(fileName))
            using (JsonTextWriter writer = new JsonTextWriter(sw))
            {
                serializer.Serialize(writer, value);
            }
        }

        /// <summary>
        /// Writes the map settings to fileName with the .map_text extension (and extraExtension
        /// after it, for backups).
        /// </summary>
        public void SaveMapText(JsonSerializer serializer, string fileName, string extraExtension = null)
        {
            Save(serializer, this, SavePath(fileName, MapExtension, extraExtension));
        }

        /// <summary>
        /// Writes things to fileName with the .thing_text extension (and extraExtension).
        /// </summary>
        public void SaveThingText(JsonSerializer serializer, List<MapThing> things, string fileName, string extraExtension = null)
        {
            Save(serializer, things, SavePath(fileName, ThingExtension, extraExtension));
        }

        #endregion
    }
}
