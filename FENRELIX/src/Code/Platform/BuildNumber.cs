using System.Reflection;

namespace FENRELIX.Code.Platform
{
    /// <summary>
    /// The build's version as logged at start and written into bug reports.
    /// </summary>
    public static class BuildNumber
    {
        /// <summary>
        /// "v" and the version of the running program, e.g. "v1.0.0.0".
        /// </summary>
        public static string GetBuildString()
        {
            Assembly assembly = Assembly.GetEntryAssembly() ?? typeof(BuildNumber).Assembly;
            return "v" + assembly.GetName().Version;
        }
    }
}
