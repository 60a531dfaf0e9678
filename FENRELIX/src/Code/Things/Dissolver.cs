using Microsoft.Xna.Framework;

namespace FENRELIX.Code.Things
{
    /// <summary>
    /// A dissolve over world time: the fraction runs from 0 at the start time to 1 after the
    /// duration, and the Dissolve shader eats away that much of the sprite.
    /// </summary>
    public class Dissolver
    {
        private readonly float m_startTime;
        private readonly float m_duration;

        public Dissolver(float startTime, float duration)
        {
            m_startTime = startTime;
            m_duration = duration;
        }

        public float getFraction(float now)
        {
            return m_duration > 0f ? MathHelper.Clamp((now - m_startTime) / m_duration, 0f, 1f) : 1f;
        }

        public float getFraction()
        {
            return getFraction(World.ElapsedTime);
        }

        public bool hasExpired(float now)
        {
            return getFraction(now) >= 1f;
        }

        public bool hasExpired()
        {
            return hasExpired(World.ElapsedTime);
        }
    }
}
