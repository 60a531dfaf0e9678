/*
 * Holds one tick of player input: a time stamp, a packet number, cursor and stick positions, a
 * flag byte and per-control states. Write and Read use the same field order. Control states are
 * sent sparsely, as a count byte followed by (index, state) byte pairs, and None entries are
 * skipped. IsMoreRecent orders inputs by server time first, then by a wrapping packet number.
 * ToString builds a readable dump with a pooled builder.
 */
using System;
using FENRELIX.Code.GUI.Input;
using FENRELIX.Code.Helpers;
using Microsoft.Xna.Framework;

namespace FENRELIX.Code.Network
{
    public struct InputState
    {
        public const byte DirectControlFlag = 1 << 0;
        public const byte MouseFlag         = 1 << 1;
        /// <summary>
        /// The whole Flags byte goes on the wire, so this bit is transmitted along with the other
        /// two.
        /// </summary>
        public const byte HasBeenAppliedFlag = 1 << 7;

        public float ServerTime;        //Forms the upper 3 bytes of id
        public byte  PacketNum;         //last byte of the id
        public Vector2 CursorLocation;
        public Vector2 LeftStickLocation;
        public byte Flags;
        public RemappableControlState[] ControlStates;

        /// <summary>
        /// The time in milliseconds is shifted left 8 and the packet number fills the low byte. For
        /// ServerTime 1.5 and PacketNum 3: 1500 &lt;&lt; 8 = 384000, OR 3 gives 384003. Only the
        /// low 24 bits of the millisecond count survive.
        /// </summary>
        public uint Id => ((uint)(ServerTime * 1000f) << 8) | PacketNum;
        /// <summary>
        /// Clearing a flag needs the byte cast because ~ on a byte constant produces an int.
        /// </summary>
        public bool UsingDirectControl { get { return ( Flags & DirectControlFlag ) == DirectControlFlag; } set { if ( value ) Flags |= DirectControlFlag; else Flags = (byte)( Flags & ~DirectControlFlag ); } }
        public bool UsingMouse { get { return ( Flags & MouseFlag ) == MouseFlag; } set { if ( value ) Flags |= MouseFlag; else Flags = (byte)( Flags & ~MouseFlag ); } }
        public bool HasBeenApplied { get { return ( Flags & HasBeenAppliedFlag ) == HasBeenAppliedFlag; } set { if ( value ) Flags |= HasBeenAppliedFlag; else Flags = (byte)( Flags & ~HasBeenAppliedFlag ); } }

        public bool IsMoreRecent( float serverTime, byte packetNum )
        {
            if ( ServerTime > serverTime )
                return true;
            else if ( ServerTime < serverTime )
                return false;

            // Used only when the times are equal. Packet numbers wrap at half of 256, so 2 is
            // newer than 250 (gap 248 > 127). Identical time and number return false.
            return ( PacketNum > packetNum && (PacketNum - packetNum) <= 127 ) || ( packetNum > PacketNum && (packetNum - PacketNum) > 127 );
        }

        public void Write( ref NetworkMessage msg )
        {
            msg.WriteFloat( ServerTime );
            msg.WriteByte( PacketNum );
            msg.WriteVector2( CursorLocation );
            msg.WriteVector2( LeftStickLocation );
            msg.WriteByte( Flags );
            if ( ControlStates != null )
            {
                // The count is unknown until None entries are skipped, so a placeholder byte is
                // written here and patched later. The index is absolute within Data because the
                // message may start at an offset.
                int controlSizePos = msg.Start + msg.Size;
                msg.WriteByte( 0 ); // Set real number later
                int controlsPopulated = 0;
                for ( int i = 0; i < ControlStates.Length; ++i )
                {
                    if ( ControlStates[i] == RemappableControlState.None )
                        continue;
                    msg.WriteByte( (byte)i );
                    msg.WriteByte( (byte)ControlStates[i] );
                    controlsPopulated++;
                }
                msg.Data[controlSizePos] = (byte)controlsPopulated;
            }
            else
            {
                // The zero count keeps the layout fixed, so Read always finds a count byte.
                msg.WriteByte( 0 ); // No Controls
            }
        }

        public void Read( ref NetworkMessage msg )
        {
            msg.ReadFloat( out ServerTime );
            msg.ReadByte( out PacketNum );
            msg.ReadVector2( out CursorLocation );
            msg.ReadVector2( out LeftStickLocation );
            msg.ReadByte( out Flags );
            byte numControlStates;
            msg.ReadByte( out numControlStates );
            // Caps the count at the number of known controls, so a larger count cannot drive more
            // pair reads.
            if ( numControlStates > Controls.Count )
                numControlStates = (byte)Controls.Count;
            // An existing array is reused and not cleared, so controls missing from the message
            // keep their previous states.
            if ( ControlStates == null )
                ControlStates = new RemappableControlState[Controls.Count];
            for ( int i = 0; i < numControlStates; ++i )
            {
                byte controlIdx;
                msg.ReadByte( out controlIdx );
                byte controlState;
                // On a truncated message it stops early, keeping the states already applied.
                if ( !msg.ReadByte( out controlState ) )
                    return;
                // Both bytes of the bad pair have been consumed, so skipping it keeps the reader
                // aligned with the next pair.
                if ( controlIdx >= Controls.Count )
                {
                    DebugOverlay.AddText( "controlIndex out of bounds: {0} > {1}", controlIdx, Controls.Count );
                    continue;
                }
                ControlStates[controlIdx] = (RemappableControlState)controlState;
            }
        }

        public bool HasControlState()
        {
            if ( ControlStates == null || ControlStates.Length == 0 )
                return false;

            for ( int i = 0; i < ControlStates.Length; ++i )
            {
                if ( ControlStates[i] != RemappableControlState.None )
                    return true;
            }
            return false;
        }

        public override string ToString()
        {
            using ( var builderObj = PooledStringBuilder.Create() )
            {
                var sb = builderObj.Text;
                sb.Append( "ServerTime: " );
                sb.Concat( ServerTime );
                sb.Append( " PacketNum: " );
                sb.Concat( (int)PacketNum );
                sb.Append( " CursorLocation <X: " );
                sb.Concat( CursorLocation.X );
                sb.Append( ", Y:" );
                sb.Concat( CursorLocation.Y );
                sb.Append( "> LeftStickLocation <X: " );
                sb.Concat( LeftStickLocation.X );
                sb.Append( ", Y:" );
                sb.Concat( LeftStickLocation.Y );
                sb.Append( ">" );
                if ( ControlStates != null && ControlStates.Length > 0 )
                {
                    sb.Append( " ControlStates: " );
                    for ( int i = 0; i < ControlStates.Length; ++i )
                    {
                        if ( ControlStates[i] == RemappableControlState.None )
                            continue;
                        // Looks up the display name by array index in the control scheme.
                        sb.Append( Controls.Scheme[i].ControlName );
                        sb.Append( ": " );
                        sb.Append( ControlStates[i] );
                        sb.Append( " " );
                    }
                }
                return sb.ToString();
            }
        }
    }
}
