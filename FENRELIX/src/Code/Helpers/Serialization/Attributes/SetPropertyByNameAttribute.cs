using System;

namespace FENRELIX.Code.Helpers.Serialization
{
    /// <summary>
    /// A data class whose attributes in data files are assigned to the properties of the same
    /// name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = false)]
    public sealed class SetPropertyByNameAttribute : Attribute
    {
    }
}
