/*
 * Represents a 2D path as two one-dimensional AxisPath curves, one for X and one for Y, whose
 * points share the same times. Adding, retiming and clearing points always touch both axes, so
 * they hold the same number of points and NumPoints can read X alone. UpdatePathPosition finds the
 * current segment on X, caches it in XYIndex, and evaluates both axes on that segment.
 * SegmentLength estimates a segment's arc length by sampling, and the draw methods render the
 * curve and its control points.
 */
using Microsoft.Xna.Framework;
using System;
using FENRELIX.Code.DataStructures;
using Microsoft.Xna.Framework.Graphics;

namespace FENRELIX.Code.Helpers
{
    public class XYPath
    {
        AxisPath X;
        AxisPath Y;

        /// <summary>
        /// Segment index found by the last UpdatePathPosition call, passed back to FindIndex as its
        /// starting point and reset to 0 whenever the path is built or cleared.
        /// </summary>
        public int XYIndex;

        public XYPath()
        {
            X = new AxisPath();
            Y = new AxisPath();
            XYIndex = 0;
        }

        public int NumPoints()
        {
            return X.NumPoints();
        }

        public void AddPoint(Vector2 point, float time, PathPoint.Interpolation i = PathPoint.Interpolation.Catmull)
        {
            X.AddPoint(new PathPoint(point.X, time, i));
            Y.AddPoint(new PathPoint(point.Y, time, i));
        }

        public Vector2 GetControlPoint(int index)
        {
            float x = X.GetControlPoint(index).Val;
            float y = Y.GetControlPoint(index).Val;

            return new Vector2(x, y);
        }

        public void SetPointTime(int index, float time)
        {
            X.SetPointTime(index, time);
            Y.SetPointTime(index, time);
        }

        public Vector2 UpdatePathPosition(float time)
        {
            // Only the X axis is searched, and Y reuses the index because both axes hold points at
            // identical times.
            XYIndex = X.FindIndex(time, XYIndex);

            // Catmull interpolation is used here whatever interpolation was passed to AddPoint.
            float x = X.FindPathPosition(XYIndex, time, PathPoint.Interpolation.Catmull);
            float y = Y.FindPathPosition(XYIndex, time, PathPoint.Interpolation.Catmull);

            return new Vector2(x, y);
        }

        public void ClearPoints()
        {
            X.ClearPoints();
            Y.ClearPoints();
            XYIndex = 0;
        }

        /// <summary>
        /// Return length of specific segment
        /// </summary>
        /// <param name="index">Index of control point</param>
        /// <returns>segment length</returns>
        public float SegmentLength(int index)
        {
            int SAMPLES = 10;
            // The last point starts no segment, so that index and any higher one give 0.
            if ((index + 1) >= X.NumPoints())
                return 0.0f;

            float t1 = X.GetControlPoint(index).Time;
            float t2 = X.GetControlPoint(index+1).Time;
            float duration = t2 - t1;
            // For example, times 1.0 and 3.0 give a duration of 2.0 and a dt of 0.2, so the curve
            // is sampled at 1.2, 1.4 … 3.0. The ten straight chords from the start point are then
            // summed.
            float dt = duration / SAMPLES;
            float length = 0.0f;
            Vector2 ptFrom = GetControlPoint(index);

            for(int s = 1; s <= SAMPLES; s++)
            {
                float t = t1 + s * dt;
                float x = X.FindPathPosition(index, t, PathPoint.Interpolation.Catmull);
                float y = Y.FindPathPosition(index, t, PathPoint.Interpolation.Catmull);
                Vector2 ptTo = new Vector2(x, y);

                length += Functions.distance(ptFrom, ptTo);

                ptFrom = ptTo;
            }

            return length;
        }

        public void DrawPath(SpriteBatch spriteBatch, Color color, bool screen = true)
        {
            AxisPath.DrawXYPath(X, Y, spriteBatch, color, false, 0, 1, Vector2.Zero, screen);
        }

        public void DrawControlPoints(SpriteBatch spriteBatch, Color color, bool screen = true)
        {
            float SIZE = 15;

            for(int i = 0; i < NumPoints(); i++)
            {
                Vector2 p = GetControlPoint(i);
                p = Functions.worldToScreenLocation(p);

                // Centres a 15-unit square on the point's screen location.
                RectangleF r = new RectangleF(p.X - SIZE * 0.5f, p.Y - SIZE * 0.5f, SIZE, SIZE);

                DrawManager.DrawRectangle(spriteBatch, r, Functions.getColor(color, .5f));
            }
        }
    }
}
