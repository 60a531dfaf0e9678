// Stand-in for the FMOD low-level C# wrapper (namespace FMOD): the result codes, structs, enums and
// callback types that the engine's FMOD files (003_FENRELIX/src/FMOD) and AudioManager use. There is
// no sound device: every call succeeds with RESULT.OK and plays nothing.
using System;
using System.Runtime.InteropServices;

namespace FMOD
{
    public enum RESULT : int
    {
        OK,
        ERR_FILE_NOTFOUND,
        ERR_INVALID_HANDLE,
        ERR_INVALID_PARAM,
        ERR_EVENT_NOTFOUND,
        ERR_NOT_READY,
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

    [Flags]
    public enum MEMORY_TYPE : uint
    {
        NORMAL = 0x00000000,
        STREAM_FILE = 0x00000001,
        STREAM_DECODE = 0x00000002,
        SECONDARY = 0x00000004,
        ALL = 0xFFFFFFFF
    }

    [Flags]
    public enum DEBUG_FLAGS : uint
    {
        NONE = 0x00000000,
        ERROR = 0x00000001,
        WARNING = 0x00000002,
        LOG = 0x00000004,
    }

    [Flags]
    public enum INITFLAGS : uint
    {
        NORMAL = 0x00000000,
    }

    public enum CHANNELCONTROL_TYPE : int
    {
        CHANNEL,
        CHANNELGROUP,
    }

    public enum CHANNELCONTROL_CALLBACK_TYPE : int
    {
        END,
        VIRTUALVOICE,
        SYNCPOINT,
        OCCLUSION,
    }

    public enum DSP_PAN_3D_ROLLOFF_TYPE : int
    {
        LINEARSQUARED,
        LINEAR,
        INVERSE,
        INVERSETAPERED,
        CUSTOM,
    }

    [Flags]
    public enum TIMEUNIT : uint
    {
        MS = 0x00000001,
        PCM = 0x00000002,
        PCMBYTES = 0x00000004,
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
