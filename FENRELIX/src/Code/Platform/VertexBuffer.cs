using Microsoft.Xna.Framework.Graphics;
using System;

namespace FENRELIX.Code.Platform
{
    /// <summary>
    /// Id, count and raw pointer to VertexDefaultLit vertices, as passed to DrawTriangles.
    /// </summary>
    public struct VertexBuffer
    {
        public int Id;
        public int Count;
        public unsafe VertexDefaultLit* Buffer;
    }
}
