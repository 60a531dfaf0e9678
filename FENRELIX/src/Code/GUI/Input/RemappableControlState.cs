/*
 * Combinable byte flags: IsDown, WasPressed and WasReleased are 2, 4 and 8, and None is 0.
 */
using System;

namespace FENRELIX.Code.GUI.Input
{
    [Flags]
    public enum RemappableControlState : byte
    {
        None = 0,
        IsDown = 1 << 1,
        WasPressed = 1 << 2,
        WasReleased = 1 << 3,
    }
}
