using Microsoft.Xna.Framework;

namespace FENRELIX
{
    /// <summary>
    /// The stepped form body transitions use: time is advanced by Update (or set by
    /// SetFraction) instead of read from a clock, and the value can ease in and out and ping-pong
    /// between the ends.
    /// </summary>
    public sealed partial class TransitionHelper
    {
        private float m_stepElapsed;
        private float m_stepFraction = -1f;

        public float EaseIn { get; set; }
        public float EaseOut { get; set; }
        public bool PingPong { get; set; }

        /// <summary>
        /// A stepped transition from start to target over duration seconds; phaseOffset (0 to 1)
        /// starts it part of the way through.
        /// </summary>
        public static TransitionHelper Create(float start, float target, float duration, float phaseOffset)
        {
            TransitionHelper helper = s_pool != null ? s_pool.Fetch() : new TransitionHelper(0, 0, 0);
            helper.reset(start, target, duration);
            helper.SmoothStep = false;
            helper.EaseIn = 0f;
            helper.EaseOut = 0f;
            helper.PingPong = false;
            helper.m_stepElapsed = phaseOffset * duration;
            helper.m_stepFraction = -1f;
            helper.m_isDoneFunc = helper.IsStepDone;
            return helper;
        }

        /// <summary>
        /// Returns a helper to the pool and clears the field holding it.
        /// </summary>
        public static void Clear(ref TransitionHelper field)
        {
            if (field != null)
            {
                field.m_isDoneFunc = field.isDone;
                if (s_pool != null) s_pool.Release(field);
            }
            field = null;
        }

        public void Update(float elapsedSeconds)
        {
            m_stepElapsed += elapsedSeconds;
            m_stepFraction = -1f;
        }

        /// <summary>
        /// Puts the transition at a fraction of its way (0 to 1) until the next Update.
        /// </summary>
        public void SetFraction(float fraction)
        {
            m_stepFraction = MathHelper.Clamp(fraction, 0f, 1f);
        }

        /// <summary>
        /// Heads for a new target from the current value over duration.
        /// </summary>
        public void SetNewTarget(float target, float duration)
        {
            float current = CalcCurrentValue();
            reset(current, target, duration);
            m_stepElapsed = 0f;
            m_stepFraction = -1f;
        }

        public float CalcCurrentValue()
        {
            float fraction = m_stepFraction >= 0f ? m_stepFraction : StepFraction();
            if (EaseIn > 0f || EaseOut > 0f)
            {
                // Ease-in and ease-out bend the start and end of the curve towards flat.
                float eased = fraction;
                if (EaseIn > 0f && fraction < EaseIn) eased = fraction * fraction / (2f * EaseIn);
                else if (EaseOut > 0f && fraction > 1f - EaseOut) eased = 1f - (1f - fraction) * (1f - fraction) / (2f * EaseOut);
                fraction = MathHelper.Clamp(eased, 0f, 1f);
            }
            return SmoothStep ? MathHelper.SmoothStep(StartValue, EndValue, fraction) : MathHelper.Lerp(StartValue, EndValue, fraction);
        }

        /// <summary>
        /// Done once the stepped time reaches the duration; ping-pong transitions never end.
        /// </summary>
        public bool IsStepDone()
        {
            return !PingPong && StepFraction() >= 1f;
        }

        private float StepFraction()
        {
            float duration = Duration;
            if (duration <= 0f) return 1f;
            float t = m_stepElapsed / duration;
            if (!PingPong) return MathHelper.Clamp(t, 0f, 1f);
            float cycle = t % 2f;
            return cycle <= 1f ? cycle : 2f - cycle;
        }

    }
}
