/*
 * Lets the user build a map area polygon point by point and delete points from it, keeping a list
 * box in step with the points of the selected map area thing. The constructor arms the editor to
 * place map areas and picks up any current selection, and selection callbacks decide which thing
 * `_mapThing` points at. `AddPoint` either creates a new map area or appends to the current one,
 * while both delete paths edit `_mapThing.Points` and then rebuild the list box from it. Closing
 * saves the window geometry and disarms placement.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.Xna.Framework;

namespace Editor
{
    public partial class MapAreaEditor : EditorForm
    {
        private FENRELIX.Code.DataStructures.MapThing _mapThing;
        public FENRELIX.Code.DataStructures.MapThing MapThing { get { return _mapThing; } }

        public MapAreaEditor()
        {
            // Geometry is restored before `InitializeComponent`, so the designer's own layout
            // values are applied after it.
            EditorHelpers.GeometryFromString(Properties.Settings.Default.MapAreaWindowGeometry, this);
            InitializeComponent();
            Text = "Map Area Editor";

            EditorMain.setThingToPlace(FENRELIX.GameData.Type.MapArea, "MAP_AREA");

            // If a thing is already selected when the window opens, it is loaded at once rather
            // than waiting for the next selection change.
            var thing = SelectionManager.getFirstSelectedMapThing();
            if(thing != null)
            {
                onThingSelected(thing);
            }

            MapEditor.onFormOpened(this);
        }

        public void AddPoint(Vector2 point)
        {
            // With no map area loaded, the click creates a new map area at the point, records it
            // for undo, and makes it the sole selection.
            if(_mapThing == null)
            {
                var newThing = MapEditor.addThing(FENRELIX.GameData.Type.MapArea, "MAP_AREA", point);
                UndoManager.registerThingPlaced(newThing);
                SelectionManager.clear();
                SelectionManager.addThing(newThing);
            }
            else
            {
                // Points are stored relative to the thing's location: a click at (110,50) on a
                // thing located at (100,40) stores (10,10).
                var localPoint = point - _mapThing.Location;
                _mapThing.Points.Add(localPoint);
                // Only the new item is appended, since the list box already mirrors all earlier
                // points in order.
                _pointsListBox.Items.Add(localPoint);
            }
        }

        public void DeleteLast()
        {
            if (_mapThing == null) return;

            // Don't allow for an empty list; just ignore it.
            if (_mapThing.Points.Count < 1)
            {
                return;
            }

            _mapThing.Points.RemoveAt(_mapThing.Points.Count - 1);
            // The list is rebuilt in full rather than removing the last item from the list box.
            PopulatePointList(_mapThing);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            Properties.Settings.Default.MapAreaWindowGeometry = EditorHelpers.GeometryToString(this);
            Properties.Settings.Default.Save();
            // Clearing the build type and name disarms placement of map areas once this editor is
            // gone.
            EditorMain.m_thingToBuildType = FENRELIX.GameData.Type.Invalid;
            EditorMain.m_thingToBuildName = null;
            MapEditor.onFormClosed(this);
            base.OnFormClosed(e);
        }

        private void PopulatePointList(FENRELIX.Code.DataStructures.MapThing mapThing)
        {
            _pointsListBox.Items.Clear();
            var points = mapThing.Points;
            foreach(Vector2 point in points)
            {
                _pointsListBox.Items.Add(point);
            }
        }

        public override void onThingSelected(FENRELIX.Code.DataStructures.MapThing mapThing)
        {
            // Clearing first means a selection that is not a map area leaves the editor empty,
            // with `_mapThing` null.
            onSelectionCleared();
            if(mapThing.DataType != FENRELIX.GameData.Type.MapArea)
                return;

            PopulatePointList(mapThing);
            _mapThing = mapThing;
        }

        public override void onSelectionCleared()
        {
            _pointsListBox.Items.Clear();
            _mapThing = null;
        }

        private void DeleteSelected(List<int> selectedIndices)
        {
            if(_mapThing == null) return;

            // Kept points stay in their original order; `Contains` is a linear search per index,
            // which is fine for short point lists.
            List<Vector2> pointsToKeep = new List<Vector2>();

            var points = _mapThing.Points;

            for(int i = 0; i < points.Count; i++)
            {
                if(!selectedIndices.Contains(i))
                {
                    pointsToKeep.Add(points[i]);
                }
            }
            
            _mapThing.Points.Clear();

            if(pointsToKeep.Count > 0)
            {
                _mapThing.Points.AddRange(pointsToKeep);
            }
            else
            {
                // If all points removed, add a zero vector
                _mapThing.Points.Add(Vector2.Zero);
            }

            PopulatePointList(_mapThing);
        }

        private void pointsListBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            int key = e.KeyChar;

            switch (key)
            {
                // Character codes 8 and 127 are Backspace and Delete.
                case 8:
                case 127:
                    {
                        var selectedIndices = new List<int>();
                        // The indices are copied first because `DeleteSelected` clears and refills
                        // the list box, which also changes its live `SelectedIndices`.
                        foreach(int i in _pointsListBox.SelectedIndices)
                        {
                            selectedIndices.Add(i);
                        }
                        DeleteSelected(selectedIndices);
                        break;
                    }
            }
        }

        private void MapAreaEditor_KeyDown(object sender, KeyEventArgs e)
        {
            // With `KeyPreview` on, the form sees keys before its controls and forwards them to
            // the main editor's shortcut handling.
            EditorMain.ManualShortcutHandling(Program.getEditor(), e);
        }
    }
}
