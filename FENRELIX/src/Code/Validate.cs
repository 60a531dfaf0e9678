using Microsoft.Xna.Framework;

namespace FENRELIX.Code
{
    /// <summary>
    /// Catches NaN and infinite values where they are made, before they spread through the
    /// simulation. A bad value fails an assert naming its owner.
    /// </summary>
    public static class Validate
    {
        public static void Value(float value, string owner = "")
        {
            if (!Debug.IsValid(value))
            {
                AssertHandler.Report(string.Format("Invalid value {0} ({1})", value, owner), null);
            }
        }

        public static void Value(Vector2 value, string owner = "")
        {
            if (!Debug.IsValid(value))
            {
                AssertHandler.Report(string.Format("Invalid vector {0} ({1})", value, owner), null);
            }
        }

        /// <summary>
        /// Asserts as Value does, and returns whether the vector was valid.
        /// </summary>
        public static bool IsValid(Vector2 value, string owner = "")
        {
            Value(value, owner);
            return Debug.IsValid(value);
        }
    }
}
