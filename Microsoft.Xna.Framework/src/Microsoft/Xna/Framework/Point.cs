/*
 * Integer 2D position compared, hashed and printed by its two fields; ToVector2 widens it to
 * floats for Vector2 math, and + and - combine points per component with int arithmetic that wraps
 * on overflow in an unchecked build.
 */
using System;
using System.Globalization;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// Two ints, X and Y: a pixel or grid position.
    /// </summary>
    [Serializable]
    public struct Point : IEquatable<Point>
    {
        public int X;
        public int Y;

        private static readonly Point zero = new Point(0, 0);

        public static Point Zero { get { return zero; } }

        public Point(int x, int y)
        {
            X = x;
            Y = y;
        }

        public Vector2 ToVector2()
        {
            return new Vector2(X, Y);
        }

        /// <summary>
        /// X*X + Y*Y, the squared distance from the origin.
        /// </summary>
        public int LengthSquared()
        {
            // Done in int: X = 50000 alone gives 2,500,000,000, past int.MaxValue, so the result
            // wraps negative in an unchecked build.
            return X * X + Y * Y;
        }

        public static Point operator +(Point a, Point b)
        {
            return new Point(a.X + b.X, a.Y + b.Y);
        }

        public static Point operator -(Point a, Point b)
        {
            return new Point(a.X - b.X, a.Y - b.Y);
        }

        public static bool operator ==(Point a, Point b)
        {
            return a.X == b.X && a.Y == b.Y;
        }

        public static bool operator !=(Point a, Point b)
        {
            return !(a == b);
        }

        public bool Equals(Point other)
        {
            return X == other.X && Y == other.Y;
        }

        public override bool Equals(object obj)
        {
            return (obj is Point) && Equals((Point)obj);
        }

        public override int GetHashCode()
        {
            // Y is scaled by 397 so that swapped fields rarely collide: (2, 1) hashes to 2 ^ 397 =
            // 399, while (1, 2) hashes to 1 ^ 794 = 795.
            return X ^ (Y * 397);
        }

        /// <summary>
        /// "{X:1 Y:2}".
        /// </summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.CurrentCulture, "{{X:{0} Y:{1}}}", X, Y);
        }
    }
}
