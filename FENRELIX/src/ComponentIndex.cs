/*
 * Packs a chunk number and a position within that chunk into one 4-byte value that compares and
 * hashes by both halves. The fixed offsets 0 and 2 place the two ushorts side by side, and
 * TemplateIndex returns the same value as ChunkIndex.
 */
using System;
using System.Runtime.InteropServices;

namespace FENRELIX
{
    [StructLayout(LayoutKind.Explicit)]
    public readonly struct ComponentIndex : IEquatable<ComponentIndex>
    {
        [FieldOffset(0)]
        public readonly ushort ChunkIndex;
        [FieldOffset(2)]
        public readonly ushort Index;

        public ushort TemplateIndex => ChunkIndex;

        public ComponentIndex(int chunkIndex, int index)
        {
            // Only the low 16 bits of each argument are kept, so 65537 wraps to 1 instead of
            // throwing.
            ChunkIndex = (ushort)(chunkIndex & 0xffff);
            Index = (ushort)(index & 0xffff);
        }

        public bool Equals(ComponentIndex other)
        {
            return ChunkIndex == other.ChunkIndex &&
                   Index == other.Index;
        }

        public override bool Equals(object obj)
        {
            return obj is ComponentIndex other && Equals(other);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return (ChunkIndex.GetHashCode() * 397) ^ Index.GetHashCode();
            }
        }

        /// <summary>
        /// Null is left at its default, both fields zero, so it equals a value built from (0, 0).
        /// </summary>
        public static ComponentIndex Null;

        public static bool operator ==(ComponentIndex left, ComponentIndex right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(ComponentIndex left, ComponentIndex right)
        {
            return !left.Equals(right);
        }
    }
}
