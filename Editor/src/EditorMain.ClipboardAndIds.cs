using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using FENRELIX.Code.DataStructures;

using FENRELIX;
using OpenTK.Graphics.OpenGL;
using FENRELIX.Code;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Path = System.IO.Path;
using Type = FENRELIX.GameData.Type;

#if _LINUX
using System.Windows;
#else
using System.Windows.Forms;
#endif
using System.Linq;
using System.Runtime.InteropServices;
using System.Drawing.Drawing2D;
using Valvanix.ToolsUI;


namespace Editor
{
    public partial class EditorMain : EditorForm
    {
        public static string m_thingToBuildName = null;
        public static Type m_thingToBuildType = Type.UNKNOWN;
        public static Vector2 m_mouseMapLocation = Vector2.Zero;
        public static Vector2 m_selectionLocation = Vector2.Zero;
        public static SnapMode m_snapMode = SnapMode.NONE;
        private static GUIComponentText m_message = null;



        public delegate void CameraEventHandler();

        public enum SnapMode
        {
            NONE,
            ORTHOGONAL,
            ISOMETRIC,
            SELF
        }
        private static List<MapThing> m_hosedThings = new List<MapThing>();


        private static List<MapThing> s_thingsToSelect = new List<MapThing>();
        private static List<MapThing> s_possibleSelections = new List<MapThing>();
    }

    sealed class MapThingSettings
    {
        public bool Visible = true;
        public bool Selectable = true;
    }

    sealed class MapSettings
    {
        MapThingSettings GetSettings(int id)
        {
            MapThingSettings settings;
            if (!MapThings.TryGetValue(id, out settings))
            {
                settings = new MapThingSettings();
                MapThings[id] = settings;
            }
            return settings;
        }
        public MapThingSettings this[int id]
        {
            get
            { 
                return GetSettings(id);
            }
        }

        public void Show(int id)
        {
            GetSettings(id).Visible = true;
        }

        public void Hide(int id)
        {
            GetSettings(id).Visible = false;
        }

        public void SetSelectable(int id)
        {
            GetSettings(id).Selectable = true;
        }

        public void SetUnselectable(int id)
        {
            GetSettings(id).Selectable = false;
        }

        public bool IsSelectable(int id)
        {
            MapThingSettings settings = GetSettings(id);
            return settings.Selectable;
        }

        public bool IsVisible(int id)
        {
            MapThingSettings settings = GetSettings(id);
            return settings.Visible;
        }

        public Vector2 Location = Vector2.Zero;
        public float Zoom = 1;

        public bool Visible = true;

        public bool Selectable = true;

        public Dictionary<int, MapThingSettings> MapThings = new Dictionary<int, MapThingSettings>();


    }

    sealed class MapSettingsDictionary : Dictionary<string, MapSettings>
    {
    }

    public static class Clipboard
    {
        public static event Action Pasted;

        public static void copy()
        {
            s_copied.Clear();
            s_copiedLayers.Clear();
            s_sourceMap = MapEditor.CurrentMap.getName();

            var selected = SelectionManager.getSelectedThings();
            Dictionary<string, TerrainLayerData> addedLayers = new Dictionary<string, TerrainLayerData>();
            foreach (SelectedThing st in selected)
            {
                var t = st.getThing();
                s_copied.Add(t);
                TerrainLayerData layer = TerrainEditor.getLayer(t.CustomDrawLayer);
                if (layer != null)
                {
                    addedLayers[t.CustomDrawLayer] = layer;
                }
            }

            // To be safe, we preserve the original order
            // of adding layers
            foreach (TerrainLayerData layerData in MapEditor.CurrentMap.Data.TerrainLayerData)
            {
                foreach (TerrainLayerData addedLayerData in addedLayers.Values)
                {
                    if (layerData.Name == addedLayerData.Name)
                    {
                        s_copiedLayers.Add(addedLayerData);
                    }
                }
            }

            if (selected.Count == 1)
            {
                var m = selected[0].getThing();
                System.Windows.Forms.Clipboard.SetText(m.Id.ToString());
            }
            else
            {
                var ids = selected.Select(s => s.getThing().Id);
                System.Windows.Forms.Clipboard.SetText(string.Format("{{ {0} }}", string.Join(", ", ids)));
            }
        }

