/*
 * Holds the map's terrain as an ordered list of layers, each built from a TerrainLayerData, and
 * draws, updates and recolors them through static calls. load disposes the previous layers and
 * adds one Layer per entry in the map data, so list position is draw order. Each frame,
 * GatherThingsToDraw fills every layer's list of visible tile indices, and SubmitDraw reads those
 * lists, so gathering must run first. Things reach a layer when their MapThing's CustomDrawLayer
 * matches the layer name. Edits only mark a layer dirty, and its next UpdateTree re-sorts it and
 * refills its spatial tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.Things;
using Microsoft.Xna.Framework.Graphics;
using FENRELIX.Code.Players;

namespace FENRELIX
{
    public static class Terrain
    {
        public static Color DEFAULT_TERRAIN_COLOR = Color.Green;

        /// <summary>
        /// Layers in load order; a layer's position in this list is the order SubmitDraw draws it
        /// in.
        /// </summary>
        private static List<Layer> m_layers = new List<Layer>();

        public static int NumTilesInBounds { get; set; }

        private static int NumTilesExplored { get; set; }

        private static float LastExploreTime { get; set; }

        private static float PreviousPercentExplored { get; set; }

        private static GraphicsDevice GraphicsDevice { get; set; }

        public static void Initialize(GraphicsDevice device)
        {
            GraphicsDevice = device;
            Debug.logMessage("Terrain.Initialize start");            
            Debug.logMessage("Terrain.Initialize end");
        }
    
        /// <summary>
        /// Zeroes the counters and disposes every layer's things through onDelete before dropping
        /// the layers, so a following load starts from an empty list.
        /// </summary>
        public static void reset()
        {           
            NumTilesInBounds = 0;
            NumTilesExplored = 0;
            LastExploreTime = 0;
            PreviousPercentExplored = 0;
            
            foreach (Layer layer in m_layers)
            {
                layer.onDelete();
            }
            m_layers.Clear();
        }

        /// <summary>
        /// Calling reset first keeps layers from an earlier map from piling up. Layers are then
        /// added in the map data's order.
        /// </summary>
        public static void load(MapData mapData)
        {
            reset();
            
            foreach (TerrainLayerData layer in mapData.TerrainLayerData)
            {
                addLayer(layer);
            }
        }

        public static void exploreTiles(List<int> tileIDs)
        { 
        }

        /// <summary>
        /// The new layer's index is the count before the add, so it equals the layer's position in
        /// m_layers.
        /// </summary>
        public static void addLayer(TerrainLayerData data)
        {
            Layer layer = new Layer(data, m_layers.Count);
            m_layers.Add(layer);
        }

        /// <summary>
        /// Returns the tile count of the first layer with that name, or 0 when no layer matches.
        /// </summary>
        public static int NumTiles(string layerName)
        {
            foreach (Layer layer in m_layers)
            {
                if(layer.Data.Name == layerName)
                {
                    return layer.NumTiles();
                }
            }
            return 0;
        }

        /// <summary>
        /// Each layer first rebuilds its own draw list from the current camera and then appends its
        /// things. The result keeps layer order, and within a layer keeps the sorted tile order.
        /// </summary>
        public static void GatherThingsToDraw(List<Thing> things)
        {
            foreach (Layer layer in m_layers)
            {
                layer.GatherThingsToDraw(things);
            }
        }

        /// <summary>
        /// PrepDraw runs on every gathered thing before SubmitDraw. The same gathering also fills
        /// the per-layer lists that SubmitDraw draws from.
        /// </summary>
        public static void Draw(SpriteBatch spriteBatch)
        {
            List<Thing> tiles = new List<Thing>();
            GatherThingsToDraw(tiles);
            foreach (Thing thing in tiles)
            {
                thing.PrepDraw(thing.Color);
            }
            SubmitDraw(spriteBatch);
        }

        /// <summary>
        /// Draws layers in list order under the terrain shader. The shader starts at the first
        /// layer that has visible tiles and is started again only when a later layer's contrast or
        /// saturation differs from the last values used.
        /// </summary>
        public static void SubmitDraw(SpriteBatch spriteBatch)
        {
            using (PerfMarker marker = new PerfMarker(PerfTimerManager.TerrainDraw))
            {
                Layer layer;
                if (m_layers.Count == 0)
                {
                    return;
                }

                // NaN starting values; the first drawable layer overwrites both before any
                // comparison is made.
                float lastContrast = float.NaN;
                float lastSaturation = float.NaN;

                bool start = false;
                int i;
                // Finds the first layer with tiles to draw, begins the shader with its settings
                // and draws it; i then marks where the second pass resumes.
                for (i = 0; i < m_layers.Count; ++i)
                {
                    layer = m_layers[i];
                    if (layer.HasDrawTiles)
                    {
                        lastContrast = layer.Data.Contrast;
                        lastSaturation = layer.Data.Saturation;    
                        
                        DrawManager.BeginShader(DrawManager.Shader.TERRAIN, spriteBatch, layer.Data.Contrast, layer.Data.Saturation);
                        layer.Draw(spriteBatch);
                        start = true;
                        break;
                    }
                }
    
                if (i == m_layers.Count)
                {
                    if (start)
                    {
                        DrawManager.EndShader(DrawManager.Shader.TERRAIN, spriteBatch);
                        return;
                    }
                }
                // Example: if layers A and B have contrast 1, layer C has contrast 0.5, and all
                // three have tiles, A begins the shader, B draws under that same shader, and C
                // triggers a new BeginShader.
                for (int j = i + 1; j < m_layers.Count; ++j)
                {
                    layer = m_layers[j];
                    if (layer.HasDrawTiles)
                    {
                        if (lastContrast != layer.Data.Contrast || lastSaturation != layer.Data.Saturation)
                        {
                            DrawManager.BeginShader(DrawManager.Shader.TERRAIN, spriteBatch, layer.Data.Contrast, layer.Data.Saturation);
                            lastContrast = layer.Data.Contrast;
                            lastSaturation = layer.Data.Saturation;
                            start = true;
                        }
                        layer.Draw(spriteBatch);
                    }
                }
                // The shader is ended once, and only if some layer began it. When no layer has
                // visible tiles, nothing is begun or ended.
                if (start)
                {
                    DrawManager.EndShader(DrawManager.Shader.TERRAIN, spriteBatch);
                }
            }
        }

        /// <summary>
        /// Each frame, every layer applies its pending edits and then advances its color, contrast
        /// and saturation transitions.
        /// </summary>
        public static void Update(float elapsedSec)
        {
            foreach (Layer layer in m_layers)
            {
                layer.Update(elapsedSec);
            }

        }

        /// <summary>
        /// Applies pending edits without advancing any transitions.
        /// </summary>
        public static void cleanupLayers()
        {
            foreach(Layer layer in m_layers)
            {
                layer.UpdateTree();
            }
        }

        /// <summary>
        /// Adds the thing to the first layer whose name equals its CustomDrawLayer. A thing with no
        /// MapThing, or with no matching layer, is ignored.
        /// </summary>
        public static void addThing(Thing thing)
        {
            MapThing mapThing = thing.getMapThing();
            if(mapThing == null)
            {
                return;
            }
            foreach (Layer layer in m_layers)
            {
                if(mapThing.CustomDrawLayer == layer.Data.Name)
                {
                    layer.AddThing(thing);
                    break;
                }
            }
        }

        /// <summary>
        /// Tries every layer and removes by ID match, without checking CustomDrawLayer.
        /// </summary>
        public static void removeThing(MapThing mapThing)
        {
            foreach (Layer layer in m_layers)
            {
                mapThing.getID();
                layer.RemoveThing(mapThing);
            }
        }

        /// <summary>
        /// Removes by reference, and only from the layer named by the thing's CustomDrawLayer.
        /// </summary>
        public static void removeThing(Thing thing)
        {
            MapThing mapThing = thing.getMapThing();
            if (mapThing == null)
            {
                return;
            }
            foreach (Layer layer in m_layers)
            {
                if(layer.Data.Name == mapThing.CustomDrawLayer)
                {
                    layer.RemoveThing(thing);
                    break;
                }
            }
        }

        /// <summary>
        /// Only marks the layer dirty; the re-sort and tree refill happen at its next UpdateTree.
        /// </summary>
        public static void updateThing(Thing thing)
        {
            MapThing mapThing = thing.getMapThing();
            if (mapThing == null)
            {
                return;
            }
            foreach (Layer layer in m_layers)
            {
                if (mapThing.CustomDrawLayer == layer.Data.Name)
                {
                    layer.markChanged();
                    return;
                }
            }


        }
    
        /// <summary>
        /// Turning off UseTree makes the layer skip sorting and the tree from now on and scan every
        /// tile when gathering. Nothing in this class turns it back on.
        /// </summary>
        public static void MarkAsMoving(Thing thing)
        {
            MapThing mapThing = thing.getMapThing();
            if (mapThing == null)
            {
                return;
            }
            foreach (Layer layer in m_layers)
            {
                if (mapThing.CustomDrawLayer == layer.Data.Name)
                {
                    layer.markChanged();
                    layer.UseTree = false;
                    break;
                }
            }
        }

        /// <summary>
        /// Starts four transitions from the layer's current color toward the target, with each
        /// channel taken as a fraction of 255. Example: moving red from 255 to 51 over 2 seconds
        /// runs from 1.0 to 0.2.
        /// </summary>
        public static void adjustColor(List<string> groupNames, Color color, float duration)
        {
            foreach (Layer layer in m_layers)
            {
                if (groupNames.Contains(layer.Data.Name))
                {
                    layer.RedTransition = TransitionHelper.create((float)layer.Data.Color.R / 255.0f, color.R / 255.0f, duration);
                    layer.GreenTransition = TransitionHelper.create((float)layer.Data.Color.G / 255.0f, color.G / 255.0f, duration);
                    layer.BlueTransition = TransitionHelper.create((float)layer.Data.Color.B / 255.0f, color.B / 255.0f, duration);
                    layer.OpacityTransition = TransitionHelper.create((float)layer.Data.Color.A / 255.0f, color.A / 255.0f, duration);
                }
            }
        }

        /// <summary>
        /// Starts from the current red fraction, and fraction is the target on the same 0 to 1
        /// scale; the green, blue and opacity variants below work the same way.
        /// </summary>
        public static void adjustRed(List<string> groupNames, float fraction, float duration)
        {
            foreach (Layer layer in m_layers)
            {
                if (groupNames.Contains(layer.Data.Name))
                {
                    layer.RedTransition = TransitionHelper.create((float)layer.Data.Color.R / 255.0f, fraction, duration);
                }
            }
        }

        public static void adjustGreen(List<string> groupNames, float fraction, float duration)
        {
            foreach (Layer layer in m_layers)
            {
                if (groupNames.Contains(layer.Data.Name))
                {
                    layer.GreenTransition = TransitionHelper.create((float)layer.Data.Color.G / 255.0f, fraction, duration);
                }
            }
        }

        public static void adjustBlue(List<string> groupNames, float fraction, float duration)
        {
            foreach (Layer layer in m_layers)
            {
                if (groupNames.Contains(layer.Data.Name))
                {
                    layer.BlueTransition = TransitionHelper.create((float)layer.Data.Color.B / 255.0f, fraction, duration);
                }
            }
        }

        public static void adjustOpacity(List<string> groupNames, float fraction, float duration)
        {
            foreach (Layer layer in m_layers)
            {
                if (groupNames.Contains(layer.Data.Name))
                {
                    layer.OpacityTransition = TransitionHelper.create((float)layer.Data.Color.A / 255.0f, fraction, duration);
                }
            }
        }

        /// <summary>
        /// Contrast and saturation transitions run on the raw stored values, not on a 255 scale.
        /// </summary>
        public static void adjustContrast(List<string> groupNames, float fraction, float duration)
        {
            foreach (Layer layer in m_layers)
            {
                if (groupNames.Contains(layer.Data.Name))
                {
                    layer.ContrastTransition = TransitionHelper.create(layer.Data.Contrast, fraction, duration);
                }
            }
        }

        public static void adjustSaturation(List<string> groupNames, float fraction, float duration)
        {
            foreach (Layer layer in m_layers)
            {
                if (groupNames.Contains(layer.Data.Name))
                {
                    layer.SaturationTransition = TransitionHelper.create(layer.Data.Saturation, fraction, duration);
                }
            }
        }

        /// <summary>
        /// One terrain layer. It holds its tiles, a per-frame list of tile indices to draw, the set
        /// of indices of tiles placed in screen space, and an optional binary tree of tile indices
        /// used to cull tiles against the camera.
        /// </summary>
        public class Layer
        {
            /// <summary>
            /// No tree is built below this tile count, and a tree made anyway at this size gets
            /// depth 0.
            /// </summary>
            private const int MinTreeTileCount = 32;
            /// <summary>
            /// Caps the tree at 2^8 = 256 leaves.
            /// </summary>
            private const int MaxTreeDepth = 8;
            
            /// <summary>
            /// Sorted by ThingComparer on each UpdateTree run while UseTree is set; every index in
            /// the other collections points into this list.
            /// </summary>
            private List<Thing> _tiles;
            /// <summary>
            /// Union of the parallax draw bounds of tiles that are not in screen space; it stays
            /// Rectangle.Empty until calcArea runs.
            /// </summary>
            private Rectangle _area = Rectangle.Empty;
            
            /// <summary>
            /// Indices into _tiles to draw this frame, kept ascending and unique so BinarySearch
            /// can merge new indices into it.
            /// </summary>
            List<int> _drawTiles;
            /// <summary>
            /// Indices of tiles with UseScreenLocation; these are drawn whatever the camera shows.
            /// </summary>
            HashSet<int> _screenLocationed;
            /// <summary>
            /// Null until calcArea decides the layer is large enough. Once built, the tree is
            /// reused and only its leaves are refilled.
            /// </summary>
            Node<int> _root;

            /// <summary>
            /// Set by any change to _tiles and cleared by UpdateTree.
            /// </summary>
            bool _dirty;

            public TerrainLayerData Data { get; private set; }

            public TransitionHelper RedTransition { get; set; }

            public TransitionHelper GreenTransition { get; set; }

            public TransitionHelper BlueTransition { get; set; }

            public TransitionHelper OpacityTransition { get; set; }

            public TransitionHelper ContrastTransition { get; set; }

            public TransitionHelper SaturationTransition { get; set; }

            public int Index { get; private set; }

            /// <summary>
            /// Only meaningful after GatherThingsToDraw has run for this frame.
            /// </summary>
            public bool HasDrawTiles { get { return _drawTiles.Count > 0; } }

            public bool UseTree { get; set; }

            public Layer(TerrainLayerData data, int index)
            {
                Data = data;
                _tiles = new List<Thing>();

                _drawTiles = new List<int>(_tiles.Count);

                _screenLocationed = new HashSet<int>();

                _root = null;
                _dirty = false;
                UseTree = true;
            }

            /// <summary>
            /// Inner nodes have left and right children and null contents; leaves have contents and
            /// no children.
            /// </summary>
            private class Node<T>
            {

                public Rectangle area;
                public Node<T> left;
                public Node<T> right;
                public List<T> contents;
            } 

            /// <summary>
            /// Splits the area in half, alternating between height and width at each level, and
            /// recurses. Each leaf takes the indices of tiles whose parallax bounds meet its area.
            /// Each node's area is then cut down to what its children or tiles actually cover.
            /// Example: a 0,0,100,51 area split vertically gives a top half 25 high and a bottom
            /// half 26 high starting at y 25.
            /// </summary>
            Rectangle setupArea(Node<int> node, Rectangle area, bool vertical)
            {
                node.area = area;
                if (node.contents == null)
                {
                    Rectangle rectangle;
                    Rectangle rectangle2;
                    if (vertical)
                    {

                        rectangle = area;
                        rectangle.Height = rectangle.Height / 2;

                        rectangle2 = area;
                        rectangle2.Y = rectangle.Bottom;
                        rectangle2.Height = area.Height - rectangle.Height;
                    }
                    else
                    {

                        rectangle = area;
                        rectangle.Width = rectangle.Width / 2;

                        rectangle2 = area;
                        rectangle2.X = rectangle.Right;
                        rectangle2.Width = area.Width - rectangle.Width;
                    }
                    rectangle = setupArea(node.left, rectangle, !vertical);
                    rectangle2 = setupArea(node.right, rectangle2, !vertical);
                    node.area = Rectangle.Intersect(node.area, Rectangle.Union(rectangle, rectangle2));
                }
                else
                {
                    // Leaves are refilled from scratch each time. A tile that straddles two halves
                    // goes into every leaf it touches.
                    node.contents.Clear();
                    Rectangle unionRect = new Rectangle();
                    for (int i = 0; i < _tiles.Count; i++)
                    {
                        Thing tile = _tiles[i];
                        Rectangle tileBounds = tile.GetDrawBoundsWithParallax(true);
                        if (tileBounds.Intersects(node.area))
                        {
                            node.contents.Add(i);
                            Rectangle.Union(ref unionRect, ref tileBounds, out unionRect);
                        }
                    }
                    node.area = Rectangle.Intersect(unionRect, node.area);
                }
                return node.area;
            }

            /// <summary>
            /// Chooses the depth from how many camera-sized areas the layer spans: the natural log
            /// of that whole-number ratio, divided by MathHelper.Log2E and truncated. Example: a
            /// layer 16 camera areas big gives ln 16 ≈ 2.77, and dividing by ≈1.44 gives 1.92, so
            /// depth 1. A layer smaller than one camera area counts as one, which gives depth 0.
            /// </summary>
            void makeTree()
            {
                int cameraSize = Camera.WIDTH * Camera.HEIGHT;
                long layerSize = Math.Max((long)_area.Width * (long)_area.Height, (long)cameraSize);
                int depth = (int)(Math.Log((double)(layerSize/ cameraSize)) / MathHelper.Log2E);

                if (_tiles.Count < MinTreeTileCount)
                {
                    depth = 0;
                }
                else if (depth > MaxTreeDepth)
                {
                    depth = MaxTreeDepth;
                }

                _root = makeTree(depth);
            }

            /// <summary>
            /// Builds a full tree where depth d gives 2^d leaves, each with empty contents until
            /// setupArea fills them.
            /// </summary>
            Node<int> makeTree(int depth)
            {
                Node<int> node = new Node<int>();
                if (depth == 0)
                {
                    node.right = null;
                    node.left = null;
                    node.contents = new List<int>();
                }
                else
                {
                    node.contents = null;
                    node.right = makeTree(depth - 1);
                    node.left = makeTree(depth - 1);
                }
                return node;
            }

            public void markChanged()
            {
                _dirty = true;
            }

            /// <summary>
            /// Disposes every tile and leaves the layer empty, with no tree.
            /// </summary>
            public void onDelete()
            {
                foreach(Thing thing in _tiles)
                {
                    thing.Dispose();
                }
                _tiles.Clear();
                _drawTiles.Clear();
                _root = null;
            }

            /// <summary>
            /// Recomputes _area from tiles that are not in screen space, and clears the
            /// screen-location set for sortTiles to refill. The tree is built on the first call
            /// that finds more than MinTreeTileCount tiles covering more than half a camera's area.
            /// </summary>
            void calcArea()
            {
                _area = Rectangle.Empty;
                _screenLocationed.Clear();
                for(int i = 0; i < _tiles.Count; ++i)
                {
                    Thing thing = _tiles[i];
                    if(!thing.UseScreenLocation)
                    {
                        Rectangle bounds = thing.GetDrawBoundsWithParallax(true);
                        Rectangle.Union(ref _area, ref bounds, out _area);
                    }
                }
                if (_root == null && _tiles.Count > MinTreeTileCount)
                {
                    int layerSize = _area.Width * _area.Height;
                    if(layerSize > Camera.WIDTH * Camera.HEIGHT / 2)
                        makeTree();
                }

            }

            /// <summary>
            /// Sorting must come before both refills below, because the screen-location set and the
            /// tree leaves store positions in _tiles.
            /// </summary>
            void sortTiles()
            {
                _tiles.Sort(ThingComparer.DefaultCompare);
                for (int i = 0; i < _tiles.Count; ++i)
                {
                    Thing thing = _tiles[i];
                    if (thing.UseScreenLocation)
                    {
                        _screenLocationed.Add(i);
                    }
                }
                if (_root != null)
                {
                    setupArea(_root, _area, true);
                }
            }

            /// <summary>
            /// Edits are applied before transitions, so tiles added since the last frame also
            /// receive any color a transition sets this frame.
            /// </summary>
            public void Update(float elapsedSec)
            {
                UpdateTree();
                updateTransitions();
            }

            /// <summary>
            /// Sorting rebuilds the screen-location set and the tree leaves. It only runs while
            /// UseTree is set, so after MarkAsMoving a changed layer is never re-sorted; only its
            /// screen-location set is rebuilt.
            /// </summary>
            public void UpdateTree()
            {
                if (_dirty && UseTree)
                {
                    calcArea();
                    sortTiles();
                }
                else if (_dirty)
                {
                    // Without the tree, only the screen-location indices are refreshed, using the
                    // current unsorted order.
                    _screenLocationed.Clear();
                    for (int i = 0; i < _tiles.Count; ++i)
                    {
                        if (_tiles[i].UseScreenLocation)
                        {
                            _screenLocationed.Add(i);
                        }
                    }
                }
                _dirty = false;
            }

            /// <summary>
            /// Rebuilds _drawTiles for the current camera. With UseTree, a layer whose area misses
            /// the camera and has no screen-space tiles is skipped outright; a moving layer is
            /// never skipped this way, since its _area is not kept current. Otherwise the layer
            /// either scans all tiles or walks the tree, then merges in its screen-space tiles, and
            /// finally appends the things in ascending index order.
            /// </summary>
            public void GatherThingsToDraw(List<Thing> things)
            {
                Rectangle cameraArea = Camera.GetArea();
                bool planning = PlayerManager.IsAnyonePlanning();
                _drawTiles.Clear();
                if (!cameraArea.Intersects(_area) && _screenLocationed.Count == 0 && UseTree)
                {
                    return;
                }

                // A depth-0 root is a single leaf, so a plain scan is used in that case too.
                if (_root == null || _root.contents != null || !UseTree)
                {
                    for (int i = 0; i < _tiles.Count; ++i)
                    {
                        Thing thing = _tiles[i];
                        // On every gathering path, things hidden in the editor and things not
                        // visible while someone is planning are left out.
                        if (World.IN_EDITOR && !thing.getMapThing().Visible)
                        {
                            continue;
                        }
                        if (planning && !thing.VisibleInPlanning)
                        {
                            continue;
                        }
                        Rectangle bounds = thing.GetDrawBoundsWithParallax(false);
                        if (cameraArea.Intersects(bounds))
                        {
                            _drawTiles.Add(i);
                        }
                    }
                }
                else
                {
                    gatherTiles(_root, _drawTiles, cameraArea);
                }

                // Screen-space tiles are added whatever the camera shows, inserted at the
                // BinarySearch position to keep the list sorted; any tile already present is
                // skipped.
                foreach (int i in _screenLocationed)
                {
                    int index = _drawTiles.BinarySearch(i);
                    if (index < 0)
                    {
                        int newIndex = ~index;
                        Thing thing = _tiles[i];
                        if (World.IN_EDITOR && !thing.getMapThing().Visible)
                        {
                            continue;
                        }
                        if (planning && !thing.VisibleInPlanning)
                        {
                            continue;
                        }
                        _drawTiles.Insert(newIndex, i);
                    }
                }
                foreach (int i in _drawTiles)
                {
                    things.Add(_tiles[i]);
                }
            }

            /// <summary>
            /// Draws from _drawTiles as gathered; things with a Wrap go through Draw, and the rest
            /// go through SubmitDraw.
            /// </summary>
            public void Draw(SpriteBatch spriteBatch)
            {
                using (PerfMarker marker = new PerfMarker(PerfTimerManager.DrawTiles))
                {
                    int count = _tiles.Count;
                    foreach (int i in _drawTiles)
                    {
                        Thing thing = _tiles[i];
                        if(thing.Wrap != null)
                        {
                            thing.Draw(spriteBatch);
                        }
                        else
                        {
                            thing.SubmitDraw(spriteBatch);
                        }
                        
                    }
                }
            }

            /// <summary>
            /// Each active transition writes its current value into Data and is dropped once done,
            /// after its final value has been written. Opacity is applied before red, green and
            /// blue.
            /// </summary>
            private void updateTransitions()
            {
                bool colorChanged = false;

                if (OpacityTransition != null)
                {
                    Data.Color = Functions.setOpacity(Data.Color, OpacityTransition.getCurrentValue());
                    if (OpacityTransition.isDone())
                    {
                        OpacityTransition = null;
                    }
                    colorChanged = true;
                }

                if (RedTransition != null)
                {
                    Data.Color = Functions.setRed(Data.Color, RedTransition.getCurrentValue());
                    if (RedTransition.isDone())
                    {
                        RedTransition = null;
                    }
                    colorChanged = true;
                }

                if (GreenTransition != null)
                {
                    Data.Color = Functions.setGreen(Data.Color, GreenTransition.getCurrentValue());
                    if (GreenTransition.isDone())
                    {
                        GreenTransition = null;
                    }
                    colorChanged = true;
                }

                if (BlueTransition != null)
                {
                    Data.Color = Functions.setBlue(Data.Color, BlueTransition.getCurrentValue());
                    if (BlueTransition.isDone())
                    {
                        BlueTransition = null;
                    }
                    colorChanged = true;
                }

                // Tiles copy the layer color only when it changed, or on every frame in the
                // editor.
                if(colorChanged || World.IN_EDITOR)
                {
                    foreach(Thing thing in _tiles)
                    {
                        thing.setupColor(Data.Color);
                    }
                }

                // Contrast and saturation are only stored here; SubmitDraw reads them when it
                // starts the shader.
                if (ContrastTransition != null)
                {
                    Data.Contrast = ContrastTransition.getCurrentValue();
                    if (ContrastTransition.isDone())
                    {
                        ContrastTransition = null;
                    }
                }

                if (SaturationTransition != null)
                {
                    Data.Saturation = SaturationTransition.getCurrentValue();
                    if (SaturationTransition.isDone())
                    {
                        SaturationTransition = null;
                    }
                }

            }

            /// <summary>
            /// Walks only nodes whose area meets the camera. In a leaf that lies fully inside the
            /// camera, the per-tile bounds test is skipped. Indices are inserted into the sorted
            /// list, with quick paths for adding at the front or the end. A tile already found
            /// through another leaf is not added twice.
            /// </summary>
            private void gatherTiles(Node<int> node, List<int> tiles, Rectangle area)
            {
                if (!node.area.Intersects(area))
                {
                    return;
                }
                if (node.contents != null)
                {
                    Rectangle cameraArea = Camera.GetArea();
                    bool planning = PlayerManager.IsAnyonePlanning();
                    bool inside = area.Contains(node.area);
                    foreach (int i in node.contents)
                    {
                        if (!inside)
                        {
                            Rectangle bounds = _tiles[i].GetDrawBoundsWithParallax(false);
                            if (!cameraArea.Intersects(bounds))
                            {
                                continue;
                            }
                        }
                        if (World.IN_EDITOR && !_tiles[i].getMapThing().Visible)
                        {
                            continue;
                        }
                        if (planning && !_tiles[i].VisibleInPlanning)
                        {
                            continue;
                        }
                        if (tiles.Count == 0)
                        {
                            tiles.Add(i);
                        }
                        else if (tiles[0] > i)
                        {
                            tiles.Insert(0, i);
                        }
                        else if (tiles[tiles.Count - 1] < i)
                        {
                            tiles.Add(i);
                        }
                        else
                        {
                            int index = tiles.BinarySearch(i);
                            if (index < 0)
                            {
                                tiles.Insert(~index, i);
                            }
                        }

                    }
                    return;
                }
                gatherTiles(node.left, tiles, area);
                gatherTiles(node.right, tiles, area);
            }

            /// <summary>
            /// The color is set on entry so the tile matches the layer before the next color
            /// update; sorting and the tree refresh wait for UpdateTree.
            /// </summary>
            public void AddThing(Thing thing)
            {   
                thing.setupColor(Data.Color); 
                _tiles.Add(thing);
                markChanged();
            }

            public void RemoveThing(Thing thing)
            {
                // Removing shifts every later index down by one. The set is stale until
                // markChanged leads to the next UpdateTree.
                int rmIndex = _tiles.IndexOf(thing);
                if (rmIndex >= 0)
                {
                    _tiles.RemoveAt(rmIndex);
                    _screenLocationed.Remove(rmIndex);
                    markChanged();
                }
            }

            /// <summary>
            /// Matches by ID and removes only the first matching tile.
            /// </summary>
            public void RemoveThing(MapThing mapThing)
            {
                foreach (Thing thing in _tiles)
                {
                    if (thing.getID() == mapThing.getID())
                    {
                        RemoveThing(thing);
                        break;
                    }
                }
            }

            public int NumTiles()
            {
                return _tiles.Count;
            }


        }
    }
}
