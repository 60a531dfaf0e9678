/*
 * Shows and edits the properties of one map at a time, chosen from the editor's list of maps. The
 * combo box lists map Ids, and the selected map's values are loaded into the controls by
 * populateValues. A map is selected by picking it in the combo box or by moving the camera so that
 * map's centre is nearest. Each control's change handler writes its value back into the selected
 * MapData or its MapEditorData and marks the editor unsaved, except while _populatingValues is
 * set. The new-map, open, save and remove notifications rebuild the list and reselect the nearest
 * map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using FENRELIX;
using FENRELIX.Code.DataStructures;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Point = Microsoft.Xna.Framework.Point;
using Valvanix.ToolsUI;

namespace Editor
{
    public partial class MapPropertiesWindow : EditorForm
    {
        /// <summary>
        /// The selected map's data, which every change handler writes to; it stays null until
        /// populateValues first runs, and keeps the last map's data if the list later becomes
        /// empty.
        /// </summary>
        private MapData _mapData;
        /// <summary>
        /// Set while populateValues or RecalcAmbientLightValueFromControls assigns control values,
        /// so the change handlers that those assignments fire neither write back nor mark the map
        /// unsaved.
        /// </summary>
        private bool _populatingValues;
        
        /// <summary>
        /// The list from the last SetMapEditorData call; at construction it is the MapEditor's
        /// EditorData list.
        /// </summary>
        private List<MapEditorData> _maps;

        private MapEditor _mapEditor;

        /// <summary>
        /// Restores the saved window geometry, loads the maps and subscribes to camera moves;
        /// MapPropertiesWindow_FormClosed removes the subscription.
        /// </summary>
        public MapPropertiesWindow(MapEditor mapEditor)
        {
            InitializeComponent();
            EditorHelpers.GeometryFromString(Properties.Settings.Default.MapPropertiesWindowGeometry, this);
            _mapEditor = mapEditor;
            SetMapEditorData(_mapEditor.EditorData);
            // From here on, each camera move reselects the nearest map, which replaces any map the
            // user picked in the combo box.
            EditorMain.CameraMoved +=SelectNearestMap;
        }

        /// <summary>
        /// Squared distance orders maps the same way as true distance without taking a square root.
        /// If the nearest map is already selected, the index does not change and the controls are
        /// not reloaded.
        /// </summary>
        private void SelectNearestMap()
        {
            // Nothing is selected and the controls keep their last values.
            if (_maps.Count == 0)
            {
                return;
            }

            // With equal distances, OrderBy keeps list order, so the earlier map in _maps wins.
            var nearestMap = _maps.OrderBy(m => Vector2.DistanceSquared(m.Center.ToVector2(), FENRELIX.Camera.getCenter()))
                .First();
            // The combo box is sorted, so its indexes do not match _maps. Maps are matched by Id
            // everywhere.
            _mapComboBox.SelectedItem = nearestMap.Id;
        }

        /// <summary>
        /// The handler is detached while Items are cleared and refilled, so those changes do not
        /// reach SelectMap. It is reattached before SelectNearestMap. Clearing resets the
        /// selection, so that call always changes the index and reloads the values, even for the
        /// map selected before.
        /// </summary>
        private void SetMapEditorData(List<MapEditorData> maps)
        {
            _maps = maps;
            _mapComboBox.SelectedIndexChanged -= _mapComboBox_SelectedIndexChanged;
            _mapComboBox.Items.Clear();
            _mapComboBox.AutoCompleteCustomSource.Clear();
            foreach (MapEditorData map in maps)
            {
                _mapComboBox.Items.Add(map.Id);
                _mapComboBox.AutoCompleteCustomSource.Add(map.Id);
            }
            _mapComboBox.SelectedIndexChanged += _mapComboBox_SelectedIndexChanged;
            SelectNearestMap();
        }

        /// <summary>
        /// A null or unknown Id, such as when nothing is selected, leaves the controls and _mapData
        /// unchanged.
        /// </summary>
        private void SelectMap(string selectedMap)
        {
            MapEditorData map = _maps.Find(m => m.Id == selectedMap);
            if (map != null)
            {
                populateValues(map);
            }
        }

        /// <summary>
        /// The flag stays set for the whole copy, so the handlers fired by each assignment return
        /// without writing. _mapData is switched to the new map only at the end.
        /// </summary>
        void populateValues(MapEditorData editorData)
        {
            _populatingValues = true;

            MapData mapData = editorData.Data;
            // NumericUpDown.Value throws if a stored value is outside the control's range: origin
            // ±1,000,000, size 0..99999, path bonus 0..9, brightness 0..1, intensity 0..20.
            _originYNumBox.Value = (int)editorData.Origin.Y;
            _originXNumBox.Value = (int)editorData.Origin.X;

            _mapColorButton.BackColor = editorData.Color.ToSystemColor();
            // Picks a text colour that contrasts with the map colour, so the button label stays
            // readable.
            _mapColorButton.ForeColor = EditorHelpers.ContrastColor(_mapColorButton.BackColor);

            mapWidthNumBox.Value = mapData.Size.X;
            mapHeightNumBox.Value = mapData.Size.Y;
            
            pathBonusNumBox.Value = (decimal)mapData.PathfinderBonus;
            playerStartFallCheckBox.Checked = mapData.PlayerStartFall;
            titleIdBox.Text = mapData.TitleId;
            brightnessNumBox.Value = (decimal)mapData.Brightness;

            Vector3 color = Vector3.One;
            float intensity = 1.0f;
            // Splits the stored ambient colour into a display colour and an intensity, which are
            // shown in separate controls.
            Functions.RecalcLightColor(mapData.AmbientLightColor, 1.0f, ref color, ref intensity);
            // Components in 0..1 scale to 0..255 and truncate, e.g. 0.5 gives 127.
            ambientLightColorButton.BackColor = System.Drawing.Color.FromArgb(255, (int) (color.X * 255), (int) (color.Y * 255), (int) (color.Z * 255));
            ambientLightIntensityUpDown.Value = (decimal)intensity;
            backdropColorButton.BackColor = mapData.BackdropColor.ToSystemColor();
            _mapData = mapData;
            _populatingValues = false;
        }

        /// <summary>
        /// Each of these notifications rebuilds from the list it receives; worldData is not used.
        /// </summary>
        public override void onNewMap(List<MapEditorData> mapDatas, MapData worldData)
        {
            SetMapEditorData(mapDatas);
        }

        public override void onMapOpened(List<MapEditorData> mapDatas, MapData worldData)
        {
            SetMapEditorData(mapDatas);
        }

        public override void onMapSaved(List<MapEditorData> mapDatas, MapData worldData)
        {
            SetMapEditorData(mapDatas);
        }

        public override void OnMapRemoved(MapEditorData removed, List<MapEditorData> mapDatas, MapData worldData)
        {
            SetMapEditorData(mapDatas);
        }

        /// <summary>
        /// This handler and the ones like it copy one control into _mapData and flag unsaved edits;
        /// while values are being populated they do nothing.
        /// </summary>
        private void pathBonusNumBox_ValueChanged(object sender, EventArgs e)
        {
            if (!_populatingValues)
            {
                _mapData.PathfinderBonus = (float)pathBonusNumBox.Value;
                MapEditor.markUnsaved();
            }
        }

        private void brightnessNumBox_ValueChanged(object sender, EventArgs e)
        {
            if (!_populatingValues)
            {
                _mapData.Brightness = (float) brightnessNumBox.Value;
                MapEditor.markUnsaved();
            }
        }

        private void playerStartFallCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (!_populatingValues)
            {
                _mapData.PlayerStartFall = playerStartFallCheckBox.Checked;
                MapEditor.markUnsaved();
            }
        }

        /// <summary>
        /// Tells MapEditor the form closed, unsubscribes from camera moves and stores the window
        /// geometry.
        /// </summary>
        private void MapPropertiesWindow_FormClosed(object sender, FormClosedEventArgs e)
        {
            MapEditor.onFormClosed(this);
            // Removes the handler added in the constructor, so camera moves no longer reach the
            // closed window.
            EditorMain.CameraMoved -= SelectNearestMap;
            // The constructor reads this string back through GeometryFromString, so the window
            // reopens where it was.
            Properties.Settings.Default.MapPropertiesWindowGeometry = EditorHelpers.GeometryToString(this);
            Properties.Settings.Default.Save();
        }

        private void titleIdBox_TextChanged(object sender, EventArgs e)
        {
            if (!_populatingValues)
            {
                _mapData.TitleId = titleIdBox.Text;
                MapEditor.markUnsaved();
            }
        }

        private void mapWidthNumBox_ValueChanged(object sender, EventArgs e)
        {
            if (!_populatingValues)
            {
                _mapData.Size.X = (int)mapWidthNumBox.Value;
                MapEditor.markUnsaved();
            }
        }

        private void mapHeightNumBox_ValueChanged(object sender, EventArgs e)
        {
            if (!_populatingValues)
            {
                _mapData.Size.Y = (int)mapHeightNumBox.Value;
                MapEditor.markUnsaved();
            }
        }

        /// <summary>
        /// Opens the colour dialog for the ambient light. On OK the chosen colour is combined with
        /// the current intensity; on Cancel only the reset controls remain.
        /// </summary>
        private void ambientLightColorButton_Click(object sender, EventArgs e)
        {
            Vector3 color = new Vector3();
            float intensity = 0;
            // Resets the button from the stored value so the dialog opens on the current colour,
            // not on an unsaved button state.
            Functions.RecalcLightColor(_mapData.AmbientLightColor, 1.0f, ref color, ref intensity);
            ambientLightColorButton.BackColor = new Microsoft.Xna.Framework.Color(color).ToSystemColor();
            // When this differs from the control's current value, its ValueChanged handler fires
            // and recomputes and stores the ambient colour.
            ambientLightIntensityUpDown.Value = (decimal)intensity;
            terrainColorDialog.Color = ambientLightColorButton.BackColor;
            if (terrainColorDialog.ShowDialog() != DialogResult.Cancel)
            {
                ambientLightColorButton.BackColor = terrainColorDialog.Color;
                RecalcAmbientLightValueFromControls();
            }
        }

        /// <summary>
        /// There is no flag check here; RecalcAmbientLightValueFromControls does it.
        /// </summary>
        private void ambientLightIntensityUpDown_ValueChanged(object sender, EventArgs e)
        {
            RecalcAmbientLightValueFromControls();
        }

        /// <summary>
        /// Passes the button colour and intensity through RecalcLightColor, using the same
        /// variables as inputs and outputs, and writes the results back to the controls. The flag
        /// is set during that write-back, so the intensity control's ValueChanged does not re-enter
        /// this method.
        /// </summary>
        private void RecalcAmbientLightValueFromControls()
        {
            if (_populatingValues)
            {
                return;
            }

            _populatingValues = true;
            // ToVector3 gives components in 0..1, e.g. a button byte of 255 becomes 1.
            Vector3 color = new Microsoft.Xna.Framework.Color(ambientLightColorButton.BackColor).ToVector3();
            float intensity = (float) ambientLightIntensityUpDown.Value;
            Functions.RecalcLightColor(color, intensity, ref color, ref intensity);
            ambientLightColorButton.BackColor = new Microsoft.Xna.Framework.Color(color).ToSystemColor();
            ambientLightIntensityUpDown.Value = (decimal)intensity;
            // Stores colour times intensity, e.g. (1, 0.5, 0) at intensity 2 gives (2, 1, 0).
            _mapData.AmbientLightColor = color * intensity;
            _populatingValues = false;
            MapEditor.markUnsaved();
        }

        private void _mapComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Items are Id strings, as added in SetMapEditorData; as string gives null when
            // nothing is selected.
            SelectMap(_mapComboBox.SelectedItem as string);
        }

        /// <summary>
        /// Builds an XNA colour from the red, green and blue bytes of a drawing colour;
        /// colorButton_Click uses it.
        /// </summary>
        public Microsoft.Xna.Framework.Color ToXnaColor(System.Drawing.Color color)
        {
            // Alpha is dropped; the XNA colour is fully opaque.
            return new Microsoft.Xna.Framework.Color(color.R, color.G, color.B);
        }

        /// <summary>
        /// Opens the dialog on the button's colour, and on OK sets the button's back colour and a
        /// contrasting fore colour. Returns the button colour as an XNA colour.
        /// </summary>
        private Microsoft.Xna.Framework.Color colorButton_Click(Button colorButton)
        {
            terrainColorDialog.Color = colorButton.BackColor;
            if (terrainColorDialog.ShowDialog() != DialogResult.Cancel)
            {
                colorButton.BackColor = terrainColorDialog.Color;
                colorButton.ForeColor = EditorHelpers.ContrastColor(colorButton.BackColor);
            }

            // Returns the button's colour even on Cancel, so the caller writes back the unchanged
            // colour.
            return ToXnaColor(colorButton.BackColor);
        }

        /// <summary>
        /// If no MapEditorData matches the selected map's name, the dialog is not shown and nothing
        /// changes.
        /// </summary>
        private void MapColorButton_Click(object sender, EventArgs e)
        {
            // The map tag colour lives on MapEditorData, which is found through the MapData name.
            MapEditorData mapEditorData = _maps.Find(m => m.Id == _mapData.Name);
            if (mapEditorData != null)
            {
                mapEditorData.Color = colorButton_Click(_mapColorButton);
            }
        }

        /// <summary>
        /// Builds the origin from both boxes at once, so a change to either coordinate writes the
        /// pair.
        /// </summary>
        private void SetOrigin()
        {
            // Origin belongs to MapEditorData, not MapData.
            MapEditorData mapEditorData = _maps.Find(m => m.Id == _mapData.Name);
            mapEditorData.Origin = new Point((int)_originXNumBox.Value, (int)_originYNumBox.Value);
        }

        /// <summary>
        /// Because SetOrigin reads both boxes, this handler serves a change to either coordinate.
        /// </summary>
        private void OriginNumBox_ValueChanged(object sender, EventArgs e)
        {
            if (!_populatingValues)
            {
                SetOrigin();
                MapEditor.markUnsaved();
            }
        }

        /// <summary>
        /// Asks for confirmation; any answer other than Yes leaves everything unchanged. On Yes the
        /// selected map's MapEditorData is removed from the editor's list, and
        /// MapEditor.OnMapRemoved is called with the shortened list.
        /// </summary>
        private void removeButton_Click(object sender, EventArgs e)
        {
            string message = string.Format("This will delete {0} and all its related files. This cannot be undone! Are you sure you want to continue?  ", _mapData.Name);
            DialogResult result = Dialog.YesNo(message, _mapData.Name);
            if (result != DialogResult.Yes)
            {
                return;
            }

            MapEditorData mapEditorData = _maps.Find(m => m.Id == _mapData.Name);
            _mapEditor.EditorData.Remove(mapEditorData);
            MapEditor.OnMapRemoved(mapEditorData, _mapEditor.EditorData, MapEditor.WorldData);
        }

        private void MapPropertiesWindow_KeyDown(object sender, KeyEventArgs e)
        {
            // KeyPreview is on, so keys reach this form before the focused control and go on to
            // the editor's shortcuts.
            EditorMain.ManualShortcutHandling(Program.getEditor(), e);
        }

        /// <summary>
        /// Unlike the ambient colour, the dialog opens on the stored backdrop colour, not on the
        /// button's colour.
        /// </summary>
        private void backdropColorButton_Click(object sender, EventArgs e)
        {
            terrainColorDialog.Color = _mapData.BackdropColor.ToSystemColor();
            if (terrainColorDialog.ShowDialog() != DialogResult.Cancel)
            {
                backdropColorButton.BackColor = terrainColorDialog.Color;
                // The backdrop is written both to the editor's current map data and to the
                // selected map.
                MapEditor.getMapData().BackdropColor = new Microsoft.Xna.Framework.Color(terrainColorDialog.Color);
                _mapData.BackdropColor = new Microsoft.Xna.Framework.Color(terrainColorDialog.Color);
                // Marked unsaved only on OK; Cancel writes nothing.
                MapEditor.markUnsaved();
            }
        }
    }
}
