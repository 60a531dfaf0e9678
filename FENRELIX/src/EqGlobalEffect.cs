/*
 * Pooled global effect: a static pool builds instances through the private constructor, create
 * fetches one and initialises it from the data, and Dispose returns it to its owning pool before
 * base disposal.
 */
using System.Diagnostics;
using FENRELIX;
using Microsoft.Xna.Framework;

namespace FENRELIX
{
    public sealed class EqGlobalEffect : GlobalEffect
    {
        /// <summary>
        /// Shared pool, registered with PoolManager once when the type is first used.
        /// </summary>
        private static Pool<EqGlobalEffect> s_pool;
        private Pool<EqGlobalEffect> m_pool;

        static EqGlobalEffect()
        {
            s_pool = new Pool<EqGlobalEffect>(p => new EqGlobalEffect(p));
            PoolManager.Add(s_pool);
        }

        public static EqGlobalEffect create( IGlobalEffectData data )
        {
            EqGlobalEffect e = s_pool.Fetch();
            e.init(data);

            return e;
        }

        private EqGlobalEffect( Pool<EqGlobalEffect> pool )
        {
            m_pool = pool;
        }

        public override void updateFadeIn( float elapsedSeconds )
        {
            float curTime = World.ElapsedTime;
            Debug.Assert(curTime >= m_startTime);

            // Elapsed fade-in time over FadeIn, scaled by Fraction; e.g. 1 s into a 2 s fade with
            // Fraction 0.8 gives 0.4.
            float fraction = (curTime - m_startTime) / m_data.FadeIn * m_data.Fraction;
        }

        public override void updateFadeOut( float elapsedSeconds )
        {
            float curTime = World.ElapsedTime;
            Debug.Assert(curTime >= m_durationEndTime);

            // Same scaling measured from the duration end, e.g. 0.5 s into a 1 s fade-out with
            // Fraction 1 gives 0.5.
            float fraction = (curTime - m_durationEndTime) / m_data.FadeOut * m_data.Fraction;
        }

        protected override void Dispose( bool disposing )
        {
            if (!IsDisposed)
            {
                m_pool.Release(this);
            }

            base.Dispose(disposing);
        }
    }
}
