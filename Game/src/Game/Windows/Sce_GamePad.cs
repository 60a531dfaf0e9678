using System;
using FENRELIX.Code.Platform;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using SDL2;

namespace Game.Windows
{
    /// <summary>
    /// A type for accessing information about connected controllers
    /// </summary>
    public sealed class Sce_GamePad : IPlatformGamePad, IDisposable
    {
        // Properties
        /// <summary>
        /// Name of the controller
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// SDL GUID
        /// </summary>
        public string GUID { get; private set; }

        /// <summary>
        /// ScePad Handle
        /// </summary>
        public int Handle { get; private set; }

        /// <summary>
        /// SDL Handle
        /// </summary>
        public IntPtr Controller { get; private set; }

        // Class Methods

        /// <summary>
        /// Connect to the Controller
        /// </summary>
        /// <param name="name">Name of the Controller</param>
        /// <param name="guid">SDL GamePad GUID</param>
        /// <param name="index">Controller Index</param>
        /// <param name="controller">SDL2 handle</param>
        public Sce_GamePad(string name, string guid, int index, IntPtr controller)
        {
            this.Name = name;
            this.GUID = guid;
            // The pad is opened at index + 1, so controller index 0 opens pad 1. A non-positive
            // handle is never closed in Dispose.
            this.Handle = ScePad.Open(index + 1, 0, 0, IntPtr.Zero);
            this.Controller = controller;
        }

        ~Sce_GamePad()
        {
            this.Dispose();
        }

        /// <summary>
        /// Set the Vibration Level of the Controller
        /// </summary>
        /// <param name="leftMotor">Left Motor intensity (0.0 to 1.0)</param>
        /// <param name="rightMotor">Right Motor intensity (0.0 to 1.0)</param>
        /// <param name="duration">Not used</param>
        /// <returns>Returns boolean success</returns>
        public bool SetVibration(float leftMotor, float rightMotor, uint duration)
        {
            // The right motor drives the small motor and the left drives the large one. Intensity
            // is scaled to a byte and the cast truncates, so 0.5 gives 127 and 1.0 gives 255.
            // Inputs are expected in 0 to 1.
            var p = new ScePad.VibrationParam
            {
                SmallMotor = (byte)(255 * rightMotor),
                LargeMotor = (byte)(255 * leftMotor)
            };

            var r = ScePad.SetVibration(this.Handle, ref p);

            // Only a zero result counts as success. The duration argument is never used.
            return r == 0;
        }

        /// <summary>
        /// Set the Color of the Controller Light Bar
        /// </summary>
        /// <param name="color">Rgba color object</param>
        public void SetLightBarColor(Color color)
        {
            var p = new ScePad.LightBarParam
            {
                R = color.R,
                G = color.G,
                B = color.B
            };
            ScePad.SetLightBar(this.Handle, ref p);
        }

