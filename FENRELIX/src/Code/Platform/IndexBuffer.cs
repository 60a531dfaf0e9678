using System;

namespace FENRELIX.Code.Platform
{
    /// <summary>
    /// Id, count and raw pointer to 16-bit indices; copying the struct copies the pointer, not the
    /// data.
    /// </summary>
    public struct IndexBuffer
    {
        public int Id;
        public int Count;
        public unsafe ushort* Buffer;
    }
}
