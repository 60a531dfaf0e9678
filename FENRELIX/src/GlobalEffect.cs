using System;

namespace FENRELIX
{
    /// <summary>
    /// A whole-screen effect that fades in, holds and fades out on world time. update returns
    /// true once it has faded out (after calling end).
    /// </summary>
    public abstract class GlobalEffect : IDisposable
    {
        protected IGlobalEffectData m_data;
        protected float m_startTime;
        protected float m_durationEndTime;
        private bool m_ended;

        public bool IsDisposed { get; private set; }

        protected void init(IGlobalEffectData data)
        {
            m_data = data;
            IsDisposed = false;
            m_ended = false;
            setTimes();
        }

        private void setTimes()
        {
            m_startTime = World.ElapsedTime;
            m_durationEndTime = m_startTime + m_data.FadeIn + m_data.Duration;
        }

        /// <summary>
        /// Starts (or restarts) the effect from its fade-in.
        /// </summary>
        public virtual void apply()
        {
            m_ended = false;
            setTimes();
        }

        public bool update(float elapsedSeconds)
        {
            float now = World.ElapsedTime;
            if (now < m_startTime + m_data.FadeIn)
            {
                updateFadeIn(elapsedSeconds);
            }
            else if (now < m_durationEndTime)
            {
                updateHold(elapsedSeconds);
            }
            else if (now < m_durationEndTime + m_data.FadeOut)
            {
                updateFadeOut(elapsedSeconds);
            }
            else
            {
                end();
                return true;
            }
            return false;
        }

        public abstract void updateFadeIn(float elapsedSeconds);

        public virtual void updateHold(float elapsedSeconds)
        {
        }

        public abstract void updateFadeOut(float elapsedSeconds);

        /// <summary>
        /// Puts the screen back as it was before the effect; runs once.
        /// </summary>
        public void end()
        {
            if (m_ended)
            {
                return;
            }
            m_ended = true;
            onEnd();
        }

        protected virtual void onEnd()
        {
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            IsDisposed = true;
        }
    }
}
