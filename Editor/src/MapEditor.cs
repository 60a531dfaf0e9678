/*
 * Keeps the editor's view of one world made of several map files: the merged MapData, a placement
 * record per map, the open tool forms, id allocation, and queues of things whose attachments or
 * drawing must be recomputed. Load reads every map, thing and editor file of a world, lays the
 * maps out in a grid, moves things into world coordinates and hands the merged data to SetMapData.
 * SetMapData resets editor state, registers ids, loads the map, applies saved view settings and
 * checks attachments. Edits come in through OnMapThingChanged, which only queues things; update
 * drains those queues, recalculates Y or Z, refreshes terrain and animations and re-sorts
 * attachment trees. Save writes one map back, moving its things into map-local coordinates for the
 * write and back again afterwards. Most state is static, so constructing an instance overwrites it
 * for the whole editor.
 */
using System;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Collections.Generic;

using System.Windows.Forms;

using FENRELIX;
using FENRELIX.Code.Things;
using FENRELIX.Code.DataStructures;

using Newtonsoft.Json;
using Microsoft.Xna.Framework;
using System.Reflection;
using Newtonsoft.Json.Linq;

using Debug = FENRELIX.Debug;
using Type = FENRELIX.GameData.Type;
using Valvanix.ToolsUI;

namespace Editor
{
    /// <summary>
    /// Instance members hold the world's map layout and view settings; static members hold the
    /// loaded world and are reached from tools and forms without an instance. SetMapData, called
    /// directly or through Load or NewWorld, must run before anything that reads Settings, because
    /// the constructor leaves Settings null.
    /// </summary>
    public class MapEditor
    {
        public const string DefaultGroupName = "Default";
        public const string NEW_MAP_NAME = "New Map (Unsaved)";
        public static string DEFAULT_PACKAGE_SOURCE_PATH = "PackageSource\\";
        public static string PACKAGE_SOURCE_EXTENSION = ".pkgsrc";
        /// <summary>
        /// The world data that every static lookup goes through. The constructor takes it from the
        /// map and SetMapData replaces it, so lookups made before a load see the map's own data.
        /// </summary>
        private static MapData m_mapData;
        /// <summary>
        /// One record per map file of the open world, holding its file, data, origin in world space
        /// and bounds. Saving and GetEditorData assign each thing to a map by these bounds.
        /// </summary>
        public List<MapEditorData> EditorData = new List<MapEditorData>();
        /// <summary>
        /// Forms added by onFormOpened and removed by onFormClosed; every broadcast method walks
        /// this list in the order the forms were added.
        /// </summary>
        private static List<EditorForm> m_openForms = new List<EditorForm>();
        /// <summary>
        /// Hands out ids for new things. LoadIdReservations replaces it with one limited to this
        /// machine's range, reset clears it, and loading adds every id it finds so that new ids
        /// don't collide with them.
        /// </summary>
        public static IdManager IdManager = new IdManager();
        /// <summary>
        /// Read by LoadMapSettings and rewritten on every Save; the default path is relative to the
        /// working directory.
        /// </summary>
        private string _settingsPath;
        /// <summary>
        /// One key space holds two kinds of entry. Per-map visibility and selectability are stored
        /// under MapEditorData.Id, and the world's camera and per-thing settings are stored under
        /// the world name by Save. A map whose Id equals the world name therefore shares an entry
        /// with the world.
        /// </summary>
        private MapSettingsDictionary _mapSettingsDictionary;
        // settings for this map
        internal MapSettings Settings;
        /// <summary>
        /// LOD
        /// </summary>
        public int Lod;

        /// <summary>
        /// Becomes Saved after a load or a new world and Unsaved after markUnsaved; otherwise it
        /// holds whatever the last Save reported.
        /// </summary>
        public static MapData.SaveStatus SaveStatus { get; private set; }
        public static bool DrawOutlinesOnTop { get; set; }
        /// <summary>
        /// When false, GatherThingsToDraw skips things that are inactive and things that activate
        /// at range.
        /// </summary>
        public static bool ShowInactive { get; set; }
        /// <summary>
        /// When true, GatherThingsToDraw keeps only things with FallIn set.
        /// </summary>
        public static bool ShowFallInOnly { get; set; }
        public static bool DrawLights { get; set; }
        public static bool DrawZValues { get; set; }

        // used by ImportCSV
        public static bool SuppressTerrainAdd { get; set; }
        /// <summary>
        /// While true, OnMapThingChanged still marks things dirty but queues no Y or Z
        /// recalculation, and recalcYAfterDetach and recalcZFromAttachment return at once.
        /// recalcZFromAttachment raises it around its own setLocation call.
        /// </summary>
        public static bool SuppressAttachedThingRecalcs { get; set; }

        /// <summary>
        /// The map the editor draws. SetMapData loads the merged world into it, and floodFillStep
        /// asks it for bounds.
        /// </summary>
        public static Map CurrentMap { get; set; }
        /// <summary>
        /// Owner window for the merge conflict resolver and the target of
        /// UpdateTerrainEditorSelection.
        /// </summary>
        private static EditorMain _editor;
        public static MapData WorldData { get { return m_mapData; } }

        /// <summary>
        /// Filled by OnMapThingChanged with every changed thing that was not just detached; update
        /// recalculates Z for each one and then clears the set.
        /// </summary>
        private static HashSet<MapThing> _thingsNeedingZRecalc = new HashSet<MapThing>();
        /// <summary>
        /// Things that have just lost their parent; update turns their height back into Y before
        /// the Z queue runs.
        /// </summary>
        private static HashSet<MapThing> _thingsNeedingYRecalc = new HashSet<MapThing>();
        /// <summary>
        /// Things whose terrain entry, animation and, for roots, sort scores must be refreshed.
        /// Because this is a set, a thing queued many times between two update calls is processed
        /// once.
        /// </summary>
        private static HashSet<MapThing> _thingsNeedingMarkDirty = new HashSet<MapThing>();

        /// <summary>
        /// Resets the shared static state for this map: the view flags get defaults, the status
        /// becomes Saved, and Settings stays null until SetMapData finds or creates the world's
        /// settings.
        /// </summary>
        public MapEditor(Map map, EditorMain editor)
        {
            CurrentMap = map;
            m_mapData = CurrentMap.Data;
            _editor = editor;

            SaveStatus = MapData.SaveStatus.Saved;
            DrawOutlinesOnTop = true;
            ShowInactive = true;
            ShowFallInOnly = false;
            DrawLights = true;
            _settingsPath = "map.settings";
            _mapSettingsDictionary = new MapSettingsDictionary();
            Settings = null;
        }

        /// <summary>
        /// A missing file leaves the current dictionary in place, but the path is still kept, so
        /// the next Save creates the file there. Malformed JSON throws from DeserializeObject.
        /// </summary>
        public void LoadMapSettings(string settingsPath)
        {
            _settingsPath = settingsPath;
            if (File.Exists(_settingsPath))
            {
                string serializedSettingsDictionary = File.ReadAllText(_settingsPath);
                _mapSettingsDictionary = JsonConvert.DeserializeObject<MapSettingsDictionary>(serializedSettingsDictionary);
            }
        }

        /// <summary>
        /// Reads a JSON object that maps machine names to Min/Max id ranges, rejects overlapping
        /// ranges, and returns true after switching IdManager to this machine's range. When this
        /// machine has no entry, the method reserves the next block, writes the whole file back and
        /// returns false without touching IdManager, so a later call is needed to use the new
        /// range.
        /// </summary>
        public bool LoadIdReservations(string reservationPath)
        {
            Dictionary<string, IdRange> pairs = new Dictionary<string, IdRange>();
            if (File.Exists(reservationPath))
            {
                string serialized = File.ReadAllText(reservationPath);
                JObject json = JObject.Parse(serialized);
                foreach (var property in json.Properties())
                {
                    // Each property becomes one range keyed by its name; its value must hold
                    // integer Min and Max members.
                    pairs[property.Name] = 
                        new IdRange(
                            property.Value["Min"].Value<int>(),
                            property.Value["Max"].Value<int>());
                }
            }

            // Only neighbouring ranges are compared, so overlap detection relies on IdRange's sort
            // order putting any overlapping pair side by side. When the exception is thrown,
            // IdManager and the file are left untouched.
            List<IdRange> ranges = new List<IdRange>(pairs.Values);
            ranges.Sort();
            for (int i = 0; i < ranges.Count - 1; ++i)
            {
                if (IdRange.IsOverlapping(ranges[i], ranges[i + 1]))
                {
                    throw new Exception(string.Format("Overlapping ranges: {0} and {1}", ranges[i], ranges[i + 1]));
                }
            }

            IdRange range;
            // The machine name is the key, so two computers with the same name share one range.
            if (pairs.TryGetValue(Environment.MachineName, out range))
            {
                IdManager = new IdManager(range.Min, range.Max);
                return true;
            }

            // The new range starts at the Max of the last range in IdRange's sort order and spans
            // 10000 IDs. For example, existing ranges 0..10000 and 10000..20000 give this machine
            // 20000..30000. With no file or an empty file it gets 1..10001 (0 is no id).
            int min = ranges.Count > 0 ? ranges[ranges.Count - 1].Max : 1;
            int max = min + 10000;
            pairs[Environment.MachineName] = new IdRange(min, max);

            // Rewrites the file with every entry, the new one included, indented.
            File.WriteAllText(reservationPath, JsonConvert.SerializeObject(pairs, Formatting.Indented));
            return false;
        }

        /// <summary>
        /// Only roots start a pass, because UpdateSortScores reaches every attached descendant from
        /// its root.
        /// </summary>
        private void UpdateAllSortScores()
        {
            foreach (var thing in getAllThings())
            {
                if (thing.IsRoot)
                {
                    UpdateSortScores(thing);
                }
            }
        }

        /// <summary>
        /// Scores a whole attachment tree from its root. The root first computes its own score;
        /// then every thing reached through AttachedIDs, the root included, gets that root score
        /// plus its visit order. Children are pushed in reverse so they pop in list order, which
        /// gives a depth-first pre-order. For a root R with children [A, B], where A holds C, the
        /// iterations are R 0, A 1, C 2, B 3.
        /// </summary>
        private void UpdateSortScores(MapThing rootThing)
        {
            // Parents always have higher sort scores than their children so we can stop descending when we encounter one
            // we've previously visited.
            rootThing.UpdateSortScore();
            ulong rootSortScore = rootThing.SortScore;

            Stack<MapThing> thingStack = new Stack<MapThing>();
            thingStack.Push(rootThing);
            HashSet<MapThing> visited = new HashSet<MapThing>();
            int iteration = 0;
            while (thingStack.Count != 0)
            {
                MapThing thing = thingStack.Pop();
                // The visited set stops a shared or looping link from sending the walk back over
                // things it has already scored.
                visited.Add(thing);
                thing.UpdateSortScore(rootSortScore, iteration);

                // Terrain keeps its own copy of the order, so it is refreshed right after each
                // thing's score changes.
                TerrainEditor.UpdateSortScore(thing);

                ++iteration;

                for (int i = thing.AttachedIDs.Count - 1; i >= 0; --i)
                {
                    int attachedId = thing.AttachedIDs[i];
                    MapThing attachedThing = GetMapThing(attachedId);
                    if (attachedThing != null && !visited.Contains(attachedThing))
                    {
                        thingStack.Push(attachedThing);
                    }
                }
            }
        }

