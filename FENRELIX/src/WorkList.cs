using System;
using System.Collections.Generic;

namespace FENRELIX
{
    /// <summary>
    /// Growable array with its storage exposed: Items may be longer than Count, the indexer
    /// returns a reference into Items, and Count may be set directly to truncate.
    /// </summary>
    public class WorkList<T>
    {
        public T[] Items;

        public int Count { get; set; }

        public WorkList() : this(16)
        {
        }

        public WorkList(int capacity)
        {
            Items = new T[Math.Max(capacity, 1)];
        }

        public ref T this[int index] => ref Items[index];

        public void Add(T item)
        {
            if (Count == Items.Length)
                Array.Resize(ref Items, Items.Length * 2);
            Items[Count++] = item;
        }

        public void AddList(List<T> list)
        {
            if (Count + list.Count > Items.Length)
                Array.Resize(ref Items, Math.Max(Items.Length * 2, Count + list.Count));
            list.CopyTo(Items, Count);
            Count += list.Count;
        }

        /// <summary>
        /// Empties the list; the old items stay in Items until overwritten.
        /// </summary>
        public void Clear()
        {
            Count = 0;
        }

        /// <summary>
        /// Empties the list and drops the references it held, e.g. before the owner is pooled.
        /// </summary>
        public void Reset()
        {
            Array.Clear(Items, 0, Count);
            Count = 0;
        }
    }
}
