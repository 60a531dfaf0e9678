using System;

namespace BelbeVo
{
    /// <summary>
    /// A member stored in data files under Key rather than under its own name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public class MapDataKeyAttribute : Attribute
    {
        public string Key { get; set; }

        public MapDataKeyAttribute(string key)
        {
            Key = key;
        }
    }
}
