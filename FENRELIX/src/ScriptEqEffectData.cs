/*
 * A value-type EQ effect description built from script values. It always reports type EQ, an empty
 * setting and an invalid sound cue.
 */
using Microsoft.Xna.Framework;

namespace FENRELIX
{
    public struct ScriptEqEffectData : IGlobalEffectData
    {
        public GlobalEffectData.GlobalEffectType EffectType { get { return GlobalEffectData.GlobalEffectType.EQ; } }
        public float Fraction { get; private set; }
        public float FadeIn { get; private set; }
        public float FadeOut { get; private set; }
        public float Duration { get; private set; }
        public string Setting { get { return ""; } }
        public SoundCue Sound { get { return SoundCue.InvalidCue; } }

        /// <summary>
        /// Fraction is clamped to 0..1, so 1.5 becomes 1. The fade and duration values are stored
        /// unchecked. Because this is a struct, init called on a copy leaves the original
        /// unchanged.
        /// </summary>
        public void init(float frac, float fadeIn, float fadeOut, float duration)
        {
            Fraction = frac;
            Fraction = MathHelper.Clamp(Fraction, 0, 1);
            FadeIn = fadeIn;
            FadeOut = fadeOut;
            Duration = duration;
        }
    }
}
