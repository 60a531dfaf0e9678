/*
 * Two key states; Down is 0, so default(KeyState) reads as Down.
 */
#region using


#endregion

namespace Microsoft.Xna.Framework.Input
{
	public enum KeyState 
	{
		Down, Up
	}
}
