namespace FENRELIX
{
    /// <summary>
    /// The pool of triggered events, which the editor sets up with its other pools. Nothing takes
    /// an event from it, so the game does not create it.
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
