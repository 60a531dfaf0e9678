/*
 * 3D float vector with value semantics: it is built from three floats or from a Vector2 plus Z,
 * the XY property reads and writes the first two components as a Vector2, and the operators return
 * new vectors. Equality is exact per component, hashing chains all three fields, and ToString
 * formats each number with the current culture.
 */
using System;
using System.Globalization;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// Three floats, X, Y and Z: a position or offset in 3D, or an RGB colour in 0..1.
    /// </summary>
    [Serializable]
    public struct Vector3 : IEquatable<Vector3>
    {
        public float X;
        public float Y;
        public float Z;

        private static readonly Vector3 zero = new Vector3(0f, 0f, 0f);
        private static readonly Vector3 one = new Vector3(1f, 1f, 1f);

        public static Vector3 Zero { get { return zero; } }
        public static Vector3 One { get { return one; } }

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// Carries a 2D value into 3D: (1, 2) with z = 3 gives (1, 2, 3).
        /// </summary>
        public Vector3(Vector2 value, float z)
        {
            X = value.X;
            Y = value.Y;
            Z = z;
        }

        /// <summary>
        /// X and Y as a Vector2; setting it changes X and Y and keeps Z.
        /// </summary>
        public Vector2 XY
        {
            get { return new Vector2(X, Y); }
            // As Vector3 is a struct, assigning XY compiles only on a variable, field or array
            // element, not on a Vector3 returned by a property or method, whose copy would be
            // lost.
            set
            {
                X = value.X;
                Y = value.Y;
            }
        }

        public float LengthSquared()
        {
            // No square root: (1, 2, 2) gives 9, whose root 3 is the length, so distances can be
            // compared against squared thresholds instead.
            return X * X + Y * Y + Z * Z;
        }

        /// <summary>
        /// Linear blend per component; amount is not clamped.
        /// </summary>
        public static Vector3 Lerp(Vector3 value1, Vector3 value2, float amount)
        {
            return new Vector3(
                MathHelper.Lerp(value1.X, value2.X, amount),
                MathHelper.Lerp(value1.Y, value2.Y, amount),
                MathHelper.Lerp(value1.Z, value2.Z, amount));
        }

        public static Vector3 operator -(Vector3 value)
        {
            return new Vector3(-value.X, -value.Y, -value.Z);
        }

        public static Vector3 operator +(Vector3 value1, Vector3 value2)
        {
            return new Vector3(value1.X + value2.X, value1.Y + value2.Y, value1.Z + value2.Z);
        }

        public static Vector3 operator -(Vector3 value1, Vector3 value2)
        {
            return new Vector3(value1.X - value2.X, value1.Y - value2.Y, value1.Z - value2.Z);
        }

        public static Vector3 operator *(Vector3 value, float scaleFactor)
        {
            return new Vector3(value.X * scaleFactor, value.Y * scaleFactor, value.Z * scaleFactor);
        }

        public static Vector3 operator /(Vector3 value, float divider)
        {
            // A divider of 0 gives infinities for nonzero components and NaN for zero ones, with
            // no exception.
            return new Vector3(value.X / divider, value.Y / divider, value.Z / divider);
        }

        public static bool operator ==(Vector3 value1, Vector3 value2)
        {
            return value1.X == value2.X && value1.Y == value2.Y && value1.Z == value2.Z;
        }

        public static bool operator !=(Vector3 value1, Vector3 value2)
        {
            return !(value1 == value2);
        }

        public bool Equals(Vector3 other)
        {
            return X == other.X && Y == other.Y && Z == other.Z;
        }

        public override bool Equals(object obj)
        {
            return (obj is Vector3) && Equals((Vector3)obj);
        }

        public override int GetHashCode()
        {
            // Each step multiplies the running hash by 397 before XORing in the next field, so the
            // order of X, Y and Z affects the result.
            int hash = X.GetHashCode();
            hash = (hash * 397) ^ Y.GetHashCode();
            hash = (hash * 397) ^ Z.GetHashCode();
            return hash;
        }

        /// <summary>
        /// "{X:1 Y:2 Z:3}", numbers in the current culture.
        /// </summary>
        public override string ToString()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            // Formatted per component with the current culture, so the decimal separators follow
            // the user's locale.
            return string.Format(culture, "{{X:{0} Y:{1} Z:{2}}}", X.ToString(culture), Y.ToString(culture), Z.ToString(culture));
        }
    }
}
