namespace Microsoft.Xna.Framework.Input
{
    /// <summary>
    /// One reading of a gamepad: sticks, triggers, buttons and D-pad. The default value (from
    /// the parameterless constructor) is a pad that is not connected, with nothing pressed.
    /// </summary>
    public struct GamePadState
    {
        public GamePadState(GamePadThumbSticks thumbSticks, GamePadTriggers triggers, GamePadButtons buttons, GamePadDPad dPad)
            : this()
        {
            ThumbSticks = thumbSticks;
            Triggers = triggers;
            Buttons = buttons;
            DPad = dPad;
            IsConnected = true;
        }

        public bool IsConnected { get; private set; }
        public GamePadThumbSticks ThumbSticks { get; private set; }
        public GamePadTriggers Triggers { get; private set; }
        public GamePadButtons Buttons { get; private set; }
        public GamePadDPad DPad { get; private set; }

        /// <summary>
        /// True when every flag in button is held; the flags come from the buttons and the
        /// D-pad given to the constructor.
        /// </summary>
        public bool IsButtonDown(Buttons button)
        {
            return (AllButtons() & button) == button;
        }

        public bool IsButtonUp(Buttons button)
        {
            return (AllButtons() & button) != button;
        }

        private Buttons AllButtons()
        {
            return Buttons.buttons | DPad.buttons;
        }
    }
}
