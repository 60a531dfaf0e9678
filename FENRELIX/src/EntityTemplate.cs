/*
 * Stores a set of component type indices as a 2048-bit mask in 64 uints, one bit per
 * ComponentType.TypeIndex. AddType, AddTypes and RemoveType copy the array into a new template and
 * edit the copy, so these methods leave the existing template's bits unchanged. Counting and
 * listing walk all 64 words. Equality and hashing compare word by word, so templates holding the
 * same types match no matter the order the types were added in.
 */
using System;
using System.Linq;

namespace FENRELIX
{
    public readonly struct EntityTemplate : IEquatable<EntityTemplate>
    {
        public const int BitsPerElement = 32;
        public const int ArrayCount = 64;
        /// <summary>
        /// 64 × 32 = 2048 bits, which matches ComponentType.MaxComponentTypes. A TypeIndex of 2048
        /// or more lands past the array and throws IndexOutOfRangeException.
        /// </summary>
        private readonly uint[] _componentTypes;

        private void SetBit(int bit)
        {
            // Example: bit 70 falls in word 2 at offset 6.
            var index = bit / BitsPerElement;
            var offset = bit - index * BitsPerElement;
            _componentTypes[index] = _componentTypes[index] | (1u << offset);
        }

        private void UnSetBit(int bit)
        {
            var index = bit / BitsPerElement;
            var offset = bit - index * BitsPerElement;

            _componentTypes[index] = _componentTypes[index] & ~(1u << offset);
        }

        private bool IsSetBit(int bit)
        {
            var index = bit / BitsPerElement;
            var offset = bit - index * BitsPerElement;
            // Here 1 << offset is a signed int, negative for offset 31. The AND is done in long
            // and still tests the same bit, so bit 31 is read correctly.
            return ((_componentTypes[index] & (1 << offset))) != 0;
        }

        internal EntityTemplate(ComponentType[] componentTypes)
        {
            _componentTypes = new uint[ArrayCount];
            // A duplicate type sets the same bit again, so it has no further effect.
            for (int i = 0; i < componentTypes.Length; i++)
            {
                SetBit(componentTypes[i].TypeIndex);
            }
        }

        internal EntityTemplate(EntityTemplate original)
        {
            _componentTypes = new uint[ArrayCount];
            // Copying word by word gives the new template its own array, so later edits never
            // reach the original.
            for (int i = 0; i < original._componentTypes.Length; i++)
            {
                _componentTypes[i] = original._componentTypes[i];
            }
        }

        public EntityTemplate AddTypes(ComponentType[] types)
        {
            var newTemplate = new EntityTemplate(this);
            foreach (var type in types)
            {
                newTemplate.SetBit(type.TypeIndex);
            }

            return newTemplate;
        }

        /// <summary>
        /// The caller must supply at least count readable elements at types.
        /// </summary>
        public unsafe EntityTemplate AddTypes(ComponentType* types, int count)
        {
            var newTemplate = new EntityTemplate(this);
            for (var i = 0; i < count; i++)
            {
                newTemplate.SetBit(types[i].TypeIndex);
            }

            return newTemplate;
        }

        public EntityTemplate AddType(ComponentType type)
        {
            var newTemplate = new EntityTemplate(this);
            newTemplate.SetBit(type.TypeIndex);
            return newTemplate;
        }

        public EntityTemplate RemoveType(ComponentType type)
        {
            var newTemplate = new EntityTemplate(this);
            newTemplate.UnSetBit(type.TypeIndex);

            return newTemplate;
        }

        public bool HasType(ComponentType type)
        {
            return IsSetBit(type.TypeIndex);
        }

        private static int CountBits(uint v)
        {
            var count = 0;
            // Each pass clears exactly one set bit, so the loop runs once per set bit. For
            // example, 0b1011 takes three passes.
            while (v != 0)
            {
                //remove lowest set bit
                var value = v & (v - 1);
                v = value;
                count++;
            }
            return count;
        }
        public int GetComponentCount()
        {
            var count = 0;
            for (var i = 0; i < ArrayCount; i++)
            {
                count += CountBits(_componentTypes[i]);
            }
            return count;
        }

        /// <summary>
        /// The buffer must have room for GetComponentCount() entries, and its size is not checked
        /// here. Entries are written in ascending TypeIndex order with Excluded false.
        /// </summary>
        public unsafe void ComponentTypes(ComponentType* components)
        {
            var index = 0;
            for (var i = 0; i < ArrayCount; i++)
            {
                var current = _componentTypes[i];
                // An empty word is skipped so its 32 bit tests are not run.
                if (current == 0)
                {
                    continue;
                }

                for (var j = 0; j < BitsPerElement; j++)
                {
                    if ((current & (1 << j)) != 0)
                    {
                        // Rebuilds the index from the word and the bit, so word 2 bit 6 gives 70.
                        var componentIndex = i * BitsPerElement + j;
                        components[index] = new ComponentType(componentIndex);
                        index++;
                    }
                }
            }
        }

        public ComponentType[] ComponentTypes()
        {
            // The set bits are counted first so the result array has exactly the right length.
            var count = 0;
            for (var i = 0; i < ArrayCount; i++)
            {
                count += CountBits(_componentTypes[i]);
            }

            var components = new ComponentType[count];
            var index = 0;
            for (var i = 0; i < ArrayCount; i++)
            {
                var current = _componentTypes[i];
                if (current == 0)
                {
                    continue;
                }

                for (var j = 0; j < BitsPerElement; j++)
                {
                    if ((current & (1 << j)) != 0)
                    {
                        var componentIndex = i * BitsPerElement + j;
                        components[index] = new ComponentType(componentIndex);
                        index++;
                    }
                }
            }

            return components;
        }

        public bool Equals(EntityTemplate other)
        {
            for (var i = 0; i < ArrayCount; i++)
            {
                if (_componentTypes[i] != other._componentTypes[i])
                {
                    return false;
                }
            }

            return true;
        }

        public override bool Equals(object obj)
        {
            return obj is EntityTemplate other && Equals(other);
        }

        public override string ToString()
        {
            // Relies on ComponentType.ToString, so every set bit must be a registered index.
            return string.Join(",", ComponentTypes());
        }

        public override int GetHashCode()
        {
            var hash = 151;
            var m = 223; //prime for multiplying
            for (var i = 0; i < ArrayCount; i++)
            {
                // Every word feeds the hash, including empty ones, so templates that are equal
                // under Equals always hash the same.
                hash = hash * m + (int)_componentTypes[i];
            }
            return hash;
        }

        public static bool operator ==(EntityTemplate left, EntityTemplate right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(EntityTemplate left, EntityTemplate right)
        {
            return !left.Equals(right);
        }
    }
}
