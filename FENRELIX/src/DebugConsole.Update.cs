using System;
using FENRELIX.Code.GUI.Input;
using Microsoft.Xna.Framework.Input;

namespace FENRELIX
{
    public sealed partial class DebugConsole
    {
        private const float RepeatDelay = 0.4f;
        private const float RepeatInterval = 0.05f;
        private static readonly Keys[] s_keys = (Keys[])Enum.GetValues(typeof(Keys));

        /// <summary>
        /// Types this frame's key presses into the console. A held key repeats after RepeatDelay,
        /// then every RepeatInterval; _repeatTimer holds how long each key has been down. The
        /// console's debug key (Ctrl+`) closes it, as the debug keys are not read while it is open.
        /// </summary>
        public void Update(InputHandler input, float elapsedSeconds)
        {
            if (input.IsCtrlDown() && input.WasKeyPressed(Keys.OemTilde))
            {
                ToggleDebugConsole();
                return;
            }
            bool shift = input.IsShiftDown();
            foreach (Keys key in s_keys)
            {
                if (input.WasKeyPressed(key))
                {
                    _repeatTimer[key] = 0f;
                    HandleKey(key, shift);
                }
                else if (input.IsKeyDown(key))
                {
                    float held;
                    if (!_repeatTimer.TryGetValue(key, out held))
                        continue;
                    held += elapsedSeconds;
                    if (held >= RepeatDelay)
                    {
                        held = RepeatDelay - RepeatInterval;
                        HandleKey(key, shift);
                    }
                    _repeatTimer[key] = held;
                }
                else
                {
                    _repeatTimer.Remove(key);
                }
            }
        }
    }
}