        public static void OnPasted()
        {
            var pasted = Pasted;
            if (pasted != null)
                pasted();
        }

        public static void paste(Vector2 location, MapEditor currentMap)
        {
            if (s_copied.Count == 0)
                return;

            bool suppressAddingLayers = s_sourceMap == MapEditor.CurrentMap.getName();
            var renamedLayers = new Dictionary<string, string>();

            if (!suppressAddingLayers)
            {
                // Need to paste custom terrain layers
                var map = MapEditor.CurrentMap.Data;

                var layersToAdd = new List<TerrainLayerData>();

                foreach (TerrainLayerData terrainLayer in s_copiedLayers)
                {
#pragma warning disable 642
                    var existingLayer = map.TerrainLayerData.Find(l => l.Name == terrainLayer.Name);
#pragma warning restore 642
                    if (existingLayer != null)
                    {
                        var message = string.Format("Terrain layer '{0}' already exists.\n\nYes to add to existing.\nNo to create a new layer.", terrainLayer.Name);
                        var result = Dialog.YesNoCancel(message, "Conflict");
                        if (result == DialogResult.Cancel)
                        {
                            return;
                        }
                        else if (result == DialogResult.Yes)
                        {
                            // Don't want to save the pasted layer. Pasted terrain
                            // should be merged with the existing layer.
                            continue;
                        }
                        else
                        {
                            // Come up with a unique layer name
                            int suffix = 1;
                            string newName;
                            do
                            {
                                newName = string.Format("{0}_{1}", terrainLayer.Name, suffix);
#pragma warning disable 642
                                suffix++;
#pragma warning restore 642
                            } while (map.TerrainLayerData.Find(l => l.Name == newName) != null);
                            renamedLayers[terrainLayer.Name] = newName;
                            layersToAdd.Add(new TerrainLayerData(newName) { Color = terrainLayer.Color, Contrast = terrainLayer.Contrast, Saturation = terrainLayer.Saturation });
                            continue;
                        }
                    }
                    layersToAdd.Add(terrainLayer);
                }

                if (layersToAdd.Count > 0)
                {
                    foreach (TerrainLayerData layer in layersToAdd)
                    {
                        map.TerrainLayerData.Add(layer);
                    }
                    TerrainEditor.markDirty();
                }
            }

            var pastedObjects = new List<MapThing>();
            var topParent = MapEditor.GetTopParent(s_copied[0], s_copied);

            var topLocation = new Vector2(topParent.getLocationX(), topParent.getLocationY());

            // Adjust by Z
            float zShift = Functions.calcZShift(topParent.OffsetZ);
            float zReference = topParent.OffsetZ;
            topLocation.Y -= zShift;

            s_copiedTo.Clear();
            MapEditor.SuppressTerrainAdd = !suppressAddingLayers;
            foreach (MapThing thing in s_copied)
            {
                var m = new MapThing(thing, MapEditor.IdManager.Next());
                string renamedLayer;
                if (thing.CustomDrawLayer != null && renamedLayers.TryGetValue(thing.CustomDrawLayer, out renamedLayer))
                    m.CustomDrawLayer = renamedLayer;
                MapEditor.addThing(m, false, true);
                pastedObjects.Add(m);
                var thingLocation = new Vector2(thing.getLocationX(), thing.getLocationY());
                var thingOffset = Vector2.Subtract(thingLocation, topLocation);
                Vector2 newLocation;
                if (m.ParallaxAmount != 1f)
                {
                    // Parallax objects are a bit weird to paste.

                    // Calculate parallax mouse position
                    var screenMousePosition = Functions.worldToScreenLocation(location);
                    var parallaxMousePosition = Functions.ScreenToWorldParallax(screenMousePosition, m.ParallaxAmount);

                    // Zshift calculations here
                    if (m.AttachToID > 0 || m.AttachedIDs.Count > 0)
                    {
                        // Adjust for zShift
                        thingOffset.Y -= zShift;
                        newLocation = Vector2.Add(parallaxMousePosition, thingOffset);

                        // calculate equivalent zshift
                        var yDelta = newLocation.Y - thingLocation.Y;
                        yDelta /= m.ParallaxAmount;
                        var originalZDelta = m.OffsetZ - zReference;
                        m.OffsetZ = originalZDelta + -yDelta * SpriteBatchBase.INV_COS_CAM_ANGLE;
                        newLocation.Y = thingLocation.Y;
                    }
                    else
                    {
                        newLocation = Vector2.Add(parallaxMousePosition, thingOffset);
                    }
                }
                else
                {
                    newLocation = Vector2.Add(location, thingOffset);
                }
                m.setLocation(newLocation);
                s_copiedFrom[m.getID()] = thing.getID();
                s_copiedTo[thing.getID()] = m.getID();

                if (m.Selectable)
                    currentMap.Settings.SetSelectable(m.getID());
                else
                    currentMap.Settings.SetUnselectable(m.getID());

                if (m.Visible)
                    currentMap.Settings.Show(m.getID());
                else
                    currentMap.Settings.Hide(m.getID());
            }


            // FIX ATTACHMENTS
            {
                var additionalIds = new List<int>();
                foreach (MapThing m in pastedObjects)
                {
                    int pastedId = 0;
                    if (s_copiedTo.TryGetValue(m.AttachToID, out pastedId))
                    {
                        m.AttachToID = pastedId;
                    }
                    else if (suppressAddingLayers)
                    {
                        // Copying and pasting into the same map,
                        // if we didn't copy the parent, need to
                        // fix this
                        var parent = MapEditor.getThing(m.AttachToID);
                        if (parent != null && !parent.AttachedIDs.Contains(m.getID()))
                        {
                            parent.AttachedIDs.Add(m.getID());
                        }
                    }

                    additionalIds.Clear();
                    foreach (int difId in m.AttachedIDs)
                    {
                        if (s_copiedTo.TryGetValue(difId, out pastedId))
                        {
                            additionalIds.Add(pastedId);
                        }
                    }
                    m.AttachedIDs.Clear();
                    m.AttachedIDs.AddRange(additionalIds);
                }

                if (MapEditor.SuppressTerrainAdd)
                {
                    foreach (var m in pastedObjects)
                    {
                        if (m.drawWithTerrain())
                        {
                            TerrainEditor.addThing(m);
                        }
                    }
                    MapEditor.SuppressTerrainAdd = false;
                }

                OnPasted();

                SelectionManager.clear();
                SelectionManager.addThings(pastedObjects);
                UndoManager.registerThingPlaced(pastedObjects);
            } // END FIX ATTACHMENTS

        }

