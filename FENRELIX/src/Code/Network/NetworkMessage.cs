/*
 * A little-endian read/write cursor over a byte buffer. Start is this message's offset in Data,
 * Size counts bytes written, ReadCount counts bytes consumed, and Capacity limits Size. Writes
 * append at Start + Size and throw ArgumentOutOfRangeException through EnsureCapacity when Size
 * would pass Capacity. Reads take bytes from Start + ReadCount and return false with a zero value
 * when too few written bytes remain. Because this is a struct, cursor-moving calls must run on a
 * variable or a ref; a copy moves its own cursor.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using FENRELIX.Code.Platform;
using Microsoft.Xna.Framework;

namespace FENRELIX.Code.Network
{
    public struct NetworkMessage
    {
        public IPlatformNetworkAddress Address;
        public byte[] Data;
        public int ReadCount;
        public int Size;
        public int Capacity;
        public int Start;

        #region Write
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        [DebuggerHidden]
        public void EnsureCapacity( int size )
        {
            // size is the total Size after the pending write, checked against Capacity, which is
            // measured from Start and not from the end of Data.
            if ( size < 0 || size > Capacity )
                throw new ArgumentOutOfRangeException( "size", String.Format( "index out of range: {0} < {1} < {2}", 0, size, Capacity ) );
        }

        public void WriteByte( byte val )
        {
            EnsureCapacity( Size + 1 );
            var startPos = Start + Size;
            Data[startPos] = val;
            Size += 1;
        }

        public bool ReadByte( out byte val )
        {
            // Reads are bounded by Size (bytes written), not by Capacity.
            if ( ( ReadCount + 1 ) > Size )
            {
                val = 0;
                return false;
            }

            var readPos = Start + ReadCount;
            val = Data[readPos];
            ReadCount += 1;
            return true;
        }

        public void WriteBool( bool val )
        {
            WriteByte( (byte)( val ? 1 : 0 ) );
        }

        public bool ReadBool( out bool val )
        {
            byte b;
            var retVal = ReadByte( out b );
            // Any nonzero byte reads as true; a failed read leaves b at 0 and yields false.
            val = b != 0;
            return retVal;
        }

        // allow endian independence as data is read
        public void WriteShort( short val )
        {
            EnsureCapacity( Size + sizeof( short ) );
            var startPos = Start + Size;
            Data[startPos] = (byte)( val & 0xFF );
            Data[startPos + 1] = (byte)( ( val >> 8 ) & 0xFF );
            Size += sizeof( short );
        }

        // sign extend on load so signed arithmetic works
        public bool ReadShort( out short val )
        {
            if ( ( ReadCount + sizeof( short ) ) > Size )
            {
                val = 0;
                return false;
            }

            var readPos = Start + ReadCount;
            val = Data[readPos];
            // The shifted high byte cast to short carries the sign: bytes FE FF give 0x00FE OR
            // 0xFF00, which is -2.
            val |= (short)( Data[readPos + 1] << 8 );
            ReadCount += sizeof( short );
            return true;
        }

        public void WriteUShort( ushort val )
        {
            EnsureCapacity( Size + sizeof( ushort ) );
            var startPos = Start + Size;
            Data[startPos] = (byte)( val & 0xFF );
            Data[startPos + 1] = (byte)( ( val >> 8 ) & 0xFF );
            Size += sizeof( ushort );
        }

        public bool ReadUShort( out ushort val )
        {
            if ( ( ReadCount + sizeof( ushort ) ) > Size )
            {
                val = 0;
                return false;
            }

            var readPos = Start + ReadCount;
            val = (ushort)Data[readPos];
            val |= (ushort)( Data[readPos + 1] << 8 );
            ReadCount += sizeof( ushort );
            return true;
        }

        public void WriteChar( char val )
        {
            // The char is sent as its 16-bit UTF-16 code unit.
            WriteUShort( val );
        }

        public bool ReadChar( out char val )
        {
            ushort sc;
            var retVal = ReadUShort( out sc );
            val = (char)sc;
            return retVal;
        }

        // allow endian independence as data is read
        public void WriteInt( int val )
        {
            EnsureCapacity( Size + sizeof( int ) );
            var startPos = Start + Size;
            Data[startPos] = (byte)( val & 0xFF );
            Data[startPos + 1] = (byte)( ( val >> 8 ) & 0xFF );
            Data[startPos + 2] = (byte)( ( val >> 16 ) & 0xFF );
            Data[startPos + 3] = (byte)( ( val >> 24 ) & 0xFF );
            Size += sizeof( int );
        }

        public bool ReadInt( out int val )
        {
            if ( ( ReadCount + sizeof( int ) ) > Size )
            {
                val = 0;
                return false;
            }

            var readPos = Start + ReadCount;
            val = Data[readPos];
            val |= Data[readPos + 1] << 8;
            val |= Data[readPos + 2] << 16;
            // Shifting the top byte by 24 fills the sign bit, so negative ints come back as
            // written.
            val |= Data[readPos + 3] << 24;
            ReadCount += sizeof( int );
            return true;
        }

        public void WriteUInt( uint val )
        {
            EnsureCapacity( Size + sizeof( uint ) );
            var startPos = Start + Size;
            Data[startPos] = (byte)( val & 0xFF );
            Data[startPos + 1] = (byte)( ( val >> 8 ) & 0xFF );
            Data[startPos + 2] = (byte)( ( val >> 16 ) & 0xFF );
            Data[startPos + 3] = (byte)( ( val >> 24 ) & 0xFF );
            Size += sizeof( uint );
        }

        public bool ReadUInt( out uint val )
        {
            if ( ( ReadCount + sizeof( uint ) ) > Size )
            {
                val = 0;
                return false;
            }

            var readPos = Start + ReadCount;
            val = Data[readPos];
            val |= (uint)Data[readPos + 1] << 8;
            val |= (uint)Data[readPos + 2] << 16;
            val |= (uint)Data[readPos + 3] << 24;
            ReadCount += sizeof( uint );
            return true;
        }

        public void WriteLong( long val )
        {
            EnsureCapacity( Size + sizeof( long ) );
            var startPos = Start + Size;
            Data[startPos] = (byte)( val & 0xFF );
            Data[startPos + 1] = (byte)( ( val >> 8 ) & 0xFF );
            Data[startPos + 2] = (byte)( ( val >> 16 ) & 0xFF );
            Data[startPos + 3] = (byte)( ( val >> 24 ) & 0xFF );
            Data[startPos + 4] = (byte)( ( val >> 32 ) & 0xFF );
            Data[startPos + 5] = (byte)( ( val >> 40 ) & 0xFF );
            Data[startPos + 6] = (byte)( ( val >> 48 ) & 0xFF );
            Data[startPos + 7] = (byte)( ( val >> 56 ) & 0xFF );
            Size += sizeof( long );
        }

        public bool ReadLong( out long val )
        {
            if ( ( ReadCount + sizeof( long ) ) > Size )
            {
                val = 0;
                return false;
            }

            var readPos = Start + ReadCount;
            val = Data[readPos];
            // The uint casts stop bytes 0x80 and above from becoming negative ints at shift 24 and
            // sign-extending into the upper half of the long.
            val |= (uint)Data[readPos + 1] << 8;
            val |= (uint)Data[readPos + 2] << 16;
            val |= (uint)Data[readPos + 3] << 24;
            val |= (long)Data[readPos + 4] << 32;
            val |= (long)Data[readPos + 5] << 40;
            val |= (long)Data[readPos + 6] << 48;
            val |= (long)Data[readPos + 7] << 56;
            ReadCount += sizeof( long );
            return true;
        }

        public void WriteULong( ulong val )
        {
            EnsureCapacity( Size + sizeof( ulong ) );
            var startPos = Start + Size;
            Data[startPos] = (byte)( val & 0xFF );
            Data[startPos + 1] = (byte)( ( val >> 8 ) & 0xFF );
            Data[startPos + 2] = (byte)( ( val >> 16 ) & 0xFF );
            Data[startPos + 3] = (byte)( ( val >> 24 ) & 0xFF );
            Data[startPos + 4] = (byte)( ( val >> 32 ) & 0xFF );
            Data[startPos + 5] = (byte)( ( val >> 40 ) & 0xFF );
            Data[startPos + 6] = (byte)( ( val >> 48 ) & 0xFF );
            Data[startPos + 7] = (byte)( ( val >> 56 ) & 0xFF );
            Size += sizeof( ulong );
        }

        public bool ReadULong( out ulong val )
        {
            if ( ( ReadCount + sizeof( ulong ) ) > Size )
            {
                val = 0;
                return false;
            }

            var readPos = Start + ReadCount;
            val = Data[readPos];
            // Each uint widens to ulong with zero-extension, so the lower four bytes cannot
            // disturb the upper ones.
            val |= (uint)Data[readPos + 1] << 8;
            val |= (uint)Data[readPos + 2] << 16;
            val |= (uint)Data[readPos + 3] << 24;
            val |= (ulong)Data[readPos + 4] << 32;
            val |= (ulong)Data[readPos + 5] << 40;
            val |= (ulong)Data[readPos + 6] << 48;
            val |= (ulong)Data[readPos + 7] << 56;
            ReadCount += sizeof( ulong );
            return true;
        }

        public unsafe void WriteFloat( float val )
        {
            // Copies the raw IEEE bits into a uint with no numeric conversion, so the value
            // round-trips exactly.
            uint iVal = *(uint*)&val;
            WriteUInt( iVal );
        }

        public unsafe bool ReadFloat( out float val )
        {
            uint iVal;
            var retVal = ReadUInt( out iVal );
            val = *(float*)&iVal;
            return retVal;
        }

        /// <summary>
        /// Varint: 7 bits per byte, lowest group first, with the high bit set while more bytes
        /// follow. For 300 (0x12C) the output is AC 02. A negative value is cast to uint, so -1
        /// takes five bytes.
        /// </summary>
        public void Write7BitInt( int val )
        {
            uint sVal = (uint)val;
            int count = 0;
            int startPos = Start + Size;
            do
            {
                // Capacity is checked before each byte. If it throws partway, Size has not
                // changed, but some bytes are already in Data.
                EnsureCapacity( Size + count + 1 );
                uint splintVal = sVal & 0x7Fu;
                sVal >>= 7;

                if ( sVal != 0 )
                {
                    splintVal |= (1 << 7);
                }
                Data[startPos + count] = (byte)splintVal;
                count++;
            }
            while ( sVal != 0 );
            Size += count;
        }

        public bool Read7BitInt( out int val )
        {
            bool hasMoreBytes;
            int count = 0;
            uint result = 0;
            int startPos = Start + ReadCount;
            do
            {
                if ( ( ReadCount + count + 1 ) > Size )
                {
                    val = 0;
                    return false;
                }
                uint splintVal = Data[startPos + count];
                // hasMoreBytes is true when the high bit is clear, meaning this is the final byte;
                // the loop continues while it is false. For AC 02: 0x2C + (0x02 << 7) = 300.
                hasMoreBytes = ( splintVal & 0x80u ) == 0;
                result = result | ( ( splintVal & 0x7fu ) << ( 7 * count ) );
                count++;
            }
            while ( hasMoreBytes == false );
            // ReadCount moves only after a complete value, so truncated input consumes nothing.
            ReadCount += count;
            val = (int)result;
            return true;
        }

        public void WriteVector2( Vector2 val )
        {
            WriteFloat( val.X );
            WriteFloat( val.Y );
        }

        public bool ReadVector2( out Vector2 val )
        {
            float x = 0f;
            float y = 0f;
            bool ret = ReadFloat( out x );
            // The && short-circuits: if X fails, Y is not read and stays 0.
            ret = ret && ReadFloat( out y );
            val.X = x;
            val.Y = y;
            return ret;
        }

        public void WriteString( string s )
        {
            // The length counts chars and each char takes 2 bytes, so "ab" takes 1 + 4 = 5 bytes.
            Write7BitInt( s.Length );
            foreach ( char c in s )
                WriteChar( c );
        }
        #endregion
    }
}
