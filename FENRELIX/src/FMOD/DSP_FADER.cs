/*
 * Parameter indices for FMOD's fader DSP: GAIN is 0 and OVERALL_GAIN is 1.
 */
namespace FMOD
{
    public enum DSP_FADER : int
    {
        GAIN,
        OVERALL_GAIN
    }
}
