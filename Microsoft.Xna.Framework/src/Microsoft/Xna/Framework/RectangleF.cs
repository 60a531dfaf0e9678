/*
 * Float rectangle stored as a corner plus a size; its edges are worked out on every read, so
 * changing X or Width moves Right at once. Inflate alters the rectangle in place, ToRectangle
 * truncates it to the integer Rectangle, and equality and hashing use all four floats exactly.
 */
using System;
using System.Globalization;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// The float form of Rectangle: from (X, Y) spanning Width by Height, with Right and Bottom
    /// exclusive.
    /// </summary>
    [Serializable]
    public struct RectangleF : IEquatable<RectangleF>
    {
        public float X;
        public float Y;
        public float Width;
        public float Height;

        public RectangleF(float x, float y, float width, float height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public float Left { get { return X; } }
        public float Right { get { return X + Width; } }
        public float Top { get { return Y; } }
        public float Bottom { get { return Y + Height; } }

        public bool Contains(Vector2 value)
        {
            // With (0, 0, 10, 5), the point (0, 0) is inside and (10, 2) is not, since 10 < 10
            // fails; a negative Width or Height leaves no point inside.
            return X <= value.X && value.X < X + Width && Y <= value.Y && value.Y < Y + Height;
        }

        /// <summary>
        /// Grows each side outward by the amounts, as Rectangle.Inflate does.
        /// </summary>
        public void Inflate(float horizontalAmount, float verticalAmount)
        {
            // (10, 10, 20, 20) inflated by (2, 3) becomes (8, 7, 24, 26); negative amounts shrink
            // it and can drive Width or Height below zero.
            X -= horizontalAmount;
            Y -= verticalAmount;
            Width += horizontalAmount * 2f;
            Height += verticalAmount * 2f;
        }

        /// <summary>
        /// Each field cut toward zero to an int.
        /// </summary>
        public Rectangle ToRectangle()
        {
            // Truncation, not flooring: X = -1.5 becomes -1 and Width = 2.9 becomes 2, so the
            // integer rectangle can miss part of the float one.
            return new Rectangle((int)X, (int)Y, (int)Width, (int)Height);
        }

        public static bool operator ==(RectangleF a, RectangleF b)
        {
            return a.X == b.X && a.Y == b.Y && a.Width == b.Width && a.Height == b.Height;
        }

        public static bool operator !=(RectangleF a, RectangleF b)
        {
            return !(a == b);
        }

        public bool Equals(RectangleF other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            return (obj is RectangleF) && this == (RectangleF)obj;
        }

        public override int GetHashCode()
        {
            int hash = X.GetHashCode();
            hash = (hash * 397) ^ Y.GetHashCode();
            hash = (hash * 397) ^ Width.GetHashCode();
            hash = (hash * 397) ^ Height.GetHashCode();
            return hash;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.CurrentCulture, "{{X:{0} Y:{1} Width:{2} Height:{3}}}", X, Y, Width, Height);
        }
    }
}
