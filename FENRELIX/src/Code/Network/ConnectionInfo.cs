/*
 * Tracks packet sequencing for one connection: the next outgoing sequence, the newest incoming
 * sequence, and a 32-bit mask of which earlier packets arrived. WriteSequence puts these fields
 * into an outgoing message. UpdateIncomingSequence moves the window forward when a newer packet
 * arrives and re-bases the old mask onto it. IsSequenceMoreRecent compares 16-bit sequence numbers
 * across wraparound, and GetBitString prints a mask for debugging.
 */
using System;
using FENRELIX.Code.Platform;

namespace FENRELIX.Code.Network
{
    public struct ConnectionInfo
    {
        public const int PacketBackup = 32; // backup 32 packets
        public const int PacketMask = PacketBackup - 1;

        public int Id;
        public IPlatformNetworkAddress Address;

        public ushort OutgoingSequence;  // Sequence number we expect to send
        public ushort IncomingSequence;  // Last received packet's seq number
        /// <summary>
        /// Bit i set means packet IncomingSequence - i - 1 was received, so the mask covers the 32
        /// packets just before IncomingSequence.
        /// </summary>
        public uint IncomingSequenceBits;
        public float LastRecvTime;

        public void WriteSequence( ref NetworkMessage msg )
        {
            // Field order is the wire layout: a 7-bit varint id, two little-endian ushorts, then
            // the uint mask; the reader must use the same order.
            msg.Write7BitInt( Id );
            msg.WriteUShort( OutgoingSequence );
            msg.WriteUShort( IncomingSequence );
            msg.WriteUInt( IncomingSequenceBits );
        }

        public void UpdateIncomingSequence( ushort sequence )
        {
            if ( IsSequenceMoreRecent( sequence, IncomingSequence, UInt16.MaxValue ) )
            {
                ushort incomingSequence = IncomingSequence;
                uint incomingSequenceBits = IncomingSequenceBits;

                // The window of the new mask starts just above sequence - 33. For sequence 100,
                // startSeq is 67, so only packets 68..99 can be kept, at bits 31..0.
                ushort startSeq = (ushort)(sequence - PacketBackup - 1);
                uint incomingSequenceBits2 = 0;

                for ( int i = 0; i <= PacketBackup; i++ )
                {
                    // Step i = 0 is the old IncomingSequence itself, which counts as received.
                    // Step i >= 1 checks bit i - 1 of the old mask.
                    ushort packetSeqNum = (ushort)(incomingSequence - i);
                    if ( !IsSequenceMoreRecent( packetSeqNum, startSeq, UInt16.MaxValue ) )
                        continue;
                    bool validPacket = i == 0 || (incomingSequenceBits & (1 << (i - 1))) > 0;
                    if ( !validPacket )
                        continue;

                    // Moves a received packet to its bit relative to the new sequence. With old
                    // incoming 98 and new 100, packet 98 lands on bit 1 and packet 97 (old bit 0)
                    // lands on bit 2.
                    incomingSequenceBits2 |= (uint)(1 << (sequence - packetSeqNum - 1));
                }

                IncomingSequence = sequence;
                IncomingSequenceBits = incomingSequenceBits2;
            }

            // A duplicate of IncomingSequence gives -1 and is skipped. A packet older than 33
            // gives an index of 32 or more, which lies outside the mask and is skipped too.
            int bitIdx = IncomingSequence - sequence - 1;
            if ( bitIdx >= 0 && bitIdx < PacketBackup )
                IncomingSequenceBits |= (uint)(1 << bitIdx);
        }

        static public bool IsSequenceMoreRecent( ushort incoming, ushort current, ushort max = UInt16.MaxValue )
        {
            // Half the range (32767) is the cutoff, so wrapped values still compare. With incoming
            // 2 and current 65534, the gap is 65532, which is more than 32767, so 2 counts as
            // newer. Equal values return false.
            return ( incoming > current && (incoming - current) <= max / 2 ) ||
                   ( current > incoming && (current - incoming) > max / 2 );
        }
        public static string GetBitString( uint n )
        {
            char[] bits = new char[PacketBackup];
            int charIdx = PacketMask;

            // Bit 0 is written to the last character, so the string reads most-significant bit
            // first.
            for ( int i = 0; i < PacketBackup; ++i )
            {
                if ( (n & (1 << i)) != 0 )
                {
                    bits[charIdx] = '1';
                }
                else
                {
                    bits[charIdx] = '0';
                }
                charIdx--;
            }
            return new string( bits );
        }
    }
}
