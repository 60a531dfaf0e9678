using Microsoft.Xna.Framework;

namespace FENRELIX.Code.Network
{
    /// <summary>
    /// Id names the ball; AttachedTo holds another id.
    /// </summary>
    public struct BallState
    {
        public int Id;
        public Vector2 Location;
        public float ZLocation;
        public float Angle;
        public int AttachedTo;
    };
}   // namespace FENRELIX.Code.Network
