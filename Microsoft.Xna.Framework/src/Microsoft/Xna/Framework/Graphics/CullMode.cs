/*
 * Selects which triangle winding gets culled; None (0) draws both faces.
 */
#region using


#endregion

namespace Microsoft.Xna.Framework.Graphics
{
    public enum CullMode
    {
        None = 0,
        CullClockwiseFace = 1,
        CullCounterClockwiseFace = 2
    }
}
