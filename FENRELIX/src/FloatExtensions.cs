namespace FENRELIX
{
    /// <summary>
    /// Float comparisons with a tolerance, so values a rounding error apart compare as equal.
    /// </summary>
    public static class FloatExtensions
    {
        public static bool NearlyEqual(this float a, float b, float epsilon = Constants.EPSILON)
        {
            return System.Math.Abs(a - b) <= epsilon;
        }

        /// <summary>
        /// True only when a exceeds b by more than epsilon.
        /// </summary>
        public static bool NearlyGreaterThan(this float a, float b, float epsilon = Constants.EPSILON)
        {
            return a - b > epsilon;
        }

        public static bool NearlyGreaterThanOrEqual(this float a, float b, float epsilon = Constants.EPSILON)
        {
            return a - b >= -epsilon;
        }

        public static bool NearlyLessThanOrEqual(this float a, float b, float epsilon = Constants.EPSILON)
        {
            return a - b <= epsilon;
        }
    }
}
