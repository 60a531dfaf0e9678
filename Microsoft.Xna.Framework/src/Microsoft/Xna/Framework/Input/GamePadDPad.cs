namespace Microsoft.Xna.Framework.Input
{
    /// <summary>
    /// The four directions of the directional pad, taken from the DPad flags of a Buttons value
    /// (other flags in it are ignored).
    /// </summary>
    public struct GamePadDPad
    {
        internal const Buttons AllDirections = Buttons.DPadUp | Buttons.DPadDown | Buttons.DPadLeft | Buttons.DPadRight;

        internal readonly Buttons buttons;

        public GamePadDPad(Buttons buttons)
        {
            this.buttons = buttons & AllDirections;
        }

        public ButtonState Up { get { return Get(Buttons.DPadUp); } }
        public ButtonState Down { get { return Get(Buttons.DPadDown); } }
        public ButtonState Left { get { return Get(Buttons.DPadLeft); } }
        public ButtonState Right { get { return Get(Buttons.DPadRight); } }

        private ButtonState Get(Buttons button)
        {
            return (buttons & button) == button ? ButtonState.Pressed : ButtonState.Released;
        }
    }
}
