/*
 * Packs an entity handle into one 32-bit int. Bits 0–21 hold the index, bits 22–29 the generation
 * and bits 30–31 the manager. The properties shift and mask each part back out, while equality,
 * hashing and ordering all use the whole Id.
 */
using System;
using System.Collections.Generic;

namespace FENRELIX
{
    public readonly struct Entity : IComparable<Entity>, IComparer<Entity>, IEquatable<Entity>
    {
        public readonly int Id;
        public const int IndexBits = 22;
        public const int AbsoluteMaxEntities = 1 << 22;
        public const int GenerationShift = 22;
        public const int GenerationBits = 8;
        public const int ManagerBits = 2;
        public const int ManagerShift = 30;

        public const int IndexMask = (1 << 22) - 1;
        public const int GenerationMask = (1 << 8) - 1;
        public const int ManagerMask = (1 << 2) - 1;

        /// <summary>
        /// Null has Id 0, which is the same handle as index 0, generation 0, manager 0.
        /// </summary>
        public static Entity Null = new Entity(0);

        public int Index
        {
            get => (Id & IndexMask);
        }
        public int Generation
        {
            get => ((Id >> GenerationShift) & GenerationMask);
        }
        public int Manager
        {
            // A manager of 2 or 3 sets bit 31 and makes Id negative. The mask after the arithmetic
            // shift still returns 0–3.
            get => ((Id >> ManagerShift) & ManagerMask);
        }

        public Entity(int id)
        {
            Id = id;
        }

        public Entity(int index, int generation, int manager)
        {
            // The parts are not masked, so an index above IndexMask or a generation above 255
            // spills into the higher fields. Example: index 5, generation 3, manager 1 gives
            // 1073741824 + 12582912 + 5 = 1086324741.
            Id = (manager << ManagerShift) | (generation << GenerationShift) | index;
        }


        public bool Equals(Entity other)
        {
            return Id == other.Id;
        }

        public override bool Equals(object obj)
        {
            return obj is Entity other && Equals(other);
        }

        public override int GetHashCode()
        {
            return Id;
        }

        public static bool operator ==(Entity left, Entity right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(Entity left, Entity right)
        {
            return !left.Equals(right);
        }

        /// <summary>
        /// Ordering uses the signed Id, so handles with manager 2 or 3 sort before those with
        /// manager 0 or 1.
        /// </summary>
        public int CompareTo(Entity other)
        {
            return Id.CompareTo(other.Id);
        }

        public int Compare(Entity x, Entity y)
        {
            return x.CompareTo(y);
        }

        public override string ToString()
        {
            return $"Index: {Index}, Generation: {Generation} Manager: {Manager}";
        }
    }
}
