using System;
using FENRELIX.Code.Things;

namespace FENRELIX
{
    /// <summary>
    /// Pooled event that waits until its trigger returns true, then runs its action once.
    /// </summary>
    public class TriggeredGameEvent : GameEvent
    {
        private static Pool<TriggeredGameEvent> s_pool;

        public static void initPool()
        {
            s_pool = new Pool<TriggeredGameEvent>(64, p => new TriggeredGameEvent(p));
            PoolManager.Add(s_pool);
        }

        public static TriggeredGameEvent Create(Func<bool> trigger, Action action)
        {
            TriggeredGameEvent evt = s_pool.Fetch();
            evt.Init();
            evt._trigger = trigger;
            evt._action = action;
            return evt;
        }

        private readonly Pool<TriggeredGameEvent> _pool;
        private Func<bool> _trigger;
        private Action _action;

        private TriggeredGameEvent(Pool<TriggeredGameEvent> pool)
        {
            _pool = pool;
        }

        public override LifeStatus Update()
        {
            if (!_trigger())
                return LifeStatus.ALIVE;

            _action?.Invoke();
            return LifeStatus.DEAD;
        }

        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                _trigger = null;
                _action = null;
                _pool.Release(this);
            }
        }
    }
}
