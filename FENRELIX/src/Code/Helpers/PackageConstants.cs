/*
 * Shared constants for the package file format: the format version and a compression flag bit, the
 * chunk size, one-byte markers for each record kind and for chunk and file ends, per-kind
 * versions, and file extensions.
 */
using System;

namespace FENRELIX.Code.Helpers
{
    public static class PackageConstants
    {
        public const int Version = 5;
        /// <summary>
        /// Bit 30 (1073741824) lies far above Version 5, so OR-ing the two keeps both readable.
        /// </summary>
        public const int VersionFlagLzfCompressed = 1 << 30;

        /// <summary>
        /// 1024 * 1024 * 32 = 33554432 bytes.
        /// </summary>
        public const int ChunkSize = 1024 * 1024 * 32; //32 MB per block

        /// <summary>
        /// The ten marker bytes from AtlasSentinel through EndOfFile are all distinct values.
        /// </summary>
        public const byte AtlasSentinel = 222;
        public const byte TextureSentinel = 173;
        public const byte Texture3DSentinel = 170;
        public const byte BinkSentinel = 187;
        public const byte PkgRefSentinel = 204;
        public const byte TextureRefSentinel = 221;
        public const byte BinkAtlasSentinel = 238;
        public const byte SpineSentinel = 240;
        public const byte EndOfChunk = 190;
        public const byte EndOfFile = 255;

        public const byte SpineVersion = 0;
        public const byte BinkVersionSentinel = 255;
        public const int BinkVersion = 1;
        public const int AtlasVersionSentinel = 0x7FB1776B; //Can't be a valid atlassprite index on win32 or win64
        public const int AtlasVersion = 4;
        public const int LowestSupporteBinkAtlasVersion = 1;
        public const int BinkAtlasVersion = 3;

        public const string PackageExtension = ".pkg";
        public const string ManifestExtension = ".pkg_manifest";
    }
}
