using System;

namespace BelbeVo
{
    /// <summary>
    /// Attribute for designating deserialization functions
    /// </summary>
    public class DeserializationFunc : Attribute
    {
        public string Name { get; set; }

        /// <summary>
        /// Name is stored as given; null, empty or duplicate names are not rejected here.
        /// </summary>
        public DeserializationFunc(string name)
        {
            Name = name;
        }
    }
}
