/*
 * Marker attribute, applied at most once per property or field, carrying no data.
 */
using System;

namespace FENRELIX.Code.Helpers.Serialization.Attributes {
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public sealed class EditorOnlyAttribute : Attribute {
    }
}
