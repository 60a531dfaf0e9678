/*
 * Pooled closed shape for world geometry. create pops a recycled instance or makes a new one, and
 * the Create overloads fill Points and call rebuild to cache Center and Radius. Dispose empties
 * the instance and pushes it back on the shared stack. Transform methods edit Points in place and
 * then rebuild; Offset instead shifts the cached Center, since a translation leaves the radius
 * unchanged. Code that edits Points directly must call rebuild itself.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace FENRELIX
{
    /// <summary>
    /// A closed shape of world points with a cached centre (average of the points) and radius
    /// (farthest point from the centre). Instances come from a pool and go back on Dispose.
    /// </summary>
    public sealed class Polygon : IDisposable
    {
        /// <summary>
        /// Free list of disposed instances, shared by all threads; every access locks on it.
        /// </summary>
        private static readonly Stack<Polygon> s_free = new Stack<Polygon>();

        public List<Vector2> Points { get; private set; }
        public Vector2 Center { get; private set; }
        public float Radius { get; private set; }

        /// <summary>
        /// Private, so instances only come from create and the pool.
        /// </summary>
        private Polygon()
        {
            Points = new List<Vector2>();
        }

        public static Polygon create()
        {
            lock (s_free)
            {
                // A popped instance had its list replaced and its cache zeroed in Dispose, so it
                // starts empty.
                return s_free.Count > 0 ? s_free.Pop() : new Polygon();
            }
        }

        /// <summary>
        /// Points are offsets from location, turned by angle (radians) about location.
        /// </summary>
        public static Polygon Create(Vector2 location, IList<Point> points, float angle)
        {
            Polygon polygon = create();
            foreach (Point point in points)
            {
                // Integer offsets are added to a float location, e.g. location (10.5, 0) and point
                // (2, 3) give (12.5, 3).
                polygon.Points.Add(new Vector2(location.X + point.X, location.Y + point.Y));
            }
            // Rotate rebuilds too; the call below covers the angle-0 case.
            if (angle != 0) polygon.Rotate(location, angle);
            polygon.rebuild();
            return polygon;
        }

        public static Polygon Create(IList<Vector2> points)
        {
            Polygon polygon = create();
            // Copies the vectors, so later changes to the caller's list do not reach the polygon.
            polygon.Points.AddRange(points);
            polygon.rebuild();
            return polygon;
        }

        public static Polygon Create(Rectangle rectangle)
        {
            Polygon polygon = create();
            // Corners go top-left, top-right, bottom-right, bottom-left.
            polygon.Points.Add(new Vector2(rectangle.Left, rectangle.Top));
            polygon.Points.Add(new Vector2(rectangle.Right, rectangle.Top));
            polygon.Points.Add(new Vector2(rectangle.Right, rectangle.Bottom));
            polygon.Points.Add(new Vector2(rectangle.Left, rectangle.Bottom));
            polygon.rebuild();
            return polygon;
        }

        public Polygon Clone()
        {
            // A new pooled instance with its own copy of the points, which must be disposed
            // separately.
            return Create(Points);
        }

        public Polygon clone()
        {
            return Clone();
        }

        /// <summary>
        /// Recomputes Center and Radius after Points were changed directly.
        /// </summary>
        public void rebuild()
        {
            // Center is the mean of the vertices, not the area centroid; an empty polygon gets
            // Center zero and Radius 0.
            Vector2 center = Vector2.Zero;
            if (Points.Count > 0)
            {
                foreach (Vector2 p in Points) center += p;
                center /= Points.Count;
            }
            float radiusSqrd = 0f;
            // Compares squared distances and takes one root at the end; e.g. points (0,0) and
            // (6,8) give center (3,4) and radius 5.
            foreach (Vector2 p in Points) radiusSqrd = Math.Max(radiusSqrd, Vector2.DistanceSquared(p, center));
            Center = center;
            Radius = (float)Math.Sqrt(radiusSqrd);
        }

        public void Offset(Vector2 shift)
        {
            // A shift keeps every distance to the center, so Radius stays valid without rebuild.
            for (int i = 0; i < Points.Count; i++) Points[i] += shift;
            Center += shift;
        }

        /// <summary>
        /// Turns every point by radians about origin.
        /// </summary>
        public void Rotate(Vector2 origin, float radians)
        {
            float cos = (float)Math.Cos(radians);
            float sin = (float)Math.Sin(radians);
            for (int i = 0; i < Points.Count; i++)
            {
                Vector2 d = Points[i] - origin;
                // Rotates the offset d; with radians = pi/2, an offset (1,0) becomes (0,1) from
                // origin.
                Points[i] = new Vector2(origin.X + d.X * cos - d.Y * sin, origin.Y + d.X * sin + d.Y * cos);
            }
            rebuild();
        }

        public void Scale(Vector2 origin, float scale)
        {
            Scale(origin, new Vector2(scale, scale));
        }

        public void Scale(Vector2 origin, Vector2 scale)
        {
            // Scales per axis; a negative component mirrors the shape without reversing the
            // winding, unlike the Flip methods.
            for (int i = 0; i < Points.Count; i++) Points[i] = origin + (Points[i] - origin) * scale;
            rebuild();
        }

        public void scale(Vector2 origin, float scale)
        {
            Scale(origin, scale);
        }

        /// <summary>
        /// Pushes every point away from origin by amount, growing the shape on all sides.
        /// </summary>
        public void Expand(Vector2 origin, float amount)
        {
            for (int i = 0; i < Points.Count; i++)
            {
                Vector2 d = Points[i] - origin;
                // A point exactly at origin has no direction and stays where it is, so a zero
                // vector is never normalised.
                if (d != Vector2.Zero)
                {
                    Vector2 dir = Vector2.Normalize(d);
                    // Each point moves a fixed distance along its ray from origin; a negative
                    // amount shrinks the shape, and a point nearer than -amount passes through
                    // origin.
                    Points[i] += dir * amount;
                }
            }
            rebuild();
        }

        public void FlipHorizontal(Vector2 about)
        {
            // Mirrors across the line x = about.X, e.g. x 3 about 5 becomes 7.
            for (int i = 0; i < Points.Count; i++) Points[i] = new Vector2(2 * about.X - Points[i].X, Points[i].Y);
            // Mirroring reverses the winding; restore it so edge normals keep pointing outward.
            Points.Reverse();
            rebuild();
        }

        public void FlipVertical(Vector2 about)
        {
            // Mirrors across the line y = about.Y and reverses for the same winding reason as
            // FlipHorizontal.
            for (int i = 0; i < Points.Count; i++) Points[i] = new Vector2(Points[i].X, 2 * about.Y - Points[i].Y);
            Points.Reverse();
            rebuild();
        }

        public Rectangle GetBoundingBox()
        {
            // An empty polygon gives Rectangle.Empty.
            if (Points.Count == 0) return Rectangle.Empty;
            float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
            foreach (Vector2 p in Points)
            {
                minX = Math.Min(minX, p.X); minY = Math.Min(minY, p.Y);
                maxX = Math.Max(maxX, p.X); maxY = Math.Max(maxY, p.Y);
            }
            int x = (int)Math.Floor(minX), y = (int)Math.Floor(minY);
            // Floors the minimum and rounds the maximum up so the box covers every point, with
            // width and height at least 1; e.g. all points at x 2.5 give x 2 and width 1.
            return new Rectangle(x, y, Math.Max(1, (int)Math.Ceiling(maxX) - x), Math.Max(1, (int)Math.Ceiling(maxY) - y));
        }

        public void Dispose()
        {
            // A new list, not Clear: callers may return Points from inside their using block.
            Points = new List<Vector2>();
            Center = Vector2.Zero;
            Radius = 0f;
            lock (s_free)
            {
                // The Contains check keeps a second Dispose from pushing the same instance twice,
                // which would hand it to two callers.
                if (!s_free.Contains(this)) s_free.Push(this);
            }
        }
    }
}
