/*
 * Chooses whether polygons are drawn filled (Solid, the default 0) or as wireframe outlines.
 */
#region using



#endregion

namespace Microsoft.Xna.Framework.Graphics
{
    public enum FillMode
    {
        Solid,
        WireFrame,
    }
}
