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

        /// <summary>
        /// Field order has to match Read. The fluid fields are not sent: a unit has nothing the
        /// client could set from them.
        /// </summary>
        public void Write( ref NetworkMessage msg )
        {
            msg.Write7BitInt( Id );
            msg.WriteVector2( Location );
            msg.WriteFloat( Angle );
            msg.WriteFloat( Stamina );
            msg.WriteByte( Health );
        }

        public bool Read( ref NetworkMessage msg )
        {
            return msg.Read7BitInt( out Id ) && msg.ReadVector2( out Location ) && msg.ReadFloat( out Angle ) &&
                   msg.ReadFloat( out Stamina ) && msg.ReadByte( out Health );
        }
    };
}   // namespace FENRELIX.Code.Network
