/*
 * Divides the map's area into CELL_SIZE squares, stored row by row in one array that OnMapLoad
 * builds. Filing a thing writes the indices of the cells its area touches into the thing's
 * GridSquares list and adds the thing to those cells. Removal visits only those cells and then
 * clears the list, and the Update methods remove before filing again. Queries turn a rectangle
 * into cell indices and ask each GridSquare, or gather obstacle handles for segment tests. Until
 * OnMapLoad runs, the grid has no cells, so filing and queries find nothing.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FENRELIX.Code.Helpers;

namespace FENRELIX.Code.Things
{
    /// <summary>
    /// Splits the map into square cells so collision and area queries only look at nearby
    /// things. Units, obstacles, map areas and damage fields are filed in every cell their area
    /// touches, and each thing remembers its cells in GridSquares.
    /// </summary>
    public static class GridManager
    {
        /// <summary>
        /// Cell side in world units. A 1000 by 600 map gets 4 by 3 cells.
        /// </summary>
        public const int CELL_SIZE = 256;

        /// <summary>
        /// Empty until OnMapLoad. GetIndices returns no cells for an empty grid.
        /// </summary>
        private static GridSquare[] s_squares = new GridSquare[0];
        private static Rectangle s_area;
        private static int s_columns;
        private static int s_rows;

        public static void initPools()
        {
            // Warms the query pools so the first frames do not allocate.
            List<IDisposable> warm = new List<IDisposable>();
            for (int i = 0; i < 8; i++)
            {
                // All 24 items are created before any is disposed, so eight of each kind exist at
                // the same time.
                warm.Add(CollisionParameters.create());
                warm.Add(CollisionResult.create());
                warm.Add(Polygon.create());
            }
            foreach (IDisposable item in warm) item.Dispose();
        }

        /// <summary>
        /// Builds an empty grid covering the map.
        /// </summary>
        public static void OnMapLoad(Map map)
        {
            s_area = map.getArea();
            // Rounds up by integer division: (1000 + 255) / 256 = 4. Math.Max keeps at least one
            // cell, even for a map of zero size.
            s_columns = Math.Max(1, (s_area.Width + CELL_SIZE - 1) / CELL_SIZE);
            s_rows = Math.Max(1, (s_area.Height + CELL_SIZE - 1) / CELL_SIZE);
            s_squares = new GridSquare[s_columns * s_rows];
            // Every index gets a square, so indices from GetIndices never point at null.
            for (int i = 0; i < s_squares.Length; i++) s_squares[i] = new GridSquare();
        }

        public static void Reset()
        {
            // Keeps the grid's size. Only the cells are emptied; the things' own GridSquares lists
            // are left as they are.
            foreach (GridSquare square in s_squares) square.clear();
        }

        public static GridSquare GetGridSquare(int index)
        {
            // Out-of-range indices give null, and the Remove methods skip null.
            return index >= 0 && index < s_squares.Length ? s_squares[index] : null;
        }

        /// <summary>
        /// Indices of the cells an area touches, clamped to the grid.
        /// </summary>
        private static void GetIndices(Rectangle area, List<int> result)
        {
            if (s_squares.Length == 0) return;
            // Clamping sends areas partly or wholly off the map to the edge cells. Right and
            // Bottom are the far edges (X + Width), so a box from 0 with width 256 touches cells 0
            // and 1.
            int x0 = Math.Max(0, Math.Min((area.Left - s_area.Left) / CELL_SIZE, s_columns - 1));
            int x1 = Math.Max(0, Math.Min((area.Right - s_area.Left) / CELL_SIZE, s_columns - 1));
            int y0 = Math.Max(0, Math.Min((area.Top - s_area.Top) / CELL_SIZE, s_rows - 1));
            int y1 = Math.Max(0, Math.Min((area.Bottom - s_area.Top) / CELL_SIZE, s_rows - 1));
            for (int y = y0; y <= y1; y++)
            {
                // Row-major order: with 4 columns, cell (2, 1) has index 1 * 4 + 2 = 6.
                for (int x = x0; x <= x1; x++) result.Add(y * s_columns + x);
            }
        }

        #region Filing things

        public static void UpdateUnit(Unit unit)
        {
            // Removing first clears the old cells and empties GridSquares, which GetIndices then
            // fills again by appending.
            RemoveUnit(unit);
            GetIndices(unit.getArea(), unit.GridSquares);
            foreach (int index in unit.GridSquares) s_squares[index].addUnit(unit);
        }

        public static void RemoveUnit(Unit unit)
        {
            foreach (int index in unit.GridSquares)
            {
                GridSquare square = GetGridSquare(index);
                if (square != null) square.removeUnit(unit);
            }
            unit.GridSquares.Clear();
        }

        public static void UpdateObstacle(Obstacle obstacle)
        {
            RemoveObstacle(obstacle);
            GetIndices(obstacle.getArea(), obstacle.GridSquares);
            // Obstacles are filed by Handle. Queries look each handle up through
            // ObstacleManager.Get.
            foreach (int index in obstacle.GridSquares) s_squares[index].addObstacle(obstacle.Handle);
        }

        public static void RemoveObstacle(Obstacle obstacle)
        {
            foreach (int index in obstacle.GridSquares)
            {
                GridSquare square = GetGridSquare(index);
                if (square != null) square.removeObstacle(obstacle.Handle);
            }
            obstacle.GridSquares.Clear();
        }

        public static void AddMapArea(MapArea area)
        {
            // Map areas are only ever added here; they leave the cells when the cells are cleared.
            GetIndices(area.getArea(), area.GridSquares);
            foreach (int index in area.GridSquares) s_squares[index].addMapArea(area);
        }

        public static void AddDamageField(DamageField field)
        {
            // The field is filed by the ellipse's bounding box from DamageField.getArea.
            GetIndices(field.getArea(), field.GridSquares);
            foreach (int index in field.GridSquares) s_squares[index].addDamageField(field);
        }

        public static void RemoveDamageField(DamageField field)
        {
            foreach (int index in field.GridSquares)
            {
                GridSquare square = GetGridSquare(index);
                if (square != null) square.removeDamageField(field);
            }
            field.GridSquares.Clear();
        }

        #endregion

        #region Queries

        private static Rectangle QueryArea(CollisionParameters parameters)
        {
            // Combines the parameters' box, the polygon's box and the motion into one search
            // rectangle.
            Rectangle area = parameters.BoundBox;
            if (parameters.Polygon != null && parameters.Polygon.Points.Count > 0)
            {
                Rectangle polygonArea = parameters.Polygon.GetBoundingBox();
                // The Empty check keeps Union from stretching the area to the origin, since an
                // empty rectangle sits at (0, 0).
                area = area == Rectangle.Empty ? polygonArea : Rectangle.Union(area, polygonArea);
            }
            if (parameters.Motion != Vector2.Zero)
            {
                // Inflate grows every side, so motion in either direction is covered. A motion of
                // (30, -10) grows the box by 31 on the left and right and by 11 on the top and
                // bottom.
                area.Inflate((int)Math.Abs(parameters.Motion.X) + 1, (int)Math.Abs(parameters.Motion.Y) + 1);
            }
            return area;
        }

        /// <summary>
        /// Everything the query hits, from every cell its area touches. The caller disposes the
        /// result.
        /// </summary>
        public static CollisionResult DetectCollisions(CollisionParameters parameters)
        {
            CollisionResult result = CollisionResult.create();
            using (PooledList<int> indices = PooledList<int>.create())
            {
                GetIndices(QueryArea(parameters), indices);
                foreach (int index in indices)
                {
                    s_squares[index].detectCollisions(parameters, result);
                    // With FirstCollisionOnly set, no further cells are searched once a cell has
                    // produced a collision.
                    if (parameters.FirstCollisionOnly && result.HasCollision) break;
                }
            }
            return result;
        }

        /// <summary>
        /// The narrow query path finding uses; see GridSquare.detectCollisionsPath.
        /// </summary>
        public static CollisionResult DetectCollisionsPath(CollisionParameters parameters)
        {
            CollisionResult result = CollisionResult.create();
            using (PooledList<int> indices = PooledList<int>.create())
            {
                GetIndices(QueryArea(parameters), indices);
                foreach (int index in indices)
                {
                    s_squares[index].detectCollisionsPath(parameters, result);
                    // The path query always stops at the first cell that reports a hit.
                    if (result.HasCollision) break;
                }
            }
            return result;
        }

        /// <summary>
        /// Each obstacle filed in the cells an area touches, once. The caller disposes the list.
        /// </summary>
        public static PooledList<Handle> GetObstacles(Rectangle area)
        {
            PooledList<Handle> result = PooledList<Handle>.create();
            // An obstacle that spans several cells is filed in each of them, so the set lets each
            // handle through only once.
            HashSet<Handle> seen = new HashSet<Handle>();
            using (PooledList<int> indices = PooledList<int>.create())
            {
                GetIndices(area, indices);
                foreach (int index in indices)
                {
                    foreach (Handle handle in s_squares[index].Obstacles)
                    {
                        if (seen.Add(handle)) result.Add(handle);
                    }
                }
            }
            return result;
        }

        public static PooledList<Handle> getObstacles(Rectangle area)
        {
            return GetObstacles(area);
        }

        public static PooledList<MapArea> GetMapAreas(Rectangle area)
        {
            PooledList<MapArea> result = PooledList<MapArea>.create();
            using (PooledList<int> indices = PooledList<int>.create())
            {
                GetIndices(area, indices);
                foreach (int index in indices)
                {
                    foreach (MapArea mapArea in s_squares[index].getMapAreas())
                    {
                        // Contains is a linear search, so each map area is added once even when it
                        // is filed in several cells.
                        if (!result.Contains(mapArea)) result.Add(mapArea);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Where the segment first enters an obstacle that stops projectiles, or end when nothing
        /// is in the way.
        /// </summary>
        public static Vector2 GetClosestStopsProjectilesIntersection(Vector2 start, Vector2 end)
        {
            Vector2 closest = end;
            // Squared distances are compared, so no square roots are needed.
            float closestDistance = Vector2.DistanceSquared(start, end);
            using (PooledList<Handle> obstacles = GetObstacles(Functions.getBoundBox(start, end)))
            {
                foreach (Handle handle in obstacles)
                {
                    Obstacle obstacle = ObstacleManager.Get(handle);
                    if (obstacle == null || !obstacle.StopsProjectiles() || obstacle.Geometry == null) continue;
                    PolygonHelpers.PolygonCollisionResult hit = PolygonHelpers.PolygonCollision(obstacle.Geometry.Points, start, end);
                    if (!hit.Intersect) continue;
                    // The hit point is end moved by the minimum translation vector, and the one
                    // nearest to start wins.
                    Vector2 point = end + hit.MinimumTranslationVector;
                    float distance = Vector2.DistanceSquared(start, point);
                    if (distance < closestDistance)
                    {
                        closestDistance = distance;
                        closest = point;
                    }
                }
            }
            return closest;
        }

        /// <summary>
        /// True when no obstacle that stops projectiles and is taller than minZ lies across the
        /// segment; ignore never blocks.
        /// </summary>
        public static bool HasLineOfSight(Vector2 from, Vector2 to, float minZ, LivingThing ignore)
        {
            using (PooledList<Handle> obstacles = GetObstacles(Functions.getBoundBox(from, to)))
            {
                foreach (Handle handle in obstacles)
                {
                    Obstacle obstacle = ObstacleManager.Get(handle);
                    if (obstacle == null || obstacle == ignore || !obstacle.StopsProjectiles() || obstacle.Geometry == null) continue;
                    // Obstacles lower than minZ let sight pass over them.
                    if (obstacle.CachedTallness < minZ) continue;
                    if (Blocks(obstacle.Geometry, from, to)) return false;
                }
            }
            return true;
        }

        /// <summary>
        /// True when no obstacle that stops units lies across the path. Accurate tests sweep the
        /// mover's shape along it in steps of half its size; otherwise the line alone is tested.
        /// </summary>
        public static bool HasLineOfMovement(Vector2 from, Vector2 to, Unit mover, bool accurate)
        {
            Rectangle box = Functions.getBoundBox(from, to);
            // The mover's own area is added to the search, so obstacles its body overlaps are
            // found even off the line.
            if (mover != null) box = Rectangle.Union(box, mover.getArea());
            using (PooledList<Handle> obstacles = GetObstacles(box))
            {
                foreach (Handle handle in obstacles)
                {
                    Obstacle obstacle = ObstacleManager.Get(handle);
                    if (obstacle == null || !obstacle.StopsUnits() || obstacle.Geometry == null) continue;
                    // A mover higher than the obstacle is not blocked by it.
                    if (mover != null && obstacle.CachedTallness < mover.getZLocation()) continue;
                    // The cheap line test runs first; the shape sweep below runs only when it
                    // passes.
                    if (Blocks(obstacle.Geometry, from, to)) return false;
                    if (!accurate || mover == null || mover.Geometry == null) continue;
                    // The radius is at least 1, which keeps the step count finite. For length 100
                    // and radius 20, steps = 5 + 1 = 6, tested 20 apart from 0 to 100, so both
                    // ends are checked.
                    float radius = Math.Max(1f, mover.Geometry.Radius);
                    float length = Vector2.Distance(from, to);
                    int steps = (int)Math.Ceiling(length / radius) + 1;
                    using (Polygon sweep = mover.Geometry.Clone())
                    {
                        // The clone is moved so the mover's shape sits at from. The mover's own
                        // geometry is not moved.
                        sweep.Offset(from - mover.getLocation());
                        // For a zero-length path there is one step, so only the start is tested.
                        Vector2 step = steps > 1 ? (to - from) / (steps - 1) : Vector2.Zero;
                        for (int i = 0; i < steps; i++)
                        {
                            if (PolygonHelpers.PolygonCollision(sweep, obstacle.Geometry, Vector2.Zero).Intersect) return false;
                            sweep.Offset(step);
                        }
                    }
                }
            }
            return true;
        }

        private static bool Blocks(Polygon polygon, Vector2 from, Vector2 to)
        {
            // The endpoint test also catches a segment that ends inside the polygon without
            // crossing any of its edges.
            return PolygonHelpers.PointInPolygon(polygon, to) || PolygonHelpers.PolygonCollision(polygon.Points, from, to).Intersect;
        }

        #endregion
    }
}
