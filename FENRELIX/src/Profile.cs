using System.Runtime.CompilerServices;

namespace FENRELIX
{
    /// <summary>
    /// A player profile, named like "Profile1"; its progress save is the file of that name. Also
    /// opens named profiler zones: using (Profile.Zone("update")) { ... }.
    /// </summary>
    public class Profile
    {
        public string Name { get; private set; }

        public Profile(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Opens a profiler zone named after the argument, or the calling member when omitted; it
        /// closes when the returned value is disposed.
        /// </summary>
        public static ProfileZone Zone([CallerMemberName] string name = "", [CallerFilePath] string filePath = "", [CallerLineNumber] int lineNumber = 0)
        {
            return new ProfileZone(name, filePath: filePath, lineNumber: lineNumber);
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
