using System;
using Microsoft.Xna.Framework;

namespace FENRELIX.Code.Things
{
    /// <summary>
    /// A colour that blinks on and off at a rate (blinks per second) for a duration. The drawing
    /// shader lerps towards the colour by its current alpha.
    /// </summary>
    public sealed class Flasher : IDisposable
    {
        private Color m_color;
        private float m_speed;
        private float m_duration;
        private float m_elapsed;

        public bool IsDisposed { get; private set; }

        internal void init(Color color, float speed, float duration)
        {
            m_color = color;
            m_speed = speed;
            m_duration = duration;
            m_elapsed = 0f;
            IsDisposed = false;
        }

        public void update(float elapsedSeconds)
        {
            m_elapsed += elapsedSeconds;
        }

        public bool hasExpired()
        {
            return m_elapsed >= m_duration;
        }

        /// <summary>
        /// The flash colour with alpha at the current blink strength, 0 when expired.
        /// </summary>
        public Color getFlashedOpacityColor()
        {
            if (hasExpired()) return Functions.setOpacity(m_color, 0f);
            float strength = (float)Math.Abs(Math.Sin(m_elapsed * Math.PI * Math.Max(m_speed, 0.001f)));
            return Functions.setOpacity(m_color, strength * m_color.A / 255f);
        }

        public void Dispose()
        {
            if (IsDisposed) return;
            IsDisposed = true;
            FlasherFactory.release(this);
        }
    }
}
