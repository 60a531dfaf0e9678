using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FENRELIX.Code.Things;

namespace FENRELIX
{
    /// <summary>
    /// Shared math, geometry, colour and screen/world helpers. Angles are radians measured from +X
    /// towards +Y, and Y grows downwards as on screen, so angle pi/2 points down. World and screen
    /// conversions read the camera: Camera.getLocation() is the world point at the middle of the
    /// screen, Camera.Zoom the screen pixels per world unit, and Camera.WIDTH by Camera.HEIGHT the
    /// screen size. Isometric coordinates (ix, iy) lie on the 2:1 diamond grid the editor draws:
    /// ortho = (ix + iy, (iy - ix) / 2), so one isometric unit is one grid step of the same size.
    /// </summary>
    public static class Functions
    {
        public enum ColorChannel
        {
            R,
            G,
            B,
            A,
        }

        #region Numbers

        public static float sqr(float value)
        {
            return value * value;
        }

        /// <summary>
        /// Squares each component but keeps its sign, so small stick movements stay fine and large
        /// ones speed up.
        /// </summary>
        public static Vector2 SqrPreserveSigns(Vector2 value)
        {
            return new Vector2(value.X * Math.Abs(value.X), value.Y * Math.Abs(value.Y));
        }

        public static float clamp(float value, float min, float max)
        {
            return value < min ? min : (value > max ? max : value);
        }

        public static int clamp(int value, int min, int max)
        {
            return value < min ? min : (value > max ? max : value);
        }

        /// <summary>
        /// Wraps into min..max with both ends included: one past max gives min, one below min
        /// gives max, and -2 for a range 0..4 gives 3.
        /// </summary>
        public static int wrap(int value, int min, int max)
        {
            int range = max - min + 1;
            if (range <= 0)
            {
                return min;
            }
            int offset = (value - min) % range;
            return min + (offset < 0 ? offset + range : offset);
        }

        /// <summary>
        /// Wraps into min up to, but not including, max; 1.25 in 0..1 gives 0.25.
        /// </summary>
        public static float wrap(float value, float min, float max)
        {
            float range = max - min;
            if (range <= 0f)
            {
                return min;
            }
            float offset = (value - min) % range;
            return min + (offset < 0f ? offset + range : offset);
        }

        /// <summary>
        /// Moves current towards target by at most maxStep, never past it.
        /// </summary>
        public static float stepToward(float current, float target, float maxStep)
        {
            if (current < target)
            {
                return Math.Min(current + maxStep, target);
            }
            return Math.Max(current - maxStep, target);
        }

        /// <summary>
        /// Moves current towards target by at most maxStep along the line between them.
        /// </summary>
        public static Vector2 stepToward(Vector2 current, Vector2 target, float maxStep)
        {
            Vector2 offset = target - current;
            float length = offset.Length();
            if (length <= maxStep || length == 0f)
            {
                return target;
            }
            return current + offset * (maxStep / length);
        }

        /// <summary>
        /// The value to use for a ranged setting: halfway between low and high when a range is
        /// given, else the plain value.
        /// </summary>
        public static float GetAverageValue(this float value, float low, float high)
        {
            if (low == 0f && high == 0f)
            {
                return value;
            }
            return (low + high) * 0.5f;
        }

        /// <summary>
        /// The value to use for a ranged setting: a deterministic random pick between low and high
        /// when a range is given, else the plain value.
        /// </summary>
        public static float GetValue(float value, float low, float high)
        {
            if (low == 0f && high == 0f)
            {
                return value;
            }
            return Deterministic.RandomFloat(Math.Min(low, high), Math.Max(low, high));
        }

        /// <summary>
        /// Sets items[start] up to, but not including, items[end] to value.
        /// </summary>
        public static void Fill<T>(T[] items, ref T value, int start, int end)
        {
            for (int i = start; i < end; i++)
            {
                items[i] = value;
            }
        }

        /// <summary>
        /// Fisher-Yates shuffle with the deterministic generator, so replays shuffle alike.
        /// </summary>
        public static void Shuffle<T>(List<T> items)
        {
            for (int i = items.Count - 1; i > 0; i--)
            {
                // RandomInt(count) gives 0..i; RandomInt(0, i) would bind to (count, request).
                int j = Deterministic.RandomInt(i + 1);
                T swap = items[i];
                items[i] = items[j];
                items[j] = swap;
            }
        }

