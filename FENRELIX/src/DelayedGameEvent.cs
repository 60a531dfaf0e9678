using System;
using FENRELIX.Code.Things;

namespace FENRELIX
{
    /// <summary>
    /// Pooled event that runs an action once, after a delay in world seconds.
    /// </summary>
    public class DelayedGameEvent : GameEvent
    {
        private static Pool<DelayedGameEvent> s_pool;

        public static void initPool()
        {
            s_pool = new Pool<DelayedGameEvent>(64, p => new DelayedGameEvent(p));
            PoolManager.Add(s_pool);
        }

        public static DelayedGameEvent Create(float delay, Action action)
        {
            DelayedGameEvent evt = s_pool.Fetch();
            evt.Init();
            evt._action = action;
            evt._timeRemaining = delay;
            return evt;
        }

        private readonly Pool<DelayedGameEvent> _pool;
        private Action _action;
        private float _timeRemaining;

        private DelayedGameEvent(Pool<DelayedGameEvent> pool)
        {
            _pool = pool;
        }

        /// <summary>
        /// The action runs on the tick that takes the remaining time to zero or below.
        /// </summary>
        public override LifeStatus Update(float elapsedSeconds)
        {
            _timeRemaining -= elapsedSeconds;
            if (_timeRemaining > 0f)
                return LifeStatus.ALIVE;

            _action?.Invoke();
            return LifeStatus.DEAD;
        }

        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                _action = null;
                _pool.Release(this);
            }
        }
    }
}
