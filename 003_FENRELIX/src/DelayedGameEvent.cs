namespace FENRELIX
{
    /// <summary>
    /// The pool of delayed events, set up at start with the other pools. Nothing takes an event
    /// from it: World.AddDelayedGameEvent keeps its own list of delayed actions.
    /// </summary>
    public class DelayedGameEvent : GameEvent
    {
        private static Pool<DelayedGameEvent> s_pool;

        public static void initPool()
        {
            s_pool = new Pool<DelayedGameEvent>(64, p => new DelayedGameEvent());
            PoolManager.Add(s_pool);
        }
    }
}
