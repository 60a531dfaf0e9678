using System;

namespace FENRELIX.Code.Helpers.Serialization
{
    /// <summary>
    /// A list property whose elements appear in data files under Name rather than under the
    /// property's own name (for example an Entries list read from Entry elements).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public sealed class ItemNameAttribute : Attribute
    {
        public string Name { get; private set; }

        public ItemNameAttribute(string name)
        {
            Name = name;
        }
    }
}