        /// <summary>
        /// Drains the queues filled since the last call, in a fixed order. Forms update first; then
        /// detached things get their Y back and other changed things get their Z. Next, every
        /// touched thing's top parent is added so that whole trees refresh. Finally each queued
        /// thing's terrain entry and animation are refreshed and roots are re-sorted.
        /// </summary>
        public void update()
        {
            foreach (EditorForm form in m_openForms)
            {
                form.update();
            }

            foreach (MapThing thing in _thingsNeedingYRecalc)
            {
                recalcYAfterDetach(thing);
                _thingsNeedingMarkDirty.Add(thing);
            }

            foreach (MapThing thing in _thingsNeedingZRecalc)
            {
                recalcZFromAttachment(thing);
                _thingsNeedingMarkDirty.Add(thing);
            }

            // Iterates over a copy, because adding top parents to the set while it is being
            // enumerated would throw.
            HashSet<MapThing> topParentList = new HashSet<MapThing>(_thingsNeedingMarkDirty);
            foreach (MapThing mapThing in topParentList)
            {
                // A broken parent chain yields null here, and that thing is skipped.
                MapThing topParent = GetTopParent(mapThing);
                if (topParent != mapThing && topParent != null)
                {
                    _thingsNeedingMarkDirty.Add(topParent);
                }
            }

            // Non-root things are re-sorted through their top parent, which the step above has
            // already put in the set.
            foreach (MapThing thing in _thingsNeedingMarkDirty)
            {
                TerrainEditor.markDirty(thing);
                UpdateAnimFromMapThing(thing);

                if (thing.IsRoot)
                {
                    UpdateSortScores(thing);
                }
            }
            _thingsNeedingYRecalc.Clear();
            _thingsNeedingZRecalc.Clear();
            _thingsNeedingMarkDirty.Clear();
        }

        /// <summary>
        /// Creates a thing with the next free id in the Default group and adds it with terrain
        /// registration and change tracking.
        /// </summary>
        public static MapThing addThing(Type type, string name, Vector2 location)
        {
            string firstGroupName = DefaultGroupName;

            MapThing thing = new MapThing(type, name, location, firstGroupName, IdManager.Next());
            addThing(thing, false, true);
            return thing;
        }

        /// <summary>
        /// The id is used as given and is not checked against IdManager; replaceSelection relies on
        /// this to give a new thing the id of the thing it replaces.
        /// </summary>
        public static MapThing addThing(Type type, string name, Vector2 location, int id, string groupName, bool checkTerrain = true)
        {
            MapThing thing = new MapThing(type, name, location, groupName, id);
            addThing(thing, false, checkTerrain);
            return thing;
        }

        /// <summary>
        /// Puts the thing in its first group, creating that group if needed, registers it with
        /// terrain when asked to and not suppressed, and marks the world unsaved. Undo and redo
        /// pass isFromUndoRedo true so ChangedHandler is not subscribed again; every other call
        /// adds one more subscription.
        /// </summary>
        public static void addThing(MapThing thing, bool isFromUndoRedo, bool checkTerrain = true)
        {
            MapThingGroup group = getGroup(thing.getFirstGroupName());
            group.add(thing);
            if (checkTerrain)
            {
                if (thing.drawWithTerrain() && !SuppressTerrainAdd)
                {
                    TerrainEditor.addThing(thing);
                }
            }

            if (!isFromUndoRedo)
            {
                thing.ChangedHandler += OnMapThingChanged;
            }

            validateIds();
            markUnsaved();
        }

        /// <summary>
        /// Keeps the first thing seen with each id, walking groups in list order, and drops any
        /// later thing with the same id. A dropped thing is removed from its group and its id is
        /// passed to IdManager.Remove; with id 7 in group A and then in group B, the copy in B
        /// goes. Removals are made after each group's loop, not during it.
        /// </summary>
        private static void cleanupIds()
        {
            HashSet<int> knownIds = new HashSet<int>();
            foreach (var group in m_mapData.ThingGroups)
            {
                List<MapThing> uniqueThings = new List<MapThing>();
                foreach (var thing in group.getThings())
                {
                    int id = thing.getID();
                    if (knownIds.Contains(id))
                    {
                        uniqueThings.Add(thing);
                    }
                    else
                    {
                        knownIds.Add(id);
                    }
                }

                foreach (var thingToRemove in uniqueThings)
                {
                    group.remove(thingToRemove);
                    IdManager.Remove(thingToRemove.Id);
                }
            }
        }

        private static void validateIds()
        {
            HashSet<int> knownIds = new HashSet<int>();
            foreach (var group in m_mapData.ThingGroups)
            {
                foreach (var thing in group.getThings())
                {
                    int id = thing.getID();
                    knownIds.Add(id);
                }
            }
        }

