/*
 * Edits the terrain draw layers of the current map and the things drawn on them. Each layer holds
 * a color, contrast and saturation, and map things name their layer in CustomDrawLayer. Most state
 * is static and shared by every instance and by the static helpers: the map data, the active layer
 * index, a dirty flag, and a table from thing id to obstacle handle. StaticInit must run before
 * the static helpers that touch that table. Editing handlers write into the active layer and then
 * call updateControls, which copies the layer back into every control under m_changingValues so
 * the change events this raises are ignored, and then marks the terrain dirty for the next cleanup
 * rebuild.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using FENRELIX;
using FENRELIX.Code;
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.Things;
using Valvanix.ToolsUI;

namespace Editor {
    public partial class TerrainEditor : EditorForm {
        /// <summary>
        /// Used as the form's Name and returned by getName.
        /// </summary>
        public const string NAME = "TerrainEditor";
        /// <summary>
        /// Layer that addDefaultLayer keeps in the list and that addThing gives to things with no
        /// layer name.
        /// </summary>
        public const string DEFAULT_NAME = "Default";

        /// <summary>
        /// Key combination that ProcessCmdKey treats as "close this form"; Keys.None until the
        /// constructor sets it.
        /// </summary>
        private Keys m_closeShortcut = Keys.None;

        /// <summary>
        /// Index into m_mapData.TerrainLayerData. It also works as an index into layersBox because
        /// populateLayers fills the box in the same order.
        /// </summary>
        private static int m_activeLayerIndex = 0;
        /// <summary>
        /// Set by StaticInit, the constructor and onMapOpened; the static helpers return early or
        /// return null while it is null.
        /// </summary>
        private static MapData m_mapData = null;
        /// <summary>
        /// When true, cleanup rebuilds the whole terrain from map data; otherwise cleanup only
        /// calls Terrain.cleanupLayers.
        /// </summary>
        private static bool m_terrainDirty = false;
        /// <summary>
        /// Maps MapThing.Id to the obstacle handle made for CUSTOM things, so the obstacle can be
        /// released or updated later. Stays null until StaticInit runs.
        /// </summary>
        private static Dictionary<int, Handle> s_obstacles = null;

        /// <summary>
        /// True only while onMapOpened runs. markDirty then skips marking the map unsaved, and the
        /// layer combo handler ignores selection changes.
        /// </summary>
        private static bool s_openingMap = false;
        /// <summary>
        /// Re-entrancy guard. While true, control change handlers return at once, so values set
        /// from code are not written back into the layer.
        /// </summary>
        private bool m_changingValues = false;

        /// <summary>
        /// Points the static state at a map, starts a fresh obstacle table, and sets the dirty flag
        /// so the next cleanup rebuilds everything.
        /// </summary>
        public static void StaticInit(MapData data)
        {
            m_mapData = data;
            m_terrainDirty = true;
            s_obstacles = new Dictionary<int, Handle>();
        }

        public TerrainEditor(MapData mapData, Keys closeShortcut)
        {
            // Controls must exist before the saved window geometry is applied and the lists are
            // filled.
            InitializeComponent();

            EditorHelpers.GeometryFromString(Editor.Properties.Settings.Default.TerrainWindowGeometry, this);

            m_mapData = mapData;

            m_closeShortcut = closeShortcut;

            // A paste can add things or layers, so the lists are rebuilt; the handler is removed
            // again in TerrainEditor_FormClosed.
            Clipboard.Pasted += populateLayers;

            MapEditor.onFormOpened(this);
            // Only worldData is read by onMapOpened, so null is passed for the map list.
            onMapOpened(null, m_mapData);

            // Brings the layer controls in line with whatever is already selected when the form
            // opens.
            MapThing selected = SelectionManager.getFirstSelectedMapThing();
            if (selected != null) {
                onThingSelected(selected);
            } else {
                onSelectionCleared();
            }
        }

        public override string getName()
        {
            return NAME;
        }

        public override void onNewMap(List<MapEditorData> mapDatas, MapData worldData)
        {
            onMapOpened(mapDatas, worldData);
        }

        public override void onMapOpened(List<MapEditorData> mapDatas, MapData worldData)
        {
            // Raised before markDirty so that opening a map does not mark it unsaved.
            s_openingMap = true;
            m_mapData = worldData;

            markDirty();
            // Order matters. addDefaultLayer appends Default if this map lacks it, populateLayers
            // then clamps the stored index to the new list, and resetActiveLayer selects the first
            // layer.
            addDefaultLayer();
            populateLayers();
            resetActiveLayer();

            s_openingMap = false;
        }

        public override void OnMapRemoved(MapEditorData removed, List<MapEditorData> mapDatas, MapData worldData)
        {
            onMapOpened(mapDatas, worldData);
        }

        /// <summary>
        /// Shows the selected thing's layer in both the combo and the list. A thing with no layer
        /// is given its first group name, which changes the thing. The combo is set under the guard
        /// so that showing a layer does not reassign the selection to it. The list box is set
        /// outside the guard, so its handler also refreshes the colour controls.
        /// </summary>
        public override void onThingSelected(MapThing mapThing)
        {
            base.onThingSelected(mapThing);

            m_changingValues = true;
            if (mapThing != null && groupNameComboBox.SelectedItem.ToString() != mapThing.CustomDrawLayer)
            {
                if (mapThing.CustomDrawLayer == null)
                {
                    mapThing.CustomDrawLayer = mapThing.getFirstGroupName();
                }
                groupNameComboBox.SelectedItem = mapThing.CustomDrawLayer;
            }
            m_changingValues = false;

            if (mapThing != null && layersBox.SelectedItem.ToString() != mapThing.CustomDrawLayer)
            {
                if (mapThing.CustomDrawLayer == null)
                {
                    mapThing.CustomDrawLayer = mapThing.getFirstGroupName();
                }
                layersBox.SelectedItem = mapThing.CustomDrawLayer;
                m_activeLayerIndex = layersBox.SelectedIndex;
            }
        }

        /// <summary>
        /// Not guarded, so the combo handler runs. With nothing selected its loop changes no
        /// things, but it still reselects the layer and marks the terrain dirty.
        /// </summary>
        public override void onSelectionCleared()
        {
            base.onSelectionCleared();

            groupNameComboBox.SelectedItem = getActiveLayer().Name;
        }

        /// <summary>
        /// Selecting the name fires layersBox_SelectedIndexChanged, which refreshes the controls
        /// for layer 0.
        /// </summary>
        private void resetActiveLayer()
        {
            m_activeLayerIndex = 0;
            layersBox.SelectedItem = getActiveLayer().Name;
        }

        /// <summary>
        /// Looks for an exact "Default" name and adds the layer only if none exists. The new entry
        /// goes into both the map data and the list box.
        /// </summary>
        private void addDefaultLayer()
        {
            TerrainLayerData defaultLayer = getLayer(DEFAULT_NAME);
            if (defaultLayer != null)
            {
                return;
            }

            var newData = new TerrainLayerData(DEFAULT_NAME);
            m_mapData.TerrainLayerData.Add(newData);
            layersBox.Items.Add(newData.Name);
        }

        /// <summary>
        /// Called from outside this form. While dirty it reloads Terrain from the map, empties the
        /// obstacle table, and re-adds every thing drawn with terrain. Terrain.Update(0) then runs
        /// before the flag is cleared.
        /// </summary>
        public static void cleanup()
        {
            if (m_terrainDirty && m_mapData != null)
            {
                Terrain.load(m_mapData);
                s_obstacles.Clear();
                var things = m_mapData.getAllThings().Where(mapThingI => mapThingI.drawWithTerrain());
                foreach (MapThing thingI in things)
                {
                    addThing(thingI);
                }
                Terrain.Update(0);
                m_terrainDirty = false;
            }
            else
            {
                Terrain.cleanupLayers();
            }
        }

        /// <summary>
        /// Ensures the thing's layer exists, creating it in both the map data and Terrain if
        /// needed. Only CUSTOM things get an obstacle here. Its handle is stored by thing id,
        /// replacing any earlier entry, and the sort score is copied after the obstacle is added to
        /// Terrain.
        /// </summary>
        public static void addThing(MapThing mapThing)
        {
            if (m_mapData == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(mapThing.CustomDrawLayer))
            {
                mapThing.CustomDrawLayer = DEFAULT_NAME;
            }

            // At this point CustomDrawLayer is never empty, because the step above fills it with
            // Default.
            var layerData = getLayer(mapThing.CustomDrawLayer);
            if (layerData == null)
            {
                var newData = new TerrainLayerData(mapThing.CustomDrawLayer);
                m_mapData.TerrainLayerData.Add(newData);
                Terrain.addLayer(newData);
            }

            if (mapThing.DataType == GameData.Type.CUSTOM)
            {
                Handle handle = ObstacleManager.CreateCustom(mapThing);
                Obstacle obst = ObstacleManager.Get(handle);
                if (obst != null) {
                    s_obstacles[mapThing.Id] = handle;
                    obst.editorSetup();
                    Terrain.addThing(obst);
                    obst.SortScore = mapThing.SortScore;
                }

            }
        }

        /// <summary>
        /// Removes the thing from Terrain and releases its obstacle if it has one. Each thing
        /// listed in AttachedIDs is then rebuilt through markDirty(MapThing), and ids with no
        /// matching thing are skipped.
        /// </summary>
        public static void deleteThing(MapThing thing)
        {
            if (m_mapData == null)
            {
                return;
            }

            Terrain.removeThing(thing);
            Handle data;
            if (s_obstacles.TryGetValue(thing.Id, out data))
            {
                ObstacleManager.Release(ObstacleManager.Get(data));
                s_obstacles.Remove(thing.Id);
            }

            foreach (var id in thing.AttachedIDs) {
                var attached = MapEditor.GetMapThing(id);
                if (attached != null) {
                    markDirty(attached);
                }
            }
        }

        /// <summary>
        /// Linear search with an exact, case-sensitive name match. When names repeat, the first
        /// layer wins; returns null when none match. Needs m_mapData to be set.
        /// </summary>
        public static TerrainLayerData getLayer(string name)
        {
            foreach (TerrainLayerData layerI in m_mapData.TerrainLayerData)
            {
                if (layerI.Name == name)
                {
                    return layerI;
                }
            }

            return null;
        }

        /// <summary>
        /// Sets the flag so the next cleanup does a full rebuild.
        /// </summary>
        public static void markDirty()
        {
            m_terrainDirty = true;
            if (!s_openingMap)
            {
                MapEditor.markUnsaved();
            }
        }

        /// <summary>
        /// Affects only things that own an obstacle; it copies the thing's sort score onto that
        /// obstacle.
        /// </summary>
        public static void UpdateSortScore(MapThing thing) {
            Handle data;
            if (s_obstacles.TryGetValue(thing.Id, out data)) {
                var customThing = ObstacleManager.Get(data) as Obstacle;
                customThing.SortScore = thing.SortScore;
            }
        }

        /// <summary>
        /// Rebuilds a single thing in place. It is removed from Terrain and its obstacle is
        /// released. If it is no longer drawn with terrain it stays removed; otherwise it is
        /// re-added between two circular-attachment checks and the map is marked unsaved. This does
        /// not set m_terrainDirty.
        /// </summary>
        public static void markDirty(MapThing thing)
        {
            if (thing == null)
            {
                return;
            }

            Terrain.removeThing(thing);
            if (s_obstacles.ContainsKey(thing.Id)) {
                ObstacleManager.Release(ObstacleManager.Get(s_obstacles[thing.Id]));
                s_obstacles.Remove(thing.Id);
            }

            if (!thing.drawWithTerrain())
            {
                return;
            }

            MapEditor.CheckCircularAttachment(thing);
            addThing(thing);
            MapEditor.CheckCircularAttachment(thing);
            MapEditor.markUnsaved();
        }

        /// <summary>
        /// The index must be in range. populateLayers clamps it, and moveLayer and delete keep it
        /// within the list.
        /// </summary>
        public static TerrainLayerData getActiveLayer()
        {
            if (m_mapData == null)
            {
                return null;
            }

            return m_mapData.TerrainLayerData[m_activeLayerIndex];
        }

        /// <summary>
        /// Rebuilds both name lists from the map data in list order, under the guard so that
        /// clearing and refilling them fires no handlers. Clamp example: with three layers and a
        /// stored index of 5, the active index becomes 2.
        /// </summary>
        private void populateLayers()
        {
            m_changingValues = true;

            layersBox.Items.Clear();
            groupNameComboBox.Items.Clear();
            foreach (TerrainLayerData layerI in m_mapData.TerrainLayerData)
            {
                layersBox.Items.Add(layerI.Name);
                groupNameComboBox.Items.Add(layerI.Name);
            }

            m_activeLayerIndex = Functions.clamp(m_activeLayerIndex, 0, layersBox.Items.Count - 1);

            layersBox.SelectedIndex = m_activeLayerIndex;
            groupNameComboBox.SelectedItem = getActiveLayer().Name;

            m_changingValues = false;
        }

        private void addButton_Click(object sender, EventArgs e)
        {
            // The name is taken from the text box as it stands, with no check for empty or
            // repeated names. When names repeat, getLayer finds only the first layer with that
            // name.
            var newData = new TerrainLayerData(layerNameBox.Text);
            m_mapData.TerrainLayerData.Add(newData);
            // populateLayers keeps the current active index, so the new layer is added at the end
            // but not selected.
            populateLayers();
        }

        private void layersBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_changingValues)
            {
                return;
            }

            // Setting the guard here also suppresses any events raised while updateControls runs.
            m_changingValues = true;
                m_activeLayerIndex = layersBox.SelectedIndex;
                updateControls();
            m_changingValues = false;
        }

        private void opacityNumBox_ValueChanged(object sender, EventArgs e)
        {
            if (m_changingValues)
            {
                return;
            }

            var layer = getActiveLayer();
            // Replaces the layer color with one built by Functions.getColor from the current color
            // and the box value, which runs from 0 to 1.
            layer.Color = Functions.getColor(layer.Color, (float)opacityNumBox.Value);
            updateControls();
        }

        /// <summary>
        /// Copies the active layer into every control. Color channels are bytes from 0 to 255 and
        /// are shown as 0 to 1 in the number boxes and 0 to 100 on the track bars. Example: alpha
        /// 128 gives 128/255 ≈ 0.502, and the track bar gets (int)50.2 = 50. Contrast and
        /// saturation must lie between 0 and 1 to fit these controls. The final markDirty runs on
        /// every call, including after a plain layer switch.
        /// </summary>
        private void updateControls()
        {
            var layer = getActiveLayer();
            if (layer == null)
            {
                return;
            }

            m_changingValues = true;

            opacityNumBox.Value = (decimal)(layer.Color.A / 255.0f);
            opacityTrackBar.Value = (int)(opacityNumBox.Value * 100);

            redNumBox.Value = (decimal)(layer.Color.R / 255.0f);
            redTrackBar.Value = (int)(redNumBox.Value * 100);

            greenNumBox.Value = (decimal)(layer.Color.G / 255.0f);
            greenTrackBar.Value = (int)(greenNumBox.Value * 100);

            blueNumBox.Value = (decimal)(layer.Color.B / 255.0f);
            blueTrackBar.Value = (int)(blueNumBox.Value * 100);


            contrastNumBox.Value = (decimal)layer.Contrast;
            contrastTrackBar.Value = (int)(layer.Contrast * 100);

            saturationNumBox.Value = (decimal)layer.Saturation;
            saturationTrackBar.Value = (int)(layer.Saturation * 100);

            m_changingValues = false;

            markDirty();
        }

        /// <summary>
        /// Layers that still hold tiles are refused with a warning. After removal, Default is added
        /// back if it was the layer deleted, so the list always keeps at least one layer. Selection
        /// then returns to the previous position, clamped to the shorter list: deleting index 3 of
        /// four layers leaves index 2 selected.
        /// </summary>
        private void deleteButton_Click(object sender, EventArgs e)
        {
            int prevIndex = m_activeLayerIndex;

            var layer = getActiveLayer();
            var count = Terrain.NumTiles(layer.Name);
            if (count > 0)
            {
                Dialog.Warning("The " + layer.Name + " layer contains " + count + " objects.  It can't be deleted until it's empty", "Non-Empty Terrain Layer");
                return;
            }

            m_mapData.TerrainLayerData.Remove(layer);
            addDefaultLayer();
            populateLayers();
            resetActiveLayer();
            markDirty();

            m_activeLayerIndex = Functions.clamp(prevIndex, 0, layersBox.Items.Count - 1);
            layersBox.SelectedIndex = m_activeLayerIndex;
        }

        private void redNumBox_ValueChanged(object sender, EventArgs e)
        {
            if (m_changingValues)
            {
                return;
            }

            var mapLayer = getActiveLayer();
            // setRed takes a 0 to 1 float; the other channels are kept.
            mapLayer.Color = mapLayer.Color.setRed((float)redNumBox.Value);
            updateControls();
        }

        private void greenNumBox_ValueChanged(object sender, EventArgs e)
        {
            if (m_changingValues)
            {
                return;
            }

            var mapLayer = getActiveLayer();
            mapLayer.Color = mapLayer.Color.setGreen((float)greenNumBox.Value);
            updateControls();
        }

        private void blueNumBox_ValueChanged(object sender, EventArgs e)
        {
            if (m_changingValues)
            {
                return;
            }

            var mapLayer = getActiveLayer();
            mapLayer.Color = mapLayer.Color.setBlue((float)blueNumBox.Value);
            updateControls();
        }

        public static Microsoft.Xna.Framework.Vector2 getIsometricOffset(string tileName)
        {
            return getIsometricOffset(tileName, false);
        }

        /// <summary>
        /// Chooses an offset from a substring of the tile name. "2x2" is tested first, so a name
        /// containing both patterns gets the 2x2 offset. flipped only affects 1x2 tiles: (128, 64)
        /// becomes (128, -64). Other names give zero.
        /// </summary>
        public static Microsoft.Xna.Framework.Vector2 getIsometricOffset(string tileName, bool flipped)
        {
            if (tileName.Contains("2x2"))
            {
                return new Microsoft.Xna.Framework.Vector2(0, 128);
            }
            else if (tileName.Contains("1x2"))
            {
                Microsoft.Xna.Framework.Vector2 ret = new Microsoft.Xna.Framework.Vector2(128, 64);
                if (flipped)
                {
                    ret.Y -= 128;
                }
                return ret;
            }
            else
            {
                return Microsoft.Xna.Framework.Vector2.Zero;
            }
        }

        private void TerrainEditor_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Mirrors the constructor: unregisters the form, clears the selection, drops the paste
            // handler and saves the window geometry.
            MapEditor.onFormClosed(this);
            SelectionManager.clear();
            Clipboard.Pasted -= populateLayers;

            Editor.Properties.Settings.Default.TerrainWindowGeometry = EditorHelpers.GeometryToString(this);
            Editor.Properties.Settings.Default.Save();
        }

        private void contrastNumBox_ValueChanged(object sender, EventArgs e)
        {
            if (m_changingValues)
            {
                return;
            }

            var mapLayer = getActiveLayer();
            mapLayer.Contrast = (float)contrastNumBox.Value;
            updateControls();
        }

        private void contrastTrackBar_Scroll(object sender, EventArgs e)
        {
            if (m_changingValues)
            {
                return;
            }

            var mapLayer = getActiveLayer();
            // Track bars run from 0 to 100, so a value of 37 sets contrast 0.37.
            mapLayer.Contrast = contrastTrackBar.Value / 100.0f;
            updateControls();
        }

        private void opacityTrackBar_Scroll(object sender, EventArgs e)
        {
            if (m_changingValues)
            {
                return;
            }

            var mapLayer = getActiveLayer();
            // Converts the track bar's 0 to 100 range to the 0 to 1 opacity that setOpacity takes.
            mapLayer.Color = mapLayer.Color.setOpacity(opacityTrackBar.Value / 100.0f);
            updateControls();
        }

        private void redTrackBar_Scroll(object sender, EventArgs e)
        {
            if (m_changingValues)
            {
                return;
            }

            var mapLayer = getActiveLayer();
            mapLayer.Color = mapLayer.Color.setRed(redTrackBar.Value / 100.0f);
            updateControls();
        }

        private void greenTrackBar_Scroll(object sender, EventArgs e)
        {
            if (m_changingValues)
            {
                return;
            }

            var mapLayer = getActiveLayer();
            mapLayer.Color = mapLayer.Color.setGreen(greenTrackBar.Value / 100.0f);
            updateControls();
        }

        private void blueTrackBar_Scroll(object sender, EventArgs e)
        {
            if (m_changingValues)
            {
                return;
            }

            var mapLayer = getActiveLayer();
            mapLayer.Color = mapLayer.Color.setBlue(blueTrackBar.Value / 100.0f);
            updateControls();
        }

        private void saturationTrackBar_Scroll(object sender, EventArgs e)
        {
            if (m_changingValues)
            {
                return;
            }

            var mapLayer = getActiveLayer();
            // The 0 to 100 range becomes 0 to 1; the designer starts this bar at 50, matching the
            // reset value of 0.5.
            mapLayer.Saturation = (float)(saturationTrackBar.Value / 100.0f);
            updateControls();
        }

        private void saturationNumBox_ValueChanged_1(object sender, EventArgs e)
        {
            if (m_changingValues)
            {
                return;
            }

            var mapLayer = getActiveLayer();
            mapLayer.Saturation = (float)saturationNumBox.Value;
            updateControls();
        }

        /// <summary>
        /// "Up" means one index higher in the list, so the last layer cannot move. The active index
        /// follows the moved layer: with [A,B,C] and A active, the list becomes [B,A,C] and the
        /// index becomes 1.
        /// </summary>
        private void moveLayerUpButton_Click(object sender, EventArgs e)
        {
            if (m_activeLayerIndex == m_mapData.TerrainLayerData.Count - 1)
            {
                return;
            }

            var currentLayer = m_mapData.TerrainLayerData[m_activeLayerIndex];
            var nextLayer = m_mapData.TerrainLayerData[m_activeLayerIndex + 1];
            
            m_mapData.TerrainLayerData[m_activeLayerIndex + 1] = currentLayer;
            m_mapData.TerrainLayerData[m_activeLayerIndex] = nextLayer;

            m_activeLayerIndex++;
            populateLayers();
            markDirty();
        }

        /// <summary>
        /// Mirror of moveLayerUpButton_Click, toward index 0. From [A,B,C] with C active, the list
        /// becomes [A,C,B] and the index becomes 1.
        /// </summary>
        private void moveLayerDownButton_Click(object sender, EventArgs e)
        {
            if (m_activeLayerIndex == 0)
            {
                return;
            }

            var currentLayer = m_mapData.TerrainLayerData[m_activeLayerIndex];
            var nextLayer = m_mapData.TerrainLayerData[m_activeLayerIndex - 1];

            m_mapData.TerrainLayerData[m_activeLayerIndex - 1] = currentLayer;
            m_mapData.TerrainLayerData[m_activeLayerIndex] = nextLayer;

            m_activeLayerIndex--;
            populateLayers();
            markDirty();
        }

        /// <summary>
        /// Replaces the selection with every map thing whose CustomDrawLayer exactly equals the
        /// active layer's name.
        /// </summary>
        private void selectThingsButton_Click(object sender, EventArgs e)
        {
            SelectionManager.clear();

            var layerData = getActiveLayer();
            List<MapThing> allThings = new List<MapThing>();
            foreach (MapThing thingI in MapEditor.getAllThings()) {
                if (thingI.CustomDrawLayer == layerData.Name) {
                    allThings.Add(thingI);
                }
            }

            SelectionManager.addThings(allThings);
        }

        /// <summary>
        /// Opacity is kept. Contrast is the square of a uniform value, so it leans toward low
        /// values (0.5 becomes 0.25). Saturation is uniform from 0 to 1.
        /// </summary>
        private void randomizeButton_Click(object sender, EventArgs e)
        {
            var layer = getActiveLayer();
            layer.Color = layer.Color.setRed(RandomMath.RandomFloat(0.0f, 1.0f));
            layer.Color = layer.Color.setGreen(RandomMath.RandomFloat(0.0f, 1.0f));
            layer.Color = layer.Color.setBlue(RandomMath.RandomFloat(0.0f, 1.0f));

            layer.Contrast = (float)Functions.sqr(RandomMath.RandomFloat(0.0f, 1.0f));
            layer.Saturation = RandomMath.RandomFloat(0.0f, 1.0f);

            updateControls();
        }

        private void resetContrastButton_Click(object sender, EventArgs e)
        {
            var layer = getActiveLayer();
            layer.Contrast = 0.0f;
            updateControls();
        }

        private void resetSaturationButton_Click(object sender, EventArgs e)
        {
            var layer = getActiveLayer();
            // 0.5 matches the saturation controls' starting values in the designer.
            layer.Saturation = 0.5f;
            updateControls();
        }

        private void resetAllButton_Click(object sender, EventArgs e)
        {
            var layer = getActiveLayer();
            // White also sets alpha to full, so opacity is reset as well.
            layer.Color = Microsoft.Xna.Framework.Color.White;
            layer.Contrast = 0.0f;
            layer.Saturation = 0.5f;
            updateControls();
        }

        /// <summary>
        /// Moves every selected thing onto the chosen layer inside one undo step, then makes that
        /// layer active. The things are not rebuilt one by one; the dirty flag leaves that to the
        /// next cleanup.
        /// </summary>
        private void groupNameComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_changingValues || s_openingMap)
            {
                return;
            }

            if (groupNameComboBox.SelectedItem != null)
            {
                string groupName = groupNameComboBox.SelectedItem.ToString();

                TerrainLayerData newLayer = getLayer(groupName);
                if (newLayer == null)
                {
                    return;
                }

                UndoManager.registerThingChangeStart(SelectionManager.getSelectedThings());
                foreach (SelectedThing selectedThingI in SelectionManager.getSelectedThings())
                {
                    MapThing mapThing = selectedThingI.getThing();
                    mapThing.CustomDrawLayer = groupName;
                }
                UndoManager.registerThingChangeEnd();

                layersBox.SelectedItem = groupName;
                m_activeLayerIndex = layersBox.SelectedIndex;
                markDirty();
            }
        }

        private void resetOpacityButton_Click(object sender, EventArgs e)
        {
            var layer = getActiveLayer();
            layer.Color = layer.Color.setOpacity(1.0f);
            updateControls();
        }

        private void resetRedButton_Click(object sender, EventArgs e)
        {
            var layer = getActiveLayer();
            layer.Color = layer.Color.setRed(1.0f);
            updateControls();
        }

        private void resetGreenButton_Click(object sender, EventArgs e)
        {
            var layer = getActiveLayer();
            layer.Color = layer.Color.setGreen(1.0f);
            updateControls();
        }

        private void resetBlueButton_Click(object sender, EventArgs e)
        {
            var layer = getActiveLayer();
            layer.Color = layer.Color.setBlue(1.0f);
            updateControls();
        }

        /// <summary>
        /// Each selected thing, inside one undo step, has an even chance of having its flip set to
        /// a fresh coin flip. Its scale is nudged toward the average-scale box: above it the factor
        /// is 0.8 to 1.1, below it 0.9 to 1.25, and equal to it 0.8 to 1.25. Scale is then clamped
        /// to 0.01 to 1, and the thing is moved by a random offset between -8 and 8 on each axis.
        /// </summary>
        private void jumbleButton_Click(object sender, EventArgs e)
        {
            UndoManager.registerThingChangeStart(SelectionManager.getSelectedThings());

            float avgScale = (float)averageScaleNumBox.Value;

            foreach (SelectedThing selectedThingI in SelectionManager.getSelectedThings())
            {
                MapThing mapThingI = selectedThingI.getThing();
                if (RandomMath.coinFlip())
                {
                    mapThingI.FlipHorizontal = RandomMath.coinFlip();
                }

                if (mapThingI.Scale > avgScale)
                {
                    mapThingI.setScale(mapThingI.Scale * RandomMath.RandomFloat(0.8f, 1.1f));
                }
                else if (mapThingI.Scale < avgScale)
                {
                    mapThingI.setScale(mapThingI.Scale * RandomMath.RandomFloat(0.9f, 1.25f));
                }
                else
                {
                    mapThingI.setScale(mapThingI.Scale * RandomMath.RandomFloat(0.8f, 1.25f));
                }

                // Example: scale 1.0 with the default average of 1.0 takes the 0.8 to 1.25 factor;
                // a result of 1.2 is clamped back to 1.
                mapThingI.setScale(Functions.clamp(mapThingI.Scale, 0.01f, 1));
                Microsoft.Xna.Framework.Vector2 offset = Microsoft.Xna.Framework.Vector2.Zero;
                offset.X = RandomMath.RandomInt(-8, 8);
                offset.Y = RandomMath.RandomInt(-8, 8);
                mapThingI.move(offset);
            }

            UndoManager.registerThingChangeEnd();
            markDirty();
        }

        /// <summary>
        /// Finds the centroid of the selection, then moves each thing 10% of the way toward it. A
        /// thing at (0,0) with the centroid at (100,0) ends at (10,0).
        /// </summary>
        private void increaseDensityButton_Click(object sender, EventArgs e)
        {
            UndoManager.registerThingChangeStart(SelectionManager.getSelectedThings());

            Microsoft.Xna.Framework.Vector2 sum = Microsoft.Xna.Framework.Vector2.Zero;
            int numThings = 0;
            foreach (SelectedThing selectedThingI in SelectionManager.getSelectedThings())
            {
                MapThing mapThingI = selectedThingI.getThing();
                sum = Microsoft.Xna.Framework.Vector2.Add(sum, mapThingI.getLocation());
                numThings++;
            }

            Microsoft.Xna.Framework.Vector2 avg = new Microsoft.Xna.Framework.Vector2(sum.X, sum.Y) / numThings;

            foreach (SelectedThing selectedThingI in SelectionManager.getSelectedThings())
            {
                MapThing mapThingI = selectedThingI.getThing();
                Microsoft.Xna.Framework.Vector2 newLoc = Microsoft.Xna.Framework.Vector2.Lerp(mapThingI.getLocation(), avg, 0.1f);
                mapThingI.setLocation(newLoc);
            }

            UndoManager.registerThingChangeEnd();
            markDirty();
        }

        /// <summary>
        /// Pushes each thing 10% farther from the selection centroid. A thing at (0,0) with the
        /// centroid at (100,0) has deviation (-100,0), scaled to (-110,0), so it ends at (-10,0).
        /// </summary>
        private void decreaseDensityButton_Click(object sender, EventArgs e)
        {
            UndoManager.registerThingChangeStart(SelectionManager.getSelectedThings());

            Microsoft.Xna.Framework.Vector2 sum = Microsoft.Xna.Framework.Vector2.Zero;
            int numThings = 0;
            foreach (SelectedThing selectedThingI in SelectionManager.getSelectedThings())
            {
                MapThing mapThingI = selectedThingI.getThing();
                sum = Microsoft.Xna.Framework.Vector2.Add(sum, mapThingI.getLocation());
                numThings++;
            }

            Microsoft.Xna.Framework.Vector2 avg = new Microsoft.Xna.Framework.Vector2(sum.X, sum.Y) / numThings;

            foreach (SelectedThing selectedThingI in SelectionManager.getSelectedThings())
            {
                MapThing mapThingI = selectedThingI.getThing();
                Microsoft.Xna.Framework.Vector2 loc = mapThingI.getLocation();
                var deviation = loc - avg;
                var extreme = deviation * (1.0f + 0.1f);
                var newLoc = avg + extreme;
                mapThingI.setLocation(newLoc);
            }

            UndoManager.registerThingChangeEnd();
            markDirty();
        }

        /// <summary>
        /// Compares every ordered pair of selected things. When the other thing lies closer than
        /// half of the outer thing's larger texture side, both are moved apart along the line
        /// between them, and each ends 10 units farther from their midpoint. Positions change as
        /// the loops run, so later pairs see the moved locations, and each pair can be pushed
        /// twice.
        /// </summary>
        private void evenDistributionButton_Click(object sender, EventArgs e)
        {
            UndoManager.registerThingChangeStart(SelectionManager.getSelectedThings());

            foreach (SelectedThing selectedThingI in SelectionManager.getSelectedThings())
            {
                MapThing outer = selectedThingI.getThing();

                foreach (SelectedThing selectedThingJ in SelectionManager.getSelectedThings())
                {
                    MapThing inner = selectedThingJ.getThing();
                    if (outer == inner)
                    {
                        continue;
                    }

                    Microsoft.Xna.Framework.Vector2 dir = inner.getLocation() - outer.getLocation();
                    float sizeToCheck = Math.Max(outer.Texture.Width, outer.Texture.Height) * 0.5f;
                    if (dir.Length() < sizeToCheck)
                    {
                        Microsoft.Xna.Framework.Vector2 half = dir * 0.5f;
                        Microsoft.Xna.Framework.Vector2 mid = outer.getLocation() + half;
                        // Example: a gap of (6,0) gives half (3,0) and extreme (13,0), so the two
                        // move 10 units each and end 26 apart. Things at the same spot are split
                        // along X instead, 20 apart.
                        Microsoft.Xna.Framework.Vector2 extreme = half.Length() > 0 ? half * (1 + 10.0f / half.Length()) : Microsoft.Xna.Framework.Vector2.UnitX * 10.0f;
                        outer.setLocation(mid - extreme);
                        inner.setLocation(mid + extreme);
                    }
                }
            }

            UndoManager.registerThingChangeEnd();
            markDirty();
        }

        /// <summary>
        /// Same color step as randomizeButton_Click, leaving opacity, contrast and saturation
        /// unchanged.
        /// </summary>
        private void randomizeColorsButton_Click(object sender, EventArgs e)
        {
            TerrainLayerData layer = getActiveLayer();
            layer.Color = layer.Color.setRed(RandomMath.RandomFloat(0.0f, 1.0f));
            layer.Color = layer.Color.setGreen(RandomMath.RandomFloat(0.0f, 1.0f));
            layer.Color = layer.Color.setBlue(RandomMath.RandomFloat(0.0f, 1.0f));

            updateControls();
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Returning true stops the key from reaching the focused control or other handlers.
            if (keyData == m_closeShortcut)
            {
                Close();
                return true; // signal that we've processed this key
            }

            return base.ProcessCmdKey(ref msg, keyData);
        }

        // Ignores group, if attached, and if selectable
        // Applies to all tiles
        private void visibleAllButton_Click(object sender, EventArgs e) {
            // Changes only the visibility flag; markDirty is not called.
            var allThings = MapEditor.getAllThings();
            foreach (var thing in allThings) {
                if (thing.drawWithTerrain()) {
                    thing.Visible = true;
                }
            }
        }
        // Ignores group, if attached, and if selectable
        // Applies to all tiles
        private void visibleNoneButton_Click(object sender, EventArgs e) {
            var allThings = MapEditor.getAllThings();
            foreach (var thing in allThings) {
                if (thing.drawWithTerrain()) {
                    thing.Visible = false;
                }
            }
        }
        
        // Ignores group, if attached, and if selectable
        // Applies to all tiles
        private void selectableAllButton_Click(object sender, EventArgs e) {
            // As with visibility, only the flag changes and nothing is marked dirty.
            var allThings = MapEditor.getAllThings();
            foreach (var thing in allThings) {
                if (thing.drawWithTerrain()) {
                    thing.Selectable = true;
                }
            }
        }
        // Ignores group, if attached, and if selectable
        // Applies to all tiles
        private void selectableNoneButton_Click(object sender, EventArgs e) {
            var allThings = MapEditor.getAllThings();
            foreach (var thing in allThings) {
                if (thing.drawWithTerrain()) {
                    thing.Selectable = false;
                }
            }
        }

        /// <summary>
        /// With Ctrl or Alt held, the key is marked handled so the focused control does not also
        /// act on it; the form's own KeyDown still sees it because KeyPreview is on. The return
        /// value is not used by either caller.
        /// </summary>
        private bool ShortcutKeyDown(KeyEventArgs e)
        {
            if ((e.Modifiers & (Keys.Control | Keys.Alt)) != 0)
            {
                e.SuppressKeyPress = true;
                e.Handled = true;
                return true;
            }
            return false;
        }

        private void layersBox_KeyDown(object sender, KeyEventArgs e)
        {
            ShortcutKeyDown(e);
        }

        /// <summary>
        /// While the list is closed, every key is swallowed, so typing cannot change the selected
        /// layer and reassign the selected things. Once the list is dropped down, keys without
        /// modifiers move through it as usual.
        /// </summary>
        private void groupNameComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            ShortcutKeyDown(e);
            var comboBox = sender as ComboBox;
            if (comboBox == null || !comboBox.DroppedDown)
            {
                e.SuppressKeyPress = true;
                e.Handled = true;
            }
        }

        private void TerrainEditor_KeyDown(object sender, KeyEventArgs e)
        {
            // KeyPreview is on, so keys reach this handler before the focused control and go to
            // the main editor's shortcut handling.
            EditorMain.ManualShortcutHandling(Program.getEditor(), e);
        }
    }
}
