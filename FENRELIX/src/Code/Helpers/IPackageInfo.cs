using System.Collections.Generic;

namespace FENRELIX.Code.Helpers
{
    /// <summary>
    /// Gathers ResourceInfo entries by name into a dictionary, with a caller-supplied set of
    /// visited packages.
    /// </summary>
    public interface IPackageInfo
    {
        void GetResources(Dictionary<string, ResourceInfo> resources, HashSet<IPackageInfo> visited);
    }
}
