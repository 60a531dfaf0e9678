/*
 * Keeps the previous and current KeyboardState so callers can ask which keys are held, newly
 * pressed or newly released between two Handle calls. The constructor seeds both states from one
 * snapshot, so nothing reads as newly pressed or released before the first Handle.
 */
namespace FENRELIX.Code.GUI.Input
{
    #region Using Directives


    using Microsoft.Xna.Framework.Input;

    #endregion

    public partial class KeyboardHandler
    {
        #region Constants and Fields

        private KeyboardState _previousState;

        private KeyboardState _currentState;

        #endregion

        #region Implementation

        public KeyboardHandler()
        {
            _previousState = Keyboard.GetState();
            _currentState = _previousState;
        }

        /// <summary>
        /// Must run once per update; a second call in the same update makes both states nearly
        /// equal and loses the press and release edges.
        /// </summary>
        public void Handle()
        {
            _previousState = _currentState;
            _currentState = Keyboard.GetState();
        }

        public bool WasPressed(Keys key)
        {
            return !_previousState.IsKeyDown(key) && _currentState.IsKeyDown(key);
        }

        public bool WasReleased(Keys key)
        {
            // True for exactly one Handle after the key goes up.
            return !_currentState.IsKeyDown(key) && _previousState.IsKeyDown(key);
        }

        public bool IsDown(Keys key)
        {
            return _currentState.IsKeyDown(key);
        }

        public bool IsShiftDown()
        {
            return _currentState.IsKeyDown(Keys.LeftShift) || _currentState.IsKeyDown(Keys.RightShift);
        }

        public bool IsCtrlDown()
        {
            return _currentState.IsKeyDown(Keys.LeftControl) || _currentState.IsKeyDown(Keys.RightControl);
        }

        public bool IsAltDown()
        {
            return _currentState.IsKeyDown(Keys.LeftAlt) || _currentState.IsKeyDown(Keys.RightAlt);
        }

        public bool IsAnyKeyDown()
        {
            return _currentState.GetPressedKeys().Length > 0;
        }

        /// <summary>
        /// True only on a change from no keys held to some key held. Example: holding Shift and
        /// then pressing A gives false, because the previous state already had one key down.
        /// </summary>
        public bool WasAnyKeyPressed()
        {
            return _previousState.GetPressedKeys().Length == 0 && _currentState.GetPressedKeys().Length > 0;
        }

        public Keys[] GetPressedKeys()
        {
            return _currentState.GetPressedKeys();
        }

        #endregion
    }
}
