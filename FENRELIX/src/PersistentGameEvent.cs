/*
 * Runs a caller-supplied update action every tick until a finish predicate returns true or a time
 * limit passes, reusing instances from a shared pool. InitPool must run before Create, and Dispose
 * gives the instance back to the pool it came from.
 */
using System;
using System.Diagnostics;
using FENRELIX.Code.Helpers;
using FENRELIX.Code.Things;

namespace FENRELIX
{
    public partial class PersistentGameEvent : GameEvent
    {
        private static Pool<PersistentGameEvent> s_pool;

        public static void InitPool()
        {
            // The factory passes the pool into each new instance so that Dispose can release the
            // instance to it.
            s_pool = new Pool<PersistentGameEvent>(64, p => new PersistentGameEvent(p));
            PoolManager.Add(s_pool);
        }

        public static void LogPoolStats()
        {
            s_pool.LogStats("persistent game events");
        }

        /// <summary>
        /// Fetches an instance from the pool and sets it up with a finish predicate; s_pool must
        /// already exist.
        /// </summary>
        public static PersistentGameEvent Create(Action update, Func<bool> isFinished)
        {
            PersistentGameEvent pge = s_pool.Fetch();
            pge.Init(update, isFinished);
            return pge;
        }

        private Action _update;
        private Func<bool> _isFinished;
        private float _endTime;

        private Pool<PersistentGameEvent> _pool;

        private PersistentGameEvent(Pool<PersistentGameEvent> pool)
        {
            _pool = pool;
        }

        public void Init(Action update, Func<bool> isFinished)
        {
            System.Diagnostics.Debug.Assert(update != null, "null update function");

            Init();

            _update = update;
            _isFinished = isFinished;
        }

        /// <summary>
        /// In the duration form, the end time is World.ElapsedTime plus duration. A duration of 2
        /// started at time 10 ends once time passes 12.
        /// </summary>
        public void Init(Action update, float duration)
        {
            System.Diagnostics.Debug.Assert(update != null, "null update function");

            Init();

            _update = update;
            _isFinished = null;
            _endTime = World.ElapsedTime + duration;
        }

        /// <summary>
        /// The update runs before the end test, so it also runs on the tick when the event ends. A
        /// predicate, when present, replaces the end-time test.
        /// </summary>
        public override LifeStatus Update()
        {
            _update();
            
            if (_isFinished != null)
            {
                if (_isFinished())
                {
                    return LifeStatus.DEAD;
                }
            }
            else if (World.isTimePast(_endTime))
            {
                return LifeStatus.DEAD;
            }

            return LifeStatus.ALIVE;
        }

        protected override void Dispose(bool disposing)
        {
            // The instance is released to the pool only while IsDisposed is false.
            if (!IsDisposed)
            {
                _pool.Release(this);
            }
        }
    }
}
