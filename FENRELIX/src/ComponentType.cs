/*
 * Gives each .NET type a small consecutive integer and wraps that integer in a value that can also
 * carry an excluded flag. FromType hands out the next index the first time it sees a type and
 * records the pair in a dictionary and a list, so lookups work in both directions. Exclude only
 * looks up an index that already exists. Equality and hashing use the index alone.
 */
using System;
using System.Collections.Generic;

namespace FENRELIX
{
    public readonly struct ComponentType : IEquatable<ComponentType>
    {
        public readonly int TypeIndex;
        public readonly bool Excluded;

        public const int MaxComponentTypes = 2048;

        public static readonly ComponentType Null = new ComponentType();

        /// <summary>
        /// These two static tables grow together: the dictionary count is the next free index, and
        /// a type's position in the list equals its index.
        /// </summary>
        internal static Dictionary<Type, int> TypeToInt = new Dictionary<Type, int>(MaxComponentTypes);
        internal static List<Type> IntToType = new List<Type>();

        public ComponentType(int index, bool excluded = false)
        {
            TypeIndex = index;
            Excluded = excluded;
        }

        public bool Equals(ComponentType other)
        {
            // Excluded is not compared, so a type and its excluded form are equal and hash alike.
            return TypeIndex == other.TypeIndex;
        }

        public override bool Equals(object obj)
        {
            return obj is ComponentType other && Equals(other);
        }

        public override string ToString()
        {
            // Looks the name up by index, so it works only for indices handed out by FromType.
            return $"{IntToType[TypeIndex].Name}({TypeIndex})";
        }

        public override int GetHashCode()
        {
            return TypeIndex;
        }

        public static bool operator ==(ComponentType left, ComponentType right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(ComponentType left, ComponentType right)
        {
            return !left.Equals(right);
        }

        public static ComponentType FromType(Type type)
        {
            if(TypeToInt.TryGetValue(type, out var index))
            {
                return new ComponentType(index);
            }
            // Indices start at 0 and count upward: the first new type gets 0 and the second gets
            // 1. Null also has index 0, so it compares equal to the first registered type.
            index = TypeToInt.Count;
            TypeToInt.Add(type, index);
            IntToType.Add(type);

            return new ComponentType(index);
        }

        public static ComponentType FromType<T>()
        {
            return FromType(typeof(T));
        }

        public static ComponentType Exclude(Type t)
        {
            // The dictionary indexer throws KeyNotFoundException if the type was never registered
            // through FromType.
            var index = TypeToInt[t];
            return new ComponentType(index, true);
        }

        public static ComponentType Exclude<T>()
        {
            return Exclude(typeof(T));
        }



        /// <summary>
        /// This conversion goes through FromType, so converting an unseen type registers it.
        /// </summary>
        public static implicit operator ComponentType(Type type)
        {
            return FromType(type);
        }
    }
}
