/*
 * Tracks the previous and current GamePadState of one controller so callers can ask for buttons
 * pressed or released since the last update, held buttons, dead-zoned stick positions and trigger
 * values. Handle must run once per update to advance both states. Until the pad first shows a held
 * button, a d-pad press or a left stick outside the dead zone, the current state is blanked so
 * idle readings count as no input. Each Handle also refreshes ConfigOptions.PS4Gamepad from the
 * configured gamepad slot.
 */
namespace FENRELIX.Code.GUI.Input
{
    #region Using Directives


    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Input;

    #endregion

    public class GamePadHandler
    {
        #region Constants and Fields

        private GamePadState _previousState;

        private GamePadState _currentState;

        /// <summary>
        /// Once set it stays true for the life of this handler.
        /// </summary>
        private bool _hasRecievedInput;

        #endregion

        #region Properties

        private bool HasRecievedInput
        {
            get { return _hasRecievedInput; }
            set { _hasRecievedInput = value; }
        }

        #endregion

        #region Implementation

        public void Handle(ControllerIndex controllerIndex)
        {
            // The previous state is advanced before polling, so edge checks compare the two most
            // recent Handle calls.
            _previousState = _currentState;
            _currentState = GamePad.GetState(controllerIndex);

            if (!HasRecievedInput)
            {
                // Only buttons, the d-pad and the left stick count here; a pulled trigger or moved
                // right stick alone leaves the state blanked.
                if (WasAnyButtonPressed() || GetLeftStickLocation() != Vector2.Zero)
                {
                    HasRecievedInput = true;
                }
                else
                {
                    // A default GamePadState has every button up, sticks and triggers at zero and
                    // IsConnected false, so IsConnected reports false until the first input.
                    _currentState = new GamePadState();
                }
            }

            // The PS4 check uses ConfigOptions.GamepadSlot minus one, not the controllerIndex
            // argument.
            ConfigOptions.PS4Gamepad = GamePad.IsPS4Gamepad(ConfigOptions.GamepadSlot - 1);
        }

        /// <summary>
        /// Replaces only the current state; edge checks still compare against the last polled
        /// state, and the next Handle moves this one into previous.
        /// </summary>
        public void OverrideGamePadState(GamePadState state)
        {
            _currentState = state;
        }

        /// <summary>
        /// Reads only the current state, so it stays true every update while a button is held;
        /// triggers and sticks are not checked.
        /// </summary>
        public bool WasAnyButtonPressed()
        {
            GamePadButtons gpb = _currentState.Buttons;

            if (gpb.A == ButtonState.Pressed)
                return true;
            if (gpb.B == ButtonState.Pressed)
                return true;
            if (gpb.Back == ButtonState.Pressed)
                return true;
            if (gpb.BigButton == ButtonState.Pressed)
                return true;
            if (gpb.LeftShoulder == ButtonState.Pressed)
                return true;
            if (gpb.LeftStick == ButtonState.Pressed)
                return true;
            if (gpb.RightShoulder == ButtonState.Pressed)
                return true;
            if (gpb.RightStick == ButtonState.Pressed)
                return true;
            if (gpb.Start == ButtonState.Pressed)
                return true;
            if (gpb.X == ButtonState.Pressed)
                return true;
            if (gpb.Y == ButtonState.Pressed)
                return true;
            if (_currentState.DPad.Up == ButtonState.Pressed)
                return true;
            if (_currentState.DPad.Down == ButtonState.Pressed)
                return true;
            if (_currentState.DPad.Left == ButtonState.Pressed)
                return true;
            if (_currentState.DPad.Right == ButtonState.Pressed)
                return true;

            return false;
        }

        /// <summary>
        /// True for exactly one Handle after the button goes down.
        /// </summary>
        public bool WasButtonPressed(Buttons button)
        {
            return _previousState.IsButtonUp(button) && _currentState.IsButtonDown(button);
        }

        public bool WasButtonReleased(Buttons button)
        {
            return _previousState.IsButtonDown(button) && _currentState.IsButtonUp(button);
        }

        public bool IsButtonDown(Buttons button)
        {
            return _currentState.IsButtonDown(button);
        }

        /// <summary>
        /// Compares the squared stick length with Functions.sqr of ConfigOptions.DeadZone, so no
        /// square root is taken.
        /// </summary>
        private bool IsInDeadZone(Vector2 value)
        {
            return value.LengthSquared() < Functions.sqr(ConfigOptions.DeadZone);
        }

        /// <summary>
        /// Inside the dead zone the result is exactly zero; outside it the raw reading is returned
        /// without rescaling, so it jumps from zero to about the dead-zone size at the boundary.
        /// </summary>
        public Vector2 GetLeftStickLocation()
        {
            if (IsInDeadZone(_currentState.ThumbSticks.Left))
            {
                return Vector2.Zero;
            }

            return _currentState.ThumbSticks.Left;
        }

        public Vector2 GetPreviousLeftStickLocation()
        {
            if (IsInDeadZone(_previousState.ThumbSticks.Left))
            {
                return Vector2.Zero;
            }

            return _previousState.ThumbSticks.Left;
        }

        public Vector2 GetRightStickLocation()
        {
            if (IsInDeadZone(_currentState.ThumbSticks.Right))
            {
                return Vector2.Zero;
            }

            return _currentState.ThumbSticks.Right;
        }

        public Vector2 GetPreviousRightStickLocation()
        {
            if (IsInDeadZone(_previousState.ThumbSticks.Right))
            {
                return Vector2.Zero;
            }

            return _previousState.ThumbSticks.Right;
        }

        public bool IsLeftTriggerFullyDown()
        {
            // Exact equality means a partial pull such as 0.99 reads as false.
            return _currentState.Triggers.Left == 1.0f;
        }

        public bool IsRightTriggerFullyDown()
        {
            return _currentState.Triggers.Right == 1.0f;
        }

        public float GetLeftTrigger()
        {
            return _currentState.Triggers.Left;
        }

        public float GetRightTrigger()
        {
            return _currentState.Triggers.Right;
        }

        public bool IsConnected()
        {
            return _currentState.IsConnected;
        }

        #endregion
    }
}
