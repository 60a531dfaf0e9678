using Microsoft.Xna.Framework;

namespace FENRELIX.Code.Network
{
    /// <summary>
    /// Health is a byte, so it ranges 0 to 255 in this state.
    /// </summary>
    public struct UnitState
    {
        public int Id;
        public Vector2 Location;
        public float Angle;
        public float Stamina;
        public Vector2 FluidSpawnLocation;
        public Vector2 FluidMomentum;
        public byte Health;
    };
}   // namespace FENRELIX.Code.Network
