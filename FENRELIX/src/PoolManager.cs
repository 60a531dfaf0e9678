using System.Collections.Generic;

namespace FENRELIX
{
    /// <summary>
    /// Registry of the game's object pools, so that all of them can be refilled at once.
    /// </summary>
    public static class PoolManager
    {
        private static readonly List<IPool> s_pools = new List<IPool>();

        public static void Add(IPool pool)
        {
            lock (s_pools)
            {
                if (!s_pools.Contains(pool))
                    s_pools.Add(pool);
            }
        }

        public static void add(IPool pool)
        {
            Add(pool);
        }

        /// <summary>
        /// Empties every registered pool and fills it again to its initial size.
        /// </summary>
        public static void Init()
        {
            lock (s_pools)
            {
                foreach (var pool in s_pools)
                    pool.Init();
            }
        }
    }
}
