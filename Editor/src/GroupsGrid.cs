using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using FENRELIX.Code.DataStructures;

namespace Editor
{
    /// <summary>
    /// The map's thing groups, one row each, with whether their things are visible, selectable
    /// and frozen: checked when all are, unchecked when none are, indeterminate when mixed.
    /// Clicking a box sets that flag on every thing of the group.
    /// </summary>
    public class GroupsGrid : DataGridView
    {
        private const int NameColumn = 0;
        private const int CountColumn = 1;
        private const int VisibleColumn = 2;
        private const int SelectableColumn = 3;
        private const int FrozenColumn = 4;

        private string _filter = string.Empty;

        /// <summary>
        /// The editor whose map settings follow the Visible and Selectable boxes.
        /// </summary>
        public EditorMain editor;

        public GroupsGrid()
        {
            AllowUserToAddRows = false;
            AllowUserToDeleteRows = false;
            AllowUserToResizeRows = false;
            RowHeadersVisible = false;
            SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Group", ReadOnly = true, FillWeight = 100 });
            Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "#", ReadOnly = true, FillWeight = 25 });
            Columns.Add(new DataGridViewCheckBoxColumn { HeaderText = "Vis", ThreeState = true, ReadOnly = true, FillWeight = 25 });
            Columns.Add(new DataGridViewCheckBoxColumn { HeaderText = "Sel", ThreeState = true, ReadOnly = true, FillWeight = 25 });
            Columns.Add(new DataGridViewCheckBoxColumn { HeaderText = "Frz", ThreeState = true, ReadOnly = true, FillWeight = 25 });
            CellContentClick += OnCellContentClick;
        }

        /// <summary>
        /// Rebuilds the rows from the map's groups, sorted by name, keeping the groups that were
        /// selected selected.
        /// </summary>
        public void populateThingGroups()
        {
            var selected = new HashSet<string>(GetSelectedGroups());
            Rows.Clear();
            foreach (MapThingGroup group in MapEditor.getThingGroups().OrderBy(g => g.getName(), StringComparer.OrdinalIgnoreCase))
            {
                if (_filter.Length > 0 && group.getName().IndexOf(_filter, StringComparison.OrdinalIgnoreCase) < 0)
                {
                    continue;
                }
                int index = Rows.Add(group.getName(), 0, CheckState.Unchecked, CheckState.Unchecked, CheckState.Unchecked);
                Rows[index].Selected = selected.Contains(group.getName());
            }
            fixGroupCheckboxes();
        }

        /// <summary>
        /// Refreshes each row's count and boxes from its group's things.
        /// </summary>
        public void fixGroupCheckboxes()
        {
            foreach (DataGridViewRow row in Rows)
            {
                MapThingGroup group = FindGroup((string)row.Cells[NameColumn].Value);
                List<MapThing> things = group != null ? group.getThings() : new List<MapThing>();
                row.Cells[CountColumn].Value = things.Count;
                row.Cells[VisibleColumn].Value = StateOf(things, t => t.Visible);
                row.Cells[SelectableColumn].Value = StateOf(things, t => t.Selectable);
                row.Cells[FrozenColumn].Value = StateOf(things, t => t.Frozen);
            }
        }

        /// <summary>
        /// Makes the named group the only selected row and scrolls to it.
        /// </summary>
        public void selectGroup(string name)
        {
            ClearSelection();
            foreach (DataGridViewRow row in Rows)
            {
                if ((string)row.Cells[NameColumn].Value == name)
                {
                    row.Selected = true;
                    FirstDisplayedScrollingRowIndex = row.Index;
                    return;
                }
            }
        }

        public List<string> GetSelectedGroups()
        {
            return SelectedRows.Cast<DataGridViewRow>().Select(r => (string)r.Cells[NameColumn].Value).ToList();
        }

        /// <summary>
        /// Shows only the groups whose name contains the text, ignoring case; empty shows all.
        /// </summary>
        public void setFilter(string filter)
        {
            _filter = filter ?? string.Empty;
            populateThingGroups();
        }

        private static MapThingGroup FindGroup(string name)
        {
            return MapEditor.getThingGroups().Find(g => g.getName() == name);
        }

        private static CheckState StateOf(List<MapThing> things, Func<MapThing, bool> flag)
        {
            int count = things.Count(flag);
            return count == 0 ? CheckState.Unchecked : count == things.Count ? CheckState.Checked : CheckState.Indeterminate;
        }

        /// <summary>
        /// A box that is not checked turns the flag on for the whole group; a checked one turns it
        /// off. The map settings keep the visible and selectable state by id as well.
        /// </summary>
        private void OnCellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0 || e.ColumnIndex < VisibleColumn)
            {
                return;
            }
            DataGridViewRow row = Rows[e.RowIndex];
            MapThingGroup group = FindGroup((string)row.Cells[NameColumn].Value);
            if (group == null)
            {
                return;
            }

            bool value = !(row.Cells[e.ColumnIndex].Value is CheckState && (CheckState)row.Cells[e.ColumnIndex].Value == CheckState.Checked);
            foreach (MapThing thing in group.getThings())
            {
                switch (e.ColumnIndex)
                {
                    case VisibleColumn:
                        thing.Visible = value;
                        if (value)
                            editor.m_currentMap.Settings.Show(thing.getID());
                        else
                            editor.m_currentMap.Settings.Hide(thing.getID());
                        break;
                    case SelectableColumn:
                        thing.Selectable = value;
                        if (value)
                            editor.m_currentMap.Settings.SetSelectable(thing.getID());
                        else
                            editor.m_currentMap.Settings.SetUnselectable(thing.getID());
                        break;
                    case FrozenColumn:
                        thing.Frozen = value;
                        break;
                }
            }
            fixGroupCheckboxes();
            editor.InvalidateRenderView();
        }
    }
}
