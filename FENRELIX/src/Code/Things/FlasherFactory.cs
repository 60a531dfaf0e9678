/*
 * Flashers are fetched from a shared Pool and set up by Flasher.init with the new colour, speed
 * and duration. Flasher.Dispose hands them back through release.
 */
using Microsoft.Xna.Framework;

namespace FENRELIX.Code.Things
{
    /// <summary>
    /// Hands out pooled flashers; init must run before create.
    /// </summary>
    public static class FlasherFactory
    {
        private static Pool<Flasher> s_pool = new Pool<Flasher>(64, p => new Flasher());

        public static void init()
        {
            // Replaces the pool and registers the new one with PoolManager. release always returns
            // to the current s_pool.
            s_pool = new Pool<Flasher>(64, p => new Flasher());
            PoolManager.Add(s_pool);
        }

        public static Flasher create(Color color, float speed, float duration)
        {
            Flasher flasher = s_pool.Fetch();
            // init also clears IsDisposed, so a reused flasher can be disposed again.
            flasher.init(color, speed, duration);
            return flasher;
        }

        internal static void release(Flasher flasher)
        {
            s_pool.Release(flasher);
        }
    }
}
