/*
 * Models named resources of three kinds that differ only by type, and compares them by name alone.
 * Copy makes a new resource of the same concrete kind under another name.
 * ResourceComparer.Instance is a shared comparer for keyed collections of resources.
 */
using System.Collections.Generic;

namespace FENRELIX.Code.Helpers
{
    public abstract class ResourceInfo
    {
        public string Name { get; private set; }

        protected ResourceInfo(string name)
        {
            Name = name;
        }

        public override string ToString()
        {
            return Name;
        }

        public abstract ResourceInfo Copy(string name);
    }

    public class PackageResource : ResourceInfo
    {
        public PackageResource(string name) : base(name)
        {
        }

        public override ResourceInfo Copy(string name)
        {
            return new PackageResource(name);
        }
    }

    public class MovieResource : ResourceInfo
    {
        public MovieResource(string name) : base(name)
        {
        }

        public override ResourceInfo Copy(string name)
        {
            return new MovieResource(name);
        }
    }

    public class EmbeddedPrefabResource : ResourceInfo
    {
        public EmbeddedPrefabResource(string name) : base(name)
        {
        }

        public override ResourceInfo Copy(string name)
        {
            return new EmbeddedPrefabResource(name);
        }
    }

    public class ResourceComparer : IEqualityComparer<ResourceInfo>
    {
        public static ResourceComparer Instance { get; private set; }

        static ResourceComparer()
        {
            Instance = new ResourceComparer();
        }

        /// <summary>
        /// Only names are compared, so a PackageResource and a MovieResource with the same name
        /// count as equal and share a hash.
        /// </summary>
        public bool Equals(ResourceInfo x, ResourceInfo y)
        {
            return x.Name == y.Name;
        }

        public int GetHashCode(ResourceInfo obj)
        {
            return obj.Name.GetHashCode();
        }
    }
}
