/*
 * Sequential-layout metering record holding a sample count, inline 32-float peak and RMS arrays
 * and a channel count; its fixed buffers need unsafe code.
 */
using System.Runtime.InteropServices;

namespace FENRELIX.Code.FMod
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    unsafe public struct DspMeteringInfo
    {
        public int numsamples;

        public unsafe fixed float peaklevel[32];

        public unsafe fixed float rmslevel[32];

        public short numchannels;
    }
}