        /// <summary>
        /// Removes item by moving the last element into its place: no shifting, but the order
        /// changes. Returns false when the item is not in the list.
        /// </summary>
        public static bool FastRemove<T>(this List<T> items, T item)
        {
            int index = items.IndexOf(item);
            if (index < 0)
            {
                return false;
            }
            int last = items.Count - 1;
            items[index] = items[last];
            items.RemoveAt(last);
            return true;
        }

        public static void AddList<T>(this List<T> items, IEnumerable<T> others)
        {
            if (others != null)
            {
                items.AddRange(others);
            }
        }

        /// <summary>
        /// Least-squares line y = a + b * x through points[start] up to, but not including,
        /// points[end]; rSquared is the fit quality from 0 to 1.
        /// </summary>
        public static void LinearRegression(Vector2[] points, int start, int end, out double rSquared, out double a, out double b)
        {
            double sumX = 0, sumY = 0, sumXX = 0, sumYY = 0, sumXY = 0;
            int n = end - start;
            for (int i = start; i < end; i++)
            {
                double x = points[i].X;
                double y = points[i].Y;
                sumX += x;
                sumY += y;
                sumXX += x * x;
                sumYY += y * y;
                sumXY += x * y;
            }
            double sxx = n * sumXX - sumX * sumX;
            double syy = n * sumYY - sumY * sumY;
            double sxy = n * sumXY - sumX * sumY;
            b = sxx != 0 ? sxy / sxx : 0;
            a = n > 0 ? (sumY - b * sumX) / n : 0;
            rSquared = sxx != 0 && syy != 0 ? (sxy * sxy) / (sxx * syy) : 1;
        }

        #endregion

        #region Angles

        /// <summary>
        /// The angle from the +X axis to the point (x, y), as Math.Atan2 takes it, in 0..2 pi.
        /// </summary>
        public static float GetAngle(float y, float x)
        {
            return ClampAngle((float)Math.Atan2(y, x));
        }

        public static float GetAngle(Vector2 from, Vector2 to)
        {
            return GetAngle(to.Y - from.Y, to.X - from.X);
        }

        public static float getAngle(Vector2 from, Vector2 to)
        {
            return GetAngle(from, to);
        }

        public static float GetAngle(Thing from, Thing to)
        {
            return GetAngle(from.getLocation(), to.getLocation());
        }

        /// <summary>
        /// The same angle in 0 up to 2 pi.
        /// </summary>
        public static float ClampAngle(float angle)
        {
            angle %= Constants.TWO_PI_F;
            if (angle < 0f)
            {
                angle += Constants.TWO_PI_F;
            }
            return angle >= Constants.TWO_PI_F ? 0f : angle;
        }

        /// <summary>
        /// The same angle in 0 up to 360 degrees.
        /// </summary>
        public static float clampAngleDegrees(float degrees)
        {
            degrees %= 360f;
            if (degrees < 0f)
            {
                degrees += 360f;
            }
            return degrees >= 360f ? 0f : degrees;
        }

        /// <summary>
        /// The unsigned difference between two angles, 0 to pi.
        /// </summary>
        public static float arcDistance(float a, float b)
        {
            float diff = ClampAngle(b - a);
            return diff > Constants.PI_F ? Constants.TWO_PI_F - diff : diff;
        }

        /// <summary>
        /// The signed turn from one angle to another, -pi to pi; positive turns towards +Y.
        /// </summary>
        public static float arcDistanceInDirection(float from, float to)
        {
            float diff = ClampAngle(to - from);
            return diff > Constants.PI_F ? diff - Constants.TWO_PI_F : diff;
        }

        #endregion

        #region Vectors and points

        public static Vector2 CalcUnitVector(float angle)
        {
            return new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
        }

        /// <summary>
        /// The point distance away from location in the direction of angle.
        /// </summary>
        public static Vector2 shift(this Vector2 location, float angle, float distance)
        {
            return location + CalcUnitVector(angle) * distance;
        }

