namespace Microsoft.Xna.Framework.Input
{
	/// <summary>
	/// The mouse as the window saw it in one frame: the cursor position in window pixels, the
	/// running total of the wheel, and the five buttons.
	/// </summary>
	public struct MouseState
	{
		public MouseState(int x, int y, int scrollWheel, bool leftButton, bool rightButton, bool middleButton, bool xButton1, bool xButton2)
		{
			X = x;
			Y = y;
			ScrollWheelValue = scrollWheel;
			LeftButton = leftButton ? ButtonState.Pressed : ButtonState.Released;
			RightButton = rightButton ? ButtonState.Pressed : ButtonState.Released;
			MiddleButton = middleButton ? ButtonState.Pressed : ButtonState.Released;
			XButton1 = xButton1 ? ButtonState.Pressed : ButtonState.Released;
			XButton2 = xButton2 ? ButtonState.Pressed : ButtonState.Released;
		}

		public int X { get; private set; }
		public int Y { get; private set; }
		public int ScrollWheelValue { get; private set; }
		public ButtonState LeftButton { get; private set; }
		public ButtonState RightButton { get; private set; }
		public ButtonState MiddleButton { get; private set; }
		public ButtonState XButton1 { get; private set; }
		public ButtonState XButton2 { get; private set; }
	}
}
