/*
 * Value-type pairs and triples with public fields, compared member by member through each item's
 * Equals and hashed by combining the item hashes.
 */
using System;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// Generic struct container for combining 2 or 3 other structs/classes
    /// </summary>
    public struct TupleStruct<T1, T2> : IEquatable<TupleStruct<T1, T2>>
    {
        public T1 Item1;
        public T2 Item2;

        public TupleStruct(T1 a, T2 b)
        {
            Item1 = a;
            Item2 = b; 
        }

        public bool Equals(TupleStruct<T1, T2> other)
        {
            // Both items must be equal; && stops at the first mismatch.
            return this.Item1.Equals(other.Item1) && this.Item2.Equals(other.Item2);
        }

        public override bool Equals(object obj)
        {
            // Anything that is not a boxed tuple of the same type parameters is unequal, so the
            // cast cannot fail.
            return (obj is TupleStruct<T1, T2>) && Equals((TupleStruct<T1, T2>)obj);
        }

        public override int GetHashCode()
        {
            // Starts at 17 and multiplies by 31 for each item: hashes 1 and 2 give (17*31+1)*31+2
            // = 16370, while swapped they give 16400, so order matters.
            int hash = 17;
            hash = hash * 31 + Item1.GetHashCode();
            hash = hash * 31 + Item2.GetHashCode();
            return hash;
        }
    }

    public struct TupleStruct<T1, T2, T3> : IEquatable<TupleStruct<T1, T2, T3>>
    {
        public T1 Item1;
        public T2 Item2;
        public T3 Item3;

        public TupleStruct(T1 a, T2 b, T3 c)
        {
            Item1 = a;
            Item2 = b;
            Item3 = c;
        }

        public bool Equals(TupleStruct<T1, T2, T3> other)
        {
            return this.Item1.Equals(other.Item1) 
                && this.Item2.Equals(other.Item2)
                && this.Item3.Equals(other.Item3);
        }

        public override bool Equals(object obj)
        {
            return (obj is TupleStruct<T1, T2, T3>) && Equals((TupleStruct<T1, T2, T3>)obj);
        }

        public override int GetHashCode()
        {
            // Same scheme as the pair, with one more round for Item3.
            int hash = 17;
            hash = hash * 31 + Item1.GetHashCode();
            hash = hash * 31 + Item2.GetHashCode();
            hash = hash * 31 + Item3.GetHashCode();
            return hash;
        }
    }
}
