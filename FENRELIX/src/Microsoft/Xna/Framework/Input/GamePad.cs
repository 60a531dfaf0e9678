using System;
using FENRELIX.Code.Platform;

namespace Microsoft.Xna.Framework.Input
{
    /// <summary>
    /// The connected gamepads by controller slot. The platform fills GamePads as pads are plugged
    /// in and out (SDL2_GamePad.OnAdded/OnRemoved); an empty slot reads as a disconnected pad.
    /// </summary>
    public static class GamePad
    {
        public static readonly IPlatformGamePad[] GamePads = new IPlatformGamePad[(int)ControllerIndex.None];

        private static IPlatformGamePad Get(int index)
        {
            return index >= 0 && index < GamePads.Length ? GamePads[index] : null;
        }

        public static GamePadState GetState(ControllerIndex index)
        {
            IPlatformGamePad pad = Get((int)index);
            return pad == null ? new GamePadState() : pad.ReadState(GamePadDeadZone.IndependentAxes);
        }

        /// <summary>
        /// Rumble at the given motor strengths (0 to 1) until changed.
        /// </summary>
        public static bool SetVibration(ControllerIndex index, float leftMotor, float rightMotor)
        {
            IPlatformGamePad pad = Get((int)index);
            return pad != null && pad.SetVibration(leftMotor, rightMotor, uint.MaxValue);
        }

        public static void SetLightBarColor(ControllerIndex index, Color color)
        {
            IPlatformGamePad pad = Get((int)index);
            if (pad != null) pad.SetLightBarColor(color);
        }

        /// <summary>
        /// A Sony DualShock 4 pad (vendor 054C, products 05C4 and 09CC) is in the slot.
        /// </summary>
        public static bool IsPS4Gamepad(int index)
        {
            IPlatformGamePad pad = Get(index);
            if (pad == null) return false;
            string guid = pad.GUID ?? string.Empty;
            return guid.StartsWith("4c05c405", StringComparison.OrdinalIgnoreCase) ||
                   guid.StartsWith("4c05cc09", StringComparison.OrdinalIgnoreCase) ||
                   (pad.Name != null && pad.Name.StartsWith("PLAYSTATION(R)4", StringComparison.Ordinal));
        }

        public static bool HasAnyPS4Gamepad()
        {
            for (int i = 0; i < GamePads.Length; i++)
            {
                if (IsPS4Gamepad(i)) return true;
            }
            return false;
        }
    }
}
