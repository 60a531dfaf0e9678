/*
 * Runs a caller-supplied per-frame delegate until it returns DEAD or its time budget runs out,
 * recycling instances through a static pool. InitPool must run before Create, which fetches an
 * instance and reinitializes it. Disposing an instance that is not yet disposed releases it back
 * to the pool it came from.
 */
using FENRELIX.Code.Things;
using Microsoft.Xna.Framework;

namespace FENRELIX
{
    /// <summary>
    /// Performs a function for a time limited period and then disappears. This can also be terminated early (ending when the function returns DEAD)
    /// </summary>
    public class UpdateGameEvent : GameEvent
    {
        static Pool<UpdateGameEvent> s_pool;
        public delegate LifeStatus InternalUpdate(float elapsedSeconds);

        InternalUpdate _update;
        float _timeRemaining;
        Pool<UpdateGameEvent> _pool;
        public static void InitPool()
        {
            // The factory hands the pool to each new instance, so Dispose can release it back to
            // that pool.
            s_pool = new Pool<UpdateGameEvent>(64, p => new UpdateGameEvent(p));
            PoolManager.Add(s_pool);
        }
        public static void LogPoolStats()
        {
        }
        /// <summary>
        /// With the default float.MaxValue duration, only the delegate returning DEAD ends the
        /// event in practice.
        /// </summary>
        public static UpdateGameEvent Create(InternalUpdate update, float duration = float.MaxValue)
        {
            UpdateGameEvent evt = s_pool.Fetch();
            evt.Init(update, duration);
            return evt;
        }

        private UpdateGameEvent(Pool<UpdateGameEvent> pool)
        {
            _pool = pool;
        }
        public void Init(InternalUpdate update, float duration = float.MaxValue)
        {
            Init();
            _update = update;
            _timeRemaining = duration;
        }

        public override LifeStatus Update(float elapsedSeconds)
        {
            // The delegate runs before time is deducted, so it also runs on the frame in which
            // time expires. With duration 1 and 0.5-second frames it runs three times: 0.5 left,
            // then 0 and still alive, then -0.5 and dead.
            if(_update(elapsedSeconds) == LifeStatus.DEAD)
            {
                return LifeStatus.DEAD;
            }
            _timeRemaining -= elapsedSeconds;
            if(_timeRemaining < 0f)
            {
                return LifeStatus.DEAD;
            }
            return LifeStatus.ALIVE;
        }


        protected override void Dispose(bool disposing)
        {
            if(!IsDisposed)
            {
                _pool.Release(this);
            }
        }
    }
}
