/*
 * Exposes LZ4 block compression and decompression from the native EngineWin64 library through
 * P/Invoke. Calls use cdecl, and each entry point name has a _native suffix. The file also gives
 * the valid range of high-compression levels.
 */
using System.Runtime.InteropServices;

namespace FENRELIX
{
    public static class LZ4
    {
        private const string Dll = "EngineWin64";

        private const string NativeSuffix = "_native";

        private const CallingConvention CallConv = CallingConvention.Cdecl;

        // Regular encoding

        [DllImport(Dll, EntryPoint = "LZ4_compress_HC" + NativeSuffix, CallingConvention = CallingConvention.Cdecl)]
        public static unsafe extern int LZ4_compress_HC(byte* src, byte* dst, int srcSize, int dstCapacity, int compressionLevel);

        /// <summary>
        /// Returns the number of bytes written, or 0 when dstCapacity is too small; sizing dst with
        /// LZ4_compressBound(srcSize) avoids that.
        /// </summary>
        [DllImport(Dll, EntryPoint = "LZ4_compress_default" + NativeSuffix, CallingConvention = CallingConvention.Cdecl)]
        public static unsafe extern int LZ4_compress_default(byte* src, byte* dst, int srcSize, int dstCapacity);

        /// <summary>
        /// Returns the decompressed byte count, or a negative value on malformed input, and never
        /// writes past dstCapacity.
        /// </summary>
        [DllImport(Dll, EntryPoint = "LZ4_decompress_safe" + NativeSuffix, CallingConvention = CallingConvention.Cdecl)]
        public static unsafe extern int LZ4_decompress_safe(byte* src, byte* dst, int compressedSize, int dstCapacity);

        [DllImport(Dll, EntryPoint = "LZ4_compressBound" + NativeSuffix, CallingConvention = CallingConvention.Cdecl)]
        public static extern int LZ4_compressBound(int inputSize);

        // Compression HC levels

        public const int LZ4HC_CLEVEL_MIN = 3;
        /// <summary>
        /// HC levels run from 3 to 12, and levels of 10 and above use the optimal parser.
        /// </summary>
        public const int LZ4HC_CLEVEL_DEFAULT = 9;
        public const int LZ4HC_CLEVEL_OPT_MIN = 10;
        public const int LZ4HC_CLEVEL_MAX = 12;
    }
}
