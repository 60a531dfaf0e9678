/*
 * Network snapshot of one ball: Write appends its five fields to a NetworkMessage in a fixed
 * order, and Read pulls them back in that same order.
 */
using Microsoft.Xna.Framework;

namespace FENRELIX.Code.Network
{
    public struct BallState
    {
        public int Id;
        public Vector2 Location;
        public float ZLocation;
        public float Angle;
        public int AttachedTo;

        /// <summary>
        /// Field order has to match Read; AttachedTo is -1 for a loose ball.
        /// </summary>
        public void Write( ref NetworkMessage msg )
        {
            msg.Write7BitInt( Id );
            msg.WriteVector2( Location );
            msg.WriteFloat( ZLocation );
            msg.WriteFloat( Angle );
            msg.WriteInt( AttachedTo );
        }

        public bool Read( ref NetworkMessage msg )
        {
            // The && chain stops at the first read that fails and returns false, so fields after
            // that point keep whatever values they held before.
            return msg.Read7BitInt( out Id ) && msg.ReadVector2( out Location ) && msg.ReadFloat( out ZLocation ) &&
                   msg.ReadFloat( out Angle ) && msg.ReadInt( out AttachedTo );
        }
    };
}   // namespace FENRELIX.Code.Network
