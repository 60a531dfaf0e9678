using System;

namespace FENRELIX.Code.Helpers
{
    /// <summary>
    /// Marks an enum member (an upgradable attribute) whose value names a resource. Types lists
    /// the data classes the attribute applies to; FieldName is the member of those classes that
    /// holds the resource, when it differs from the enum member's name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public sealed class PackageEnumAttribute : Attribute
    {
        public Type[] Types { get; private set; }

        public string FieldName { get; set; }

        public PackageEnumAttribute(Type[] types)
        {
            Types = types;
        }
    }
}
