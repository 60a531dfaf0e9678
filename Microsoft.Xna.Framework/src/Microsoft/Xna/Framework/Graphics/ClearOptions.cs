/*
 * Flags naming which buffers a clear touches; combine with OR, for example Target|DepthBuffer
 * gives 3.
 */
#region using

using System;
#endregion

namespace Microsoft.Xna.Framework.Graphics
{
    [Flags]
    public enum ClearOptions
    {
        Target = 0x1,
        DepthBuffer = 0x2,
        Stencil = 0x4,
    }
}
