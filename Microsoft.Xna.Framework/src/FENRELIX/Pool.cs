using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace FENRELIX
{
    /// <summary>
    /// Generic pool
    /// Factory function is passed in as a delegate because generics do not support new() constructor
    /// </summary>
    public class Pool<T> : IPool
        where T : class
    {
        private const int DEFAULT_SIZE = 32;

        // Queue is the fastest collection type
        // it is implemented as a ring buffer
        private Queue<T> queue;
        /// <summary>
        /// The factory receives the pool itself, so a new item can keep a reference to the pool it
        /// will be released to.
        /// </summary>
        private System.Func<Pool<T>, T> factory;

        private int initialCapacity;

        public Pool(System.Func<Pool<T>, T> factory)
            : this(DEFAULT_SIZE, factory)
        {
        }

        public Pool(int size, System.Func<Pool<T>, T> factory)
        {
            this.initialCapacity = size;
            this.queue = new Queue<T>(size);
            this.factory = factory;
        }

        /// <summary>
        /// Clears and resets the pool to its initial state.
        /// Useful when entering/leaving gameplay or other such contexts
        /// where you want to immediately recycle pool memory
        /// </summary>
        public void Init()
        {
            Clear();

            for (int i = 0; i < initialCapacity; ++i)
            {
                System.Object obj = factory(this);
                queue.Enqueue((T)obj);
            }
        }

        public void Clear()
        {
            queue.Clear();
        }

        /// <summary>
        /// From the Pool interface
        /// </summary>
        System.Object IPool.Fetch()
        {
            return Fetch();
        }

        /// <summary>
        /// Never waits and never returns an item from an empty queue: when the queue is empty, the
        /// factory builds a new item.
        /// </summary>
        public T Fetch()
        {
            T item = null;

            if (queue.Count > 0)
            {
                item = queue.Dequeue();
            }
            else
            {
                item = factory(this);
            }

            return item;
        }

        /// <summary>
        /// There is no duplicate check. An item released twice is queued twice and can be handed to
        /// two callers.
        /// </summary>
        public void Release(T item)
        {
            queue.Enqueue(item);
        }

        private int fetchCount = 0;

        private int highWatermark = 0;

        [Conditional("DEBUG")]
        void IncrementFetchCount()
        {
            fetchCount++;
            highWatermark = System.Math.Max(fetchCount, highWatermark);
        }

        [Conditional("DEBUG")]
        void DecrementFetchCount()
        {
            fetchCount--;
        }

        [Conditional("DEBUG")]
        public void LogStats(string name)
        {
        }
    }
}
