// Stand-in for the FMOD low-level C# wrapper (namespace FMOD): the result codes, structs, enums and
// callback types that the engine's FMOD files (FENRELIX/src/FMOD) and AudioManager use. There is
// no sound device: every call succeeds with RESULT.OK and plays nothing. The enums that only type
// callback parameters, which nothing here calls, have no values.
using System;
using System.Runtime.InteropServices;

namespace FMOD
{
    public enum RESULT : int
    {
        OK,
        ERR_FILE_NOTFOUND,
        ERR_EVENT_NOTFOUND,
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct VECTOR
    {
        public float x;
        public float y;
        public float z;
    }

    /// <summary>Native DSP state block handed to the DSP callbacks; the engine reads none of it.</summary>
    public struct DSP_STATE
    {
    }

    public enum MEMORY_TYPE : uint
    {
    }

    public enum DEBUG_FLAGS : uint
    {
    }

    [Flags]
    public enum INITFLAGS : uint
    {
        NORMAL = 0x00000000,
    }

    public enum CHANNELCONTROL_TYPE : int
    {
    }

    public enum CHANNELCONTROL_CALLBACK_TYPE : int
    {
    }

    public enum DSP_PAN_3D_ROLLOFF_TYPE : int
    {
    }

    public enum TIMEUNIT : uint
    {
    }

    public delegate RESULT DSP_PAN_SUMSURROUNDMATRIX_FUNC(ref DSP_STATE dsp_state, int sourceSpeakerMode, int targetSpeakerMode, float direction, float extent, float rotation, float lowFrequencyGain, float overallGain, int matrixHop, IntPtr matrix);

    public delegate RESULT DSP_PAN_SUMSTEREOTOSURROUNDMATRIX_FUNC(ref DSP_STATE dsp_state, int targetSpeakerMode, float direction, float extent, float rotation, float lowFrequencyGain, float overallGain, int matrixHop, IntPtr matrix);

    /// <summary>A native UTF-8 string pointer, read as a .NET string.</summary>
    public struct StringWrapper
    {
        public IntPtr nativeUtf8Ptr;

        public static implicit operator string(StringWrapper wrapper)
        {
            return wrapper.nativeUtf8Ptr == IntPtr.Zero ? null : Marshal.PtrToStringAnsi(wrapper.nativeUtf8Ptr);
        }
    }

    /// <summary>FMOD's allocator statistics; nothing is allocated natively here.</summary>
    public static class Memory
    {
        public static RESULT GetStats(out int currentalloced, out int maxalloced, bool blocking = true)
        {
            currentalloced = 0;
            maxalloced = 0;
            return RESULT.OK;
        }
    }
}