        public static Vector2 rotate(Vector2 vector, float angle)
        {
            float cos = (float)Math.Cos(angle);
            float sin = (float)Math.Sin(angle);
            return new Vector2(vector.X * cos - vector.Y * sin, vector.X * sin + vector.Y * cos);
        }

        /// <summary>
        /// Turns a stick or key direction (Y up) into a world direction (Y down); with
        /// ConfigOptions.IsometricMovement on, up and right then follow the two isometric grid
        /// axes. The length is kept.
        /// </summary>
        public static Vector2 rotateInput(Vector2 input)
        {
            input.Y = -input.Y;
            if (!ConfigOptions.IsometricMovement || input == Vector2.Zero)
            {
                return input;
            }
            var iso = new Vector2(2f * (input.X - input.Y), input.X + input.Y);
            return iso * (input.Length() / iso.Length());
        }

        public static float distance(Vector2 a, Vector2 b)
        {
            return Vector2.Distance(a, b);
        }

        public static float distance(Thing a, Thing b)
        {
            return Vector2.Distance(a.getLocation(), b.getLocation());
        }

        public static float distanceSqrd(Vector2 a, Vector2 b)
        {
            return Vector2.DistanceSquared(a, b);
        }

        public static float distanceSqrd(Thing a, Thing b)
        {
            return Vector2.DistanceSquared(a.getLocation(), b.getLocation());
        }

        public static bool withinDistance(Vector2 a, Vector2 b, float distance)
        {
            return Vector2.DistanceSquared(a, b) <= distance * distance;
        }

        public static bool PointInCircle(Vector2 point, float radius, Vector2 center)
        {
            return withinDistance(point, center, radius);
        }

        /// <summary>
        /// True when point is inside the axis-aligned ellipse with the given half width and half
        /// height around center.
        /// </summary>
        public static bool pointInEllipse(Vector2 point, Vector2 center, float radiusX, float radiusY)
        {
            if (radiusX <= 0f || radiusY <= 0f)
            {
                return false;
            }
            float dx = (point.X - center.X) / radiusX;
            float dy = (point.Y - center.Y) / radiusY;
            return dx * dx + dy * dy <= 1f;
        }

        /// <summary>
        /// True when the two directions point the same or opposite ways, within tolerance.
        /// </summary>
        public static bool Parallel(Vector2 a, Vector2 b, float tolerance)
        {
            float lengths = a.Length() * b.Length();
            if (lengths == 0f)
            {
                return true;
            }
            return Math.Abs(a.X * b.Y - a.Y * b.X) / lengths <= tolerance;
        }

        /// <summary>
        /// The point of the infinite line through lineStart and lineEnd nearest to point.
        /// </summary>
        public static Vector2 PointLineIntersection(Vector2 point, Vector2 lineStart, Vector2 lineEnd)
        {
            Vector2 line = lineEnd - lineStart;
            float lengthSqrd = line.LengthSquared();
            if (lengthSqrd == 0f)
            {
                return lineStart;
            }
            float t = Vector2.Dot(point - lineStart, line) / lengthSqrd;
            return lineStart + line * t;
        }

        /// <summary>
        /// Distance from point to the segment from a to b; closest is the nearest point on it.
        /// </summary>
        public static float PtEdgeDistance(Vector2 point, Vector2 a, Vector2 b, out Vector2 closest)
        {
            Vector2 edge = b - a;
            float lengthSqrd = edge.LengthSquared();
            float t = lengthSqrd == 0f ? 0f : clamp(Vector2.Dot(point - a, edge) / lengthSqrd, 0f, 1f);
            closest = a + edge * t;
            return Vector2.Distance(point, closest);
        }

        public static float PtDistToLineSeg(Vector2 point, Vector2 a, Vector2 b)
        {
            Vector2 closest;
            return PtEdgeDistance(point, a, b, out closest);
        }

