/*
 * Enumerates performance report categories and memory buckets. In each enum, Total is the last
 * member and equals the number of members before it: 3 and 8.
 */
using System;
using System.Runtime;

using Microsoft.Xna.Framework;

using FENRELIX.Code.Helpers;
using FENRELIX.Code.Platform;
using FENRELIX.Code.Things;

namespace FENRELIX
{
    public enum PerfCategoryId
    {
        Timings,
        Memory,
        Objects,
        Total,
    }

    public enum PerfMemoryId
    {
        Managed,
        Texture,
        Audio,
        Lua,
        BinkStreamCache,
        BinkWeaponCache,
        BinkBufferCache,
        TotalMemory,
        Total
    }
}
