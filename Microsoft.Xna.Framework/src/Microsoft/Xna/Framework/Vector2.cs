/*
 * 2D float vector used as a value: operators and static helpers return new vectors, while the
 * instance Normalize rewrites the vector it is called on and the static Normalize runs it on a
 * copy. Lerp and SmoothStep hand each component to MathHelper, ToPointRounded bridges to the
 * integer Point, and equality compares components exactly.
 */
using System;
using System.Globalization;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// Two floats, X and Y: a position, offset or direction in 2D.
    /// </summary>
    [Serializable]
    public struct Vector2 : IEquatable<Vector2>
    {
        public float X;
        public float Y;

        /// <summary>
        /// Properties return copies of these readonly structs, so no caller can change what Zero,
        /// One, UnitX or UnitY give.
        /// </summary>
        private static readonly Vector2 zero = new Vector2(0f, 0f);
        private static readonly Vector2 one = new Vector2(1f, 1f);
        private static readonly Vector2 unitX = new Vector2(1f, 0f);
        private static readonly Vector2 unitY = new Vector2(0f, 1f);

        public static Vector2 Zero { get { return zero; } }
        public static Vector2 One { get { return one; } }
        public static Vector2 UnitX { get { return unitX; } }
        public static Vector2 UnitY { get { return unitY; } }

        public Vector2(float x, float y)
        {
            X = x;
            Y = y;
        }

        /// <summary>
        /// Both components set to value.
        /// </summary>
        public Vector2(float value)
        {
            X = value;
            Y = value;
        }

        public float Length()
        {
            // Squares in float before widening for Math.Sqrt, so (3, 4) gives 5, but a component
            // of 2e19 squares past float's maximum of about 3.4e38 and the length comes out
            // infinite.
            return (float)Math.Sqrt(X * X + Y * Y);
        }

        public float LengthSquared()
        {
            return X * X + Y * Y;
        }

        /// <summary>
        /// Each component rounded to the nearest integer (halves to even, as Math.Round does).
        /// </summary>
        public Point ToPointRounded()
        {
            // Math.Round works on the float widened to double: (2.5, -3.5) becomes (2, -4).
            return new Point((int)Math.Round(X), (int)Math.Round(Y));
        }

        /// <summary>
        /// Scales this vector in place to length 1. A zero vector becomes NaN, NaN.
        /// </summary>
        public void Normalize()
        {
            // One reciprocal, then two multiplies: (3, 4) gives inv = 0.2 and becomes (0.6, 0.8).
            float inv = 1f / (float)Math.Sqrt(X * X + Y * Y);
            X *= inv;
            Y *= inv;
        }

        public static Vector2 Normalize(Vector2 value)
        {
            // value arrives as a copy, so this normalizes and returns the copy and leaves the
            // caller's vector untouched.
            value.Normalize();
            return value;
        }

        public static float Distance(Vector2 value1, Vector2 value2)
        {
            // Takes the square root of DistanceSquared: from (1, 1) to (4, 5), dx = -3 and dy = -4
            // give a squared distance of 25 and a distance of 5.
            return (float)Math.Sqrt(DistanceSquared(value1, value2));
        }

        public static float DistanceSquared(Vector2 value1, Vector2 value2)
        {
            float dx = value1.X - value2.X;
            float dy = value1.Y - value2.Y;
            // Comparing this against a squared radius avoids the square root that Distance takes.
            return dx * dx + dy * dy;
        }

        public static float Dot(Vector2 value1, Vector2 value2)
        {
            // Zero for perpendicular vectors: (1, 0) · (0, 1) = 0, while (2, 3) · (4, 5) = 8 + 15
            // = 23.
            return value1.X * value2.X + value1.Y * value2.Y;
        }

        /// <summary>
        /// Linear blend per component; amount is not clamped.
        /// </summary>
        public static Vector2 Lerp(Vector2 value1, Vector2 value2, float amount)
        {
            return new Vector2(
                MathHelper.Lerp(value1.X, value2.X, amount),
                MathHelper.Lerp(value1.Y, value2.Y, amount));
        }

        /// <summary>
        /// Eased blend per component, amount clamped to 0..1 (see MathHelper.SmoothStep).
        /// </summary>
        public static Vector2 SmoothStep(Vector2 value1, Vector2 value2, float amount)
        {
            return new Vector2(
                MathHelper.SmoothStep(value1.X, value2.X, amount),
                MathHelper.SmoothStep(value1.Y, value2.Y, amount));
        }

        public static Vector2 Add(Vector2 value1, Vector2 value2)
        {
            return new Vector2(value1.X + value2.X, value1.Y + value2.Y);
        }

        public static Vector2 Subtract(Vector2 value1, Vector2 value2)
        {
            return new Vector2(value1.X - value2.X, value1.Y - value2.Y);
        }

        public static Vector2 Multiply(Vector2 value, float scaleFactor)
        {
            return new Vector2(value.X * scaleFactor, value.Y * scaleFactor);
        }

        public static Vector2 operator -(Vector2 value)
        {
            return new Vector2(-value.X, -value.Y);
        }

        public static Vector2 operator +(Vector2 value1, Vector2 value2)
        {
            return new Vector2(value1.X + value2.X, value1.Y + value2.Y);
        }

        public static Vector2 operator -(Vector2 value1, Vector2 value2)
        {
            return new Vector2(value1.X - value2.X, value1.Y - value2.Y);
        }

        public static Vector2 operator *(Vector2 value1, Vector2 value2)
        {
            // Component by component, not a dot product: (2, 3) * (4, 5) is (8, 15).
            return new Vector2(value1.X * value2.X, value1.Y * value2.Y);
        }

        public static Vector2 operator *(Vector2 value, float scaleFactor)
        {
            return new Vector2(value.X * scaleFactor, value.Y * scaleFactor);
        }

        public static Vector2 operator *(float scaleFactor, Vector2 value)
        {
            return new Vector2(value.X * scaleFactor, value.Y * scaleFactor);
        }

        public static Vector2 operator /(Vector2 value1, Vector2 value2)
        {
            // Per component under IEEE rules: (1, 0) / (0, 0) gives (+Infinity, NaN) rather than
            // throwing.
            return new Vector2(value1.X / value2.X, value1.Y / value2.Y);
        }

        public static Vector2 operator /(Vector2 value, float divider)
        {
            return new Vector2(value.X / divider, value.Y / divider);
        }

        public static bool operator ==(Vector2 value1, Vector2 value2)
        {
            // Exact float comparison: two results that differ in the last bit are unequal, and a
            // NaN component makes a vector unequal even to itself.
            return value1.X == value2.X && value1.Y == value2.Y;
        }

        public static bool operator !=(Vector2 value1, Vector2 value2)
        {
            return !(value1 == value2);
        }

        public bool Equals(Vector2 other)
        {
            return X == other.X && Y == other.Y;
        }

        public override bool Equals(object obj)
        {
            return (obj is Vector2) && Equals((Vector2)obj);
        }

        public override int GetHashCode()
        {
            // Y's hash is scaled by 397 before the XOR, so swapping X and Y usually changes the
            // hash.
            return X.GetHashCode() ^ (Y.GetHashCode() * 397);
        }

        /// <summary>
        /// "{X:1 Y:2}", numbers in the current culture.
        /// </summary>
        public override string ToString()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            // Each float is formatted with the culture before insertion, so 1.5 prints as 1,5 in a
            // culture that uses a decimal comma: {X:1,5 Y:2}.
            return string.Format(culture, "{{X:{0} Y:{1}}}", X.ToString(culture), Y.ToString(culture));
        }
    }
}