        private static bool ContainsId(List<MapThing> things, int id)
        {
            foreach (var m in things)
            {
                if (m.getID() == id)
                { 
                    return true;
                }
            }
            return false;
        }

        static Dictionary<int, int> s_copiedFrom = new Dictionary<int, int>();
        static Dictionary<int, int> s_copiedTo = new Dictionary<int, int>();

        static List<MapThing> s_copied = new List<MapThing>();
        static List<TerrainLayerData> s_copiedLayers = new List<TerrainLayerData>();

        private static string s_sourceMap;
    }

    public sealed class IdManager
    {
        private List<IdRange> _ranges;
        private int _min;
        private int _max;

        public IdManager()
            : this(1, int.MaxValue)
        { }

        public IdManager(int min, int max)
        {
            _min = min;
            _max = max;
            _ranges = new List<IdRange>();
            _ranges.Add(new IdRange(min, max));
        }

        public void Add(int id)
        {
            if (id < _min || id >= _max)
            {
                return;
            }

            for (int i = 0; i < _ranges.Count; ++i)
            {
                IdRange range = _ranges[i];

                if (id >= range.Min && id < range.Max)
                {
                    if (range.Length == 1)
                    {
                        _ranges.RemoveAt(i);
                    }
                    else
                    {
                        IdRange first = new IdRange(range.Min, id);
                        IdRange second = new IdRange(id + 1, range.Max);

                        if (first.Length > 0)
                        {
                            _ranges[i] = first;

                            if (second.Length > 0)
                            {
                                _ranges.Insert(i + 1, second);
                            }
                        }
                        else if (second.Length > 0)
                        {
                            _ranges[i] = second;
                        }
                    }

                    return;
                }
            }

            throw new Exception("Id already in use: " + id);
        }

