using System;
using System.Collections.Generic;
using System.Reflection;

namespace FENRELIX.Code.Helpers
{
    /// <summary>
    /// Marks a string property or field (or a list of strings) whose value names game data that
    /// must be packaged with its owner. Type says what kind of data the name refers to; a bare
    /// [Package] names an animation.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public sealed class PackageAttribute : Attribute
    {
        public GameDataType Type { get; private set; }

        public PackageAttribute()
            : this(GameDataType.Animation)
        {
        }

        public PackageAttribute(GameDataType type)
        {
            Type = type;
        }

        /// <summary>
        /// Adds the resources named by every [Package] member of obj, public or not. Null and empty
        /// names are skipped.
        /// </summary>
        public static void GetResources(object obj, Dictionary<string, ResourceInfo> resources, HashSet<IPackageInfo> visited)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            for (Type type = obj.GetType(); type != null && type != typeof(object); type = type.BaseType)
            {
                foreach (PropertyInfo property in type.GetProperties(flags | BindingFlags.DeclaredOnly))
                {
                    var attribute = property.GetCustomAttribute<PackageAttribute>();
                    if (attribute != null && property.GetIndexParameters().Length == 0)
                    {
                        Add(attribute.Type, property.GetValue(obj), resources, visited);
                    }
                }
                foreach (FieldInfo field in type.GetFields(flags | BindingFlags.DeclaredOnly))
                {
                    var attribute = field.GetCustomAttribute<PackageAttribute>();
                    if (attribute != null)
                    {
                        Add(attribute.Type, field.GetValue(obj), resources, visited);
                    }
                }
            }
        }

        private static void Add(GameDataType type, object value, Dictionary<string, ResourceInfo> resources, HashSet<IPackageInfo> visited)
        {
            if (value is string name)
            {
                if (!string.IsNullOrEmpty(name))
                {
                    GameDataManager.GetResources(type, name, resources, visited);
                }
            }
            else if (value is IEnumerable<string> names)
            {
                foreach (string n in names)
                {
                    Add(type, n, resources, visited);
                }
            }
        }
    }
}
