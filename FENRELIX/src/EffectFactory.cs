namespace FENRELIX
{
    /// <summary>
    /// Hands out effect parameter sets for draws made outside a frame's render commands (tools);
    /// pooled.
    /// </summary>
    public static class EffectFactory
    {
        private static Pool<RenderParams> s_pool;

        /// <summary>
        /// Makes the pool once; later calls keep it.
        /// </summary>
        public static void initPool()
        {
            if (s_pool == null)
            {
                s_pool = new Pool<RenderParams>(p => new RenderParams());
                PoolManager.Add(s_pool);
            }
        }
    }
}
