using System;
using System.Globalization;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// An integer rectangle from (X, Y) spanning Width by Height. Right and Bottom are exclusive:
    /// a rectangle at 0,0 of width 10 contains x 0..9.
    /// </summary>
    [Serializable]
    public struct Rectangle : IEquatable<Rectangle>
    {
        public int X;
        public int Y;
        public int Width;
        public int Height;

        private static readonly Rectangle empty = new Rectangle();

        /// <summary>
        /// All zero: at 0,0 with no size.
        /// </summary>
        public static Rectangle Empty { get { return empty; } }

        public Rectangle(int x, int y, int width, int height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public int Left { get { return X; } }
        public int Right { get { return X + Width; } }
        public int Top { get { return Y; } }
        public int Bottom { get { return Y + Height; } }

        /// <summary>
        /// The middle point, rounded toward the top-left by integer division.
        /// </summary>
        public Point Center
        {
            get { return new Point(X + Width / 2, Y + Height / 2); }
        }

        public bool Contains(Point value)
        {
            return X <= value.X && value.X < X + Width && Y <= value.Y && value.Y < Y + Height;
        }

        public bool Contains(Vector2 value)
        {
            return X <= value.X && value.X < X + Width && Y <= value.Y && value.Y < Y + Height;
        }

        /// <summary>
        /// True when value lies wholly inside this rectangle (touching edges counts).
        /// </summary>
        public bool Contains(Rectangle value)
        {
            return X <= value.X && value.X + value.Width <= X + Width
                && Y <= value.Y && value.Y + value.Height <= Y + Height;
        }

        /// <summary>
        /// True when the two overlap by at least one unit; rectangles that only share an edge do
        /// not intersect.
        /// </summary>
        public bool Intersects(Rectangle value)
        {
            return value.Left < Right && Left < value.Right && value.Top < Bottom && Top < value.Bottom;
        }

        /// <summary>
        /// The overlap of the two, or Empty when they do not overlap.
        /// </summary>
        public static Rectangle Intersect(Rectangle value1, Rectangle value2)
        {
            if (!value1.Intersects(value2))
                return Empty;

            int left = Math.Max(value1.Left, value2.Left);
            int top = Math.Max(value1.Top, value2.Top);
            int right = Math.Min(value1.Right, value2.Right);
            int bottom = Math.Min(value1.Bottom, value2.Bottom);
            return new Rectangle(left, top, right - left, bottom - top);
        }

        /// <summary>
        /// The smallest rectangle holding both. Empty is a real rectangle at 0,0 here, so a union
        /// with Empty also reaches the origin.
        /// </summary>
        public static Rectangle Union(Rectangle value1, Rectangle value2)
        {
            int left = Math.Min(value1.Left, value2.Left);
            int top = Math.Min(value1.Top, value2.Top);
            int right = Math.Max(value1.Right, value2.Right);
            int bottom = Math.Max(value1.Bottom, value2.Bottom);
            return new Rectangle(left, top, right - left, bottom - top);
        }

        public static void Union(ref Rectangle value1, ref Rectangle value2, out Rectangle result)
        {
            result = Union(value1, value2);
        }

        /// <summary>
        /// Grows each side outward: horizontalAmount on the left and on the right, verticalAmount
        /// on the top and on the bottom. Negative amounts shrink.
        /// </summary>
        public void Inflate(int horizontalAmount, int verticalAmount)
        {
            X -= horizontalAmount;
            Y -= verticalAmount;
            Width += horizontalAmount * 2;
            Height += verticalAmount * 2;
        }

        public RectangleF ToRectangleF()
        {
            return new RectangleF(X, Y, Width, Height);
        }

        public static bool operator ==(Rectangle a, Rectangle b)
        {
            return a.X == b.X && a.Y == b.Y && a.Width == b.Width && a.Height == b.Height;
        }

        public static bool operator !=(Rectangle a, Rectangle b)
        {
            return !(a == b);
        }

        public bool Equals(Rectangle other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            return (obj is Rectangle) && this == (Rectangle)obj;
        }

        public override int GetHashCode()
        {
            int hash = X;
            hash = (hash * 397) ^ Y;
            hash = (hash * 397) ^ Width;
            hash = (hash * 397) ^ Height;
            return hash;
        }

        /// <summary>
        /// "{X:0 Y:0 Width:10 Height:20}".
        /// </summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.CurrentCulture, "{{X:{0} Y:{1} Width:{2} Height:{3}}}", X, Y, Width, Height);
        }
    }
}
