/*
 * A polygon region built from map data. Its location is the mean of its world-space points, and
 * its bounding box is used for intersection and draw bounds. CreateWalls puts one obstacle and one
 * dashed border line on each edge. UpdateSelf then sends tracers around the polygon from the
 * vertex nearest the first player, drawing the lines in as they go. DestroyWalls removes the
 * obstacles and fades the lines out, and destroy also takes the area out of the draw grid and the
 * manager. A non-null _data marks borders as active.
 */
using System;
using System.Collections.Generic;
using FENRELIX.Code.DataStructures;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FENRELIX.Code.Players;

namespace FENRELIX.Code.Things
{
    public sealed class MapArea : Thing
    {
        private List<Script> _onEnterScripts;

        public List<Vector2> Points
        {
            get { return _points; }
        }

        private List<Vector2> _points;
        private List<Handle> _walls;
        private List<GUIComponentLine> _edges;
        /// <summary>
        /// Index is the vertex a tracer is leaving, Next is its direction (+1 or -1), and
        /// ElapsedTime is the time spent on the current edge.
        /// </summary>
        private class Tracer
        {
            public int Index;
            public int Next;
            public float ElapsedTime;
        }
        private List<Tracer> _tracers;
        private float _nextTraceSpawnTime = 0f;
        /// <summary>
        /// Vertex where new tracers start, set to the one nearest the first player when walls are
        /// built or data is hot-loaded.
        /// </summary>
        private int _spawnIndex;
        private float _nextTraceFxSpawnTime = 0f;

        /// <summary>
        /// Bounding box of the world points, computed once in the constructor and returned by
        /// getArea and the draw bounds.
        /// </summary>
        private Rectangle _area;
        /// <summary>
        /// Non-null only between CreateWalls and DestroyWalls. UpdateSelf traces borders only while
        /// it is set.
        /// </summary>
        private MapAreaData _data;

        // Are we fading out built borders?
        private TransitionHelper _fadeOutTransition;
        public bool IsWalled
        {
            get { return _walls.Count > 0; }
        }
        public MapAreaData Data
        {
            get { return _data; }
        }


        /// <summary>
        /// Points are stored relative to the map thing's location. For example, (0,0), (10,0) and
        /// (10,10) at location (100,50) become (100,50), (110,50) and (110,60), giving an origin of
        /// about (106.7, 53.3).
        /// </summary>
        public MapArea(MapThing thing) :
            base(Vector2.Zero, null, thing)
        {
            System.Diagnostics.Debug.Assert(m_mapThing == thing);
            System.Diagnostics.Debug.Assert(thing.Points.Count > 0);

            Init();

            Vector2 origin = Vector2.Zero;

            _points = new List<Vector2>();
            foreach (Vector2 point in m_mapThing.Points)
            {
                Vector2 worldPoint = point + m_mapThing.Location;
                _points.Add(worldPoint);

                origin += worldPoint;
            }
            origin /= m_mapThing.Points.Count;
            SetLocation(origin);

            _area = Functions.CalcBoundingBox(_points);
            
            _onEnterScripts = new List<Script>();

            _walls = new List<Handle>();
            _edges = new List<GUIComponentLine>();
            _tracers = new List<Tracer>();

            DrawLayer = DrawLayer.DECAL;
        }

        /// <summary>
        /// Sizes the dashes from the texture, never below 1 pixel. A scale of 0.5 on a 16x3 texture
        /// gives a width of 1 and a dash length of 8. The edge starts fully hidden until a tracer
        /// reveals it.
        /// </summary>
        private void InitEdgeFromData(GUIComponentLine edge, TextureHandle texture)
        {
            System.Diagnostics.Debug.Assert(edge != null);

            edge.setTexture(texture);
            edge.DashSpacing = _data.BorderSpacing;
            edge.Width = (int)Math.Max(_data.BorderScale * texture.Height, 1);
            edge.DashLength = (int)Math.Max(_data.BorderScale * texture.Width, 1);
            edge.Fraction = 0f; // We start with no edge until it traces along
            edge.FadeOpacity = 0f;
            edge.Data.Material = _data.BorderMaterial;
            edge.useWorldLocation();
        }

