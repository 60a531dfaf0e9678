/*
 * Declares FMOD Studio interop types: an alignment constant of 32, a sequential memory-usage
 * struct, combinable parameter flags, and a parameter identifier made of two 32-bit halves.
 */
using System;
using System.Runtime.InteropServices;

namespace FMOD.Studio
{
    internal enum LOAD_MEMORY_ALIGNMENT : int
    {
        VALUE = 32
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct MEMORY_USAGE
    {
        public int exclusive;
        public int inclusive;
        public int sampledata;
    }

    [Flags]
    public enum PARAMETER_FLAGS : uint
    {
        READONLY = 0x00000001,
        AUTOMATIC = 0x00000002,
        GLOBAL = 0x00000004
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct PARAMETER_ID
    {
        public uint data1;
        public uint data2;
    }

}
