using System.Diagnostics;

namespace FENRELIX
{
    /// <summary>
    /// Enable or disable pool logging All in one place
    /// </summary>
    public static class PoolLog
    {
        /// <summary>
        /// The logging signature shared by pool code, with format-style arguments.
        /// </summary>
        public delegate void LogDelegate(string message, params object[] args);

        public static LogDelegate s_logDelegate;

        // these values do not have to be baked into the code
        // only the log call is blocked
        public static bool s_enable = true;

        /// <summary>
        /// When DEBUG is not defined at the call site, calls to this method are removed, so the
        /// delegate stays unset.
        /// </summary>
        [Conditional("DEBUG")]
        public static void SetLogFunction(LogDelegate del)
        {
            s_logDelegate = del;
        }
    }
}
