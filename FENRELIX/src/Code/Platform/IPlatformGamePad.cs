/*
 * Disposable gamepad wrapper: name and GUID, timed rumble, light bar color, and state reads with a
 * dead-zone mode whose size defaults to 0.27.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System;

namespace FENRELIX.Code.Platform
{
    public interface IPlatformGamePad : IDisposable
    {
        string Name { get; }
        string GUID { get; }

        bool SetVibration(float leftMotor, float rightMotor, uint duration);
        void SetLightBarColor(Microsoft.Xna.Framework.Color color);

        GamePadState ReadState(GamePadDeadZone deadZone, float deadZoneSize = 0.27f);
    }
}
