using FENRELIX.Rendering;

namespace FENRELIX
{
    /// <summary>
    /// Blends the full-screen bloom to the data's named setting over the fade-in and back to the
    /// setting it had before over the fade-out.
    /// </summary>
    public sealed class BloomGlobalEffect : GlobalEffect
    {
        private BloomComponent m_bloom;
        private BloomSettings m_previousSettings;
        private bool m_fadingOut;

        public static BloomGlobalEffect create(BloomComponent bloom, IGlobalEffectData data)
        {
            var effect = new BloomGlobalEffect { m_bloom = bloom };
            effect.init(data);
            return effect;
        }

        public override void apply()
        {
            base.apply();
            if (m_previousSettings == null)
            {
                m_previousSettings = m_bloom.getTargetSettings();
            }
            m_fadingOut = false;
            m_bloom.LerpSettings(BloomSettings.getSettings(m_data.Setting), m_data.FadeIn);
        }

        public override void updateFadeIn(float elapsedSeconds)
        {
            // The bloom runs the fade-in itself: apply started LerpSettings over FadeIn.
        }

        public override void updateFadeOut(float elapsedSeconds)
        {
            if (!m_fadingOut)
            {
                m_fadingOut = true;
                m_bloom.LerpSettings(m_previousSettings, m_data.FadeOut);
            }
        }

        protected override void onEnd()
        {
            if (m_previousSettings != null)
            {
                m_bloom.changeSettings(m_previousSettings);
            }
        }
    }
}
