namespace FENRELIX
{
    /// <summary>
    /// The pool of triggered events, set up at start with the other pools. Nothing takes an event
    /// from it.
    /// </summary>
    public class TriggeredGameEvent : GameEvent
    {
        private static Pool<TriggeredGameEvent> s_pool;

        public static void initPool()
        {
            s_pool = new Pool<TriggeredGameEvent>(64, p => new TriggeredGameEvent());
            PoolManager.Add(s_pool);
        }
    }
}
