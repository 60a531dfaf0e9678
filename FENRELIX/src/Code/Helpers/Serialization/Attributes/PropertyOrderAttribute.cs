using System;

namespace FENRELIX.Code.Helpers.Serialization
{
    /// <summary>
    /// Where a property shows in the data editor: its Category, the category's place among the
    /// others (CategoryOrder) and the property's place inside the category (Order). Lower comes
    /// first.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public sealed class PropertyOrderAttribute : Attribute
    {
        public string Category { get; private set; }
        public int CategoryOrder { get; private set; }
        public int Order { get; private set; }

        public PropertyOrderAttribute(string category, int categoryOrder, int order)
        {
            Category = category;
            CategoryOrder = categoryOrder;
            Order = order;
        }
    }
}
