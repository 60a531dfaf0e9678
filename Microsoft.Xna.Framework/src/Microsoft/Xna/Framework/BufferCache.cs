/*
 * Recycles unmanaged memory blocks from Marshal.AllocHGlobal. RequestBuffer reuses the smallest
 * free block that fits and is under twice the rounded size, or else allocates a new rounded block.
 * ReleaseBuffer only marks a block free, and memory goes back to the system only in Clear, which
 * frees every block not in use. This class changes the entry list and the counters only while
 * holding the public locker object.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Microsoft.Xna.Framework
{
    public class BufferCache
    {
        private const int ROUND_AMOUNT = 1024;
        private const int ROUND_AMOUNT_MINUS_ONE = 1023;
        private const int BIG_ROUND_AMOUNT = 131072;

        public System.Object locker = new System.Object();

        public long MemUsage;
        public int BuffersInUse;
        public int TotalBuffers;

        /// <summary>
        /// One native block: its pointer, its allocated byte size, and whether a caller holds it
        /// now.
        /// </summary>
        private class Entry
        {
            public IntPtr buffer;
            public int size;
            public bool inUse;

            public Entry(IntPtr _b, int _s, bool _u)
            {
                buffer = _b;
                size = _s;
                inUse = _u;
            }
        }

        private List<Entry> m_entries = new List<Entry>();

        /// <summary>
        /// Preallocates count free blocks of exactly size bytes; the size is not rounded here.
        /// </summary>
        public void Reserve(int size, int count)
        {
            for (int i = 0; i < count; i++)
            {
                AllocEntry(size, false);
            }
        }

        public void Clear()
        {
            lock (locker)
            {
                // i is the write index. Blocks in use are copied down to the front in their
                // original order, free ones are freed, and the tail past i is removed, so MemUsage
                // ends up counting only blocks in use.
                int i = 0;

                MemUsage = 0;

                // collapses free entries
                // and add up total allocated memory in use
                for (int r = 0; r < m_entries.Count; r++)
                {
                    Entry e = m_entries[r];

                    if (e.inUse)
                    {
                        m_entries[i] = e;
                        MemUsage += e.size;
                        i++;
                    }
                    else
                    {
                        // free
                        Marshal.FreeHGlobal(e.buffer);
                    }
                }

                m_entries.RemoveRange(i, m_entries.Count - i);

                TotalBuffers = m_entries.Count;
            }
        }

        public IntPtr RequestBuffer(int size)
        {
            Entry best = null;
            int min = int.MaxValue;

            int roundedSize = RoundUp(size);

            lock (locker)
            {
                for (int i = 0; i < m_entries.Count; i++)
                {
                    Entry e = m_entries[i];

                    // A free block qualifies if it holds the requested size and is under twice the
                    // rounded size. For 1500 bytes (rounded to 2048) a 3072 block passes, since
                    // 1536 < 2048, but a 4096 block fails, since 2048 is not below 2048. The
                    // smallest qualifying block wins.
                    if (!e.inUse && e.size >= size && e.size < min && roundedSize > (e.size/2))
                    {
                        min = e.size;
                        best = e;
                        // An exact match with the rounded size cannot be beaten, so the scan
                        // stops.
                        if (min == roundedSize)
                        {
                            // perfect; stop looking
                            break;
                        }
                    }
                }

                if (best != null)
                    best.inUse = true;
                BuffersInUse++;
            }
			if (best != null) {
				return best.buffer;
			}
            // Nothing fits, so a new block of the rounded size is recorded as in use; AllocEntry
            // takes the lock itself, so the native allocation runs outside it.
            return AllocEntry(roundedSize, true);
        }

        private IntPtr AllocEntry(int roundedSize, bool inUse)
        {
            IntPtr ptr = Marshal.AllocHGlobal(roundedSize);

            lock (locker)
            {
                m_entries.Add(new Entry(ptr, roundedSize, inUse));
                MemUsage += roundedSize;
                TotalBuffers++;
            }

            return ptr;
        }

        /// <summary>
        /// Rounds up to a multiple of 1024, or of 131072 once size reaches 131072: 1500 gives 2048
        /// and 200000 gives 262144.
        /// </summary>
        private static int RoundUp(int size)
        {
            int roundToNearest = (size >= BIG_ROUND_AMOUNT) ? BIG_ROUND_AMOUNT : ROUND_AMOUNT;

            return ((size + roundToNearest - 1) / roundToNearest) * roundToNearest;
        }
		
        /// <summary>
        /// Finds the block by its pointer and marks it free for reuse without freeing memory; a
        /// pointer not in the list changes nothing.
        /// </summary>
        public void ReleaseBuffer(IntPtr alloc)
        {
            lock (locker)
            {
                for (int i = 0; i < m_entries.Count; i++)
                {
                    Entry e = m_entries[i];

                    if (e.buffer == alloc)
                    {
                        e.inUse = false;
                        BuffersInUse--;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Groups blocks by size, counts total and in-use blocks for each size, then sorts the
        /// groups from largest to smallest.
        /// </summary>
        [Conditional("DEBUG")]
        public void Dump()
        {
            Dictionary<int, EntryInfo> sizes = new Dictionary<int, EntryInfo>();

            EntryInfo info;
            foreach (Entry e in m_entries)
            {
                if (!sizes.TryGetValue(e.size, out info))
                {
                    info = new EntryInfo { Size = e.size };
                }

                info.Total++;
                if (e.inUse)
                {
                    info.InUse++;
                }
                // EntryInfo is a struct, so the updated copy must be stored back.
                sizes[e.size] = info;
            }

            List<EntryInfo> keys = new List<EntryInfo>(sizes.Values);
            keys.Sort();

            foreach (EntryInfo key in keys)
            {
            }
        }

        private struct EntryInfo : IComparable<EntryInfo>, IComparable
        {
            public int Size;

            public int Total;
            public int InUse;

            public int CompareTo(EntryInfo other)
            {
                // Reversed operands make sorting put larger sizes first.
                return other.Size.CompareTo(this.Size);
            }

            public override string ToString()
            {
                // Size is padded to seven digits; 3 in use of 4 reads 75.00.
                return string.Format("Size: {0:D7} {1} / {2} ({3:F2}%)", Size, InUse, Total, (InUse * 100f) / (Total));
            }

            public int CompareTo(object obj)
            {
                if (obj is EntryInfo)
                {
                    return CompareTo((EntryInfo)obj);
                }
                return -1;
            }
        }
    }
}
