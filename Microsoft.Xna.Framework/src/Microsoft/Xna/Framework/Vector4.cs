/*
 * Four-component float vector offering only construction from floats or from a Vector3 plus W,
 * addition, division by a scalar, exact equality, hashing and culture-aware printing; each
 * operator returns a new vector.
 */
using System;
using System.Globalization;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// Four floats, X, Y, Z and W: a position with a fourth term, or an RGBA colour in 0..1.
    /// </summary>
    [Serializable]
    public struct Vector4 : IEquatable<Vector4>
    {
        public float X;
        public float Y;
        public float Z;
        public float W;

        public Vector4(float x, float y, float z, float w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }

        /// <summary>
        /// Extends a Vector3 by a fourth term: (1, 2, 3) with w = 1 gives (1, 2, 3, 1).
        /// </summary>
        public Vector4(Vector3 value, float w)
        {
            X = value.X;
            Y = value.Y;
            Z = value.Z;
            W = w;
        }

        public static Vector4 operator +(Vector4 value1, Vector4 value2)
        {
            return new Vector4(value1.X + value2.X, value1.Y + value2.Y, value1.Z + value2.Z, value1.W + value2.W);
        }

        public static Vector4 operator /(Vector4 value, float divider)
        {
            // Each component is divided separately: (2, 4, 6, 8) / 2 is (1, 2, 3, 4); a divider of
            // 0 gives infinities, or NaN for zero components.
            return new Vector4(value.X / divider, value.Y / divider, value.Z / divider, value.W / divider);
        }

        public static bool operator ==(Vector4 value1, Vector4 value2)
        {
            return value1.X == value2.X && value1.Y == value2.Y && value1.Z == value2.Z && value1.W == value2.W;
        }

        public static bool operator !=(Vector4 value1, Vector4 value2)
        {
            return !(value1 == value2);
        }

        public bool Equals(Vector4 other)
        {
            return X == other.X && Y == other.Y && Z == other.Z && W == other.W;
        }

        public override bool Equals(object obj)
        {
            return (obj is Vector4) && Equals((Vector4)obj);
        }

        public override int GetHashCode()
        {
            // Chained multiply-by-397 and XOR, as in Vector3, so the order of the fields matters.
            int hash = X.GetHashCode();
            hash = (hash * 397) ^ Y.GetHashCode();
            hash = (hash * 397) ^ Z.GetHashCode();
            hash = (hash * 397) ^ W.GetHashCode();
            return hash;
        }

        /// <summary>
        /// "{X:1 Y:2 Z:3 W:4}", numbers in the current culture.
        /// </summary>
        public override string ToString()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            // Components are formatted with the current culture before they are inserted between
            // the braces.
            return string.Format(culture, "{{X:{0} Y:{1} Z:{2} W:{3}}}", X.ToString(culture), Y.ToString(culture), Z.ToString(culture), W.ToString(culture));
        }
    }
}