        public void CreateWalls(MapAreaData data, List<string> groupNames)
        {
            System.Diagnostics.Debug.Assert(_walls.Count == 0);
            System.Diagnostics.Debug.Assert(data != null);

            // Default obstacle is mandatory
            ObstacleData defaultData = GameDataManager.GetObstacleData(data.BorderObstacle);
            // With no default obstacle, nothing is built and _data stays unset, so no tracing
            // starts.
            if (defaultData == null) return;

            if (_points.Count == 0) return;

            _edges.Clear();

            _nextTraceSpawnTime = 0f;
            _nextTraceFxSpawnTime = 0f;
            _fadeOutTransition = null;

            _spawnIndex = FindClosestVertex();

            _data = data;
            // Horizontal and Vertical are optional, fall back on default
            ObstacleData horizontalData = GameDataManager.GetObstacleData(data.BorderObstacleHorizontal) ?? defaultData;
            ObstacleData verticalData = GameDataManager.GetObstacleData(data.BorderObstacleVertical) ?? defaultData;

            // Splits BorderWidth across the edge's centre line. A width of 5 gives 2 on one side
            // and 3 on the other.
            int sizeLowOffset = (int)Math.Floor(data.BorderWidth / 2f);
            int sizeHighOffset = (int)Math.Ceiling(data.BorderWidth / 2f);

            TextureHandle borderTexture = AssetManager.GetTexture(_data.BorderGraphic);

            for (int i = 0; i < _points.Count; ++i)
            {
                // Wrapping j back to 0 closes the polygon with an edge from the last point to the
                // first.
                int j = (i + 1) % _points.Count;

                Vector2 pointCur = _points[i];
                Vector2 pointNext = _points[j];
                Vector2 diff = pointNext - pointCur;
                float diffLength = (float)diff.Length();

                // Pick correct template
                ObstacleData obstacleData = defaultData;
                // An edge within about 25.8 degrees of horizontal takes the horizontal template,
                // and one that close to vertical takes the vertical one. For a zero-length edge
                // the division gives NaN, both tests fail and the default template is used.
                if (Math.Abs(diff.X / diffLength) >= 0.9f)
                {
                    obstacleData = horizontalData;
                }
                else
                if (Math.Abs(diff.Y / diffLength) >= 0.9f)
                {
                    obstacleData = verticalData;
                }

                // Create Thing data from obstacle
                ThingData thingData = new ThingData(obstacleData.ThingData);
                {
                    // Override shape to make sure the borders match up perfectly
                    int shapeLengthLowOffset = (int)Math.Floor(diffLength / 2f);
                    int shapeLengthHighOffset = (int)Math.Ceiling(diffLength / 2f);

                    thingData.Points.Clear();
                    thingData.Points.Add(new Point(-shapeLengthLowOffset, -sizeLowOffset));
                    thingData.Points.Add(new Point(-shapeLengthLowOffset, sizeHighOffset));
                    thingData.Points.Add(new Point(shapeLengthHighOffset, sizeHighOffset));
                    thingData.Points.Add(new Point(shapeLengthHighOffset, -sizeLowOffset));
                }
                // Puts the resized shape on the shared obstacle data only while this wall is
                // created, then restores the template's own shape.
                ThingData templateThingData = obstacleData.ThingData;
                obstacleData.ThingData = thingData;

                // The wall is centred on the edge's midpoint, then rotated to the edge's angle.
                Handle handle = ObstacleManager.Create(obstacleData, pointCur + diff * 0.5f, groupNames, null);
                obstacleData.ThingData = templateThingData;
                _walls.Add(handle);

                Obstacle obstacle = ObstacleManager.Get(handle);

                float angle = Functions.GetAngle(pointCur, pointNext);
                obstacle.setAngle(angle);

                // Edge i runs from point i to point i+1, matching wall i. UpdateTracer depends on
                // this indexing.
                GUIComponentLine edge = new GUIComponentLine(pointCur, pointNext);
                InitEdgeFromData(edge, borderTexture);

                _edges.Add(edge);
            }

            DrawGridManager.MarkForUpdate(this);
        }

