/*
 * Keeps at most one bloom effect and one EQ effect active. addEffect creates an effect only when
 * its slot is empty and applies it. update disposes an effect and frees its slot when the effect's
 * own update reports it is finished. reset ends and disposes both.
 */
using Microsoft.Xna.Framework.Graphics;
using FENRELIX.Code.DataStructures;

namespace FENRELIX
{
    public static class GlobalEffectManager
    {
        private static BloomGlobalEffect m_bloomEffect;
        private static EqGlobalEffect m_eqEffect;

        public static void addEffect(IGlobalEffectData effectData)
        {
            switch (effectData.EffectType)
            {
                case GlobalEffectData.GlobalEffectType.BLOOM:
                    // When a bloom effect already exists, the new effectData is not used; the
                    // existing effect is applied again. Effect types other than bloom and EQ are
                    // ignored.
                    if (m_bloomEffect == null) m_bloomEffect = BloomGlobalEffect.create(App.getFullscreenBloom(), effectData);
                    m_bloomEffect.apply();
                    break;
                case GlobalEffectData.GlobalEffectType.EQ:
                    if (m_eqEffect == null) m_eqEffect = EqGlobalEffect.create(effectData);
                    m_eqEffect.apply();
                    break;
            }
        }

        public static void update(float elapsedSeconds)
        {
            // Bloom
            {
                if (m_bloomEffect != null)
                {
                    // A true result means the effect has finished, so it is disposed and the slot
                    // is cleared for the next addEffect to fill.
                    if (m_bloomEffect.update(elapsedSeconds))
                    {
                        m_bloomEffect.Dispose();
                        m_bloomEffect = null;
                    }
                }
            }
            
            // EQ
            {
                if (m_eqEffect != null)
                {
                    if (m_eqEffect.update(elapsedSeconds))
                    {
                        m_eqEffect.Dispose();
                        m_eqEffect = null;
                    }
                }
            }
        }

        public static void reset()
        {
            if (m_bloomEffect != null)
            {
                // end is called before Dispose here, which the finished-effect path in update does
                // not do.
                m_bloomEffect.end();
                m_bloomEffect.Dispose();
            }

            m_bloomEffect = null;

            if (m_eqEffect != null)
            {
                m_eqEffect.end();
                m_eqEffect.Dispose();
            }

            m_eqEffect = null;
        }
    }
}
