/*
 * Keeps a flat, ordered list of named map groups plus a name-to-index lookup, and remaps
 * imposter-owned group names. Init lays out every tree so each group follows its children, which
 * keeps a group's whole subtree in one contiguous block ending at the group's own index. Insert
 * relies on that layout to move a block, and any call that reorders Groups must be followed by
 * ComputeLookup so Get and GetIndex stay correct. Show, Hide, draw-group and sub-group queries all
 * resolve names through that lookup.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.Helpers;

namespace FENRELIX
{
    public partial class GroupManager
    {
        /// <summary>
        /// Rebuilds all state from scratch: root groups are laid out depth first, the two overlay
        /// groups are appended last, and the imposter name remap is filled.
        /// </summary>
        public void Init([NotNull] List<MapThingGroup> groups,[NotNull] List<Imposter> imposters)
        {
            Reset();

            // Only grows the list's capacity; it never shrinks it.
            if (Groups.Capacity < groups.Count)
                Groups.Capacity = groups.Count;

            foreach (var group in groups)
            {
                // Child groups are placed while their root is being added, so adding them here
                // would insert them twice.
                if (group.ParentGroup != null)
                    continue; // we add from the parent

                // StickToScreen's are added separatly
                if (group.Name == "Overlay" || group.Name == "ScreenOverlay")
                    continue;

                AddGroup(group, groups);
            }

            // We just crawled the map group thing, we'll add the special ones from scratch.
            // This will also prevent us from inserting them in it

            var overlayGrp = Add("Overlay");
            // Add finds an empty lookup at this point, so both overlays are always new groups at
            // the end of the list.
            overlayGrp.Visible = true;
            var screenOverlayGrp = Add("ScreenOverlay");
            screenOverlayGrp.Visible = true;

            for (int i = 0, l = imposters.Count; i < l; ++i)
            {
                var imposter = imposters[i];

                // Every group listed by an imposter maps to that imposter's single group name; a
                // later imposter overwrites an earlier mapping for the same name.
                var remap = imposter.GetGroupName();
                for (int j = 0, lj = imposter.Groups.Count; j < lj; ++j)
                    _imposterRemap[imposter.Groups[j]] = remap;
            }

            // AddGroup does not touch the lookup, so it is built once the full order is final.
            ComputeLookup();
        }

        static bool ValidateUniqueGroups(string name, List<MapThingGroup> groups)
        {
            foreach (var grp in groups)
            {
                if (grp.Name == name)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Adds children before their parent, walking the child list backwards, so for A with
        /// children [B, C] the order becomes C, B, A. Child names that are missing from the input
        /// list are skipped.
        /// </summary>
        void AddGroup(MapThingGroup group, List<MapThingGroup> groups)
        {
            int i = group.ChildGroups.Count - 1;
            while (i >= 0) // reverse order
            {
                var childs = group.ChildGroups[i];
                var g = Get(childs, groups);
                if (g == null)
                {
                    --i; continue;
                }
                AddGroup(g, groups);
                --i;
            }
            // The uniqueness check scans the whole list, so each add costs time proportional to
            // the groups already added.
            Assert.That(ValidateUniqueGroups(group.Name, Groups),"Adding group {0} more than once!",group);
            Groups.Add(group);
        }

        MapThingGroup Get(string groupName, [NotNull] List<MapThingGroup> groups)
        {
            foreach (var grp in groups)
            {
                if (grp.Name == groupName)
                    return grp;
            }
            return null;
        }

        public void Reset()
        {
            Groups.Clear();
            _lookup.Clear();
            _imposterRemap.Clear();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int GetIndex(string groupName)
        {
            // Dictionary lookups throw on a null key, so null is answered as not found.
            if (groupName == null) return -1;
            int index;
            if (_lookup.TryGetValue(groupName, out index))
                return index;
            return -1;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public MapThingGroup Get(string groupName)
        {
            var i = GetIndex(groupName);
            return i < 0 ? null : Groups[i];
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public string GetImposterGroup(string groupName)
        {
            // Names with no imposter mapping are returned unchanged.
            string remapped;
            return _imposterRemap.TryGetValue(groupName, out remapped) ? remapped : groupName;
        }

        // if group has to be drawn with its parent -> return the name of the parent
        [NotNull]
        public string GetDrawGroupName([CanBeNull] string firstGroupName)
        {
            // Climbs only one level: a parent that itself draws with its own parent is still
            // returned as is.
            var name = firstGroupName ?? "Default";
            var grp = Get(name);
            if (grp != null && grp.ParentGroup != null && grp.DrawWithParent)
                name = grp.ParentGroup;
            return name;
        }

        public void GetAllSubGroups([NotNull] List<string> groupNames, List<string> subGroupNames)
        {
            // The given names come first, then each level's children, so roots [A], A to [B, C], B
            // to [D] gives A, B, C, D. Duplicates are not removed.
            subGroupNames.AddList(groupNames);
            foreach (var groupName in groupNames)
            {
                var g = Get(groupName);
                if (g == null) continue;
                GetAllSubGroups(g.ChildGroups, subGroupNames);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool IsVisible(string groupName)
        {
            var grp = Get(groupName);
            return grp != null && grp.Visible;
        }

        /// <summary>
        /// Returns true only when the visibility actually changed; unknown names return false.
        /// </summary>
        public bool Hide(string groupName)
        {
            int id = GetIndex(groupName);
            if (id < 0) return false;
            var grp = Groups[id];
            if (!grp.Visible)
                return false;
            grp.Visible = false;
            return true;
        }
        public bool Show(string groupName)
        {
            int id = GetIndex(groupName);
            if (id < 0) return false;
            var grp = Groups[id];
            if (grp.Visible)
                return false;
            grp.Visible = true;
            return true;
        }

        int GetSubGroupCount([NotNull] MapThingGroup group)
        {
            // Counts the group itself plus every descendant found through the lookup, so a leaf
            // gives 1.
            int count = 1;
            foreach (var childName in group.ChildGroups)
            {
                var child = Get(childName);
                if (child == null)
                    continue;
                count += GetSubGroupCount(child);
            }
            return count;
        }

        /// <summary>
        /// Moves a group and its subtree as one block next to the destination, then makes it the
        /// destination's sibling under the destination's parent, if there is one.
        /// </summary>
        public void Insert(string groupName, string destinationGroupName, bool insertBefore)
        {
            int id = GetIndex(groupName);
            if (id < 0) return;
            var grp = Groups[id];
            var parent = Get(grp.ParentGroup);
            if (parent != null)
                parent.ChildGroups.Remove(groupName);
            grp.ParentGroup = null;
            int numToRemove = GetSubGroupCount(grp);
            _working.Clear();
            // Because children come before their parent, the subtree block ends at id.
            for (int i = id - numToRemove + 1; i <= id; ++i)
                _working.Add(Groups[i]);

            Groups.RemoveRange(id - numToRemove + 1, numToRemove);
            // Starting at 1 when inserting after makes the final value the slot just past the
            // destination. Starting at 0 makes it the destination's own slot, which is then moved
            // back to the start of the destination's subtree block.
            int destIndex = insertBefore ? 0 : 1;
            MapThingGroup destinationGroup = null;
            // The loop leaves destIndex equal to the destination's position, plus 1 when inserting
            // after it.
            foreach (var g in Groups)
            {
                if (g.Name == destinationGroupName)
                {
                    destinationGroup = g;
                    break;
                }
                destIndex++;
            }
            Assert.That(destinationGroup != null, "Trying to insert " + groupName + " next to " + destinationGroupName + " which does not exists");
            if (insertBefore && destinationGroup != null)
            {
                // Groups has just changed, so the lookup is rebuilt before GetSubGroupCount
                // resolves any child names.
                ComputeLookup();
                // With Groups [X, C1, D, Y] and D owning C1, the scan gives 2 and the subtree
                // count is 2, so the block lands at 1, before C1. Inserting after would use 3,
                // before Y.
                destIndex -= GetSubGroupCount(destinationGroup) - 1;
            }
            Groups.InsertRange(destIndex, _working);
            ComputeLookup();

            // re-link to the new parent:
            parent = Get(destinationGroup.ParentGroup);
            if (parent != null)
            {
                grp.ParentGroup = parent.Name;
                var childId = parent.ChildGroups.IndexOf(destinationGroupName);
                // Order in Groups is the reverse of child order, so being placed before the
                // destination in Groups means coming after it in the parent's child list.
                parent.ChildGroups.Insert(insertBefore ? childId + 1 : childId, groupName);
            }
        }

        /// <summary>
        /// Returns the existing group for a known name; otherwise it appends a new group and
        /// records its index without rebuilding the lookup.
        /// </summary>
        public MapThingGroup Add(string groupName)
        {
            var grp = Get(groupName);
            if (grp != null)
                return grp;
            grp = new MapThingGroup(groupName);
            int id = Groups.Count;
            Groups.Add(grp);
            _lookup[groupName] = id;

            return grp;
        }

        public List<MapThing> GetAllThings()
        {
            var res = new List<MapThing>();
            foreach (var group in Groups)
                res.AddList(group.GetThings());
            return res;
        }

        /// <summary>
        /// Returns the first match in list order, or null.
        /// </summary>
        public MapThing GetMapThing(int id)
        {
            foreach (var group in Groups)
            {
                var res = group.Get(id);
                if (res != null)
                    return res;
            }
            return null;
        }

        public void ComputeLookup()
        {
            _lookup.Clear();
            for (int i = 0; i < Groups.Count; ++i)
            {
                var group = Groups[i];
                // If a name repeats, the later index wins.
                _lookup[group.Name] = i;
            }
        }

        /// <summary>
        /// Maps names to positions in Groups; it goes stale after any reorder until ComputeLookup
        /// runs.
        /// </summary>
        Dictionary<string, int> _lookup = new Dictionary<string, int>();
        Dictionary<string, string> _imposterRemap = new Dictionary<string, string>();
        public List<MapThingGroup> Groups = new List<MapThingGroup>();

        /// <summary>
        /// Scratch buffer reused by Insert to hold the block being moved.
        /// </summary>
        List<MapThingGroup> _working = new List<MapThingGroup>();
    }
}
