using FENRELIX.Code.DataStructures;

namespace FENRELIX
{
    public partial class GroupManager
    {
        /// <summary>
        /// Sets the groups up again (after the live editor changed them), keeping the imposter
        /// remapping the last full Init made.
        /// </summary>
        public void Init(System.Collections.Generic.List<MapThingGroup> groups)
        {
            var remap = new System.Collections.Generic.Dictionary<string, string>(_imposterRemap);
            Init(groups, new System.Collections.Generic.List<Imposter>());
            foreach (var pair in remap) _imposterRemap[pair.Key] = pair.Value;
        }

        /// <summary>
        /// The group of that name, or null.
        /// </summary>
        public MapThingGroup GetByName(string groupName)
        {
            return Get(groupName);
        }

        /// <summary>
        /// The highest id of any map thing in the groups, 0 when there are none.
        /// </summary>
        public int GetHighId()
        {
            int high = 0;
            foreach (MapThingGroup group in Groups)
            {
                foreach (int id in group.Things.Keys) if (id > high) high = id;
            }
            return high;
        }

        public MapThingGroupId GetMergeGroup(MapThingGroupId group)
        {
            string name = GetDrawGroupName(group.Name);
            return new MapThingGroupId(GetIndex(name), name);
        }
    }
}
