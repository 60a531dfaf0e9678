using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FENRELIX.Code.Helpers
{
    /// <summary>
    /// A one-axis value over time through control points kept in time order, read with linear or
    /// Catmull-Rom interpolation. Two of them make an XYPath.
    /// </summary>
    public class AxisPath
    {
        private readonly List<PathPoint> m_points = new List<PathPoint>();

        public int NumPoints()
        {
            return m_points.Count;
        }

        /// <summary>
        /// Inserts the point in time order.
        /// </summary>
        public void AddPoint(PathPoint point)
        {
            int index = m_points.Count;
            while (index > 0 && m_points[index - 1].Time > point.Time) index--;
            m_points.Insert(index, point);
        }

        public void ClearPoints()
        {
            m_points.Clear();
        }

        public PathPoint GetControlPoint(int index)
        {
            return m_points[index];
        }

        public void SetPointTime(int index, float time)
        {
            PathPoint point = m_points[index];
            point.Time = time;
            m_points[index] = point;
        }

        /// <summary>
        /// The segment holding time (its first point's index), searching on from hint.
        /// </summary>
        public int FindIndex(float time, int hint)
        {
            if (m_points.Count < 2) return 0;
            int index = System.Math.Max(0, System.Math.Min(hint, m_points.Count - 2));
            if (m_points[index].Time > time) index = 0;
            while (index < m_points.Count - 2 && m_points[index + 1].Time <= time) index++;
            return index;
        }

        /// <summary>
        /// The value at time in the segment starting at index.
        /// </summary>
        public float FindPathPosition(int index, float time, PathPoint.Interpolation interpolation)
        {
            if (m_points.Count == 0) return 0f;
            if (m_points.Count == 1 || index >= m_points.Count - 1) return m_points[m_points.Count - 1].Val;
            index = System.Math.Max(0, System.Math.Min(index, m_points.Count - 2));
            PathPoint a = m_points[index];
            PathPoint b = m_points[index + 1];
            float duration = b.Time - a.Time;
            float t = duration > 0 ? MathHelper.Clamp((time - a.Time) / duration, 0f, 1f) : 1f;
            if (interpolation == PathPoint.Interpolation.Linear) return MathHelper.Lerp(a.Val, b.Val, t);
            float p0 = index > 0 ? m_points[index - 1].Val : a.Val;
            float p3 = index + 2 < m_points.Count ? m_points[index + 2].Val : b.Val;
            float t2 = t * t, t3 = t2 * t;
            return 0.5f * (2f * a.Val + (b.Val - p0) * t + (2f * p0 - 5f * a.Val + 4f * b.Val - p3) * t2 + (3f * a.Val - p0 - 3f * b.Val + p3) * t3);
        }

        /// <summary>
        /// Draws the curve two axis paths make as line segments, sampled per segment; screen
        /// draws in screen space, otherwise the points are world points shown through the camera.
        /// </summary>
        public static void DrawXYPath(AxisPath x, AxisPath y, SpriteBatch spriteBatch, Color color, bool points, int startIndex, int step, Vector2 offset, bool screen)
        {
            const int SAMPLES = 8;
            List<Vector2> line = new List<Vector2>();
            int count = x.NumPoints();
            for (int i = startIndex; i < count - 1; i += System.Math.Max(1, step))
            {
                float t1 = x.GetControlPoint(i).Time;
                float t2 = x.GetControlPoint(i + 1).Time;
                for (int s = 0; s <= SAMPLES; s++)
                {
                    float t = MathHelper.Lerp(t1, t2, s / (float)SAMPLES);
                    Vector2 p = new Vector2(x.FindPathPosition(i, t, PathPoint.Interpolation.Catmull), y.FindPathPosition(i, t, PathPoint.Interpolation.Catmull)) + offset;
                    line.Add(screen ? p : Functions.worldToScreenLocation(p));
                }
            }
            if (line.Count > 1) DrawManager.DrawPolygon(spriteBatch, AssetManager.GetBlankTexture(), line, color, 0, false);
        }
    }
}
