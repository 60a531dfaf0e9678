/*
 * A named container of map things keyed by their Id, with parent and child groups linked by name
 * rather than by reference. JSON serialization covers the name, the visibility and parent
 * settings, the child names and the blend mode. The things themselves and Id are excluded, so they
 * must be re-added after loading. The lower-case methods forward to the Pascal-case ones.
 */
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

using Newtonsoft.Json;

using FENRELIX;
using FENRELIX.Code.Helpers;

namespace FENRELIX.Code.DataStructures
{
    public class MapThingGroup
    {
        // Special Groups
        public const string Overlay = "Overlay";
        public const string ScreenOverlay = "ScreenOverlay";

        public string Name
        { get; set; }
        public bool Visible 
        { get; set; }
        public string ParentGroup
        { get; set; }
        public bool DrawWithParent
        { get; set; }

        /// <summary>
        /// Keyed by MapThing.Id, so a group holds at most one thing per id.
        /// </summary>
        [JsonIgnore]
        public Dictionary<int, MapThing> Things = new Dictionary<int, MapThing>();
        public List<string> ChildGroups
        { get; set; }

        public MapThingGroup()
        {
            Visible = true;
            ChildGroups = new List<string>();
        }

        public MapThingGroup(string name)
            : this()
        {
            Name = name;
        }

        /// <summary>
        /// Copies the settings and child group names but none of the things. The copy keeps its own
        /// ChildGroups list, so editing it leaves the source group untouched.
        /// </summary>
        public MapThingGroup(MapThingGroup group)
            : this()
        {
            Name = group.Name;
            Visible = group.Visible;
            ParentGroup = group.ParentGroup;
            DrawWithParent = group.DrawWithParent;
            BlendMode = group.BlendMode;
            ChildGroups.Clear();
            ChildGroups.AddRange(group.ChildGroups);
        }

        /// <summary>
        /// On a duplicate id, Debug.Assert fires only in debug builds. In any build the existing
        /// entry is kept and the new thing is dropped.
        /// </summary>
        public void Add(MapThing thing)
        {
            if (Things.ContainsKey(thing.Id))
            {
                Debug.Assert(false, "Trying to add duplicate thing \"" + thing.Name + "\" with id " + thing.Id
                    + ".  WHY ARE HAPPENING?!?!");
                return;
            }

            Things.Add(thing.Id, thing);
        }

        public void Remove(MapThing thing)
        {
            // Removes by id, so whichever thing is stored under thing.Id is removed, even if it is
            // a different object.
            Things.Remove(thing.Id);
            Debug.Assert(!Things.ContainsValue(thing), "Thing did not get removed properly!");
        }

        public void Clear()
        {
            Things.Clear();
        }

        public bool Has(MapThing thing)
        {
            return Things.ContainsKey(thing.Id);
        }

        /// <summary>
        /// ToList returns a new snapshot, so changing it does not alter the group.
        /// </summary>
        public List<MapThing> GetThings()
        {
            return Things.Values.ToList();
        }

        /// <summary>
        /// Returns the MapThing default when the id is absent, rather than throwing.
        /// </summary>
        public MapThing Get(int id)
        {
            MapThing retVal;
            Things.TryGetValue(id, out retVal);
            return retVal;
        }

        /// <summary>
        /// Every thing shares the same visited set, so resources already gathered are not walked
        /// again.
        /// </summary>
        public void GetResources(Dictionary<string, Dictionary<string, ResourceInfo>> mapThingResources, HashSet<IPackageInfo> visited)
        {
            foreach (MapThing thing in Things.Values)
            {
                thing.GetResources(mapThingResources, visited);
            }
        }

        /// <summary>
        /// The group's id; ids compare by name.
        /// </summary>
        [JsonIgnore]
        public MapThingGroupId Id { get { return new MapThingGroupId(-1, Name); } set { Name = value.Name; } }

        /// <summary>
        /// How the group's things blend when drawn (a BlendMode value).
        /// </summary>
        public int BlendMode { get; set; }

        // Counts the live editor fills in when it sends the groups to its tool (a save writes them
        // as zero).
        public int NumThings;
        public int NumThingsSelectable;
        public int NumThingsVisible;
        public int NumThingsFrozen;
        public int NumSelectedAsLogic;
        public int NumSelectedAsDraw;

        /// <summary>
        /// These aliases behave exactly like Add, Remove, GetThings and Name.
        /// </summary>
        public void add(MapThing thing) { Add(thing); }
        public void remove(MapThing thing) { Remove(thing); }
        public List<MapThing> getThings() { return GetThings(); }
        public string getName() { return Name; }

        public override string ToString()
        {
            return Name;
        }
    }
}