        /// <summary>
        /// Read the state of the Controller and returns a GamePadState object containing the latest data
        /// </summary>
        /// <param name="deadZone">DeadZone Mode to use</param>
        /// <param name="deadZoneSize">The range to clamp between min and max</param>
        /// <returns>Returns a GamePadState</returns>
        public GamePadState ReadState(GamePadDeadZone deadZone, float deadZoneSize = 0.27f)
        {
            ScePad.Data data = default(ScePad.Data);
            ScePad.ReadState(this.Handle, ref data);

            var sticks = new GamePadThumbSticks(data.LeftStick.ToVector2(), data.RightStick.ToVector2());
            // The thumbstick buttons below are computed from sticks after this call.
            sticks.ApplyDeadZone(deadZone, deadZoneSize);

            // Raw trigger bytes 0 to 255 are scaled to 0 to 1, so 128 gives about 0.502.
            float l2 = data.AnalogButtons.L2 / 255f;
            float r2 = data.AnalogButtons.R2 / 255f;
            var triggers = new GamePadTriggers(l2, r2);

            var buttons = (Buttons)0;
            if (ReadButton(data.Buttons, ScePad.Button.Cross)) buttons |= Buttons.A;
            if (ReadButton(data.Buttons, ScePad.Button.Circle)) buttons |= Buttons.B;
            if (ReadButton(data.Buttons, ScePad.Button.Square)) buttons |= Buttons.X;
            if (ReadButton(data.Buttons, ScePad.Button.Triangle)) buttons |= Buttons.Y;
            if (ReadButton(data.Buttons, ScePad.Button.L1)) buttons |= Buttons.LeftShoulder;
            if (ReadButton(data.Buttons, ScePad.Button.R1)) buttons |= Buttons.RightShoulder;
            if (ReadButton(data.Buttons, ScePad.Button.L3)) buttons |= Buttons.LeftStick;
            if (ReadButton(data.Buttons, ScePad.Button.R3)) buttons |= Buttons.RightStick;
            if (ReadButton(data.Buttons, ScePad.Button.Options)) buttons |= Buttons.Start;
            if (ReadButton(data.Buttons, ScePad.Button.Up)) buttons |= Buttons.DPadUp;
            if (ReadButton(data.Buttons, ScePad.Button.Down)) buttons |= Buttons.DPadDown;
            if (ReadButton(data.Buttons, ScePad.Button.Left)) buttons |= Buttons.DPadLeft;
            if (ReadButton(data.Buttons, ScePad.Button.Right)) buttons |= Buttons.DPadRight;

            // Stick to buttons
            buttons |= StickToButtons(sticks.Left, Buttons.LeftThumbstickLeft, Buttons.LeftThumbstickRight,
                Buttons.LeftThumbstickUp, Buttons.LeftThumbstickDown, deadZoneSize);
            buttons |= StickToButtons(sticks.Right, Buttons.RightThumbstickLeft, Buttons.RightThumbstickRight,
                Buttons.RightThumbstickUp, Buttons.RightThumbstickDown, deadZoneSize);

            // Triggers to buttons
            buttons |= TriggerToButtons(l2, Buttons.LeftTrigger, deadZoneSize);
            buttons |= TriggerToButtons(r2, Buttons.RightTrigger, deadZoneSize);

            var gamepadButtons = new GamePadButtons(buttons);
            // The D-pad is built from the same flag set as the buttons, so the two always agree.
            var dpad = new GamePadDPad(buttons);

            var state = new GamePadState(sticks, triggers, gamepadButtons, dpad);

            return state;
        }

        private static Buttons StickToButtons(Vector2 stick, Buttons left, Buttons right, Buttons up, Buttons down, float deadZoneSize)
        {
            var buttons = (Buttons)0;
            // The comparisons are strict, so a value exactly at the dead zone size sets no button.
            // A diagonal sets two buttons, but one axis can never set both of its directions.
            if (stick.X > deadZoneSize) buttons |= right;
            if (stick.X < -deadZoneSize) buttons |= left;
            if (stick.Y > deadZoneSize) buttons |= up;
            if (stick.Y < -deadZoneSize) buttons |= down;
            return buttons;
        }

        private static Buttons TriggerToButtons(float trigger, Buttons button, float deadZoneSize)
        {
            var buttons = (Buttons)0;
            // Triggers share the stick dead zone. With the default 0.27, a raw value of 69
            // (0.2706) presses the trigger and 68 (0.2667) does not.
            if (trigger > deadZoneSize) buttons |= button;
            return buttons;
        }

        private static bool ReadButton(uint buttons, ScePad.Button button)
        {
            // Every bit of the mask must be set for the button to count as pressed.
            return (buttons & (uint)button) == (uint)button;
        }

        /// <summary>
        /// Close the connection with the GamePad
        /// </summary>
        public void Dispose()
        {
            // Each handle is reset after closing, so a second call, including one from the
            // finalizer, closes nothing twice.
            if (this.Controller != IntPtr.Zero)
            {
                SDL.SDL_GameControllerClose(this.Controller);
                this.Controller = IntPtr.Zero;
            }
            if (this.Handle > 0)
            {
                ScePad.Close(this.Handle);
                this.Handle = -1;
            }
            // After an explicit Dispose the finalizer will not run again.
            GC.SuppressFinalize(this);
        }
    }
}
