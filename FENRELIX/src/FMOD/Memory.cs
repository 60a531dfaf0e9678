/*
 * Declares managed mirrors of FMOD Core types that cross the native boundary: sequential-layout
 * structs, callback delegate signatures and DSP parameter enums. Sequential layout keeps field
 * order the same as the native definitions when these structs are marshaled, and the DSP_STATE
 * function tables hold delegates in a fixed order. Most callbacks return RESULT and pass native
 * handles, buffers and user data as IntPtr.
 */
using System;
using System.Runtime.InteropServices;

namespace FMOD
{
    /// <summary>
    /// A 3D placement: position and velocity, plus the forward and up vectors that together give
    /// its orientation.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ATTRIBUTES_3D
    {
        public VECTOR position;
        public VECTOR velocity;
        public VECTOR forward;
        public VECTOR up;
    }

    /// <summary>
    /// Custom distance rolloff: takes the channel handle and the distance and returns the
    /// attenuation to apply at that distance.
    /// </summary>
    public delegate float CB_3D_ROLLOFF_CALLBACK(IntPtr channelcontrol, float distance);

    public delegate RESULT CHANNELCONTROL_CALLBACK(IntPtr channelcontrol, CHANNELCONTROL_TYPE controltype, CHANNELCONTROL_CALLBACK_TYPE callbacktype, IntPtr commanddata1, IntPtr commanddata2);

    /// <summary>
    /// Memory hook signatures: alloc returns a new block of size bytes, realloc resizes ptr, and
    /// free releases it. Each also receives the memory type and a source string.
    /// </summary>
    public delegate IntPtr DSP_ALLOC_FUNC(uint size, MEMORY_TYPE type, StringWrapper sourcestr);

    /// <summary>
    /// FFT helpers handed to DSP code through DSP_STATE_DFT_FUNCTIONS; the forward form maps signal
    /// to dft, and the inverse maps dft back to signal.
    /// </summary>
    public delegate RESULT DSP_DFT_FFTREAL_FUNC(ref DSP_STATE dsp_state, int size, IntPtr signal, IntPtr dft, IntPtr window, int signalhop);

    public delegate RESULT DSP_DFT_IFFTREAL_FUNC(ref DSP_STATE dsp_state, int size, IntPtr dft, IntPtr signal, IntPtr window, int signalhop);

    public delegate void DSP_FREE_FUNC(IntPtr ptr, MEMORY_TYPE type, StringWrapper sourcestr);

    public delegate RESULT DSP_GETBLOCKSIZE_FUNC(ref DSP_STATE dsp_state, ref uint blocksize);

    /// <summary>
    /// Returns the DSP clock, plus the offset and length of the current block, through out
    /// parameters.
    /// </summary>
    public delegate RESULT DSP_GETCLOCK_FUNC(ref DSP_STATE dsp_state, out ulong clock, out uint offset, out uint length);

    public delegate RESULT DSP_GETLISTENERATTRIBUTES_FUNC(ref DSP_STATE dsp_state, ref int numlisteners, IntPtr attributes);

    public delegate RESULT DSP_GETSAMPLERATE_FUNC(ref DSP_STATE dsp_state, ref int rate);

    public delegate RESULT DSP_GETSPEAKERMODE_FUNC(ref DSP_STATE dsp_state, ref int speakermode_mixer, ref int speakermode_output);

    public delegate RESULT DSP_GETUSERDATA_FUNC(ref DSP_STATE dsp_state, out IntPtr userdata);

    public delegate void DSP_LOG_FUNC(DEBUG_FLAGS level, StringWrapper file, int line, StringWrapper function, StringWrapper format);

    /// <summary>
    /// Multiband EQ parameter indices. Bands A to E each take four consecutive slots in the order
    /// filter, frequency, Q, gain, so slot k of band b is 4b+k. For example, C_GAIN is 4*2+3 = 11,
    /// and E_GAIN, the last, is 19.
    /// </summary>
    public enum DSP_MULTIBAND_EQ : int
    {
        A_FILTER,
        A_FREQUENCY,
        A_Q,
        A_GAIN,
        B_FILTER,
        B_FREQUENCY,
        B_Q,
        B_GAIN,
        C_FILTER,
        C_FREQUENCY,
        C_Q,
        C_GAIN,
        D_FILTER,
        D_FREQUENCY,
        D_Q,
        D_GAIN,
        E_FILTER,
        E_FREQUENCY,
        E_Q,
        E_GAIN
    }

