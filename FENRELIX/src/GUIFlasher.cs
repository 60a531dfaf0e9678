using System;
using Microsoft.Xna.Framework;

namespace FENRELIX
{
    /// <summary>
    /// The flash of one GUI component: a value that swings between Min and Max Speed times a
    /// second, starting at Max. By default it scales the component's opacity; as a colour lerp it
    /// blends the component's colour toward Color instead. A negative TimeRemaining flashes until
    /// stopped.
    /// </summary>
    public class GUIFlasher
    {
        public bool Active;
        public Color Color = Color.White;
        public float Speed = 1f;
        public float Min = 0.4f;
        public float Max = 1f;
        public float Time;
        public float TimeRemaining = -1f;
        public bool ExpireAfterCycle;
        public bool ColorLerp;

        public void Start(Color color, float speed, float duration)
        {
            Active = true;
            Color = color;
            Speed = speed;
            Time = 0f;
            TimeRemaining = duration;
            ExpireAfterCycle = false;
            ColorLerp = false;
        }

        public void Stop()
        {
            Active = false;
            ExpireAfterCycle = false;
            ColorLerp = false;
        }

        public void Update(float elapsedSeconds)
        {
            if (!Active) return;
            Time += elapsedSeconds;
            if (TimeRemaining >= 0f)
            {
                TimeRemaining -= elapsedSeconds;
                if (TimeRemaining <= 0f) Stop();
            }
            if (ExpireAfterCycle && Time * Speed >= 1f) Stop();
        }

        /// <summary>
        /// Max at the start of each cycle, Min half way through.
        /// </summary>
        public float Value
        {
            get { return Min + (Max - Min) * (0.5f + 0.5f * (float)Math.Cos(Time * Speed * MathHelper.TwoPi)); }
        }

        public void SyncWith(GUIFlasher other)
        {
            Time = other.Time;
        }

        /// <summary>
        /// A pulse shared by everything on screen: between min and max, advancing speed of a cycle
        /// per 60th of a second of screen time.
        /// </summary>
        public static float getCurrentValue(float min, float max, float speed)
        {
            double cycles = ScreenManager.ElapsedTime * 60.0 * speed;
            return min + (max - min) * (0.5f - 0.5f * (float)Math.Cos(cycles * Math.PI * 2.0));
        }
    }
}
