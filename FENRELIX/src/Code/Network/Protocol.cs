/*
 * Defines the wire header and the numbering of message types. An in-band message starts with the
 * 4-byte Id, a version byte, then a MessageType byte whose high bit splits server-bound from
 * client-bound types. An out-of-band message puts the version in the low byte of its tag uint and
 * follows it with an OobMessageType byte. InitMessage and InitOobMessage write these headers;
 * SkipHeader reads the in-band Id and version.
 */
using System.Globalization;

namespace FENRELIX.Code.Network
{
    public static class Protocol
    {
        public enum MessageType : byte
        {
            Unknown = 0,
            ServerMin,
            ServerInput = ServerMin,
            ServerMax,

            /// <summary>
            /// Client types start at 0x80, which IsServerMessage's high-bit test relies on.
            /// </summary>
            ClientMin = (byte)0x80,
            ClientSnapshot = ClientMin,
            ClientMax
        };

        public enum OobMessageType : byte
        {
            Connect = 0,
            ConnectResponse,
            ReadyToLoad,
            LoadMap,
            LoadingMap,
            MapLoaded,
            ClientInfo,
            /// <summary>
            /// Max marks the end of the enum and serves as the upper bound for incoming type bytes.
            /// </summary>
            Max
        };

        public const uint Id = 0x55525341; //Certainly unique to our game
        public const byte Version = 11;
        public static readonly string IdVersionString = Id.ToString(CultureInfo.InvariantCulture) + Version.ToString(CultureInfo.InvariantCulture);
        public const uint OutOfBand = 0x4f4f4200; // ASCII: OOB

        /// <summary>
        /// Both header kinds are 5 bytes. In-band counts it before the type byte, and out-of-band
        /// counts it including the type byte.
        /// </summary>
        public const int HeaderSize = 5; // 4byte Id + 1byte Version

        public static bool IsServerMessage( byte messageType ) { return ( messageType & 0x80 ) == 0; }

        public static void InitMessage( ref NetworkMessage msg, MessageType msgType )
        {
            msg.WriteUInt( Id );
            msg.WriteByte( Version );
            Assert.That( msg.Size == HeaderSize, "Incorrect header size {0} != {1}, update constant", msg.Size, HeaderSize );
            msg.WriteByte( (byte)msgType );
        }

        public static void InitOobMessage( ref NetworkMessage msg, OobMessageType msgType )
        {
            // The tag's low byte is zero, so OR-ing in Version puts the version there.
            msg.WriteUInt( Protocol.OutOfBand | Protocol.Version );
            msg.WriteByte( (byte)msgType );
            Assert.That( msg.Size == HeaderSize, "Incorrect header size {0} != {1}, update constant", msg.Size, HeaderSize );
        }

        public static void SkipHeader( ref NetworkMessage msg )
        {
            uint id;
            msg.ReadUInt( out id );

            byte version;
            msg.ReadByte( out version );
            // Leaves ReadCount at 5, so the next read returns the message type.
            Assert.That( id == Id && version == Version, "Invalid message - incorrect header" );
        }
    }
}