    /// <summary>
    /// Values for each band's FILTER parameter; DISABLED is 0.
    /// </summary>
    public enum DSP_MULTIBAND_EQ_FILTER_TYPE : int
    {
        DISABLED,
        LOWPASS_12DB,
        LOWPASS_24DB,
        LOWPASS_48DB,
        HIGHPASS_12DB,
        HIGHPASS_24DB,
        HIGHPASS_48DB,
        LOWSHELF,
        HIGHSHELF,
        PEAKING,
        BANDPASS,
        NOTCH,
        ALLPASS
    }

    public enum DSP_PAN_2D_STEREO_MODE_TYPE : int
    {
        DISTRIBUTED,
        DISCRETE
    }

    public delegate RESULT DSP_PAN_GETROLLOFFGAIN_FUNC(ref DSP_STATE dsp_state, DSP_PAN_3D_ROLLOFF_TYPE rolloff, float distance, float mindistance, float maxdistance, out float gain);

    public delegate RESULT DSP_PAN_SUMMONOMATRIX_FUNC(ref DSP_STATE dsp_state, int sourceSpeakerMode, float lowFrequencyGain, float overallGain, IntPtr matrix);

    public delegate RESULT DSP_PAN_SUMMONOTOSURROUNDMATRIX_FUNC(ref DSP_STATE dsp_state, int targetSpeakerMode, float direction, float extent, float lowFrequencyGain, float overallGain, int matrixHop, IntPtr matrix);

    public delegate RESULT DSP_PAN_SUMSTEREOMATRIX_FUNC(ref DSP_STATE dsp_state, int sourceSpeakerMode, float pan, float lowFrequencyGain, float overallGain, int matrixHop, IntPtr matrix);

    public delegate IntPtr DSP_REALLOC_FUNC(IntPtr ptr, uint size, MEMORY_TYPE type, StringWrapper sourcestr);

    /// <summary>
    /// Field order must match the native function table, so these delegate fields cannot be
    /// reordered.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct DSP_STATE_DFT_FUNCTIONS
    {
        public DSP_DFT_FFTREAL_FUNC fftreal;
        public DSP_DFT_IFFTREAL_FUNC inversefftreal;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct DSP_STATE_PAN_FUNCTIONS
    {
        public DSP_PAN_SUMMONOMATRIX_FUNC summonomatrix;
        public DSP_PAN_SUMSTEREOMATRIX_FUNC sumstereomatrix;
        public DSP_PAN_SUMSURROUNDMATRIX_FUNC sumsurroundmatrix;
        public DSP_PAN_SUMMONOTOSURROUNDMATRIX_FUNC summonotosurroundmatrix;
        public DSP_PAN_SUMSTEREOTOSURROUNDMATRIX_FUNC sumstereotosurroundmatrix;
        public DSP_PAN_GETROLLOFFGAIN_FUNC getrolloffgain;
    }

    /// <summary>
    /// File-system override callbacks: open reports file size and handle through ref parameters,
    /// read reports bytesread for a request of sizebytes, seek moves to pos, and the async pair
    /// passes an info pointer.
    /// </summary>
    public delegate RESULT FILE_ASYNCCANCEL_CALLBACK(IntPtr info, IntPtr userdata);

    public delegate RESULT FILE_ASYNCDONE_FUNC(IntPtr info, RESULT result);

    public delegate RESULT FILE_ASYNCREAD_CALLBACK(IntPtr info, IntPtr userdata);

    public delegate RESULT FILE_CLOSE_CALLBACK(IntPtr handle, IntPtr userdata);

    public delegate RESULT FILE_OPEN_CALLBACK(StringWrapper name, ref uint filesize, ref IntPtr handle, IntPtr userdata);

    public delegate RESULT FILE_READ_CALLBACK(IntPtr handle, IntPtr buffer, uint sizebytes, ref uint bytesread, IntPtr userdata);

    public delegate RESULT FILE_SEEK_CALLBACK(IntPtr handle, uint pos, IntPtr userdata);

    /// <summary>
    /// Sound callbacks: completion of a non-blocking load with its result, requests to fill datalen
    /// bytes of PCM data, and seeks to a position in the given time unit.
    /// </summary>
    public delegate RESULT SOUND_NONBLOCK_CALLBACK(IntPtr sound, RESULT result);

    public delegate RESULT SOUND_PCMREAD_CALLBACK(IntPtr sound, IntPtr data, uint datalen);

    public delegate RESULT SOUND_PCMSETPOS_CALLBACK(IntPtr sound, int subsound, uint position, TIMEUNIT postype);
}