        /// <summary>
        /// Where the infinite lines through a1, a2 and through b1, b2 cross; NaN components when
        /// they are parallel.
        /// </summary>
        public static Vector2 LineLineIntersection(Vector2 a1, Vector2 a2, Vector2 b1, Vector2 b2)
        {
            Vector2 da = a2 - a1;
            Vector2 db = b2 - b1;
            float denominator = da.X * db.Y - da.Y * db.X;
            if (denominator == 0f)
            {
                return new Vector2(float.NaN, float.NaN);
            }
            float t = ((b1.X - a1.X) * db.Y - (b1.Y - a1.Y) * db.X) / denominator;
            return a1 + da * t;
        }

        /// <summary>
        /// Where a projectile fired from shooterLocation at projectileSpeed meets a target moving
        /// at targetVelocity; NaN components when it can never catch it.
        /// </summary>
        public static Vector2 Intercept(Vector2 shooterLocation, float projectileSpeed, Vector2 targetLocation, Vector2 targetVelocity)
        {
            Vector2 offset = targetLocation - shooterLocation;
            float a = targetVelocity.LengthSquared() - projectileSpeed * projectileSpeed;
            float b = 2f * Vector2.Dot(offset, targetVelocity);
            float c = offset.LengthSquared();
            float time;
            if (Math.Abs(a) < Constants.EPSILON)
            {
                time = b == 0f ? float.NaN : -c / b;
            }
            else
            {
                float discriminant = b * b - 4f * a * c;
                if (discriminant < 0f)
                {
                    return new Vector2(float.NaN, float.NaN);
                }
                float root = (float)Math.Sqrt(discriminant);
                float t1 = (-b - root) / (2f * a);
                float t2 = (-b + root) / (2f * a);
                time = t1 > 0f && (t1 < t2 || t2 <= 0f) ? t1 : t2;
            }
            if (float.IsNaN(time) || time <= 0f)
            {
                return new Vector2(float.NaN, float.NaN);
            }
            return targetLocation + targetVelocity * time;
        }

        public static Vector2 getVector2(Point point)
        {
            return new Vector2(point.X, point.Y);
        }

        /// <summary>
        /// Truncates towards zero, as a cast does.
        /// </summary>
        public static Point getPoint(this Vector2 vector)
        {
            return new Point((int)vector.X, (int)vector.Y);
        }

        #endregion

        #region Rectangles

        /// <summary>
        /// The rectangle of the given size centred on center.
        /// </summary>
        public static Rectangle getRectangle(Vector2 center, Point size)
        {
            return new Rectangle((int)Math.Round(center.X - size.X * 0.5f), (int)Math.Round(center.Y - size.Y * 0.5f), size.X, size.Y);
        }

        /// <summary>
        /// The rectangle the texture covers when drawn centred on center.
        /// </summary>
        public static Rectangle getRectangle(Vector2 center, TextureHandle texture)
        {
            return getRectangle(center, new Point(texture.Width, texture.Height));
        }

        public static Vector2 getCenter(TextureHandle texture)
        {
            return new Vector2(texture.Width * 0.5f, texture.Height * 0.5f);
        }

        public static Point getOrigin(Rectangle rectangle)
        {
            return new Point(rectangle.X, rectangle.Y);
        }

        /// <summary>
        /// The same rectangle moved so that its centre is at center.
        /// </summary>
        public static Rectangle center(Rectangle rectangle, Vector2 center)
        {
            rectangle.X = (int)Math.Round(center.X - rectangle.Width * 0.5f);
            rectangle.Y = (int)Math.Round(center.Y - rectangle.Height * 0.5f);
            return rectangle;
        }

        /// <summary>
        /// The smallest rectangle holding both points.
        /// </summary>
        public static Rectangle getBoundBox(this Vector2 a, Vector2 b)
        {
            int left = (int)Math.Floor(Math.Min(a.X, b.X));
            int top = (int)Math.Floor(Math.Min(a.Y, b.Y));
            int right = (int)Math.Ceiling(Math.Max(a.X, b.X));
            int bottom = (int)Math.Ceiling(Math.Max(a.Y, b.Y));
            return new Rectangle(left, top, right - left, bottom - top);
        }

        /// <summary>
        /// The square holding the circle of the given radius around center.
        /// </summary>
        public static Rectangle getBoundBox(Vector2 center, float radius)
        {
            return getBoundBox(center - new Vector2(radius), center + new Vector2(radius));
        }

