/*
 * Shows a debug menu for switching a tree of map thing groups on or off and for expanding or
 * collapsing its branches. Init gives every group a visibility button, and gives groups with child
 * groups a collapse button too. Each group's state is filed in a dictionary under its parent's
 * name, and groups without a parent go under "root". Toggling visibility copies the new value down
 * to every descendant. Toggling collapse only raises a flag, and the next Update then calls
 * LayoutButtons, which hides all group buttons and shows and places only those in expanded
 * branches.
 */
using System;
using System.Collections.Generic;
using FENRELIX.Code.GUI.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using FENRELIX.Code.DataStructures;

namespace FENRELIX.Code.GUI
{
    public class DebugDrawGroupScreen : MenuScreen
    {
        /// <summary>
        /// Per-group UI state that ties a MapThingGroup to its buttons. Collapsed decides whether
        /// its children are listed, and Depth is rewritten by OrderThingGroup on every layout to
        /// drive indentation.
        /// </summary>
        public class ThingGroupState
        {
            public MapThingGroup Group;
            public GUIComponentButton VisibilityButton;
            public GUIComponentButton CollapseButton;

            public string Name { get { return Group.Name; } }

            public override string ToString()
            {
                return Group.ToString();
            }

            public bool Collapsed = false;
            public int Depth = 0;
        }

        /// <summary>
        /// Child lists keyed by the parent group's name, with root-level groups under "root".
        /// Lookups go by Name, so groups that share a name also share one child list.
        /// </summary>
        private Dictionary<string, List<ThingGroupState>> _thingGroups = new Dictionary<string, List<ThingGroupState>>();
        /// <summary>
        /// Starts true so the first Update performs the initial layout.
        /// </summary>
        private bool _needsLayout = true;

        public DebugDrawGroupScreen()
        {
            BlockLowerInput = true;
        }

        /// <summary>
        /// Appends the group and then, unless it is collapsed, its children recursively in
        /// pre-order, one depth level deeper each time. Root A with expanded children B and C gives
        /// A(0), B(1), C(1). If A is collapsed, only A(0) is listed.
        /// </summary>
        private void OrderThingGroup(ThingGroupState thingGroup, List<ThingGroupState> orderedThingGroups, int depth)
        {
            thingGroup.Depth = depth;
            orderedThingGroups.Add(thingGroup);

            List<ThingGroupState> children;
            // A group with no entry in the dictionary has no registered children, so recursion
            // stops there.
            if (thingGroup.Collapsed || !_thingGroups.TryGetValue(thingGroup.Name, out children))
                return;

            children.ForEach(child => OrderThingGroup(child, orderedThingGroups, depth + 1));
        }

        /// <summary>
        /// Copies this group's Visible value to every descendant, collapsed or not, and relabels
        /// each one with " [x]" or " [ ]".
        /// </summary>
        private void PropagateVisibility(ThingGroupState thingGroup)
        {
            List<ThingGroupState> children;
            if (!_thingGroups.TryGetValue(thingGroup.Name, out children))
                return;

            foreach (var child in children)
            {
                child.Group.Visible = thingGroup.Group.Visible;
                child.VisibilityButton.setText(child.Name + (child.Group.Visible ? " [x]" : " [ ]"));

                PropagateVisibility(child);
            }
        }

        /// <summary>
        /// Groups are filed in list order. Child lists are only read at layout time, so a child may
        /// come before its parent in the input. Every state starts collapsed, so the first layout
        /// shows only root-level groups.
        /// </summary>
        public void Init(ScreenManager screenManager,
                         string styleXml,
            List<MapThingGroup> thingGroups)
        {
            Init(screenManager, styleXml);

            CreateSharedComponents();
            m_buttonArrangement = ButtonArrangement.GRID;

            foreach (var group in thingGroups)
            {
                // LayoutButtons reads _thingGroups["root"] directly, so at least one group without
                // a ParentGroup must be passed in or that lookup throws.
                var parentGroupName = group.ParentGroup ?? "root";
                List<ThingGroupState> parentGroup;
                if (!_thingGroups.TryGetValue(parentGroupName, out parentGroup))
                {
                    parentGroup = new List<ThingGroupState>();
                    _thingGroups[parentGroupName] = parentGroup;
                }

                var thingGroupState = new ThingGroupState {Group = group, Collapsed = true};

                var button = new GUIComponentButton {Name = "VisibilityButton"};
                button.setText(group.Name + (group.Visible ? " [x]" : " [ ]"));
                // The closure captures this group, its state and this button. It flips the flag,
                // pushes it to the descendants, then relabels its own button.
                button.OnActivated = (() =>
                {
                    group.Visible = !group.Visible;
                    PropagateVisibility(thingGroupState);
                    button.setText(group.Name + (group.Visible ? " [x]" : " [ ]"));
                });
                addComponent(button);
                thingGroupState.VisibilityButton = button;

                parentGroup.Add(thingGroupState);

                // Only groups with child groups get a collapse button. For all others
                // CollapseButton stays null, which LayoutButtons checks.
                if (group.ChildGroups == null || group.ChildGroups.Count <= 0)
                    continue;

                var collapseButton = new GUIComponentButton { Name = "CollapseButton" };
                collapseButton.setText(thingGroupState.Collapsed ? "+" : "-");
                collapseButton.OnActivated = (() =>
                {
                    thingGroupState.Collapsed = !thingGroupState.Collapsed;
                    collapseButton.setText(thingGroupState.Collapsed ? "+" : "-");
                    // Collapsing does no layout itself; Update rebuilds the list on its next call.
                    _needsLayout = true;
                });
                addComponent(collapseButton);
                thingGroupState.CollapseButton = collapseButton;
            }

            CancelButton = createCancelButton(this);
            CancelButton.OnActivated += ExitScreen;

            Load("Content\\Game\\GUI\\DebugDrawGroupScreen.xml");
        }

