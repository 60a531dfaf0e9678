using System;
using FENRELIX.Code.Things;

namespace FENRELIX
{
    /// <summary>
    /// Base of the pooled events: whoever runs one calls Update(elapsedSeconds) each tick until it
    /// returns DEAD and then disposes it, which returns it to its pool. Init clears the disposed
    /// mark when a pooled event is reused.
    /// </summary>
    public abstract class GameEvent : IDisposable
    {
        public bool IsDisposed { get; private set; }

        protected void Init()
        {
            IsDisposed = false;
        }

        public virtual LifeStatus Update()
        {
            return LifeStatus.DEAD;
        }

        public virtual LifeStatus Update(float elapsedSeconds)
        {
            return Update();
        }

        /// <summary>
        /// Dispose(true) runs while IsDisposed is still false, so a subclass releases itself to its
        /// pool exactly once.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            IsDisposed = true;
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
