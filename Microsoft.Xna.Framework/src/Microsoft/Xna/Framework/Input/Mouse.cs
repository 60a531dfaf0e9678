using System;
using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework.Input
{
	static public class Mouse
	{
		/// <summary>
		/// A single shared static field; readers see whatever value was last assigned.
		/// </summary>
		static public MouseState State;

		/// <summary>
		/// Set by the platform to move the OS cursor, whose position it writes into State each frame.
		/// </summary>
		static public Action<int, int> SetPositionHandler;

		/// <summary>
		/// Moves the cursor to x, y in the same pixels as State: State changes at once, the OS cursor
		/// through SetPositionHandler so the next frame's State agrees.
		/// </summary>
		static public void SetPosition(int x, int y)
		{
			State = new MouseState(x, y, State.ScrollWheelValue, State.LeftButton == ButtonState.Pressed, State.RightButton == ButtonState.Pressed,
				State.MiddleButton == ButtonState.Pressed, State.XButton1 == ButtonState.Pressed, State.XButton2 == ButtonState.Pressed);
			if (SetPositionHandler != null)
				SetPositionHandler(x, y);
		}
	}
}
