namespace Microsoft.Xna.Framework.Input
{
    /// <summary>
    /// The face, shoulder, stick-click and menu buttons of one gamepad reading. The stick
    /// direction and trigger flags may be in the value too but have no property here.
    /// </summary>
    public struct GamePadButtons
    {
        internal readonly Buttons buttons;

        public GamePadButtons(Buttons buttons)
        {
            this.buttons = buttons;
        }

        public ButtonState A { get { return Get(Buttons.A); } }
        public ButtonState B { get { return Get(Buttons.B); } }
        public ButtonState X { get { return Get(Buttons.X); } }
        public ButtonState Y { get { return Get(Buttons.Y); } }
        public ButtonState Back { get { return Get(Buttons.Back); } }
        public ButtonState Start { get { return Get(Buttons.Start); } }
        public ButtonState BigButton { get { return Get(Buttons.BigButton); } }
        public ButtonState LeftShoulder { get { return Get(Buttons.LeftShoulder); } }
        public ButtonState RightShoulder { get { return Get(Buttons.RightShoulder); } }
        public ButtonState LeftStick { get { return Get(Buttons.LeftStick); } }
        public ButtonState RightStick { get { return Get(Buttons.RightStick); } }

        private ButtonState Get(Buttons button)
        {
            return (buttons & button) == button ? ButtonState.Pressed : ButtonState.Released;
        }
    }
}
