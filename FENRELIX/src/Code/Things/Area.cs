using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FENRELIX.Code.DataStructures;

namespace FENRELIX.Code.Things
{
    /// <summary>
    /// A thing's collision shape: a polygon placed at a location, built from the thing data's
    /// points (offsets from the location) or from a rectangle. Moving, turning and scaling act on
    /// the polygon about the location.
    /// </summary>
    public sealed class Area : IDisposable
    {
        /// <summary>
        /// Half the side of the square used when the data has fewer than three points.
        /// </summary>
        private const int DEFAULT_HALF_SIZE = 8;

        private Polygon m_polygon;

        public Vector2 Location { get; private set; }

        private Area(Polygon polygon, Vector2 location)
        {
            m_polygon = polygon;
            Location = location;
        }

        /// <summary>
        /// The shape for a thing's data at location. The owner callers pass is not kept: nothing
        /// asks a shape for it.
        /// </summary>
        public static Area create(Vector2 location, ThingData data, object owner, float angle)
        {
            return new Area(Polygon.Create(location, GetPoints(data), angle), location);
        }

        public static Area create(Rectangle area, object owner)
        {
            return new Area(Polygon.Create(area), new Vector2(area.Center.X, area.Center.Y));
        }

        /// <summary>
        /// The data's points, or a small square around the location when the data has no shape.
        /// </summary>
        public static IList<Point> GetPoints(ThingData data)
        {
            if (data != null && data.Points != null && data.Points.Count >= 3) return data.Points;
            return new List<Point>
            {
                new Point(-DEFAULT_HALF_SIZE, -DEFAULT_HALF_SIZE), new Point(DEFAULT_HALF_SIZE, -DEFAULT_HALF_SIZE),
                new Point(DEFAULT_HALF_SIZE, DEFAULT_HALF_SIZE), new Point(-DEFAULT_HALF_SIZE, DEFAULT_HALF_SIZE),
            };
        }

        /// <summary>
        /// Width of the data's shape before scaling.
        /// </summary>
        public static int calcWidth(ThingData data)
        {
            int min = int.MaxValue, max = int.MinValue;
            foreach (Point p in GetPoints(data))
            {
                min = Math.Min(min, p.X);
                max = Math.Max(max, p.X);
            }
            return max - min;
        }

        public Polygon getPolygon()
        {
            return m_polygon;
        }

        public Rectangle getArea()
        {
            return m_polygon.GetBoundingBox();
        }

        public void setLocation(Vector2 location)
        {
            m_polygon.Offset(location - Location);
            Location = location;
        }

        public void shiftLocationNoPreciseLocation(Vector2 shift)
        {
            m_polygon.Offset(shift);
            Location += shift;
        }

        public void rotate(float radians)
        {
            m_polygon.Rotate(Location, radians);
        }

        public void scale(float scale)
        {
            m_polygon.Scale(Location, scale);
        }

        public void flip(bool horizontal, bool vertical)
        {
            if (horizontal) m_polygon.FlipHorizontal(Location);
            if (vertical) m_polygon.FlipVertical(Location);
        }

        /// <summary>
        /// Middle of the edge closest to point.
        /// </summary>
        public Vector2 findNearestEdgeMidPoint(Vector2 point)
        {
            List<Vector2> points = m_polygon.Points;
            Vector2 best = Location;
            float bestDistance = float.MaxValue;
            for (int i = 0; i < points.Count; i++)
            {
                Vector2 a = points[i], b = points[(i + 1) % points.Count];
                Vector2 ab = b - a;
                float t = ab == Vector2.Zero ? 0 : MathHelper.Clamp(Vector2.Dot(point - a, ab) / ab.LengthSquared(), 0, 1);
                float distance = Vector2.DistanceSquared(point, a + ab * t);
                if (distance < bestDistance)
                {
                    bestDistance = distance;
                    best = (a + b) * 0.5f;
                }
            }
            return best;
        }

        public void Dispose()
        {
            if (m_polygon != null)
            {
                m_polygon.Dispose();
                m_polygon = null;
            }
        }
    }
}