        public static Rectangle GetBoundingRectangle(Vector2 center, float halfWidth, float halfHeight)
        {
            return getBoundBox(center - new Vector2(halfWidth, halfHeight), center + new Vector2(halfWidth, halfHeight));
        }

        public static Rectangle CalcBoundingBox(IList<Vector2> points)
        {
            if (points == null || points.Count == 0)
            {
                return Rectangle.Empty;
            }
            Vector2 min = points[0];
            Vector2 max = points[0];
            for (int i = 1; i < points.Count; i++)
            {
                min = new Vector2(Math.Min(min.X, points[i].X), Math.Min(min.Y, points[i].Y));
                max = new Vector2(Math.Max(max.X, points[i].X), Math.Max(max.Y, points[i].Y));
            }
            return getBoundBox(min, max);
        }

        /// <summary>
        /// The bounds of rectangle after a squash-and-stretch: scaled by scale along angle and by
        /// 1 / scale across it, about the point offsetY below the rectangle's centre.
        /// </summary>
        public static Rectangle SquashAndStretchRectangle(float scale, float angle, float offsetY, ref Rectangle rectangle)
        {
            if (scale <= 0f)
            {
                return rectangle;
            }
            Vector2 pivot = getVector2(rectangle.Center) + new Vector2(0f, offsetY);
            Vector2 along = CalcUnitVector(angle);
            Vector2 across = new Vector2(-along.Y, along.X);
            Vector2 min = new Vector2(float.MaxValue);
            Vector2 max = new Vector2(float.MinValue);
            for (int i = 0; i < 4; i++)
            {
                Vector2 corner = new Vector2(i % 2 == 0 ? rectangle.Left : rectangle.Right, i < 2 ? rectangle.Top : rectangle.Bottom) - pivot;
                Vector2 moved = pivot + along * (Vector2.Dot(corner, along) * scale) + across * (Vector2.Dot(corner, across) / scale);
                min = new Vector2(Math.Min(min.X, moved.X), Math.Min(min.Y, moved.Y));
                max = new Vector2(Math.Max(max.X, moved.X), Math.Max(max.Y, moved.Y));
            }
            return getBoundBox(min, max);
        }