        /// <summary>
        /// Shared by every validateChildren call and cleared at the start of each, so two calls
        /// must not overlap.
        /// </summary>
        static Stack<MapThing> validationStack = new Stack<MapThing>(64);
        /// <summary>
        /// Walks every thing reachable from mapThing through AttachedIDs and fails at the first one
        /// whose Y differs from mapThing's; ids that don't resolve are skipped. A root at Y 100
        /// with a child at 100 and a grandchild at 90 returns false.
        /// </summary>
        private static bool validateChildren(MapThing mapThing)
        {
            validationStack.Clear();
            float yLocation = mapThing.Location.Y;

            validationStack.Push(mapThing);
            while (validationStack.Count > 0)
            {
                mapThing = validationStack.Pop();
                if (mapThing.Location.Y != yLocation)
                {
                    return false;
                }

                foreach (int id in mapThing.AttachedIDs)
                {
                    MapThing child = getThing(id);
                    if (child != null)
                    {
                        validationStack.Push(child);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Follows AttachToID upward and fails only when a link names a thing that can't be found;
        /// reaching a thing whose AttachToID is 0 or below counts as success.
        /// </summary>
        private static bool validateParents(MapThing mapThing)
        {
            while (mapThing.AttachToID > 0)
            {
                int parentId = mapThing.AttachToID;
                mapThing = getThing(parentId);
                if (mapThing == null)
                {
                    return false;
                }
            }

            return true;
        }

        // Ensures that all parents and children have consistent y-locations
        static private bool validateAttachment(MapThing mapThing)
        {
            if (mapThing == null)
            {
                return true;
            }

            // Things that have a parent, or that have no children, are checked only for a broken
            // chain above them. A root with children is checked for equal Y through its whole
            // tree.
            if (mapThing.AttachedIDs.Count == 0 || mapThing.AttachToID != 0)
            {
                return validateParents(mapThing);
            }
            else
            {
                return validateChildren(mapThing);
            }
        }

        /// <summary>
        /// Shows a single dialog at the first failing thing and stops, so it does not report how
        /// many attachments are bad.
        /// </summary>
        private static void validateAttachments()
        {
            foreach (MapThingGroup group in m_mapData.ThingGroups)
            {
                foreach (MapThing mapThing in group.getThings())
                {
                    if (!validateAttachment(mapThing))
                    {
                        Dialog.Error("There are attachments in this map with incorrect Y/Z values.  Please run a Fix Attachment Issues from the Tools menu to fix.", "Z Instability Detected");
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Moves a thing into another group, creating that group on demand. The old group is found
        /// by the thing's current first group name, which has to be read before setGroupName
        /// changes it.
        /// </summary>
        public static void setGroup(MapThing thing, string newGroupName)
        {
            MapThingGroup oldGroup = getGroup(thing.getFirstGroupName());
            if (oldGroup != null)
            {
                oldGroup.remove(thing);
            }

            MapThingGroup newGroup = getGroup(newGroupName);
            newGroup.add(thing);

            thing.setGroupName(newGroupName);
            validateIds();
        }

        public static List<MapThing> getAllThings()
        {
            return m_mapData.getAllThings();
        }

        /// <summary>
        /// Ids of zero or below mean no thing, which is how an AttachToID of 0 reads as having no
        /// parent.
        /// </summary>
        public static MapThing getThing(int id)
        {
            if (id <= 0)
            {
                return null;
            }
            return m_mapData.getMapThing(id);
        }

        /// <summary>
        /// A map with no settings entry counts as selectable; a hidden map counts as unselectable
        /// as well.
        /// </summary>
        private List<Rectangle> GetUnselectableMapRects()
        {
            List<Rectangle> unselectableRects = new List<Rectangle>(EditorData.Count);

            MapSettings mapSettings;
            foreach (var mapData in EditorData)
            {
                if (_mapSettingsDictionary.TryGetValue(mapData.Id, out mapSettings))
                {
                    if (!mapSettings.Visible || !mapSettings.Selectable)
                    {
                        unselectableRects.Add(mapData.Bounds);
                    }
                }
            }

            return unselectableRects;
        }

        /// <summary>
        /// Per-thing selectable and visible settings are checked before map areas. A thing is
        /// tested against each map rectangle by its location point only, so a large thing whose
        /// location lies outside a locked map stays selectable.
        /// </summary>
        private bool IsSelectable(MapThing thing, List<Rectangle> unselectableRects)
        {
            if (!Settings.IsSelectable(thing.getID()))
            {
                return false;
            }

            if (!Settings.IsVisible(thing.getID()))
            {
                return false;
            }

            foreach (var rect in unselectableRects)
            {
                if (rect.Contains(thing.Location))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Holding Alt at the moment of the call returns every thing and bypasses all settings.
        /// </summary>
        public List<MapThing> getSelectableThings()
        {
            List<MapThing> all = getAllThings();

            if (isAltDown())
            {
                return all;
            }

            List<MapThing> selectable = new List<MapThing>();
            List<Rectangle> unselectableRects = GetUnselectableMapRects();
            foreach (MapThing thing in all)
            {
                if (IsSelectable(thing, unselectableRects))
                {
                    selectable.Add(thing);
                }
            }
            return selectable;
        }

        public static bool isAltDown()
        {
            return ((Control.ModifierKeys & Keys.Alt) != 0);
        }

        /// <summary>
        /// Creates and stores a default entry on first use, so even reading a map's flags adds that
        /// map to the dictionary Save writes out.
        /// </summary>
        private MapSettings GetSettings(MapEditorData editorData)
        {
            MapSettings setting;
            if (!_mapSettingsDictionary.TryGetValue(editorData.Id, out setting))
            {
                setting = new MapSettings();
                _mapSettingsDictionary[editorData.Id] = setting;
            }
            return setting;
        }

        public bool GetMapSelectable(MapEditorData editorData)
        {
            return GetSettings(editorData).Selectable;
        }

        public bool GetMapVisible(MapEditorData editorData)
        {
            return GetSettings(editorData).Visible;
        }

        /// <summary>
        /// This setter and the three after it change the stored entry in place; nothing reaches
        /// disk until Save.
        /// </summary>
        public void SetMapSelectable(MapEditorData editorData)
        {
            GetSettings(editorData).Selectable = true;
        }

        public void SetMapUnselectable(MapEditorData editorData)
        {
            GetSettings(editorData).Selectable = false;
        }

        public void ShowMap(MapEditorData editorData)
        {
            GetSettings(editorData).Visible = true;
        }

        public void HideMap(MapEditorData editorData)
        {
            GetSettings(editorData).Visible = false;
        }

        public static List<MapThingGroup> getThingGroups()
        {
            return m_mapData.ThingGroups;
        }

        /// <summary>
        /// Works like GetUnselectableMapRects but collects hidden maps only; a map without an entry
        /// counts as visible.
        /// </summary>
        private List<Rectangle> GetInvisibleMapRects()
        {
            List<Rectangle> invisibleRects = new List<Rectangle>(EditorData.Count);

            MapSettings mapSettings;
            foreach (var mapData in EditorData)
            {
                if (_mapSettingsDictionary.TryGetValue(mapData.Id, out mapSettings))
                {
                    if (!mapSettings.Visible)
                    {
                        invisibleRects.Add(mapData.Bounds);
                    }
                }
            }

            return invisibleRects;
        }

        private bool IsVisible(MapThing thing, List<Rectangle> invisibleRects)
        {
            foreach (var rect in invisibleRects)
            {
                if (rect.Contains(thing.Location))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Fills the caller's lists for one frame, appending to drawLists and lights without
        /// clearing them. s_light3Ds gets every light before any filter runs. lights gets things
        /// with light data that pass the settings, activity, fall-in, map and size filters, even
        /// when they are off screen. drawLists gets only things whose screen area meets the
        /// camera's.
        /// </summary>
        public void GatherThingsToDraw(List<MapThing>[] drawLists, List<MapThing> lights)
        {
            s_light3Ds.Clear();
            List<Rectangle> invisibleRects = GetInvisibleMapRects();
            // Converts the camera area to screen space so it can be compared with getScreenArea.
            Rectangle screenBounds = Functions.worldToScreenArea(Camera.GetArea());
            foreach (var group in m_mapData.ThingGroups)
            {
                foreach (var mapThing in group.getThings())
                {
                    if (mapThing.IsLight)
                    {
                        s_light3Ds.Add(mapThing);
                    }

                    // The per-thing hidden setting comes from the world's Settings, which
                    // SetMapData must already have set.
                    if (!Settings.IsVisible(mapThing.getID())) continue;

                    if (!ShowInactive && (!mapThing.Active || mapThing.ActivateAtRange)) continue;

                    if (ShowFallInOnly && !mapThing.FallIn) continue;

                    if (!IsVisible(mapThing, invisibleRects)) continue;


                    // Size culling skips a thing whose screen area in pixels is below Lod, and
                    // this applies to lights as well. With Lod 150, a 10 by 10 thing (area 100) is
                    // dropped and a 13 by 12 thing (area 156) is kept; Lod 0 keeps everything.
                    Rectangle rect = mapThing.getScreenArea();
                    // LOD scaling
                    if (rect.Width * rect.Height < Lod)
                    {
                        continue;
                    }

                    if (mapThing.ThingData != null && mapThing.ThingData.Light != null)
                    {
                        lights.Add(mapThing);
                    }

                    if (screenBounds.Intersects(rect))
                    {
                        // DrawLayer is used as an index, so drawLists needs one slot per DrawLayer
                        // value. Things on a terrain layer go with the TERRAIN layer, under the
                        // standing things.
                        drawLists[(int)(mapThing.drawWithTerrain() ? DrawLayer.TERRAIN : mapThing.DrawLayer)].Add(mapThing);
                    }
                }
            }
        }

        /// <summary>
        /// Refilled on each GatherThingsToDraw call. getLight3Ds returns this same list, so callers
        /// see its contents change on the next gather.
        /// </summary>
        public static List<MapThing> s_light3Ds = new List<MapThing>(128);
        public static List<MapThing> getLight3Ds()
        {
            return s_light3Ds;
        }

        public static MapThingGroup getGroup(MapThing thing)
        {
            return getGroup(thing.getFirstGroupName());
        }

        /// <summary>
        /// Uses an exact, case-sensitive match. A name that isn't found creates the group, so only
        /// a null name returns null.
        /// </summary>
        public static MapThingGroup getGroup(string name)
        {
            if (name == null)
            {
                return null;
            }

            foreach (var group in m_mapData.ThingGroups)
            {
                if (group.getName().Equals(name))
                {
                    return group;
                }
            }
            return addGroup(name);
        }

        /// <summary>
        /// Calling it with an existing name returns that group unchanged.
        /// </summary>
        public static MapThingGroup addGroup(string name)
        {
            MapThingGroup group = m_mapData.ThingGroups.Find(g => g.Name == name);
            if (group == null)
            {
                group = new MapThingGroup(name);
                m_mapData.ThingGroups.Add(group);
            }
            return group;
        }

        public string getName()
        {
            return m_mapData.Name;
        }

        public static Vector2 getLocation(MapThing thing)
        {
            return new Vector2()
            {
                X = thing.getLocationX(),
                Y = thing.getLocationY()
            };
        }

        /// <summary>
        /// Adds the whole connected attachment set around thing, depth first: its parent chain,
        /// those parents' other children and all descendants. The list doubles as the visited set,
        /// so each thing appears once and loops end. The starting thing is added only if it is
        /// reached back through its parent.
        /// </summary>
        public static void addAllAttachments(MapThing thing, List<MapThing> attachments)
        {
            if (thing == null) return;

            MapThing parent = getThing(thing.AttachToID);
            if (parent != null && !attachments.Contains(parent))
            {
                attachments.Add(parent);
                addAllAttachments(parent, attachments);
            }
            foreach (int id in thing.AttachedIDs)
            {
                MapThing child = getThing(id);
                if (child != null && !attachments.Contains(child))
                {
                    attachments.Add(child);
                    addAllAttachments(child, attachments);
                }
            }
        }

        /// <summary>
        /// Adds every descendant of each selected thing to the selection without clearing it.
        /// </summary>
        public static void SelectChildren()
        {
            List<SelectedThing> selected = SelectionManager.getSelectedThings();
            List<MapThing> thingsToSelect = new List<MapThing>();
            foreach (SelectedThing selectedThing in selected)
            {
                SelectChildrenRecursive(selectedThing.getThing(), thingsToSelect);
            }
            SelectionManager.addThings(thingsToSelect);
        }

        /// <summary>
        /// There is no visited check, so a thing reached from two selected ancestors is listed
        /// twice.
        /// </summary>
        private static void SelectChildrenRecursive(MapThing mapThing, List<MapThing> thingsToSelect)
        {
            foreach (int id in mapThing.AttachedIDs)
            {
                MapThing child = getThing(id);
                if (child != null)
                {
                    thingsToSelect.Add(child);
                    SelectChildrenRecursive(child, thingsToSelect);
                }
            }
        }

        public static void SelectParents()
        {
            List<SelectedThing> selected = SelectionManager.getSelectedThings();
            List<MapThing> thingsToSelect = new List<MapThing>();
            foreach (SelectedThing selectedThing in selected)
            {
                SelectParentsRecursive(selectedThing.getThing(), thingsToSelect);
            }
            SelectionManager.addThings(thingsToSelect);
        }

        private static void SelectParentsRecursive(MapThing mapThing, List<MapThing> thingsToSelect)
        {
            MapThing parent = getThing(mapThing.AttachToID);
            if (parent != null)
            {
                thingsToSelect.Add(parent);
                SelectParentsRecursive(parent, thingsToSelect);
            }
        }

        /// <summary>
        /// Replaces the selection with the parent of the first selected thing that has one; if none
        /// is found, the selection is left alone.
        /// </summary>
        public static void SelectDirectParent()
        {
            MapThing parent = null;
            List<SelectedThing> selected = SelectionManager.getSelectedThings();
            foreach (SelectedThing selectedThing in selected)
            {
                parent = GetMapThing(selectedThing.getThing().AttachToID);
                if (parent != null)
                {
                    break;
                }
            }
            if (parent != null)
            {
                SelectionManager.clear();
                SelectionManager.addThing(parent);
            }
        }


        /// <summary>
        /// Adds to the current selection rather than replacing it. When attachments are not being
        /// viewed, each hit pulls in its whole attachment set, including parts outside the area or
        /// otherwise unselectable.
        /// </summary>
        public void selectAllInArea(Rectangle screenArea)
        {
            List<MapThing> thingsInArea = new List<MapThing>();
            foreach (MapThing thing in getSelectableThings())
            {
                Rectangle thingBox = thing.CalcSelectionArea();
                if (thingBox.Intersects(screenArea))
                {
                    thingsInArea.Add(thing);

                    if (!EditorMain.ViewAttachments)
                    {
                        addAllAttachments(thing, thingsInArea);
                    }
                }
            }
            SelectionManager.addThings(thingsInArea);
        }

        public void selectAll()
        {
            SelectionManager.clear();
            SelectionManager.addThings(getSelectableThings());
        }

        /// <summary>
        /// Unlike selectAll, this includes things hidden or locked by settings or by map areas.
        /// </summary>
        public void selectEverything()
        {
            SelectionManager.clear();
            SelectionManager.addThings(getAllThings());
        }

        /// <summary>
        /// Matches the first group name across all things and ignores selectability; the HashSet
        /// overload considers selectable things only.
        /// </summary>
        public void SelectGroups(List<string> groupNames)
        {
            SelectionManager.clear();
            var things = from t in getAllThings()
                         where groupNames.Contains(t.getFirstGroupName())
                         select t;
            SelectionManager.addThings(things.ToList());
        }

        /// <summary>
        /// Reloads game data and rebuilds every thing's editor helpers. Any exception ends the
        /// reload with no message, and things after the failing one keep their old helpers.
        /// </summary>
        public static void HotLoad()
        {
            try
            {
                GameDataManager.readGameData();

                foreach (MapThing thing in getAllThings())
                {
                    thing.setupEditorHelpers(true);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Adds every selectable thing whose name matches the name of any selected thing; the inner
        /// break stops checking once one match is found.
        /// </summary>
        public void selectAllOfCurrentName()
        {
            List<SelectedThing> selected = SelectionManager.getSelectedThings();
            List<MapThing> selectOfType = new List<MapThing>();
            foreach (MapThing thing in getSelectableThings())
            {
                foreach (SelectedThing selectedThing in selected)
                {
                    if (thing.getName() == selectedThing.getThing().getName())
                    {
                        selectOfType.Add(thing);
                        break;
                    }
                }
            }
            SelectionManager.addThings(selectOfType);
        }

        /// <summary>
        /// Frozen things are kept, and if nothing is left the method returns before touching undo.
        /// Undo records the things before they are deleted; after that, the selection itself is
        /// deleted and the main window is told.
        /// </summary>
        public void deleteSelection()
        {
            List<MapThing> selected = new List<MapThing>();
            foreach (SelectedThing selectedThing in SelectionManager.getSelectedThings())
            {
                MapThing thing = selectedThing.getThing();
                if (!thing.Frozen)
                {
                    selected.Add(thing);
                }
            }

            if (selected.Count == 0)
            {
                return;
            }
            UndoManager.registerThingDeletion(selected);
            deleteThings(selected);
            SelectionManager.delete();
            markUnsaved();
            Program.getEditor().onThingDeleted();
        }

        /// <summary>
        /// The selection is cleared even when the id isn't found.
        /// </summary>
        public static void SelectAndCenter(int id)
        {
            SelectionManager.clear();

            MapThing thing = WorldData.getMapThing(id);
            if (thing == null)
            {
                return;
            }

            SelectionManager.addThing(thing);
            SelectionManager.centerCamera(true);
        }

        /// <summary>
        /// Works in two passes: every thing first leaves its groups and terrain, then links are
        /// cut. With removeAttachments false, the ids in AttachToID and AttachedIDs keep their
        /// values.
        /// </summary>
        public static void deleteThings(List<MapThing> toDelete, bool removeAttachments = true)
        {
            foreach (MapThing mapThing in toDelete)
            {
                preDeleteThing(mapThing);
            }

            foreach (MapThing mapThing in toDelete)
            {
                postDeleteThing(mapThing, removeAttachments);
            }
        }

        /// <summary>
        /// Removes the thing from every group, not only the first one named on it.
        /// </summary>
        private static void preDeleteThing(MapThing thing)
        {
            foreach (MapThingGroup group in m_mapData.ThingGroups)
            {
                group.remove(thing);
            }
            TerrainEditor.deleteThing(thing);
            markUnsaved();
        }

        /// <summary>
        /// The parent drops the deleted id and each child gets AttachToID 0. The deleted thing's
        /// own AttachToID and AttachedIDs keep their values, and children keep their current Y and
        /// Z.
        /// </summary>
        private static void postDeleteThing(MapThing thing, bool removeAttachments = true)
        {
            if (!removeAttachments)
            {
                return;
            }
            // break attachements
            MapThing parent = getThing(thing.AttachToID);
            if (parent != null)
            {
                parent.AttachedIDs.Remove(thing.getID());
            }
            foreach (int id in thing.AttachedIDs)
            {
                MapThing child = getThing(id);
                if (child != null)
                {
                    child.AttachToID = 0;
                }
            }
        }

        /// <summary>
        /// Replaces each selected thing with a new one of the given type and name, at the same
        /// location and with the same id and group, and copies the old thing's attributes onto it.
        /// The old things are deleted with their links left in place. Undo receives the deletion
        /// and the placement as two separate records. ChangingSelection stays raised for the whole
        /// replacement.
        /// </summary>
        public static void replaceSelection(string name, Type type)
        {
            if (name == null)
            {
                return;
            }

            EditorMain.ChangingSelection = true;
            List<MapThing> selected = new List<MapThing>();
            foreach (SelectedThing selectedThing in SelectionManager.getSelectedThings())
            {
                selected.Add(selectedThing.getThing());
            }
            UndoManager.registerThingDeletion(selected);
            deleteThings(selected, false);
            SelectionManager.clear();
            List<MapThing> added = new List<MapThing>();
            {
                int index = 0;
                foreach (MapThing mapThing in selected)
                {
                    // Preserve the old copy function behavior of keeping the same ID when replacing a thing to support attachements.
                    MapThing newThing = addThing(type, name, mapThing.getLocation(), mapThing.getID(),
                        mapThing.getFirstGroupName(), false);
                    // Terrain registration waits until the attributes have been copied, which is
                    // why addThing was called with checkTerrain false.
                    newThing.copyAttributes(mapThing);

                    if (newThing.drawWithTerrain() && !SuppressTerrainAdd)
                    {
                        TerrainEditor.addThing(newThing);
                    }
                    added.Add(newThing);
                    ++index;
                }

                SelectionManager.addThings(added);
                UndoManager.registerThingPlaced(added);
                markUnsaved();
            }
            EditorMain.ChangingSelection = false;
        }

        /// <summary>
        /// Fills empty space around location with copies of one thing, on a grid taken from its
        /// texture. A transparent top-left pixel marks the texture as isometric: neighbours then
        /// lie diagonally at half the width and half the height, and the start snaps to the
        /// isometric grid. Otherwise neighbours lie a full width left or right or a full height up
        /// or down, and the start snaps to the orthogonal cell holding the texture rectangle. A 128
        /// by 64 isometric tile steps by (±64, ±32). All placements become one undo record.
        /// </summary>
        public static void floodFill(Vector2 location, string name, Type type)
        {
            Vector2 origin = Vector2.Zero;
            Vector2 scale = Vector2.Zero;

            TextureHandle texture = AssetManager.GetThingTexture(type, name, ref origin, ref scale);
            // The click point is shifted by the origin returned for the texture before any
            // snapping.
            location += origin;

            if (texture.IsNull)
            {
                return;
            }
            int width = texture.Width;
            int height = texture.Height;

            GridType gridType = GridType.ORTHOGONAL;
            int size = texture.Width * texture.Height;
            Color[] data = new Color[size];
            // Every pixel is read, although only the first one is tested.
            texture.Texture.GetData<Color>(data);
            if (data[0].A == 0)
            {
                gridType = GridType.ISOMETRIC;
            }

            List<MapThing> thingsAdded = new List<MapThing>();
            Vector2 origLocation = Vector2.Zero;
            Vector2[] offsets = new Vector2[4];

            if (gridType == GridType.ISOMETRIC)
            {
                offsets[0] = new Vector2(-(width / 2f), -(height / 2f));
                offsets[1] = new Vector2(width / 2f, -(height / 2f));
                offsets[2] = new Vector2(-(width / 2f), height / 2f);
                offsets[3] = new Vector2(width / 2f, height / 2f);
                origLocation = Functions.snapToIsometricGridCenter(location, 256);
            }
            else // GridType.ORTHOGONAL
            {
                offsets[0] = new Vector2(-width, 0);
                offsets[1] = new Vector2(width, 0);
                offsets[2] = new Vector2(0, height);
                offsets[3] = new Vector2(0, -height);
                Rectangle rect = Functions.getRectangle(location, texture);
                origLocation = Functions.snapToOrthogonalGridCenter(rect);
            }

            floodFillStep(origLocation, name, type, offsets, thingsAdded);
            UndoManager.registerThingPlaced(thingsAdded);
        }

        /// <summary>
        /// A recursive four-way fill. It stops once more than 1024 things have been placed, so one
        /// fill places at most 1025. A step also stops when it falls outside the map or too close
        /// to a thing of the same type. The closeness limit is one less than the smaller absolute
        /// component of offsets[3]: 31 for a 128 by 64 isometric tile (min(64, 32) − 1), and 63 for
        /// a 64-high orthogonal tile (|−64| − 1).
        /// </summary>
        static private void floodFillStep(Vector2 location, string name, Type type, Vector2[] offsets, List<MapThing> thingsAdded)
        {
            if (thingsAdded.Count > 1024) {
                return;
            }

            if (!CurrentMap.isInBounds(location))
            {
                return;
            }

            // Adjust for inaccuracy in the grid snapping.
            float near = Math.Abs(Math.Min(offsets[3].X, offsets[3].Y)) - 1;
            // Any thing of the same type counts, whatever its name, including things this fill has
            // already placed.
            if (isNearThing(location, near, type, null))
            {
                return;
            }

            MapThing newThing = addThing(type, name, location);
            thingsAdded.Add(newThing);

            floodFillStep(Vector2.Add(location, offsets[0]), name, type, offsets, thingsAdded);
            floodFillStep(Vector2.Add(location, offsets[1]), name, type, offsets, thingsAdded);
            floodFillStep(Vector2.Add(location, offsets[2]), name, type, offsets, thingsAdded);
            floodFillStep(Vector2.Add(location, offsets[3]), name, type, offsets, thingsAdded);
        }

        /// <summary>
        /// Only floodFill uses this, to choose the neighbour offsets.
        /// </summary>
        enum GridType
        {
            ORTHOGONAL,
            ISOMETRIC
        }

        /// <summary>
        /// A name is valid when Map.WorldName gives the current world's name and the directory
        /// holds no .map_text file of that name yet.
        /// </summary>
        private bool ValidateMapName(string directory, string mapName, string worldName)
        {
            if (Map.WorldName(mapName) != worldName)
            {
                Dialog.Error("Invalid map name, must begin with " + worldName, mapName);
                return false;
            }

            if (File.Exists(Path.Combine(directory, Path.ChangeExtension(mapName, ".map_text"))))
            {
                Dialog.Error("Map already exists, please use a new name", mapName);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Asks for a map name until a valid one is given; without allowCancel, the loop ends only
        /// on a valid name. The map is added to EditorData and the forms are told; nothing is
        /// written to disk and SaveStatus is left as it was.
        /// </summary>
        public void NewMap(bool allowCancel = true)
        {
            string directory = EditorMain.GetDefaultMapPath();

            string value;
            value = WorldData.Name;
            DialogResult result;
            do
            {
                if (allowCancel)
                {
                    result = Dialog.PromptWithCancel("Please name your map", "New Map", value, out value);
                    if (result == DialogResult.Cancel)
                    {
                        return;
                    }
                }
                else
                {
                    value = Dialog.Prompt("Please name your map", "New Map", value);
                }
            } while (!ValidateMapName(directory, value, WorldData.Name));

            string fullFileName = Path.Combine(directory, Path.ChangeExtension(value, ".map_text"));
            CreateMap(fullFileName, value);
            onNewMap(EditorData, WorldData);
        }

        /// <summary>
        /// Places the new map 1024 units right of the rightmost map, top-aligned with the highest
        /// one; the first map of a world sits at (0, 0). With right edges at 2000 and 3500 and tops
        /// at −500 and 0, the origin is (4524, −500). The map gets a random color.
        /// </summary>
        private void CreateMap(string fullFileName, string mapName)
        {
            MapData mapData = new MapData();
            mapData.Name = mapName;

            int x = 0;
            int y = 0;
            if (EditorData.Count > 0)
            {
                x = EditorData.Max(e => e.Bounds.Right) + 1024;
                y = EditorData.Min(e => e.Bounds.Top);
            }

            Point origin = new Point(x, y);
            EditorData.Add(new MapEditorData(fullFileName, mapData, origin, RandomColor()));
        }

        /// <summary>
        /// A world name must contain letters only, and no existing .map_text file may belong to
        /// that world.
        /// </summary>
        private bool ValidateWorldName(string directory, string worldName)
        {
            // char.IsLetter accepts any Unicode letter, and an empty name passes this test because
            // All is true when there are no characters.
            if (!worldName.All(char.IsLetter))
            {
                Dialog.Error("Invalid World name, can only contain letters: " + worldName, worldName);
                return false;
            }

            var mapFiles = Directory.GetFiles(directory, "*.map_text");
            var duplicates = mapFiles.Count(f => Map.WorldName(Path.GetFileName(f)) == worldName);
            if (duplicates > 0)
            {
                Dialog.Error("World already exists, please use a new name", worldName);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Starts an empty world. It asks for a name until the name is letters only and unused,
        /// clears the map list, and installs fresh data with a Default terrain layer and a Default
        /// group. It then requires the first map's name, and sets SaveStatus to Saved last, after
        /// that map exists.
        /// </summary>
        public void NewWorld()
        {
            string directory = EditorMain.GetDefaultMapPath();

            string value = "NewWorld";
            DialogResult result;
            do
            {
                result = Dialog.PromptWithCancel("Please name your World", "New World", value, out value);
                if (result == DialogResult.Cancel)
                {
                    return;
                }
            } while (!ValidateWorldName(directory, value));

            EditorData.Clear();
            MapData mapData = new MapData();
            mapData.TerrainLayerData.Add(new TerrainLayerData(DefaultGroupName));
            mapData.Name = Map.WorldName(value);
            // SetMapData clears selection, spawns, undo history and ids before the first map is
            // created.
            SetMapData(mapData);
            addGroup(DefaultGroupName);
            NewMap(false);

            SaveStatus = MapData.SaveStatus.Saved;
        }

        /// <summary>
        /// Clears everything tied to the previous world before new data is installed.
        /// </summary>
        private static void reset()
        {
            SelectionManager.delete();
            SpawnEditor.clear();
            UndoManager.clear();
            IdManager.Reset();
        }

        public static void markUnsaved()
        {
            SaveStatus = MapData.SaveStatus.Unsaved;
        }

        /// <summary>
        /// Each bad value gets its own dialog and is reset: a location to (0, 0), a scale to 1 and
        /// an OffsetZ to 0.
        /// </summary>
        private void ValidateMapThings(IEnumerable<MapThing> things)
        {
            foreach (MapThing thing in things)
            {
                if (!Debug.IsValid(thing.Location))
                {
                    Dialog.Error(String.Format("Invalid location for {0}, reseting to (0,0)", thing), "Invalid");
                    thing.Location = Vector2.Zero;
                }

                if (!Debug.IsValid(thing.Scale))
                {
                    Dialog.Error(String.Format("Invalid Scale for {0}, reseting to 1", thing), "Invalid");
                    thing.Scale = 1f;
                }

                if (!Debug.IsValid(thing.OffsetZ))
                {
                    Dialog.Error(String.Format("Invalid OffsetZ for {0}, reseting to 0", thing), "Invalid");
                    thing.OffsetZ = 0f;
                }
            }
        }

        /// <summary>
        /// Writes one map of the world. The editor record goes to a .editor_text file. The map's
        /// data receives the world's terrain layers, spawn points and empty groups named after the
        /// world's groups, and its things move into map-local coordinates for the map and thing
        /// text writes. Afterwards terrain layers and groups are emptied again and the things move
        /// back, even if a write failed. A failure in either write leaves SaveStatus Unsaved; a
        /// failure writing settings does not.
        /// </summary>
        public MapData.SaveStatus Save(string fullFileName, MapEditorData editorData)
        {
            bool error = false;
            string successFileName = Path.GetFileNameWithoutExtension(fullFileName);
            try
            {
                string editorFile = Path.ChangeExtension(fullFileName, ".editor_text");
                File.WriteAllText(editorFile, editorData.Serialize());
            }
            catch (Exception e)
            {
                Debug.logError(e.Message);
                Debug.logError(e.StackTrace);
                error = true;
            }

            // This map's own MapData is borrowed as the file image and keeps the spawn points
            // copied into it.
            MapData data = editorData.Data;

            // Clear unwanted data
            data.TerrainLayerData.Clear();
            data.TerrainLayerData.AddRange(WorldData.TerrainLayerData);
            // The Spawn Editor's list is the world's spawn points.
            data.SpawnPointData.Clear();
            data.SpawnPointData.AddRange(SpawnEditor.getSpawnPointData());
            data.ThingGroups.Clear();
            foreach(MapThingGroup group in WorldData.ThingGroups)
            {
                data.ThingGroups.Add(new MapThingGroup(group.Name));
            }

            // Things belong to this map by the same bounds test GetEditorData uses, so a thing
            // dragged onto a neighbouring map is saved with that map.
            List<MapThing> things = GetThings(editorData);

            // move all things local to their map
            var origin = editorData.Origin.ToVector2();
            foreach (var thing in things)
            {
                thing.Location -= origin;
            }
            // Validation runs on local coordinates, so a bad location ends up at the map origin
            // once the finally block adds the origin back.
            ValidateMapThings(things);

            data.Name = successFileName;
            try
            {
                data.SaveMapText(MapData.Serializer, fullFileName);
                data.SaveThingText(MapData.Serializer , things, fullFileName);
            }
            catch (Exception e)
            {
                Debug.logError(e.Message);
                Debug.logError(e.StackTrace);
                error = true;
            }
            finally
            {
                data.TerrainLayerData.Clear();
                data.ThingGroups.Clear();

                // The finally block puts things back in world space on every path, including a
                // failed write.
                foreach (var thing in things)
                {
                    thing.Location += origin;
                }
            }

            // This reflects only the current call, even though other maps of the world may still
            // have unsaved changes.
            SaveStatus = error ? MapData.SaveStatus.Unsaved : MapData.SaveStatus.Saved;

            // Settings must already exist; SetMapData makes sure it does.
            Settings.Location = Camera.getLocation();
            Settings.Zoom = Camera.Zoom;
            // Settings are stored under the world name, so every map of the world shares one
            // camera and one per-thing settings entry.
            _mapSettingsDictionary[WorldData.Name] = Settings;
            try
            {
                String serializedMapSettingsDictionary = JsonConvert.SerializeObject(_mapSettingsDictionary); ;
                File.WriteAllText(_settingsPath, serializedMapSettingsDictionary);
            }
            catch (Exception e)
            {
                Debug.logError(e.Message);
                Debug.logError(e.StackTrace);
            }
            return SaveStatus;
        }

        /// <summary>
        /// Installs a world. It clears editor state, registers every id, drops things with repeated
        /// ids, loads the map and its spawns, and restores the camera and per-thing flags from
        /// saved settings. It then tells the forms, initialises terrain, and finally reports and
        /// repairs attachment problems. The forms are told before terrain is initialised.
        /// </summary>
        public void SetMapData(MapData mapData)
        {
            reset();
            m_mapData = mapData;

            Stopwatch sw = Stopwatch.StartNew();
            // MapData id registration must happen before terrain updates.
            foreach (MapThing thing in m_mapData.getAllThings())
            {
                IdManager.Add(thing.getID());
            }
            sw.Stop();
            Debug.logMessage("Register ids: " + sw.ElapsedMilliseconds);
            // Ids are registered first so that cleanupIds can take duplicates back out of
            // IdManager.
            cleanupIds();
            validateIds();
            CurrentMap.load(m_mapData);
            // Spawn points go to SpawnEditor, whose list Save later copies into each map.
            foreach (SpawnPointData spawnData in m_mapData.SpawnPointData)
            {
                SpawnEditor.addSpawnPointData(spawnData);
            }

            Settings = null;
            // TryGetValue sets Settings to null on a miss, so a fresh object is made, and nothing
            // is stored until Save.
            if (_mapSettingsDictionary.TryGetValue(m_mapData.Name, out Settings))
            {
                EditorMain.CameraMoveTo(Settings.Location);
                Camera.setZoom(Settings.Zoom);
            }
            else
            {
                Settings = new MapSettings();
            }

            // Copies the saved flags onto things once; later changes to Settings are not pushed
            // here.
            foreach (MapThing mapThing in m_mapData.getAllThings())
            {
                mapThing.Selectable = Settings.IsSelectable(mapThing.getID());
                mapThing.Visible = Settings.IsVisible(mapThing.getID());
            }

            onMapOpened(EditorData, m_mapData);

            TerrainEditor.StaticInit(CurrentMap.Data);
            // validateAttachments only warns; CheckAllAttachedIDs repairs links and lists what it
            // changed.
            validateAttachments();
            CheckAllAttachedIDs();
        }

        /// <summary>
        /// Reads only ids and group names from the thing file of every other map in the world,
        /// reserving those ids and creating the groups without loading the things. Any error shows
        /// its message and abandons the remaining files.
        /// </summary>
        private void OpenWorldForMap(
            string directory,
            string worldName,
            string mapName)
        {
            // The prefix pattern also matches worlds whose names begin with this one; files are
            // compared only with mapName.
            string searchPattern = string.Format("{0}*{1}", worldName, ".thing_text");
            try
            {
                string[] files = Directory.GetFiles(directory, searchPattern, SearchOption.TopDirectoryOnly);
                // Unknown members are ignored so that full thing records can be read into
                // MapThingMini.
                JsonSerializer serializer = JsonSerializer.Create(new JsonSerializerSettings()
                {
                    Formatting = Newtonsoft.Json.Formatting.Indented,
                    MissingMemberHandling = MissingMemberHandling.Ignore
                });

                foreach (string file in files)
                {
                    // Open all the things in the world that aren't the current map.
                    if (Path.GetFileNameWithoutExtension(file) != mapName)
                    {
                        using (StreamReader sr = new StreamReader(file))
                        using (JsonTextReader jsonReader = new JsonTextReader(sr))
                        {
                            var minis = serializer.Deserialize<List<MapThingMini>>(jsonReader);
                            foreach (var thing in minis)
                            {
                                IdManager.Add(thing.Id);
                                foreach (string groupName in thing.GroupNames)
                                {
                                    addGroup(groupName);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Dialog.Error(e.Message, "");
                // This is basically fatal.
                return;
            }
        }

        /// <summary>
        /// Splits a map path into directory, map name and world name for the overload above.
        /// </summary>
        private void OpenWorldForMap(string fullFileName)
        {
            string directory = Path.GetDirectoryName(fullFileName);
            string mapName = Path.GetFileNameWithoutExtension(fullFileName);
            string worldName = Map.WorldName(mapName);

            OpenWorldForMap(directory, worldName, mapName);
        }

        /// <summary>
        /// Picks one of Color's public static Color properties at random by reflection and gives it
        /// full alpha; the reflection runs on every call.
        /// </summary>
        private Color RandomColor()
        {
            System.Type type = typeof(Color);
            var properties = type.GetProperties(BindingFlags.Static | BindingFlags.Public);
            var colors = properties.Where(p => p.PropertyType == type).Select(p => (Color)p.GetValue(null, null));
            return new Color(colors.ElementAt(RandomMath.RandomInt(colors.Count())), 1f);
        }

        // this method populates the global stuff - like, groups
        public MapData LoadWorld(string directory, string worldName)
        {
            MapData worldData = new MapData();
            worldData.Name = worldName;
            // Clears the previous layout; SetMapData clears selection and ids later.
            EditorData.Clear();

            string pattern = string.Format("{0}*{1}", worldName, ".map_text");
            // Because the prefix pattern also picks up longer world names, a file is kept only
            // when Map.WorldName of its name equals worldName. Every map file is read here, before
            // any thing file.
            var data = Directory.GetFiles(directory, pattern).Where(f => Map.WorldName(Path.GetFileNameWithoutExtension(f)) == worldName)
                .Select(f => new { Path = f, MapData = MapData.LoadMapText(MapData.Serializer, f) }).ToList();

            // The grid width is the square root of the map count, rounded up: 5 maps give 3
            // columns, 9 give 3 and 10 give 4. With no map files, data.Max throws
            // InvalidOperationException.
            int numCols = (int)Math.Ceiling(Math.Sqrt(data.Count));
            int maxSize = data.Max(i => Math.Max(i.MapData.Size.X, i.MapData.Size.Y));
            const int buffer = 1024;

            Point origin = Point.Zero;
            int count = 0;
            int maxRowHeight = 0;
            int totalWidth = 0;
            int totalHeight = 0;

            // Try to throw things in a square shape.
            foreach (var i in data)
            {
                MapData mapData = i.MapData;
                string filename = i.Path; ;

                // Each map's origin is its top-left corner in world space, before centering.
                EditorData.Add(new MapEditorData(filename, mapData, origin, RandomColor()));

                ++count;
                    
                // These running totals give the extent of all maps measured from (0, 0).
                totalWidth = Math.Max(origin.X + mapData.Size.X, totalWidth);
                totalHeight = Math.Max(origin.Y + mapData.Size.Y, totalHeight);

                // After numCols maps the next map starts a new row at X = 0, one buffer below.
                // The row's last map is included in the height used to start the next row.
                if (count >= numCols)
                {
                    count = 0;
                    // With 3 columns of 1000 by 800 maps, the origins are (0,0), (2024,0) and
                    // (4048,0), and the next row starts at (0, 1824). The row height includes the
                    // row's last map, which maxRowHeight has not seen yet.
                    origin.Y += Math.Max(maxRowHeight, mapData.Size.Y) + buffer;
                    origin.X = 0;
                    maxRowHeight = 0;
                }
                else
                {
                    origin.X += mapData.Size.X + buffer;
                    maxRowHeight = Math.Max(maxRowHeight, mapData.Size.Y);
                }

                // Later maps overwrite this, so the last map in file order sets the world's
                // backdrop color.
                worldData.BackdropColor = i.MapData.BackdropColor;
            }

            // Shifts every origin by half the total extent so the layout is centered on (0, 0); in
            // the example above, with a width of 5048, origins move left by 2524.
            EditorData.ForEach(e => e.Origin -= new Point(totalWidth/2, totalHeight/2));

            worldData.Size = new Point(totalWidth, totalHeight);

            // Terrain layers are merged by name, and the first map in file order wins; the layer
            // objects themselves are shared with the maps' data.
            foreach (var p in data)
            {
                MapData data2 = p.MapData;
                foreach (TerrainLayerData layerData in data2.TerrainLayerData)
                {
                    if (worldData.TerrainLayerData.Find(t => t.Name == layerData.Name) == null)
                    {
                        worldData.TerrainLayerData.Add(layerData);
                    }
                }
                // Spawn points likewise, by name; SetMapData hands them to the Spawn Editor.
                foreach (SpawnPointData spawnData in data2.SpawnPointData)
                {
                    if (worldData.SpawnPointData.Find(s => s.Name == spawnData.Name) == null)
                    {
                        worldData.SpawnPointData.Add(spawnData);
                    }
                }
            }

            string filter = string.Format("{0}*{1}", worldName, ".thing_text");
            // Thing files get the same exact world filter, and each one is paired with its file
            // name without extension.
            var things = Directory.GetFiles(directory, filter).Where(f => Map.WorldName(Path.GetFileNameWithoutExtension(f)) == worldName)
                .Select(f => Tuple.Create(Path.GetFileNameWithoutExtension(f), MapData.LoadThingText(MapData.Serializer, f))).ToList();

            foreach (MapEditorData d in EditorData)
            {
                try
                {
                    // A missing or unreadable editor file is ignored, and the record keeps its
                    // defaults.
                    string editorFile = Path.Combine(directory, d.Id + ".editor_text");
                    d.Deserialize(File.ReadAllText(editorFile));
                }
                catch (Exception)
                {
                }

                // First throws if no thing file has a name equal to the map's Id. Null entries in
                // the file are dropped before use.
                List<MapThing> mapThings = things.First(t => d.Id == t.Item1).Item2;
                mapThings.RemoveAll(t => t == null);

                ValidateMapThings(mapThings);

                foreach (var mapThing in mapThings)
                {
                    // Adding the centered origin turns map-local positions into world positions;
                    // Save subtracts the same origin.
                    mapThing.setLocation(mapThing.Location.X + d.Origin.X, mapThing.Location.Y + d.Origin.Y);
                }
            }

            List<MapThing> invalid = new List<MapThing>();
            List<MapThing> all = things.SelectMany(t => t.Item2).ToList();
            foreach (MapThing t in all)
            {
                // Setting up helpers gives the thing its texture, which the check just below uses
                // to drop things that have none.
                t.setupEditorHelpers(true);

                // not an isometric/world thing
                if (t.Texture.IsNull)
                {
                    invalid.Add(t);
                    continue;
                }

                // Groups are created only from the first group names of things that are kept.
                if (worldData.ThingGroups.Find(g => g.Name == t.getFirstGroupName()) == null)
                {
                    worldData.ThingGroups.Add(new MapThingGroup(t.getFirstGroupName()));
                }
            }

            foreach (MapThing t in invalid)
            {
                all.Remove(t);
            }

            // Rejected things are neither added to the world nor watched for changes.
            worldData.AddThings(all);

            foreach (MapThing t in all)
            {
                t.ChangedHandler += OnMapThingChanged;
            }

            return worldData;
        }

        /// <summary>
        /// The first map in EditorData whose bounds hold the location wins; outside all bounds, the
        /// map with the nearest center is used. With no maps, First throws.
        /// </summary>
        public MapEditorData GetEditorData(MapThing thing)
        {
            List<MapEditorData> possible = (from m in EditorData where m.Bounds.Contains(thing.Location) select m).ToList();
            if (possible.Count > 0)
            {
                return possible[0];
            }

            return (from m in EditorData orderby Vector2.DistanceSquared(m.Center.ToVector2(), thing.Location) select m).First();
        }

        /// <summary>
        /// Runs GetEditorData once for every thing in the world.
        /// </summary>
        public List<MapThing> GetThings(MapEditorData editorData)
        {
            return (from t in WorldData.getAllThings() where editorData == GetEditorData(t) select t).ToList();
        }

        /// <summary>
        /// The nearest map center wins even if another map's bounds contain the location; the
        /// result is null only when there are no maps.
        /// </summary>
        public MapData GetAmbientData(Vector2 location)
        {
            if (EditorData.Count == 0)
            {
                return null;
            }

            return (from e in EditorData orderby Vector2.DistanceSquared(e.Center.ToVector2(), location) select e).First().Data;
        }

        private List<Conflict> LoadConflictFile(JsonSerializer serializer, string filename)
        {
            using (StreamReader sr = new StreamReader(filename))
            using (JsonTextReader jsonReader = new JsonTextReader(sr))
            {
                return serializer.Deserialize<List<Conflict>>(jsonReader);
            }
        }

        /// <summary>
        /// For each map of the world, looks for "&lt;name&gt;.map_text.conflict" and
        /// "&lt;name&gt;.thing_text.conflict" and groups their entries by map name. When any exist,
        /// it opens a modeless resolver owned by the editor, passing the list of files it read.
        /// </summary>
        private void LoadMergeConflicts(string directory,
            string worldName)
        {
            string fileListPattern = string.Format("{0}*{1}", worldName, ".map_text");
            IEnumerable<string> loadedFileList = Directory.GetFiles(directory, fileListPattern).Where(
                f => Map.WorldName(Path.GetFileName(f)) == worldName);

            List<Tuple<string, List<Conflict>>> mapConflicts = new List<Tuple<string, List<Conflict>>>();
            List<string> conflictFilesLoaded = new List<string>();
            foreach (string file in loadedFileList)
            {
                // The file already ends in .map_text, so ChangeExtension leaves it unchanged
                // before ".conflict" is appended.
                string mapConflictFile = Path.ChangeExtension(file, ".map_text") + ".conflict";
                string mapName = Path.GetFileNameWithoutExtension(file);
                // Check if there is a conflict file with the same name as the map
                if (File.Exists(mapConflictFile))
                {
                    var data = LoadConflictFile(MapData.Serializer, mapConflictFile);
                    mapConflicts.Add(new Tuple<string, List<Conflict>>(mapName, data));
                    conflictFilesLoaded.Add(mapConflictFile);
                }

                string thingConflictFile = Path.ChangeExtension(file, ".thing_text") + ".conflict";
                if (File.Exists(thingConflictFile))
                {
                    var data = LoadConflictFile(MapData.Serializer, thingConflictFile);
                    mapConflicts.Add(new Tuple<string, List<Conflict>>(mapName, data));
                    conflictFilesLoaded.Add(thingConflictFile);
                }
            }

            if (mapConflicts.Count == 0)
            {
                return;
            }

            var resolver = new ConflictResolver(this, conflictFilesLoaded);
            mapConflicts.ForEach(x => resolver.AddConflicts(x.Item1, x.Item2));
            // The resolver is shown without blocking, so Load returns while conflicts are still
            // open.
            resolver.Show(_editor);
            resolver.BringToFront();
            resolver.Focus();
        }

        /// <summary>
        /// Opening any one map opens its whole world. The steps run in order: read and lay out,
        /// install, score attachment trees, repair links and groups, flush the queues, and mark the
        /// world saved so that repairs made during load don't flag it. Only then does it look for
        /// merge conflicts.
        /// </summary>
        public void Load(string fullFileName)
        {
            string fileName = Path.GetFileNameWithoutExtension(fullFileName);
            string directory = Path.GetDirectoryName(fullFileName);
            string worldName = Map.WorldName(fileName);

            MapData newMapData = LoadWorld(directory, worldName);
            SetMapData(newMapData);
            UpdateAllSortScores();
            // Validate may show dialogs and message boxes before the editor settles.
            Validate();
            update();
            SaveStatus = MapData.SaveStatus.Saved;

            LoadMergeConflicts(directory, worldName);
        }

        public static void onFormOpened(EditorForm form)
        {
            m_openForms.Add(form);
        }

        public static void onFormClosed(EditorForm form)
        {
            m_openForms.Remove(form);
        }

        public static bool isFormOpen(string name)
        {
            foreach (EditorForm form in m_openForms)
            {
                if (form.getName() == name)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Both lookups match by getName and return the first form found, so a second form with the
        /// same name can't be reached here.
        /// </summary>
        public static EditorForm GetForm(string name)
        {
            foreach (EditorForm form in m_openForms)
            {
                if (form.getName() == name)
                {
                    return form;
                }
            }
            return null;
        }

        public static void onNewMap(List<MapEditorData> mapDatas, MapData worldData)
        {
            foreach (EditorForm form in m_openForms)
            {
                form.onNewMap(mapDatas, worldData);
            }
        }

        public static void onMapOpened(List<MapEditorData> mapDatas, MapData worldData)
        {
            foreach (EditorForm form in m_openForms)
            {
                form.onMapOpened(mapDatas, worldData);
            }
        }

        public static void onMapSaved(List<MapEditorData> mapDatas, MapData worldData)
        {
            foreach (EditorForm form in m_openForms)
            {
                form.onMapSaved(mapDatas, worldData);
            }
        }

        public static void OnMapRemoved(MapEditorData removed, List<MapEditorData> mapDatas, MapData worldData)
        {
            foreach (EditorForm form in m_openForms)
            {
                form.OnMapRemoved(removed, mapDatas, worldData);
            }
        }

        /// <summary>
        /// Loops over a copy, so forms that unregister themselves while closing don't change the
        /// list being walked.
        /// </summary>
        public static void closeAllForms(EditorForm skip)
        {
            List<EditorForm> forms = new List<EditorForm>(m_openForms);
            foreach(EditorForm form in forms)
            {
                if(form != skip)
                {
                    form.Close();
                }
            }
        }

        /// <summary>
        /// Stores the open forms' type names joined by "|", with a trailing separator, as in
        /// "A|B|".
        /// </summary>
        public static void saveFormStates()
        {
            string openWindowArray = string.Empty;
            foreach (EditorForm form in m_openForms)
            {
                openWindowArray += form.GetType().Name;
                openWindowArray += "|";
            }
            Editor.Properties.Settings.Default.OpenWindows = openWindowArray;
            Editor.Properties.Settings.Default.Save();
        }

        /// <summary>
        /// The property editor gets only the first thing; the forms get the full list.
        /// </summary>
        public static void onThingsSelected(List<MapThing> mapThings)
        {
            if (mapThings.Count > 0)
            {
                PhysicalPropertyEditor.StaticOnThingSelected(mapThings[0]);
            }
            foreach (EditorForm form in m_openForms)
            {
                form.onThingsSelected(mapThings);
            }
        }

        public static void onThingSelected(MapThing mapThing)
        {
            PhysicalPropertyEditor.StaticOnThingSelected(mapThing);
            foreach (EditorForm form in m_openForms)
            {
                form.onThingSelected(mapThing);
            }
        }

        public static void onThingsDeselected(List<MapThing> mapThings)
        {
            foreach (EditorForm form in m_openForms)
            {
                form.onThingsDeselected(mapThings);
            }
        }

        public static void onThingDeselected(MapThing mapThing)
        {
            foreach (EditorForm form in m_openForms)
            {
                form.onThingDeselected(mapThing);
            }
        }

        public static void onSelectionCleared()
        {
            foreach (EditorForm form in m_openForms)
            {
                form.onSelectionCleared();
            }
        }

        /// <summary>
        /// Queues a changed thing and its trees for refresh on the next update; a change that would
        /// close an attachment loop is ignored entirely. The thing, its current root and the root
        /// of the tree it left are all marked dirty. A thing that had a parent and now has none is
        /// queued to get its Y back; any other change is queued for Z.
        /// </summary>
        public static void OnMapThingChanged(MapThing mapThing)
        {
            // Test and bail if the attachment will result in a cycle of attachments.
            if (CheckCircularAttachment(mapThing))
            {
                return;
            }

            _thingsNeedingMarkDirty.Add(mapThing);

            // calculate dirty roots
            MapThing topParent = GetTopParent(mapThing);
            if(topParent != null)
            {
                _thingsNeedingMarkDirty.Add(topParent);
            }

            MapThing prevTopParent = GetPrevTopParent(mapThing);
            if (prevTopParent != null)
            {
                _thingsNeedingMarkDirty.Add(prevTopParent);
            }

            if (SuppressAttachedThingRecalcs)
            {
                return;
            }

            // A plain move with no change in attachment also lands in the Z queue, so moving an
            // attached thing up or down changes its height rather than its Y.
            if (mapThing.PrevAttachToID > 0 && mapThing.AttachToID == 0)
            {
                _thingsNeedingYRecalc.Add(mapThing);
            }
            else
            {
                _thingsNeedingZRecalc.Add(mapThing);
            }
        }

        /// <summary>
        /// Undoes the height a thing held while it was attached. Its OffsetZ goes to 0 and its Y
        /// moves by the negative of calcZShift of the old OffsetZ. Every descendant moves by the
        /// same Y amount and loses the same amount of OffsetZ, so it keeps its height relative to
        /// the thing. A thing with OffsetZ 50 and a child with OffsetZ 70 leaves the child at 20.
        /// </summary>
        public static void recalcYAfterDetach(MapThing mapThing)
        {
            if (SuppressAttachedThingRecalcs)
            {
                return;
            }

            // If the thing is still attached, no detach happened, so nothing changes.
            if (mapThing.AttachToID > 0)
            {
                return;
            }

            float originalZ = mapThing.OffsetZ;
            float zShift = Functions.calcZShift(mapThing.OffsetZ);
            float yShift = -zShift;

            mapThing.OffsetZ = 0.0f;
            mapThing.Location.Y += yShift;

            Stack<MapThing> thingsNeedingShift = new Stack<MapThing>(32);
            foreach (var attachedID in mapThing.AttachedIDs)
            {
                MapThing child = WorldData.getMapThing(attachedID);
                if (child != null)
                {
                    thingsNeedingShift.Push(child);
                }
            }

            while(thingsNeedingShift.Count > 0)
            {
                MapThing child = thingsNeedingShift.Pop();
                child.OffsetZ -= originalZ;
                child.Location.Y += yShift;

                foreach (var attachedID in child.AttachedIDs)
                {
                    MapThing grandChild = WorldData.getMapThing(attachedID);
                    if (grandChild != null)
                    {
                        thingsNeedingShift.Push(grandChild);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the draw layer on mapThing and copies its draw layer, terrain layer and custom
        /// layer to every descendant; only mapThing's terrain entry is marked dirty.
        /// </summary>
        public static void changeLayersOnChildren(MapThing mapThing, DrawLayer drawLayer)
        {
            mapThing.SetDrawLayer(drawLayer);

            int prevterraindraw = mapThing.DrawTerrainLayer;
            string prevcustomdraw = mapThing.CustomDrawLayer;

            foreach(var id in mapThing.AttachedIDs)
            {
                MapThing child = WorldData.getMapThing(id);
                if (child != null)
                {

                    child.SetDrawLayer(drawLayer);
                    child.CustomDrawLayer = prevcustomdraw;
                    child.DrawTerrainLayer = prevterraindraw;
                    resetLayersOnChildren(child);
                }
            }
            TerrainEditor.markDirty(mapThing);
        }

        /// <summary>
        /// Recursively makes the whole subtree match mapThing's three layer values.
        /// </summary>
        public static void resetLayersOnChildren(MapThing mapThing)
        {
            DrawLayer currentDrawLayer = mapThing.DrawLayer;
            int currentDrawTerrainLayer = mapThing.DrawTerrainLayer;
            string currentdrawcustom = mapThing.CustomDrawLayer;

            foreach (var id in mapThing.AttachedIDs)
            {
                MapThing child = WorldData.getMapThing(id);
                if (child != null)
                {
                    child.SetDrawLayer(currentDrawLayer);
                    child.DrawTerrainLayer = currentDrawTerrainLayer;
                    child.CustomDrawLayer = currentdrawcustom;

                    resetLayersOnChildren(child);
                }
            }
        }

        /// <summary>
        /// Flattens an attachment tree onto its root's Y. A thing at a different Y is moved to the
        /// root's Y, and the difference is added to its height, scaled by INV_COS_CAM_ANGLE; each
        /// child is then handled the same way. A thing at Y 150 under a root at Y 200 moves to 200
        /// and gains 50 × INV_COS_CAM_ANGLE of OffsetZ.
        /// </summary>
        public static void recalcZFromAttachment(MapThing mapThing)
        {
            if (SuppressAttachedThingRecalcs)
            {
                return;
            }

            float parentY = getParentYLocation(mapThing);
            float thingY = mapThing.getLocationY();

            if (parentY != thingY)
            {
                float oldZ = mapThing.OffsetZ;
                float diffY = parentY - thingY;
                float newZ = oldZ + (diffY * Microsoft.Xna.Framework.Graphics.SpriteBatchBase.INV_COS_CAM_ANGLE);
                mapThing.OffsetZ = newZ;

                // The flag is raised around setLocation so that change handling during the move
                // queues no further recalculation and nested recalc calls return.
                SuppressAttachedThingRecalcs = true;
                mapThing.setLocation(mapThing.getLocationX(), parentY);
                SuppressAttachedThingRecalcs = false;
            }

            // call this on all children
            foreach (var id in mapThing.AttachedIDs)
            {
                MapThing child = WorldData.getMapThing(id);
                if (child != null)
                {
                    recalcZFromAttachment(child);
                }
            }
        }

        /// <summary>
        /// Returns the Y of the highest ancestor that can be found. With no parent it returns the
        /// thing's own Y; a broken link stops the climb at the last ancestor that resolved.
        /// </summary>
        public static float getParentYLocation(MapThing mapThing)
        {
            float parentY = mapThing.getLocationY();
            while (mapThing.AttachToID != 0)
            {
                mapThing = WorldData.getMapThing(mapThing.AttachToID);
                if (mapThing == null)
                {
                    return parentY;
                }
                parentY = mapThing.getLocationY();
            }
            return parentY;
        }

        /// <summary>
        /// Returns the thing itself when it has no parent, and null when the chain reaches an id
        /// that can't be resolved.
        /// </summary>
        public static MapThing GetTopParent(MapThing mapThing)
        {
            MapThing topParent = mapThing;
            while (topParent != null && topParent.AttachToID != 0)
            {
                topParent = WorldData.getMapThing(topParent.AttachToID);
            }

            return topParent;
        }

        /// <summary>
        /// The root of the tree the thing was attached to before its last change, so that tree
        /// refreshes as well.
        /// </summary>
        public static MapThing GetPrevTopParent(MapThing mapThing)
        {
            if (mapThing != null && mapThing.PrevAttachToID != 0)
            {
                MapThing prev = getThing(mapThing.PrevAttachToID);
                return GetTopParent(prev);
            }
            return null;
        }

        /// <summary>
        /// Climbs only while ancestors are in available and returns the last one that is. For a
        /// chain C → B → A with available {C, B}, starting at C gives B.
        /// </summary>
        public static MapThing GetTopParent(MapThing mapThing, List<MapThing> available)
        {
            MapThing topParent = mapThing;
            while (topParent.AttachToID != 0)
            {
                MapThing prev = topParent;
                topParent = WorldData.getMapThing(prev.AttachToID);
                if (!available.Contains(topParent))
                {
                    return prev;
                }
            }

            return topParent;
        }

        public static MapThing GetMapThing(int id)
        {
            return WorldData.getMapThing(id);
        }

        /// <summary>
        /// Any thing of the given type within distance counts; when a name is given, it narrows the
        /// match.
        /// </summary>
        public static bool isNearThing(Vector2 location, float distance, Type type, string name = null)
        {
            return getNearbyThing(location, distance, type, name, null) != null;
        }

        /// <summary>
        /// Returns the first match in getAllThings order, not the closest. The bound is inclusive
        /// and is compared squared to avoid a square root.
        /// </summary>
        public static MapThing getNearbyThing(Vector2 location, float distance, Type type, string name, MapThing ignore)
        {
            Vector2 mouseLocation = location;
            float distanceSquared = Functions.sqr(distance);
            List<MapThing> all = getAllThings();
            foreach (MapThing thing in all)
            {
                if (thing.DataType == type)
                {
                    if (name != null && thing.getName() != name)
                    {
                        continue;
                    }

                    if (thing == ignore)
                    {
                        continue;
                    }

                    if (Functions.distanceSqrd(mouseLocation, thing.getLocation()) <= distanceSquared)
                    {
                        return thing;
                    }
                }
            }
            return null;
        }

        public static MapData getMapData()
        {
            return m_mapData;
        }

        public static void onEditorMinimized()
        {
            foreach (EditorForm form in m_openForms)
            {
                form.onEditorMinimized();
            }
        }

        public static void onEditorMaximized()
        {
            foreach (EditorForm form in m_openForms)
            {
                form.onEditorMaximized();
            }
        }

        public static void onEditorRestored()
        {
            foreach (EditorForm form in m_openForms)
            {
                form.onEditorRestored();
            }
        }

        /// <summary>
        /// Clears the first unresolvable link above mapThing, on whichever thing holds that link.
        /// For C → B → missing, B loses its parent and C stays attached to B.
        /// </summary>
        public static void removeDeadParents(MapThing mapThing)
        {
            if (mapThing == null)
                return;
            while (mapThing.AttachToID > 0)
            {
                int attachedToId = mapThing.AttachToID;
                MapThing parentThing = getThing(attachedToId);
                if (parentThing == null)
                {
                    mapThing.AttachToID = 0;
                    break;
                }

                mapThing = parentThing;
            }
        }

        /// <summary>
        /// Roots with children get their tree's Z recalculated and their layers copied down;
        /// attached things lose links to ancestors that no longer exist.
        /// </summary>
        public static void FixAttachmentIssues()
        {
            // Fix Z issues for roots
            foreach (MapThingGroup group in m_mapData.ThingGroups)
            {
                foreach (MapThing mapThing in group.getThings())
                {
                    if (mapThing.AttachToID == 0 && mapThing.AttachedIDs.Count > 0)
                    {
                        recalcZFromAttachment(mapThing);
                        resetLayersOnChildren(mapThing);
                    }
                    else if (mapThing.AttachToID > 0)
                    {
                        removeDeadParents(mapThing);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when the key was handled: Delete removes the selection, Home resets the
        /// camera, End centers it on the selection, and Ctrl+L reloads game data. Keys must match
        /// exactly, so a key pressed with extra modifiers falls through.
        /// </summary>
        public bool HandleHotKeys(Keys keyData)
        {
            if (keyData == Keys.Delete)
            {
                deleteSelection();
            }
            else if (keyData == Keys.Home)
            {
                EditorMain.CameraReset();
            }
            else if (keyData == Keys.End)
            {
                SelectionManager.centerCamera(true);
            }
            else if (keyData == (Keys.L | Keys.Control))
            {
                HotLoad();
            }
            else
            {
                return false;
            }
            return true;
        }

        // Check if this new attachment is going to result in a circular attachment and return true if it will.
        public static bool CheckCircularAttachment(MapThing mapThing)
        {
            // Walks up from mapThing through AttachToID and returns true if a thing repeats. When
            // A is attached to B and B to A, the walk A, B, A finds the repeat. A broken link ends
            // the walk with false.
            List<MapThing> visited = new List<MapThing>();
            return CheckCircularAttachmentRecursive(mapThing, visited);
        }

        public static void ValidateParents(MapThing mapThing)
        {
            // Walk backwards from this mapThing until we find a thing with no AttachToID
            if (mapThing.AttachToID > 0)
            {
                MapThing prev = CurrentMap.Data.getMapThing(mapThing.AttachToID);
            }
        }

        static private bool CheckCircularAttachmentRecursive(MapThing child, List<MapThing> visited)
        {
            // If this thing is already in the visited list we know this is a cycle.
            if (visited.Contains(child))
            {
                return true;
            }

            // append it to the list
            visited.Add(child);

            // if this thing is still attached to another thing we move
            // to that thing and attempt to find a cycle again
            if (child.AttachToID > 0)
            {
                MapThing prev = CurrentMap.Data.getMapThing(child.AttachToID);
                if (prev != null)
                {
                    return CheckCircularAttachmentRecursive(prev, visited);
                }
            }

            // no cycles to report.
            return false;
        }

        /// <summary>
        /// After a root's parallax changes, spreads its attached things horizontally in proportion.
        /// Each thing's X distance from the root is scaled by that thing's ParallaxAmount over
        /// oldParallax. With the root at X 100, a child at 160, an old value of 0.5 and a new value
        /// of 1.0, the distance 60 becomes 120 and the child moves to 220. The root's own distance
        /// is 0, so it stays put, and attached things passed in are ignored.
        /// </summary>
        public static void ParallaxFixup(MapThing mapThing, float oldParallax)
        {
            if (mapThing.AttachToID != 0)
            {
                return;
            }

            float parentX = mapThing.getLocationX();

            Stack<MapThing> thingsToFixup = new Stack<MapThing>(128);
            thingsToFixup.Push(mapThing);

            while (thingsToFixup.Count > 0)
            {
                MapThing thing = thingsToFixup.Pop();

                float dist = thing.getLocationX() - parentX;

                float newParallax = thing.ParallaxAmount;
                float dist2 = dist * (newParallax / oldParallax);
                float diff = dist2 - dist;

                thing.setLocation(thing.getLocation() + new Vector2(diff, 0.0f));

                foreach (var id in thing.AttachedIDs)
                {
                    MapThing child = getThing(id);
                    if (child != null)
                    {
                        thingsToFixup.Push(child);
                    }
                }
            }
        }

        /// <summary>
        /// Checks every thing's links in both directions, repairing them as it goes, and shows one
        /// warning that lists every change.
        /// </summary>
        public static void CheckAllAttachedIDs()
        {
            string warning = "";
            foreach (MapThingGroup group in m_mapData.ThingGroups)
            {
                foreach (MapThing mapThing in group.getThings())
                {
                    CheckAttachedIDs(mapThing, ref warning);
                }
            }
            if (warning.Length > 0)
            {
                MessageBox.Show(warning,
                    "Attachment Error Found and Repaired",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Treats each child's own AttachToID as the truth. Children that don't exist, or that name
        /// another parent, are removed from this thing's list; the index advances only when a child
        /// stays, because RemoveAt shifts later entries down. Then a missing parent is cleared, and
        /// a parent whose list lacks this thing gets it added.
        /// </summary>
        public static void CheckAttachedIDs(MapThing parent, ref string cumulativeWarning)
        {
            int parentId = parent.Id;

            // Check each child (and attachments)
            for (int i = 0; i < parent.AttachedIDs.Count;)
            {
                int childID = parent.AttachedIDs[i];
                MapThing child = getThing(childID);
                if (child == null)
                {
                    // The child no longer exists, remove it from the attached list.
                    cumulativeWarning += "Missing child id " + childID + " in parent " + parentId + 
                        ".  Repairing by breaking attachment.\n";
                    parent.AttachedIDs.RemoveAt(i);
                }
                else if (child.AttachToID != parentId)
                {
                    // The child is no longer attached to the parent.
                    cumulativeWarning += "Child id " + childID + " missing parent id " + parentId + 
                        ".  Repairing by setting parent.\n";
                    parent.AttachedIDs.RemoveAt(i);
                }
                else
                {
                    ++i;
                }
            }

            if (parent.AttachToID != 0)
            {
                MapThing attachedTo = getThing(parent.AttachToID);
                if (attachedTo == null)
                {
                    cumulativeWarning += "Missing parent id " + parent.AttachToID + " in child " + parentId + 
                        ".  Repairing by breaking attachment.\n";
                    parent.AttachToID = 0;
                }
                else if (!attachedTo.AttachedIDs.Contains(parentId))
                {
                    cumulativeWarning += "Parent id " + attachedTo.Id + " missing reference to child " + parentId + 
                        ".  Repairing by adding child.\n";
                    attachedTo.AttachedIDs.Add(parentId);
                }
            }
        }

        // Returns true if the possibleParent is already anywhere in the parent tree of a thing within thingsToCheck
        public static bool CheckIfInParents(MapThing possibleParent, List<MapThing> thingsToCheck)
        {
            // The set includes the things themselves, so a thing in thingsToCheck also counts as a
            // parent.
            HashSet<MapThing> parentSet = GetCompleteParentSet(thingsToCheck);
            return parentSet.Contains(possibleParent);
        }

        /// <summary>
        /// Starts with the things and adds each one's ancestor chain; a walk stops when it reaches
        /// a thing already in the set, which also ends loops.
        /// </summary>
        public static HashSet<MapThing> GetCompleteParentSet(List<MapThing> things)
        {
            HashSet<MapThing> parentSet = new HashSet<MapThing>(things);

            foreach (var thing in things)
            {
                int parentId = thing.AttachToID;
                while (parentId != 0)
                {
                    MapThing parent = getThing(parentId);
                    if (!parentSet.Add(parent))
                    {
                        break;
                    }
                    parentId = parent.AttachToID;
                }
            }
            return parentSet;
        }

        /// <summary>
        /// Cuts the link just below possibleParentToPrune in child's ancestor chain. For C → B → A
        /// pruned at A, B detaches from A and C stays on B. Nothing changes if A is not an ancestor
        /// or the chain breaks first.
        /// </summary>
        public static void RemoveFromParentTree(MapThing child, MapThing possibleParentToPrune)
        {
            if (child == null || possibleParentToPrune == null || child == possibleParentToPrune)
            {
                return;
            }

            int parentId = child.AttachToID;
            while (parentId != 0)
            {
                MapThing parent = getThing(parentId);
                if (parent == null)
                {
                    return;
                }

                if (parent == possibleParentToPrune)
                {
                    child.AttachToID = 0;
                    parent.AttachedIDs.Remove(child.Id);
                    return;
                }

                child = parent;
                parentId = parent.AttachToID;
            }
        }

        /// <summary>
        /// Adds a thing only if no entry in the list already wraps it.
        /// </summary>
        private static void AddToSelectedThingList(MapThing thing, ref List<SelectedThing> list)
        {
            if (thing == null)
                return;

            foreach (var selected in list)
            {
                if (selected.getThing() == thing)
                {
                    return;
                }
            }
            list.Add(new SelectedThing(thing));
        }

        /// <summary>
        /// Attaches every selected thing to parent, or detaches them all when parent is null. Undo
        /// is given the selection, the new parent and each old parent before anything changes. The
        /// first pass detaches things from their old parents and cuts any link that would form a
        /// loop between a thing and the new parent; the second pass links each thing and copies the
        /// parent's three layer values. Old and new parents are marked dirty for the next update.
        /// </summary>
        public static void AttachSelectedThingsTo(MapThing parent)
        {
            List<SelectedThing> changedThings = new List<SelectedThing>();
            changedThings.AddRange(SelectionManager.getSelectedThings());
            AddToSelectedThingList(parent, ref changedThings);
            foreach (SelectedThing selectedThing in SelectionManager.getSelectedThings())
            {
                MapThing thing = selectedThing.getThing();
                if (parent != thing)
                {
                    MapThing prevParent = getMapData().getMapThing(thing.AttachToID);
                    AddToSelectedThingList(prevParent, ref changedThings);
                }
            }

            UndoManager.registerThingChangeStart(changedThings);

            // First remove all selected things from any old parent references.
            foreach (SelectedThing selectedThing in SelectionManager.getSelectedThings())
            {
                MapThing thing = selectedThing.getThing();
                if (parent != thing)
                {
                    MapThing oldParent = getMapData().getMapThing(thing.AttachToID);
                    if (oldParent != null)
                    {
                        oldParent.AttachedIDs.Remove(thing.getID());
                        thing.AttachToID = 0;
                        _thingsNeedingMarkDirty.Add(oldParent);
                    }

                    // If the parent is already a child of this thing, remove it from the parent tree.
                    RemoveFromParentTree(thing, parent);

                    // If this thing is a parent of the new parent we also need to remove it from the parent tree.
                    RemoveFromParentTree(parent, thing);
                }
            }

            // Then setup the new parents.
            foreach (SelectedThing selectedThing in SelectionManager.getSelectedThings())
            {
                MapThing thing = selectedThing.getThing();
                if (parent != thing)
                {
                    if (parent != null)
                    {
                        if (!parent.AttachedIDs.Contains(thing.getID()))
                        {
                            parent.AttachedIDs.Add(thing.getID());
                        }
                        thing.AttachToID = parent.getID();
                        // Attached things draw on their parent's layers, matching what
                        // resetLayersOnChildren does.
                        thing.DrawTerrainLayer = parent.DrawTerrainLayer;
                        thing.DrawLayer = parent.DrawLayer;
                        thing.CustomDrawLayer = parent.CustomDrawLayer;
                        _thingsNeedingMarkDirty.Add(parent);
                    }
                    else
                    {
                        thing.AttachToID = 0;
                    }
                }
            }

            UndoManager.registerThingChangeEnd();
        }

        /// <summary>
        /// Combines the thing's own values with its type data: the colors are multiplied, the scale
        /// is multiplied by the value GetAverageValue derives from the data's Scale, MinScale and
        /// MaxScale, and the data's start angle is added to the thing's angle. Both angles are in
        /// degrees before being converted to radians.
        /// </summary>
        public static void GetMapThingDrawData(MapThing mapThing, out Color color, out float scale, out float angle)
        {
            color = mapThing.Color;
            scale = mapThing.Scale;
            angle = MathHelper.ToRadians(mapThing.Angle);

            if (mapThing.ThingData != null)
            {
                color = Functions.multiplyColors(mapThing.Color, mapThing.ThingData.Color);
                scale *= Functions.GetAverageValue(mapThing.ThingData.Scale, mapThing.ThingData.MinScale, 
                    mapThing.ThingData.MaxScale);
                angle += MathHelper.ToRadians(mapThing.ThingData.StartAngle);
            }
        }

        /// <summary>
        /// Pushes every drawable property of the thing onto its animation; things without an
        /// animation are skipped. Flashing and refraction are stopped on every call.
        /// </summary>
        public static void UpdateAnimFromMapThing(MapThing mapThing)
        {
            if (mapThing == null || mapThing.Anim == null)
            {
                return;
            }

            Animation anim = mapThing.Anim;

            Color c;
            float s;
            float a;
            GetMapThingDrawData(mapThing, out c, out s, out a);
            anim.setColor(c);
            anim.setScale(s);
            anim.setAngle(a);


            anim.setZLocation(mapThing.getZLocation());
            anim.setLocation(mapThing.getLocation());
            anim.setSpriteEffects(mapThing.getSpriteEffects());
            anim.SetInversion(mapThing.Invert);
            anim.setParallax(mapThing.ParallaxAmount);
            // Without type data, the mesh falls back to Billboard.
            anim.setMeshType(mapThing.ThingData != null ? mapThing.ThingData.MeshType : Microsoft.Xna.Framework.Graphics.RenderMeshType.Billboard);
            anim.SetMaterial(mapThing.GetMaterial());

            anim.stopFlashing();
            anim.stopRefracting();
        }

        /// <summary>
        /// A thing with no group gets Default and a notice; each thing with several groups opens a
        /// modal chooser. Every problem thing is selected and centered first, so the selection ends
        /// on the last one.
        /// </summary>
        public static void FixThingGroupIssues()
        {
            // Fix thing group issues.
            //     1. MapThings with less than one group name.
            //     2. MapThings with more than one group name.
            // A copy: getAllThings rewrites the list it returns on every call.
            List<MapThing> things = getAllThings().ToList();
            foreach (MapThing thing in things)
            {
                int groupCount = thing.GroupNames.Count;
                if (groupCount == 0)
                {
                    SelectAndCenter(thing.Id);
                    thing.setGroupName(DefaultGroupName);
                    addGroup(DefaultGroupName).add(thing);
                    Dialog.Info(thing.Id + " Missing Group Name, setting to Default", "Missing Group");
                }
                else if (groupCount > 1)
                {
                    SelectAndCenter(thing.Id);
                    var dialog = new ThingGroupCorrectorDialog(thing);
                    dialog.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Link repair runs first, so the attachment recalculation and group checks that follow see
        /// consistent links.
        /// </summary>
        public static void Validate()
        {
            CheckAllAttachedIDs();
            FixAttachmentIssues();
            FixThingGroupIssues();
        }

        /// <summary>
        /// Unlike the List overload, this considers only selectable things.
        /// </summary>
        public void SelectGroups(HashSet<string> groupsToSelect)
        {
            SelectionManager.clear();
            var things = from t in getSelectableThings()
                         where groupsToSelect.Contains(t.getFirstGroupName())
                         select t;
            SelectionManager.addThings(things.ToList());
        }

        public static void UpdateTerrainEditorSelection(MapThing mapThing)
        {
            _editor.UpdateTerrainEditorSelection(mapThing);
        }

        /// <summary>
        /// Holds only the fields OpenWorldForMap needs from a thing record; Id stays −1 when the
        /// record has none.
        /// </summary>
        private class MapThingMini
        {
            public int Id = -1;
            public List<string> GroupNames = new List<string>();
        }
    }
}
