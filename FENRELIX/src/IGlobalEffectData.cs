namespace FENRELIX
{
    /// <summary>
    /// What a global (whole-screen) effect plays: which kind, the named setting it goes to, how
    /// strongly (Fraction), and its fade-in, hold (Duration) and fade-out times in seconds.
    /// </summary>
    public interface IGlobalEffectData
    {
        GlobalEffectData.GlobalEffectType EffectType { get; }
        float Fraction { get; }
        float FadeIn { get; }
        float FadeOut { get; }
        float Duration { get; }
        string Setting { get; }
        SoundCue Sound { get; }
    }
}