        /// <summary>
        /// True when the segment from start to end touches the rectangle.
        /// </summary>
        public static bool isIntersecting(Vector2 start, Vector2 end, Rectangle area)
        {
            // Liang-Barsky clipping of the segment against the rectangle.
            float t0 = 0f, t1 = 1f;
            Vector2 d = end - start;
            float[] p = { -d.X, d.X, -d.Y, d.Y };
            float[] q = { start.X - area.Left, area.Right - start.X, start.Y - area.Top, area.Bottom - start.Y };
            for (int i = 0; i < 4; i++)
            {
                if (p[i] == 0f)
                {
                    if (q[i] < 0f)
                    {
                        return false;
                    }
                    continue;
                }
                float t = q[i] / p[i];
                if (p[i] < 0f)
                {
                    t0 = Math.Max(t0, t);
                }
                else
                {
                    t1 = Math.Min(t1, t);
                }
                if (t0 > t1)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Moves the rectangle onto the grid of its own size (so equal tiles line up edge to edge)
        /// and returns its centre.
        /// </summary>
        public static Vector2 snapToOrthogonalGridCenter(Rectangle rectangle)
        {
            int width = Math.Max(1, rectangle.Width);
            int height = Math.Max(1, rectangle.Height);
            float left = (float)Math.Round(rectangle.X / (double)width) * width;
            float top = (float)Math.Round(rectangle.Y / (double)height) * height;
            return new Vector2(left + rectangle.Width * 0.5f, top + rectangle.Height * 0.5f);
        }

        #endregion

        #region Isometric

        /// <summary>
        /// Height z as an upward shift in screen/world Y: the camera looks down at
        /// Constants.IsometricCameraAngle, so heights are foreshortened by its cosine.
        /// </summary>
        public static float calcZShift(float z)
        {
            return z * Constants.COS_DEGREE_30;
        }

        public static float CalcZShift(float z)
        {
            return calcZShift(z);
        }

        public static Vector2 ToIsometricCoordinates(ref Vector2 ortho)
        {
            return new Vector2(ortho.X * 0.5f - ortho.Y, ortho.X * 0.5f + ortho.Y);
        }

        public static Vector2 ToOrthoCoordinates(float isoX, float isoY)
        {
            return new Vector2(isoX + isoY, (isoY - isoX) * 0.5f);
        }

        /// <summary>
        /// The isometric offset that raises a point by height z on screen.
        /// </summary>
        public static Vector2 ToIsometricZShift(float z)
        {
            float shift = calcZShift(z);
            return new Vector2(shift, -shift);
        }

        /// <summary>
        /// The centre of the isometric grid cell (gridSize across) holding location.
        /// </summary>
        public static Vector2 snapToIsometricGridCenter(Vector2 location, int gridSize)
        {
            Vector2 iso = ToIsometricCoordinates(ref location);
            float x = ((float)Math.Floor(iso.X / gridSize) + 0.5f) * gridSize;
            float y = ((float)Math.Floor(iso.Y / gridSize) + 0.5f) * gridSize;
            return ToOrthoCoordinates(x, y);
        }

        /// <summary>
        /// Moves location onto the nearest of the two isometric diagonals through from.
        /// </summary>
        public static Vector2 SnapToIsometricAxis(Vector2 from, Vector2 location)
        {
            Vector2 offset = location - from;
            Vector2 axis = CalcUnitVector(Constants.ISOMETRIC_ANGLE);
            Vector2 otherAxis = CalcUnitVector(-Constants.ISOMETRIC_ANGLE);
            float along = Vector2.Dot(offset, axis);
            float alongOther = Vector2.Dot(offset, otherAxis);
            return Math.Abs(along) >= Math.Abs(alongOther) ? from + axis * along : from + otherAxis * alongOther;
        }

        #endregion

        #region Screen and world

        private static Vector2 ScreenCenter
        {
            get { return new Vector2(Camera.WIDTH * 0.5f, Camera.HEIGHT * 0.5f); }
        }

        public static Vector2 worldToScreenLocation(Vector2 world)
        {
            return WorldToScreenParallax(world, 1f);
        }

        public static Vector2 screenToWorldLocation(Vector2 screen)
        {
            return ScreenToWorldParallax(screen, 1f);
        }

        /// <summary>
        /// Screen location of a world point on a layer with the given parallax: the layer's
        /// offset from the camera is scaled by parallax, so layers above 1 slide past faster.
        /// </summary>
        public static Vector2 WorldToScreenParallax(Vector2 world, float parallax)
        {
            return (world - Camera.getLocation()) * (parallax * Camera.Zoom) + ScreenCenter;
        }

        public static Vector2 ScreenToWorldParallax(Vector2 screen, float parallax)
        {
            return (screen - ScreenCenter) / (parallax * Camera.Zoom) + Camera.getLocation();
        }

        /// <summary>
        /// Where a world point appears in world space on a layer with the given parallax; 1 /
        /// parallax turns an apparent location back into the layer's own.
        /// </summary>
        public static Vector2 ParallaxWorldlocation(Vector2 world, float parallax)
        {
            Vector2 camera = Camera.getLocation();
            return camera + (world - camera) * parallax;
        }

        public static RectangleF worldToScreenArea(this RectangleF world)
        {
            Vector2 topLeft = worldToScreenLocation(new Vector2(world.X, world.Y));
            return new RectangleF(topLeft.X, topLeft.Y, world.Width * Camera.Zoom, world.Height * Camera.Zoom);
        }

        public static Rectangle worldToScreenArea(this Rectangle world)
        {
            return worldToScreenAreaF(world).ToRectangle();
        }

        public static RectangleF worldToScreenAreaF(Rectangle world)
        {
            return worldToScreenArea(world.ToRectangleF());
        }

        #endregion

        #region Colours

        private static byte ToByte(float value)
        {
            return (byte)Math.Round(clamp(value, 0f, 1f) * 255f);
        }

        /// <summary>
        /// The colour with its alpha set to opacity (0 to 1); the colour channels stay.
        /// </summary>
        public static Color setOpacity(this Color color, float opacity)
        {
            color.A = ToByte(opacity);
            return color;
        }

        /// <summary>
        /// The colour at the given opacity (0 to 1); the same as setOpacity.
        /// </summary>
        public static Color getColor(this Color color, float opacity)
        {
            return setOpacity(color, opacity);
        }

        public static Color setRed(this Color color, float value)
        {
            color.R = ToByte(value);
            return color;
        }

        public static Color setGreen(this Color color, float value)
        {
            color.G = ToByte(value);
            return color;
        }

        public static Color setBlue(this Color color, float value)
        {
            color.B = ToByte(value);
            return color;
        }

        public static float getChannelValue(Color color, ColorChannel channel)
        {
            switch (channel)
            {
                case ColorChannel.R: return color.R / 255f;
                case ColorChannel.G: return color.G / 255f;
                case ColorChannel.B: return color.B / 255f;
                default: return color.A / 255f;
            }
        }

        public static Color setChannel(Color color, float value, ColorChannel channel)
        {
            switch (channel)
            {
                case ColorChannel.R: return setRed(color, value);
                case ColorChannel.G: return setGreen(color, value);
                case ColorChannel.B: return setBlue(color, value);
                default: return setOpacity(color, value);
            }
        }

        /// <summary>
        /// Channel by channel product, as a tint applied over a tint: white leaves the other
        /// colour unchanged.
        /// </summary>
        public static Color MultiplyColors(Color a, Color b)
        {
            return new Color(a.R * b.R / 255, a.G * b.G / 255, a.B * b.B / 255, a.A * b.A / 255);
        }

        public static Color multiplyColors(Color a, Color b)
        {
            return MultiplyColors(a, b);
        }

        /// <summary>
        /// Moves each colour channel away from the colour's grey by amount (0 to 1); alpha stays.
        /// </summary>
        public static Color saturateColor(Color color, float amount)
        {
            return ChangeSaturation(color, amount);
        }

        /// <summary>
        /// Moves each colour channel towards the colour's grey by amount (0 to 1); alpha stays.
        /// </summary>
        public static Color desaturateColor(Color color, float amount)
        {
            return ChangeSaturation(color, -amount);
        }

        private static Color ChangeSaturation(Color color, float amount)
        {
            float grey = (color.R + color.G + color.B) / (3f * 255f);
            float r = color.R / 255f, g = color.G / 255f, b = color.B / 255f;
            float spread = Math.Max(Math.Abs(r - grey), Math.Max(Math.Abs(g - grey), Math.Abs(b - grey)));
            if (spread == 0f)
            {
                return color;
            }
            float factor = Math.Max(0f, (spread + amount) / spread);
            color.R = ToByte(grey + (r - grey) * factor);
            color.G = ToByte(grey + (g - grey) * factor);
            color.B = ToByte(grey + (b - grey) * factor);
            return color;
        }

        /// <summary>
        /// Moves each channel of current towards target by at most step (0 to 1).
        /// </summary>
        public static Color StepTowardColor(Color current, Color target, float step)
        {
            return new Color(
                stepToward(current.R / 255f, target.R / 255f, step),
                stepToward(current.G / 255f, target.G / 255f, step),
                stepToward(current.B / 255f, target.B / 255f, step),
                stepToward(current.A / 255f, target.A / 255f, step));
        }

        /// <summary>
        /// Splits a light colour times intensity into a colour whose brightest channel is 1 and
        /// the intensity that scales it back; black gives black at intensity 1.
        /// </summary>
        public static void RecalcLightColor(Vector3 lightColor, float lightIntensity, ref Vector3 color, ref float intensity)
        {
            Vector3 total = lightColor * lightIntensity;
            float brightest = Math.Max(total.X, Math.Max(total.Y, total.Z));
            if (brightest <= 0f)
            {
                color = Vector3.Zero;
                intensity = 1f;
                return;
            }
            color = total / brightest;
            intensity = brightest;
        }

        public static System.Drawing.Color SystemColorFromVec(Vector3 color)
        {
            return System.Drawing.Color.FromArgb(255, ToByte(color.X), ToByte(color.Y), ToByte(color.Z));
        }

        #endregion
    }
}
