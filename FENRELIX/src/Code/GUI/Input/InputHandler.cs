using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace FENRELIX.Code.GUI.Input
{
    /// <summary>
    /// One controller's input for the frame: its gamepad, and for the controller that owns the
    /// mouse and keyboard (MouseControllerIndex) the keyboard and mouse too, each kept as this
    /// frame's and last frame's state so presses and releases are edges. Update reads a new frame;
    /// the controller's Cursor follows the mouse or, without one, the sticks.
    /// </summary>
    public class InputHandler
    {
        /// <summary>
        /// The controller whose input includes the keyboard and mouse.
        /// </summary>
        public static ControllerIndex MouseControllerIndex = ControllerIndex.One;

        private const float StickPressThreshold = 0.5f;
        private const int WheelNotch = 120;

        private readonly KeyboardHandler _keyboard = new KeyboardHandler();
        private readonly GamePadHandler _gamePad = new GamePadHandler();
        private readonly Dictionary<RemappableControl, RemappableControlState> _overrides = new Dictionary<RemappableControl, RemappableControlState>();
        private MouseState _mouse;
        private MouseState _previousMouse;
        private bool _hasMouseState;

        public ControllerIndex ControllerIndex { get; private set; }
        public Cursor Cursor { get; private set; }
        public Vector2 CursorTarget { get; set; }

        /// <summary>
        /// Frames for which a select press is reported without one (a forced use).
        /// </summary>
        public int ForceSelectPressFrames { get; set; }

        /// <summary>
        /// Whether a use triggered by this input shows its effects.
        /// </summary>
        public bool DoFx { get; set; }

        /// <summary>
        /// The input is a prediction of a remote player's input, not read from a device.
        /// </summary>
        public bool IsPrediction { get; set; }

        public InputHandler(ControllerIndex controllerIndex)
        {
            ControllerIndex = controllerIndex;
            DoFx = true;
            Cursor = new Cursor(this);
            CursorManager.AddCursor(Cursor);
        }

        private bool HasKeyboardAndMouse
        {
            get { return ControllerIndex == MouseControllerIndex; }
        }

        public bool UsingMouse
        {
            get { return HasKeyboardAndMouse && ConfigOptions.UseMouse; }
        }

        /// <summary>
        /// Whether the unit is steered directly (stick or keys) rather than by clicking targets.
        /// </summary>
        public bool UsingDirectControl
        {
            get { return !UsingMouse || ConfigOptions.DirectControl; }
        }

        /// <summary>
        /// Reads this frame's state of the devices and moves the cursor with the mouse.
        /// </summary>
        public void Update()
        {
            _overrides.Clear();
            if (ForceSelectPressFrames > 0) ForceSelectPressFrames--;
            _gamePad.Handle(ControllerIndex);
            if (!HasKeyboardAndMouse) return;
            _keyboard.Handle();
            _previousMouse = _hasMouseState ? _mouse : Mouse.State;
            _mouse = Mouse.State;
            _hasMouseState = true;
            Cursor.PrevLocation = Cursor.Location;
            if (ConfigOptions.UseMouse) Cursor.Location = ToNative(_mouse.X, _mouse.Y);
        }

        /// <summary>
        /// A window pixel in the native 1920x1080 GUI screen.
        /// </summary>
        private static Vector2 ToNative(int x, int y)
        {
            if (Resolution.ScreenWidth <= 0 || Resolution.ScreenHeight <= 0) return new Vector2(x, y);
            return new Vector2(x * (float)GUIConstants.SCREEN_WIDTH / Resolution.ScreenWidth,
                y * (float)GUIConstants.SCREEN_HEIGHT / Resolution.ScreenHeight);
        }

        #region Keyboard

        public bool IsKeyDown(Keys key)
        {
            return HasKeyboardAndMouse && _keyboard.IsDown(key);
        }

        public bool isKeyDown(Keys key)
        {
            return IsKeyDown(key);
        }

        public bool WasKeyPressed(Keys key)
        {
            return HasKeyboardAndMouse && _keyboard.WasPressed(key);
        }

        public bool IsShiftDown()
        {
            return HasKeyboardAndMouse && _keyboard.IsShiftDown();
        }

        public bool IsCtrlDown()
        {
            return HasKeyboardAndMouse && _keyboard.IsCtrlDown();
        }

        public bool isCtrlDown()
        {
            return IsCtrlDown();
        }

        public bool IsAltDown()
        {
            return HasKeyboardAndMouse && _keyboard.IsAltDown();
        }

        public bool IsAnyKeyDown()
        {
            return HasKeyboardAndMouse && _keyboard.IsAnyKeyDown();
        }

        public bool wasAnyKeyPressed()
        {
            return HasKeyboardAndMouse && _keyboard.WasAnyKeyPressed();
        }

        public Keys[] GetPressedKeys()
        {
            return HasKeyboardAndMouse ? _keyboard.GetPressedKeys() : new Keys[0];
        }

        #endregion

        #region Gamepad

        public bool IsButtonDown(Buttons button)
        {
            return _gamePad.IsButtonDown(button);
        }

        public bool WasButtonPressed(Buttons button)
        {
            return _gamePad.WasButtonPressed(button);
        }

        public bool wasButtonPressed(Buttons button)
        {
            return WasButtonPressed(button);
        }

        public bool WasAnyButtonPressed()
        {
            return _gamePad.WasAnyButtonPressed();
        }

        public bool wasAnyButtonPressed()
        {
            return WasAnyButtonPressed();
        }

        public Vector2 GetLeftStickLocation()
        {
            return _gamePad.GetLeftStickLocation();
        }

        public Vector2 GetRightStickLocation()
        {
            return _gamePad.GetRightStickLocation();
        }

        public void OverrideGamePadState(GamePadState state)
        {
            _gamePad.OverrideGamePadState(state);
        }

        #endregion

        #region Mouse

        private static bool IsDown(MouseState state, Controls.MouseButtons button)
        {
            switch (button)
            {
                case Controls.MouseButtons.Left: return state.LeftButton == ButtonState.Pressed;
                case Controls.MouseButtons.Right: return state.RightButton == ButtonState.Pressed;
                case Controls.MouseButtons.Middle: return state.MiddleButton == ButtonState.Pressed;
                case Controls.MouseButtons.XButton1: return state.XButton1 == ButtonState.Pressed;
                case Controls.MouseButtons.XButton2: return state.XButton2 == ButtonState.Pressed;
            }
            return false;
        }

        /// <summary>
        /// Down this frame; a wheel "button" is down on a frame the wheel turns that way.
        /// </summary>
        public bool IsMouseButtonDown(Controls.MouseButtons button)
        {
            if (!HasKeyboardAndMouse) return false;
            if (button == Controls.MouseButtons.WheelUp) return GetScrollWheelChange() > 0;
            if (button == Controls.MouseButtons.WheelDown) return GetScrollWheelChange() < 0;
            return IsDown(_mouse, button);
        }

        public bool WasMouseButtonPressed(Controls.MouseButtons button)
        {
            if (!HasKeyboardAndMouse) return false;
            if (button == Controls.MouseButtons.WheelUp || button == Controls.MouseButtons.WheelDown) return IsMouseButtonDown(button);
            return IsDown(_mouse, button) && !IsDown(_previousMouse, button);
        }

        public bool wasMouseButtonPressed(Controls.MouseButtons button)
        {
            return WasMouseButtonPressed(button);
        }

        public bool WasMouseButtonReleased(Controls.MouseButtons button)
        {
            if (!HasKeyboardAndMouse) return false;
            return !IsDown(_mouse, button) && IsDown(_previousMouse, button);
        }

        public bool IsLeftOrRightMouseButtonDown()
        {
            return IsMouseButtonDown(Controls.MouseButtons.Left) || IsMouseButtonDown(Controls.MouseButtons.Right);
        }

        public bool isLeftOrRightMouseButtonDown()
        {
            return IsLeftOrRightMouseButtonDown();
        }

        public bool wasLeftOrRightMouseButtonPressed()
        {
            return WasMouseButtonPressed(Controls.MouseButtons.Left) || WasMouseButtonPressed(Controls.MouseButtons.Right);
        }

        /// <summary>
        /// Wheel notches turned this frame; positive is away from the user.
        /// </summary>
        public int GetScrollWheelChange()
        {
            if (!HasKeyboardAndMouse) return 0;
            int delta = _mouse.ScrollWheelValue - _previousMouse.ScrollWheelValue;
            if (delta == 0) return 0;
            int notches = delta / WheelNotch;
            return notches != 0 ? notches : Math.Sign(delta);
        }

        public int getScrollWheelChange()
        {
            return GetScrollWheelChange();
        }

        /// <summary>
        /// How far the mouse moved this frame, in window pixels.
        /// </summary>
        public Vector2 GetMouseMoveDistance()
        {
            if (!HasKeyboardAndMouse) return Vector2.Zero;
            return new Vector2(_mouse.X - _previousMouse.X, _mouse.Y - _previousMouse.Y);
        }

        public bool WasMouseMoved()
        {
            return GetMouseMoveDistance() != Vector2.Zero;
        }

        #endregion

        #region Cursor

        public Vector2 GetCursorLocation()
        {
            return Cursor.Location;
        }

        public Vector2 getCursorLocation()
        {
            return Cursor.Location;
        }

        /// <summary>
        /// Where menus look for the cursor: the same screen location.
        /// </summary>
        public Vector2 GetMenuCursorLocation()
        {
            return Cursor.Location;
        }

        public Vector2 getMenuCursorLocation()
        {
            return Cursor.Location;
        }

        public Vector2 GetCursorWorldLocation()
        {
            return Cursor.GetWorldLocation();
        }

        #endregion

        #region Controls

        private bool ControlDown(RemappableControl control, bool previous)
        {
            if (control == null || !control.Enabled) return false;
            if (HasKeyboardAndMouse && (!control.RequiresShift || _keyboard.IsShiftDown()))
            {
                foreach (Keys key in control.OrKeys)
                {
                    if (previous ? _keyboard.IsDown(key) && !_keyboard.WasPressed(key) || _keyboard.WasReleased(key) : _keyboard.IsDown(key))
                        return true;
                }
                if (control.HasMouseButton())
                {
                    if (control.MouseButton == Controls.MouseButtons.WheelUp || control.MouseButton == Controls.MouseButtons.WheelDown)
                    {
                        if (!previous && IsMouseButtonDown(control.MouseButton)) return true;
                    }
                    else if (IsDown(previous ? _previousMouse : _mouse, control.MouseButton))
                    {
                        return true;
                    }
                }
            }
            if (control.UseGamepadButton)
            {
                bool down = _gamePad.IsButtonDown(control.GamepadButton);
                if (previous ? down && !_gamePad.WasButtonPressed(control.GamepadButton) || _gamePad.WasButtonReleased(control.GamepadButton) : down)
                    return true;
            }
            return false;
        }

        private bool Overridden(RemappableControl control, RemappableControlState state)
        {
            RemappableControlState forced;
            return control != null && _overrides.TryGetValue(control, out forced) && (forced & state) != 0;
        }

        /// <summary>
        /// Reports the control in the given state for the rest of this frame.
        /// </summary>
        public void OverrideControlState(RemappableControl control, RemappableControlState state)
        {
            _overrides[control] = state;
        }

        public bool IsDown(RemappableControl control)
        {
            return Overridden(control, RemappableControlState.IsDown) || ControlDown(control, false);
        }

        public bool isDown(RemappableControl control)
        {
            return IsDown(control);
        }

        public bool WasPressed(RemappableControl control)
        {
            return Overridden(control, RemappableControlState.WasPressed) || (ControlDown(control, false) && !ControlDown(control, true));
        }

        public bool wasPressed(RemappableControl control)
        {
            return WasPressed(control);
        }

        public bool WasReleased(RemappableControl control)
        {
            return Overridden(control, RemappableControlState.WasReleased) || (!ControlDown(control, false) && ControlDown(control, true));
        }

        #endregion

        #region Menu directions, select and cancel

        private bool StickUp(Vector2 stick) { return stick.Y > StickPressThreshold; }
        private bool StickDown(Vector2 stick) { return stick.Y < -StickPressThreshold; }
        private bool StickLeft(Vector2 stick) { return stick.X < -StickPressThreshold; }
        private bool StickRight(Vector2 stick) { return stick.X > StickPressThreshold; }

        /// <summary>
        /// Held: up key, d-pad or stick.
        /// </summary>
        public bool IsUpPressed()
        {
            return IsDown(Controls.Up) || IsKeyDown(Keys.Up) || StickUp(_gamePad.GetLeftStickLocation());
        }

        public bool isUpPressed()
        {
            return IsUpPressed();
        }

        public bool IsDownPressed()
        {
            return IsDown(Controls.Down) || IsKeyDown(Keys.Down) || StickDown(_gamePad.GetLeftStickLocation());
        }

        public bool isDownPressed()
        {
            return IsDownPressed();
        }

        /// <summary>
        /// Pressed this frame: up key, d-pad or the stick crossing half way.
        /// </summary>
        public bool wasUpPressed()
        {
            return WasPressed(Controls.Up) || WasKeyPressed(Keys.Up) ||
                   (StickUp(_gamePad.GetLeftStickLocation()) && !StickUp(_gamePad.GetPreviousLeftStickLocation()));
        }

        public bool wasDownPressed()
        {
            return WasPressed(Controls.Down) || WasKeyPressed(Keys.Down) ||
                   (StickDown(_gamePad.GetLeftStickLocation()) && !StickDown(_gamePad.GetPreviousLeftStickLocation()));
        }

        public bool wasLeftPressed()
        {
            return WasPressed(Controls.Left) || WasKeyPressed(Keys.Left) ||
                   (StickLeft(_gamePad.GetLeftStickLocation()) && !StickLeft(_gamePad.GetPreviousLeftStickLocation()));
        }

        public bool wasRightPressed()
        {
            return WasPressed(Controls.Right) || WasKeyPressed(Keys.Right) ||
                   (StickRight(_gamePad.GetLeftStickLocation()) && !StickRight(_gamePad.GetPreviousLeftStickLocation()));
        }

        /// <summary>
        /// The direction keys and d-pad as a stick (Y up), at most length 1.
        /// </summary>
        public Vector2 GetDirection()
        {
            Vector2 direction = Vector2.Zero;
            if (IsDown(Controls.Up)) direction.Y += 1f;
            if (IsDown(Controls.Down)) direction.Y -= 1f;
            if (IsDown(Controls.Left)) direction.X -= 1f;
            if (IsDown(Controls.Right)) direction.X += 1f;
            if (direction.LengthSquared() > 1f) direction.Normalize();
            return direction;
        }

        /// <summary>
        /// A menu select this frame: Enter, the A button, a forced press, or with the mouse a left
        /// click.
        /// </summary>
        public bool WasSelectPressed()
        {
            return ForceSelectPressFrames > 0 || WasKeyPressed(Keys.Enter) || WasButtonPressed(Buttons.A) ||
                   (UsingMouse && WasMouseButtonPressed(Controls.MouseButtons.Left));
        }

        public bool wasSelectPressed()
        {
            return WasSelectPressed();
        }

        /// <summary>
        /// The select press came from the mouse, not a key or button.
        /// </summary>
        public bool WasSelectClicked()
        {
            return UsingMouse && WasMouseButtonPressed(Controls.MouseButtons.Left) &&
                   !WasKeyPressed(Keys.Enter) && !WasButtonPressed(Buttons.A) && ForceSelectPressFrames <= 0;
        }

        public bool IsSelectDown()
        {
            return IsKeyDown(Keys.Enter) || IsButtonDown(Buttons.A) || (UsingMouse && IsMouseButtonDown(Controls.MouseButtons.Left));
        }

        /// <summary>
        /// A menu cancel this frame: Escape, the Cancel control, or the B or Back button.
        /// </summary>
        public bool WasCancelPressed()
        {
            return WasKeyPressed(Keys.Escape) || WasPressed(Controls.Cancel) || WasButtonPressed(Buttons.B) || WasButtonPressed(Buttons.Back);
        }

        public bool wasCancelPressed()
        {
            return WasCancelPressed();
        }

        /// <summary>
        /// Any key, button, click or mouse or stick movement this frame.
        /// </summary>
        public bool WasAnyInputGiven()
        {
            return IsAnyKeyDown() || _gamePad.WasAnyButtonPressed() || IsLeftOrRightMouseButtonDown() ||
                   IsMouseButtonDown(Controls.MouseButtons.Middle) || WasMouseMoved() || GetScrollWheelChange() != 0 ||
                   _gamePad.GetLeftStickLocation() != Vector2.Zero || _gamePad.GetRightStickLocation() != Vector2.Zero;
        }

        #endregion
    }
}
