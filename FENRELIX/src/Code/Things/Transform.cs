using System;

namespace FENRELIX.Code.Things
{
    /// <summary>
    /// A change applied to a target over time (fade, scale, turn, float, move). The owner calls
    /// start once, then update each frame until finished; a chained transform starts when this
    /// one finishes.
    /// </summary>
    public abstract class Transform : IDisposable
    {
        protected object m_target;

        public Transform Next { get; private set; }
        public bool Started { get; private set; }

        protected void init(object target)
        {
            defaults();
            m_target = target;
        }

        protected virtual void defaults()
        {
            m_target = null;
            Next = null;
            Started = false;
        }

        /// <summary>
        /// The next transform to run on the same target once this one finishes.
        /// </summary>
        public void chainTo(Transform next)
        {
            Next = next;
        }

        public void Begin()
        {
            Started = true;
            start();
        }

        public virtual void start()
        {
        }

        public abstract void update(float elapsedSec);

        public abstract bool finished();

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    /// <summary>
    /// Shared base of the transforms that move one float value of a VisualFx from its value at
    /// start to a target over a duration.
    /// </summary>
    public abstract class ValueTransform : Transform
    {
        protected float m_start;
        protected float m_end;
        protected float m_duration;
        protected float m_elapsed;

        protected VisualFx Fx
        {
            get { return m_target as VisualFx; }
        }

        protected void init(VisualFx target, float end, float duration)
        {
            init(target);
            m_end = end;
            m_duration = duration;
        }

        protected override void defaults()
        {
            base.defaults();
            m_start = m_end = m_duration = m_elapsed = 0f;
        }

        protected abstract float GetValue();
        protected abstract void SetValue(float value);

        public override void start()
        {
            m_elapsed = 0f;
            m_start = GetValue();
        }

        public override void update(float elapsedSec)
        {
            m_elapsed = Math.Min(m_elapsed + elapsedSec, m_duration);
            float fraction = m_duration > 0 ? m_elapsed / m_duration : 1f;
            SetValue(m_start + (m_end - m_start) * fraction);
        }

        public override bool finished()
        {
            return m_elapsed >= m_duration;
        }
    }
}
