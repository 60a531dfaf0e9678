/*
 * Flags start at bit 1, so Alive is 2. Dead is 0, so HasFlag(Dead) is always true.
 */
using System;

namespace FENRELIX.Code.Things
{
    [Flags]
    public enum UpdateFlags
    {
        Dead = 0x0,
        Alive = 0x1 << 1,
        Post = 0x1 << 2,
        ChildDead = 0x1 << 3,
        Looped = 0x1 << 4,
    }
}
