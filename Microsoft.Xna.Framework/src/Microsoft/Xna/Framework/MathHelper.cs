using System;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// Float helpers and constants. Angles are in radians unless a name says degrees.
    /// </summary>
    public static class MathHelper
    {
        public const float Pi = (float)Math.PI;
        public const float TwoPi = (float)(Math.PI * 2.0);
        public const float PiOver2 = (float)(Math.PI / 2.0);
        public const float PiOver4 = (float)(Math.PI / 4.0);

        /// <summary>
        /// log2(e), about 1.4427.
        /// </summary>
        public const float Log2E = 1.442695f;

        /// <summary>
        /// Limits value to min..max; a value below min gives min, above max gives max.
        /// </summary>
        public static float Clamp(float value, float min, float max)
        {
            value = (value > max) ? max : value;
            value = (value < min) ? min : value;
            return value;
        }

        public static float Min(float value1, float value2)
        {
            return Math.Min(value1, value2);
        }

        public static float Max(float value1, float value2)
        {
            return Math.Max(value1, value2);
        }

        /// <summary>
        /// Linear blend: amount 0 gives value1, 1 gives value2. amount is not clamped.
        /// </summary>
        public static float Lerp(float value1, float value2, float amount)
        {
            return value1 + (value2 - value1) * amount;
        }

        /// <summary>
        /// Like Lerp but eased with 3t^2 - 2t^3, with amount clamped to 0..1 first.
        /// </summary>
        public static float SmoothStep(float value1, float value2, float amount)
        {
            float t = Clamp(amount, 0f, 1f);
            t = t * t * (3f - 2f * t);
            return value1 + (value2 - value1) * t;
        }

        public static float ToDegrees(float radians)
        {
            return (float)(radians * (180.0 / Math.PI));
        }

        public static float ToRadians(float degrees)
        {
            return (float)(degrees * (Math.PI / 180.0));
        }
    }
}
