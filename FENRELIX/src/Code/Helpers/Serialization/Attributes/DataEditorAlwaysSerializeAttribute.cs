using System;

namespace FENRELIX.Code.Helpers.Serialization
{
    /// <summary>
    /// The data editor writes this member even when it equals the default or inherited value.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public sealed class DataEditorAlwaysSerializeAttribute : Attribute
    {
    }
}
