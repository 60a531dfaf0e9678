using System;

namespace BelbeVo
{
    /// <summary>
    /// A data type whose entries may name a parent entry under the key KeyName and then start
    /// from the parent's values.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = false)]
    public class InheritDataAttribute : Attribute
    {
        public string KeyName { get; set; }

        public InheritDataAttribute(string keyName)
        {
            KeyName = keyName;
        }
    }
}
