/*
 * Picks how texture coordinates outside the 0 to 1 range are resolved: clamped, mirrored or
 * wrapped.
 */
#region using



#endregion

namespace Microsoft.Xna.Framework.Graphics
{
    public enum TextureAddressMode
    {
        Clamp = 0,
        Mirror = 1,
        Wrap = 2,
    }
}
