using System;

namespace FENRELIX
{
    /// <summary>
    /// Random numbers for tools and cosmetic choices that need not repeat between runs; game logic
    /// uses Deterministic instead.
    /// </summary>
    public static class RandomMath
    {
        private static readonly Random s_random = new Random();

        /// <summary>
        /// A value from min up to, but not including, max.
        /// </summary>
        public static float RandomFloat(float min, float max)
        {
            return min + (float)s_random.NextDouble() * (max - min);
        }

        /// <summary>
        /// A value from min to max, both included.
        /// </summary>
        public static int RandomInt(int min, int max)
        {
            return s_random.Next(min, max + 1);
        }

        /// <summary>
        /// An index from 0 to count - 1; 0 when count is 0 or less.
        /// </summary>
        public static int RandomInt(int count)
        {
            return count > 0 ? s_random.Next(count) : 0;
        }

        public static bool coinFlip()
        {
            return s_random.Next(2) == 0;
        }
    }
}
