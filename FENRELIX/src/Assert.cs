using System.Diagnostics;
using System.Globalization;

namespace FENRELIX
{
    /// <summary>
    /// Checks that report through AssertHandler when they fail. The message is a format string
    /// filled from args only on failure.
    /// </summary>
    public static class Assert
    {
        [DebuggerHidden]
        public static void That(bool condition, string format, params object[] args)
        {
            if (!condition)
            {
                AssertHandler.Report(Format(format, args), null);
            }
        }

        /// <summary>
        /// For conditions the code can survive: when failed is true the problem is logged as a
        /// warning, with no assert dialog, and true is returned so the caller can take its safe
        /// path.
        /// </summary>
        public static bool DefensiveWarning(bool failed, string format, params object[] args)
        {
            if (failed)
            {
                Log.Error("WARNING: " + Format(format, args));
            }
            return failed;
        }

        internal static string Format(string format, object[] args)
        {
            if (format == null)
            {
                return "Assertion failed";
            }
            if (args == null || args.Length == 0)
            {
                return format;
            }
            try
            {
                return string.Format(CultureInfo.InvariantCulture, format, args);
            }
            catch (System.FormatException)
            {
                return format + " " + string.Join(", ", args);
            }
        }
    }
}