        /// <summary>
        /// Rows are 24 units high and a column is a quarter of the safe-area width wide. The rows
        /// per column is the safe-area height divided by 24, truncated, so a height of 648 gives 27
        /// buttons per column.
        /// </summary>
        public void LayoutButtons()
        {
            Vector2 loc = m_location;
            loc.X = GUIConstants.NATIVE_TITLE_SAFE_AREA.Top;
            loc.Y = GUIConstants.NATIVE_TITLE_SAFE_AREA.Top;

            int onScreenButtons = 0;
            float savedY = loc.Y;
            //1/4 of a screen width is how much a column can span
            float width = GUIConstants.NATIVE_TITLE_SAFE_AREA.Width / 4f;
            float tileHeight = 24;
            var buttonsPerColumn = (int)(GUIConstants.NATIVE_TITLE_SAFE_AREA.Height / tileHeight);
            int column = 0;

            m_columnLengths.Clear();
            m_columnLengths.Add(0);

            foreach (GUIComponent component in m_components)
            {
                if (!(component.Name == "CollapseButton" || component.Name == "VisibilityButton"))
                    continue;

                // Every group button is hidden first, so buttons under a newly collapsed branch
                // disappear. Only the components listed below are shown again.
                component.HideAndDisable();
            }

            var orderedThingGroups = new List<ThingGroupState>();
            var rootLevelThingGroups = _thingGroups["root"];
            // Root-level groups are walked from last-added to first, so they appear in reverse
            // input order.
            for (int i = rootLevelThingGroups.Count - 1; i >= 0; --i)
            {
                OrderThingGroup(rootLevelThingGroups[i], orderedThingGroups, 0);
            }

            foreach (var thingGroup in orderedThingGroups)
            {
                if (thingGroup.CollapseButton != null)
                {
                    thingGroup.CollapseButton.setLocation(loc);
                    thingGroup.CollapseButton.ShowAndEnable();
                }

                var button = thingGroup.VisibilityButton;
                button.ShowAndEnable();

                // A group with no things and no child groups is shown dimmed.
                if (thingGroup.Group.Things.Count == 0 &&
                    (thingGroup.Group.ChildGroups == null || thingGroup.Group.ChildGroups.Count == 0))
                    button.setTextColor(Color.DimGray);

                var loc2 = loc;
                // Indents by 10 units per depth level plus 10, so the label sits to the right of
                // the collapse button in the same row. For example, depth 2 shifts it by 30.
                loc2.X += 10 * thingGroup.Depth + 10;
                button.setLocation(loc2);

                onScreenButtons++;
                m_columnLengths[column]++;

                // After every buttonsPerColumn buttons the next one starts a new column at the
                // top. A new m_columnLengths entry is added so the per-column counts stay in step
                // with the placement.
                if (onScreenButtons % buttonsPerColumn == 0)
                {
                    loc.X = loc.X + width;
                    loc.Y = savedY;
                    column++;

                    m_columnLengths.Add(0);
                }
                else
                {
                    loc.Y = loc.Y + tileHeight;
                }
            }

            m_currentRow = 0;
            m_currentColumn = 0;
            if (orderedThingGroups.Count > 0)
            {
                // Selection is reset to the button at row 0, column 0 of the new arrangement.
                int index = calcComponentNum();

                selectComponent(orderedThingGroups[index].VisibilityButton, null);
            }
        }

        public override void Update(float elapsedSeconds, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(elapsedSeconds, otherScreenHasFocus, coveredByOtherScreen);

            // Runs after the base update, and at most once per frame, however many collapse
            // toggles set the flag.
            if (_needsLayout)
                LayoutButtons();

            _needsLayout = false;
        }
    }
}
