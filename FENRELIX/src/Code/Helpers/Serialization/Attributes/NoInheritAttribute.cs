using System;

namespace FENRELIX.Code.Helpers.Serialization
{
    /// <summary>
    /// A member that an entry inheriting from another entry does not copy from its parent.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public sealed class NoInheritAttribute : Attribute
    {
    }
}
