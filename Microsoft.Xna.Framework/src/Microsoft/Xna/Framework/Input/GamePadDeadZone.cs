/*
 * Selects how stick dead zones are applied: not at all, per axis, or circularly.
 */
#region using


#endregion

namespace Microsoft.Xna.Framework.Input
{
    public enum GamePadDeadZone
    {
        None,
        IndependentAxes,
        Circular,
    }

}
