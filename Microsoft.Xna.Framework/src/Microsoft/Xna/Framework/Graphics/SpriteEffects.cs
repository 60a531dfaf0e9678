/*
 * Byte-sized flags for mirroring a sprite; setting both flips together gives the value 3.
 */
#region using

using System;

#endregion

namespace Microsoft.Xna.Framework.Graphics
{
    [Flags]
    public enum SpriteEffects : byte
    {
        None = 0,
        FlipHorizontally = 1 << 0,
        FlipVertically = 1 << 1,
    }
}