        public void DestroyWalls()
        {
            Obstacle obstacle;
            foreach (Handle handle in _walls)
            {
                obstacle = ObstacleManager.Get(handle);
                if (obstacle != null) obstacle.destroy();
            }

            // Fade out edge lines
            if (_data != null) _fadeOutTransition = TransitionHelper.create(1.0f, 0f, _data.BorderFadeTime);

            _walls.Clear();

            // Clearing the tracers and nulling _data stops the tracing in UpdateSelf, while the
            // edges stay until the fade finishes.
            _tracers.Clear();

            _data = null;
        }

        /// <summary>
        /// Moves a tracer along one edge. A forward tracer uses the edge stored at its start
        /// vertex. A backward tracer uses the edge stored at the vertex it is heading to, drawn
        /// reversed.
        /// </summary>
        private void UpdateTracer(Tracer t, float elapsedSec)
        {
            System.Diagnostics.Debug.Assert(t != null);

            int count = _points.Count;

            // Make sure all is in range 0 - count
            int indexA = (t.Index + count) % count;
            // For example, with 4 points, Index 0 and Next -1, indexA is 0 and indexB is 3, so
            // edge 3 (from point 3 to point 0) is revealed backwards.
            int indexB = (t.Index + t.Next + count) % count;

            Vector2 pointA = _points[indexA];
            Vector2 pointB = _points[indexB];

            t.ElapsedTime += elapsedSec;

            int edgeIndex = (t.Next > 0) ? indexA : indexB;
            GUIComponentLine edge = _edges[edgeIndex];

            // The first pass over an edge uses its own speed. Tracers on edges already fully drawn
            // use BorderTraceSpeed.
            float speed = (edge.Fraction < 1f) ? _data.BorderFirstTraceSpeed : _data.BorderTraceSpeed;

            float length = Vector2.Distance(pointA, pointB);
            // For example, an edge 100 long at speed 50 is half revealed after 1 second.
            float fraction = MathHelper.Clamp(t.ElapsedTime * speed / length, 0f, 1f);

            // Reveal only grows, so a slower tracer or one going the other way cannot shrink an
            // edge that is already drawn.
            if (edge.Fraction < fraction)
            {
                edge.Fraction = fraction;
                edge.FadeOpacity = fraction;
                edge.ReverseDraw = (t.Next < 0);
            }

            // We reached the end ?
            if (fraction == 1f)
            {
                // The tracer moves on to the next vertex and starts over, so tracers keep circling
                // the polygon.
                t.Index = indexB;
                t.ElapsedTime = 0f;
            }
        }

        /// <summary>
        /// Compares squared distances to the first player. Returns vertex 0 when there is no
        /// player.
        /// </summary>
        private int FindClosestVertex()
        {
            PlayerUnit unitPlayer1 = PlayerManager.GetFirstPlayerUnit();
            if (unitPlayer1 == null) return 0;

            Vector2 player1Pos = unitPlayer1.getLocation();
            float closestDist = float.MaxValue;
            int closestIndex = 0;
            for (int i = 0; i < _points.Count; ++i )
            {
                float dist = Vector2.DistanceSquared(_points[i], player1Pos);
                if (dist < closestDist)
                {
                    closestIndex = i;
                    closestDist = dist;
                }
            }

            return closestIndex;
        }

