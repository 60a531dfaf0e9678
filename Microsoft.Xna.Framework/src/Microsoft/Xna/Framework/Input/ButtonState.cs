/*
 * Two button states; Released is 0, so a default value reads as released.
 */
#region using


#endregion

namespace Microsoft.Xna.Framework.Input
{
    public enum ButtonState
    {
        Released,
        Pressed,
    }

}
