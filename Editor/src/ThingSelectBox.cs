/*
 * Shows the given things in a list whose row text comes from the Format handler. Picking a row at
 * once selects the map's current copy of that thing, with no OK step. SetThings can refill the
 * list later with another set.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using FENRELIX.Code.DataStructures;

namespace Editor
{
    /// <summary>
    /// Lists the things that lie under one point (they overlap there); picking one selects it
    /// alone.
    /// </summary>
    public class ThingSelectBox : Form
    {
        private readonly MapData _mapData;
        private readonly ListBox _list;

        public ThingSelectBox(MapData mapData, List<MapThing> things)
        {
            _mapData = mapData;
            Text = "Select Thing";
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            ShowInTaskbar = false;
            ClientSize = new Size(420, 240);

            _list = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false, FormattingEnabled = true };
            // Format changes only the shown text; the items stay MapThing objects, which
            // SelectPicked reads back.
            _list.Format += (s, e) =>
            {
                var thing = (MapThing)e.ListItem;
                // A thing "Crate" in groups A and B, of type Prop with id 7, shows as "Crate,
                // (A,B), Prop, 7".
                e.Value = thing.Name + ", (" + string.Join(",", thing.GroupNames) + "), " + thing.DataType + ", " + thing.Id;
            };
            _list.SelectedIndexChanged += (s, e) => SelectPicked();
            Controls.Add(_list);
            SetThings(things);
        }

        public void SetThings(List<MapThing> things)
        {
            // BeginUpdate and EndUpdate avoid a redraw for each added item.
            _list.BeginUpdate();
            _list.Items.Clear();
            foreach (MapThing thing in things)
            {
                _list.Items.Add(thing);
            }
            _list.EndUpdate();
        }

        /// <summary>
        /// The picked thing is looked up by id again, so one deleted since listing is skipped.
        /// </summary>
        private void SelectPicked()
        {
            var picked = _list.SelectedItem as MapThing;
            MapThing thing = picked != null ? _mapData.getMapThing(picked.Id) : null;
            if (thing == null)
            {
                return;
            }
            // Clearing first makes the picked thing the only selection.
            SelectionManager.clear();
            SelectionManager.addThing(thing);
            // The render view is redrawn so the new selection shows at once.
            Program.getEditor().InvalidateRenderView();
        }
    }
}