        public override LifeStatus UpdateSelf(float elapsedSec)
        {
            // Border tracing work
            if (_data != null)
            {
                // Update spawn FX
                _nextTraceFxSpawnTime -= elapsedSec;
                if (_nextTraceFxSpawnTime <= 0)
                {
                    _nextTraceFxSpawnTime = _data.BorderTraceFxSpawnInterval;
                }
                

                // Update traveller/s
                foreach (Tracer tracer in _tracers) UpdateTracer(tracer, elapsedSec);


                // Bidirectional tracing counts twice BorderTraceCount, since tracers are added in
                // opposite pairs. Because the spawn timer starts at 0, the first tracers appear on
                // the first update.
                int traceNumber = (_data.BorderTraceBidirectional) ? _data.BorderTraceCount * 2 : _data.BorderTraceCount;
                if (_tracers.Count < traceNumber)
                {
                    _nextTraceSpawnTime -= elapsedSec;
                    if (_nextTraceSpawnTime < 0)
                    {
                        _nextTraceSpawnTime = _data.BorderTraceSpawnTime;

                        Tracer tracer = new Tracer();
                        tracer.Index = _spawnIndex;
                        tracer.ElapsedTime = 0f;
                        tracer.Next = 1;
                        _tracers.Add(tracer);

                        if (_data.BorderTraceBidirectional)
                        {
                            Tracer tracer2 = new Tracer();
                            tracer2.Index = _spawnIndex;
                            tracer2.ElapsedTime = 0f;
                            tracer2.Next = -1;
                            _tracers.Add(tracer2);
                        }
                    }
                }
            }

            // Fade out all edges
            if (_fadeOutTransition != null)
            {
                // The fade value drives both opacity and reveal, so the lines shrink away over
                // BorderFadeTime. Once done, the edges are dropped and the area leaves the draw
                // grid.
                float fade = _fadeOutTransition.getCurrentValue();
                foreach (GUIComponentLine edge in _edges)
                {
                    edge.FadeOpacity = fade;
                    edge.Fraction = fade;
                }

                if (_fadeOutTransition.isDone())
                {
                    _fadeOutTransition = null;
                    _edges.Clear();
                    DrawGridManager.Remove(this);
                }
            }

            return LifeStatus.ALIVE;
        }

        public override void PrepDraw(Color color, int part = 0)
        {
        }

        public override void SubmitDraw(SpriteBatch spriteBatch, float w)
        {
            // Only the border lines are drawn. PrepDraw does nothing for this type.
            foreach (GUIComponentLine edge in _edges)
                edge.Draw(spriteBatch);
        }

        /// <summary>
        /// Unlike DestroyWalls alone, the edges are cleared at once here with no fade. Removal from
        /// the manager takes effect on its next Update.
        /// </summary>
        public override void destroy(bool suppressDeathWeapon = false, bool clearSource = false)
        {
            base.destroy(suppressDeathWeapon, clearSource);
            
            DestroyWalls();
            
            _fadeOutTransition = null;
            _edges.Clear();
            DrawGridManager.Remove(this);
            MapAreaManager.remove(this);
        }

        public override Rectangle getArea() 
        { 
            return _area; 
        }

        protected override Rectangle GetDrawBoundsInternal()
        {
            return _area;
        }

        public bool intersects(Rectangle area)
        {
            return _area.Intersects(area);
        }

        public bool intersects(Thing thing)
        {
            return intersects(thing.getArea());
        }

        protected override bool isOverPit() 
        {
            return false; 
        }

        protected override void ClearGridRecord()
        {
            // Takes this area out of every grid square it was recorded in, then forgets those
            // squares.
            foreach (int gridPosition in GridSquares)
            {
                GridSquare temp = GridManager.GetGridSquare(gridPosition);
                if (temp != null) temp.removeMapArea(this);
            }
            GridSquares.Clear();
        }

        public void addScript(Script script)
        {
            _onEnterScripts.Add(script);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            ClearGridRecord();
        }

        /// <summary>
        /// Does nothing unless borders are active. Re-reading the data by name and re-applying edge
        /// style resets every edge's reveal to 0, so new tracers draw the borders in again.
        /// </summary>
        public void HotLoad()
        {
            // Available only if borders are on
            if (_data == null) return;

            // Get fresh data
            _data = GameDataManager.GetMapAreaData(_data.Name);

            TextureHandle borderTexture = AssetManager.GetTexture(_data.BorderGraphic);
            foreach (GUIComponentLine edge in _edges)
                InitEdgeFromData(edge, borderTexture);

            _tracers.Clear();
            _spawnIndex = FindClosestVertex();
            _nextTraceSpawnTime = 0f;
            _fadeOutTransition = null;
        }
    }
}
