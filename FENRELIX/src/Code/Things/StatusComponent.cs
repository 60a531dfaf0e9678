/*
 * Keeps two countdown timers for a unit: a full disable that blocks moving and attacking, and a
 * move-only disable. The disable methods extend them, Update counts them down, and the queries
 * compare them with zero.
 */
namespace FENRELIX.Code.Things
{
    /// <summary>
    /// Timed restrictions on a unit: stunned (no move, no attack) and rooted (no move). Timers
    /// count down in Update.
    /// </summary>
    public sealed class StatusComponent : ThingComponent
    {
        private float m_disabledTime;
        private float m_moveDisabledTime;

        public StatusComponent(Unit owner) : base(owner)
        {
        }

        public override void Reset()
        {
            m_disabledTime = 0f;
            m_moveDisabledTime = 0f;
        }

        public bool IsCompletelyDisabled()
        {
            return m_disabledTime > 0f;
        }

        public bool CanMove
        {
            get { return m_disabledTime <= 0f && m_moveDisabledTime <= 0f; }
        }

        public bool CanAttack
        {
            get { return m_disabledTime <= 0f; }
        }

        public void disableForDuration(float duration)
        {
            // Keeps the longer of the remaining and new durations: 2 s left and a new 1 s stun
            // still leaves 2 s.
            if (duration > m_disabledTime) m_disabledTime = duration;
        }

        public void disableMoveForDuration(float duration)
        {
            if (duration > m_moveDisabledTime) m_moveDisabledTime = duration;
        }

        public void Update(float elapsedSeconds)
        {
            // A timer may drop below zero; any value at or under zero counts as expired.
            if (m_disabledTime > 0f) m_disabledTime -= elapsedSeconds;
            if (m_moveDisabledTime > 0f) m_moveDisabledTime -= elapsedSeconds;
        }
    }
}
