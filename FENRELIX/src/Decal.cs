namespace FENRELIX
{
    /// <summary>
    /// A texture laid flat on the ground for a while (scorch marks, power circles); pooled.
    /// </summary>
    public sealed class Decal
    {
        private static Pool<Decal> s_pool;

        /// <summary>
        /// Makes the pool once; later calls keep it.
        /// </summary>
        public static void initPool()
        {
            if (s_pool == null)
            {
                s_pool = new Pool<Decal>(p => new Decal());
                PoolManager.Add(s_pool);
            }
        }
    }
}
