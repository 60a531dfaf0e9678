using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace FENRELIX
{
    /// <summary>
    /// Separating-axis collision between polygons and circles, point-in-polygon and segment tests.
    /// </summary>
    public static class PolygonHelpers
    {
        /// <summary>
        /// Intersect: the shapes overlap now. WillIntersect: they overlap after the first moves by
        /// the given motion. MinimumTranslationVector: the push that separates the first shape
        /// from the second after the motion (zero when they will not intersect).
        /// </summary>
        public struct PolygonCollisionResult
        {
            public bool WillIntersect;
            public bool Intersect;
            public Vector2 MinimumTranslationVector;
        }

        public static bool PointInPolygon(Polygon polygon, Vector2 point)
        {
            return polygon != null && PointInPolygon(polygon.Points, point);
        }

        /// <summary>
        /// Even-odd ray test, so concave shapes work too.
        /// </summary>
        public static bool PointInPolygon(IList<Vector2> points, Vector2 point)
        {
            bool inside = false;
            for (int i = 0, j = points.Count - 1; i < points.Count; j = i++)
            {
                Vector2 a = points[i], b = points[j];
                if ((a.Y > point.Y) != (b.Y > point.Y) &&
                    point.X < (b.X - a.X) * (point.Y - a.Y) / (b.Y - a.Y) + a.X)
                {
                    inside = !inside;
                }
            }
            return inside;
        }

        public static PolygonCollisionResult PolygonCollision(Polygon a, Polygon b, Vector2 velocity, string debugName)
        {
            return PolygonCollision(a, b, velocity);
        }

        public static PolygonCollisionResult PolygonCollision(Polygon a, Polygon b, Vector2 velocity)
        {
            PolygonCollisionResult result = new PolygonCollisionResult { Intersect = true, WillIntersect = true };
            if (a == null || b == null || a.Points.Count == 0 || b.Points.Count == 0)
            {
                result.Intersect = result.WillIntersect = false;
                return result;
            }
            float minInterval = float.PositiveInfinity;
            Vector2 translationAxis = Vector2.Zero;
            int countA = a.Points.Count, countB = b.Points.Count;
            for (int i = 0; i < countA + countB; i++)
            {
                Vector2 edge = i < countA
                    ? a.Points[(i + 1) % countA] - a.Points[i]
                    : b.Points[(i - countA + 1) % countB] - b.Points[i - countA];
                Vector2 axis = new Vector2(-edge.Y, edge.X);
                if (axis == Vector2.Zero) continue;
                axis.Normalize();

                float minA, maxA, minB, maxB;
                Project(axis, a.Points, out minA, out maxA);
                Project(axis, b.Points, out minB, out maxB);
                if (!TestAxis(axis, minA, maxA, minB, maxB, velocity, a.Center - b.Center, ref result, ref minInterval, ref translationAxis)) break;
            }
            if (result.WillIntersect) result.MinimumTranslationVector = translationAxis * minInterval;
            return result;
        }

        /// <summary>
        /// The push moves the circle out of the polygon.
        /// </summary>
        public static PolygonCollisionResult PolygonCollision(Polygon polygon, Circle circle, Vector2 velocity)
        {
            PolygonCollisionResult result = new PolygonCollisionResult { Intersect = true, WillIntersect = true };
            if (polygon == null || polygon.Points.Count == 0)
            {
                result.Intersect = result.WillIntersect = false;
                return result;
            }
            float minInterval = float.PositiveInfinity;
            Vector2 translationAxis = Vector2.Zero;
            int count = polygon.Points.Count;

            // The extra axis runs from the nearest vertex to the circle's centre.
            Vector2 nearest = polygon.Points[0];
            foreach (Vector2 p in polygon.Points)
            {
                if (Vector2.DistanceSquared(p, circle.Center) < Vector2.DistanceSquared(nearest, circle.Center)) nearest = p;
            }
            for (int i = 0; i <= count; i++)
            {
                Vector2 axis;
                if (i < count)
                {
                    Vector2 edge = polygon.Points[(i + 1) % count] - polygon.Points[i];
                    axis = new Vector2(-edge.Y, edge.X);
                }
                else
                {
                    axis = circle.Center - nearest;
                }
                if (axis == Vector2.Zero) continue;
                axis.Normalize();

                float minA, maxA;
                Project(axis, polygon.Points, out minA, out maxA);
                float c = Vector2.Dot(axis, circle.Center);
                if (!TestAxis(axis, minA, maxA, c - circle.Radius, c + circle.Radius, velocity, circle.Center - polygon.Center, ref result, ref minInterval, ref translationAxis)) break;
            }
            if (result.WillIntersect) result.MinimumTranslationVector = translationAxis * minInterval;
            return result;
        }

        /// <summary>
        /// One separating axis: the first shape's span [minA, maxA] (widened by its motion) against
        /// the second's [minB, maxB]. Clears Intersect / WillIntersect when they part, and keeps the
        /// axis of the smallest overlap, turned to point along centerOffset (first minus second
        /// centre). False once neither can hold, which ends the test.
        /// </summary>
        private static bool TestAxis(Vector2 axis, float minA, float maxA, float minB, float maxB, Vector2 velocity, Vector2 centerOffset,
            ref PolygonCollisionResult result, ref float minInterval, ref Vector2 translationAxis)
        {
            if (IntervalDistance(minA, maxA, minB, maxB) > 0) result.Intersect = false;

            float velocityProjection = Vector2.Dot(axis, velocity);
            if (velocityProjection < 0) minA += velocityProjection; else maxA += velocityProjection;
            float interval = IntervalDistance(minA, maxA, minB, maxB);
            if (interval > 0) result.WillIntersect = false;
            if (!result.Intersect && !result.WillIntersect) return false;

            interval = Math.Abs(interval);
            if (interval < minInterval)
            {
                minInterval = interval;
                translationAxis = Vector2.Dot(centerOffset, axis) < 0 ? -axis : axis;
            }
            return true;
        }

        /// <summary>
        /// Segment from start to end against the polygon's edges: on a crossing, the push moves end
        /// back to the crossing nearest start.
        /// </summary>
        public static PolygonCollisionResult PolygonCollision(IList<Vector2> points, Vector2 start, Vector2 end)
        {
            PolygonCollisionResult result = new PolygonCollisionResult();
            float bestT = float.MaxValue;
            Vector2 d = end - start;
            for (int i = 0, j = points.Count - 1; i < points.Count; j = i++)
            {
                Vector2 p = points[j], e = points[i] - points[j];
                float denom = d.X * e.Y - d.Y * e.X;
                if (Math.Abs(denom) < 1e-6f) continue;
                Vector2 w = p - start;
                float t = (w.X * e.Y - w.Y * e.X) / denom;
                float u = (w.X * d.Y - w.Y * d.X) / denom;
                if (t >= 0 && t <= 1 && u >= 0 && u <= 1 && t < bestT) bestT = t;
            }
            if (bestT != float.MaxValue)
            {
                result.Intersect = result.WillIntersect = true;
                result.MinimumTranslationVector = (start + d * bestT) - end;
            }
            return result;
        }

        /// <summary>
        /// A point against a polygon: it intersects when inside (after the motion).
        /// </summary>
        public static PolygonCollisionResult PolygonCollision(Vector2 point, Polygon polygon, Vector2 velocity)
        {
            PolygonCollisionResult result = new PolygonCollisionResult();
            result.Intersect = PointInPolygon(polygon, point);
            result.WillIntersect = PointInPolygon(polygon, point + velocity);
            return result;
        }

        private static void Project(Vector2 axis, IList<Vector2> points, out float min, out float max)
        {
            min = max = Vector2.Dot(axis, points[0]);
            for (int i = 1; i < points.Count; i++)
            {
                float d = Vector2.Dot(axis, points[i]);
                if (d < min) min = d; else if (d > max) max = d;
            }
        }

        private static float IntervalDistance(float minA, float maxA, float minB, float maxB)
        {
            return minA < minB ? minB - maxA : minA - maxB;
        }
    }
}
