using System;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// A rotation as four floats X, Y, Z (the axis part) and W, in that order in memory so it can
    /// sit inside native data records.
    /// </summary>
    [Serializable]
    public struct Quaternion
    {
        public float X;
        public float Y;
        public float Z;
        public float W;
    }
}
