using System;

namespace FENRELIX.Code.Helpers.Serialization
{
    /// <summary>
    /// A string member read exactly as written, without the path cleaning and interning that other
    /// strings get.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public sealed class ReadAsRawStringAttribute : Attribute
    {
    }
}