        public void Remove(int id)
        {
            if (id < _min || id >= _max)
            {
                return;
            }

            for (int i = 0; i < _ranges.Count; ++i)
            {
                var range = _ranges[i];

                if (id == range.Min - 1)
                {
                    _ranges[i] = new IdRange(range.Min - 1, range.Max);
                    return;
                }
                else if (id == range.Max)
                {
                    if (i < _ranges.Count - 1)
                    {
                        IdRange next = _ranges[i + 1];
                        if (next.Min == range.Max + 1)
                        {
                            _ranges[i] = new IdRange(range.Min, next.Max);
                            _ranges.RemoveAt(i + 1);
                            return;
                        }
                    }

                    _ranges[i] = new IdRange(range.Min, range.Max + 1);
                    return;
                }
                else if (id < range.Min)
                {
                    _ranges.Insert(i, new IdRange(id, id + 1));
                    return;
                }
            }

            throw new Exception("Id has been removed more than once: " + id);
        }

        public int Next()
        {
            if (_ranges.Count == 0)
            {
                throw new Exception("Max id limit reached: " + _max);
            }

            IdRange range = _ranges[0];
            int next = range.Min;

            if (range.Length == 1)
            {
                _ranges.RemoveAt(0);
            }
            else
            {
                _ranges[0] = new IdRange(range.Min + 1, range.Max);
            }

            return next;
        }

        public void Reset()
        {
            _ranges.Clear();
            _ranges.Add(new IdRange(_min, _max));
        }
    }

    public static class MapThingExtensions
    {
        public static Material GetMaterial(this MapThing mapThing)
        {
            if (mapThing.Material != null)
            {
                return mapThing.Material;
            }
            else if (mapThing.ThingData != null && mapThing.ThingData.Material != null)
            {
                return mapThing.ThingData.Material;
            }
            else
            {
                return Material.Default;
            }
        }

        public static Rectangle getScreenArea(this MapThing mapThing)
        {
            Rectangle area;

            if (mapThing.DataType == Type.TOPDOWNTILE)
            {
                area = Functions.worldToScreenArea(mapThing.getWorldArea());
            }
            else if (mapThing.Anim != null)
            {
                area = mapThing.Anim.getScreenArea();
            }
            else
            {
                Vector2 location = mapThing.getScreenLocation();
                location.Y -= Functions.calcZShift(mapThing.getZLocation()); // adjust for zShift
                float scale = mapThing.getDrawScale();
                Point size = Point.Zero;
                TextureHandle t = mapThing.Texture;
                size.X = (int)(t.Width * scale);
                size.Y = (int)(mapThing.Texture.Height * scale);

                location -= mapThing.Origin * scale;
                area = Functions.getRectangle(location, size);
            }

            return area;
        }

        public static Rectangle CalcSelectionArea(this MapThing mapThing)
        {
            Rectangle area = getScreenArea(mapThing);

            Rectangle worldArea = mapThing.getWorldArea();
            int wasteScreenWidth = (int)MathHelper.Max(
                0, area.Width - worldArea.Width * Camera.Zoom);
            Rectangle selectionArea = area;
            selectionArea.X += (wasteScreenWidth / 2);
            selectionArea.Width -= wasteScreenWidth;

            return selectionArea;
        }
    }
}
