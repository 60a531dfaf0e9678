/*
 * GetState copies the shared static Keys list into an array for a new KeyboardState, so later
 * edits to the list leave earlier snapshots unchanged.
 */
#region using

using System.Collections.Generic;
using Microsoft.Xna.Framework;

#endregion

namespace Microsoft.Xna.Framework.Input
{
    static public class Keyboard
    {
		static public KeyboardState GetState ()
		{
			return new KeyboardState (Keys.ToArray ());
		}
		static public List<Keys> Keys = new List<Keys>();
	}
}
