/*
 * Implements the binary wire format. HP holds the little-endian and 7-bit variable-length
 * primitives, path normalisation, a streaming hash and the send helpers, and each packet struct
 * combines those primitives in a fixed field order. Every Encode writes its body starting after
 * the three-byte header, then goes back and fills in the header with the type and the total size,
 * because the size is known only once the body is written. Decode reads the header first and uses
 * its size to find where a trailing unprefixed string or byte run ends, so such a field must be
 * the last one in its packet. A packet's Encode and Decode must list the same fields in the same
 * order with the same encodings.
 */
using System;
using System.IO;
using System.Text;
using System.Net;
using System.Net.Sockets;

namespace HostessProtocol
{
	public static partial class HP
	{
		/// <summary>
		/// Same as CleanPath(path, true), so a leading content folder is also stripped.
		/// </summary>
		public static string CleanPath(string path)
		{
			return CleanPath(path, true);
		}
		/// <summary>
		/// Replaces whichever separator the platform does not use with the one it does, then
		/// optionally drops one leading "content" folder, compared case-insensitively. Example on a
		/// '/' platform: "Content\maps\a.txt" becomes "Content/maps/a.txt", whose lowered form
		/// starts with "content/", so its first 8 characters are removed, leaving "maps/a.txt".
		/// Only the first folder is checked; a "content" folder deeper in the path stays.
		/// </summary>
		public static string CleanPath(string path, bool removeLeadingContentDir)
		{
			char incorrectSeparator = (Path.DirectorySeparatorChar == '\\') ? '/' : '\\';
			path = path.Replace(incorrectSeparator, Path.DirectorySeparatorChar);
			if (removeLeadingContentDir)
			{
				string checkStart = "content" + Path.DirectorySeparatorChar;
				// Only the copy used for the test is lowered, so the returned path keeps its
				// original casing.
				if (path.ToLower().StartsWith(checkStart))
				{
					path = path.Substring(checkStart.Length);
				}
			}
			return path;
		}
		
		
		/// <summary>
		/// The shared ASCII encoder behind every string field. It writes one byte per character, so
		/// a string's character count equals its encoded byte count.
		/// </summary>
		public static ASCIIEncoding encoder = new ASCIIEncoding();
		
		/// <summary>
		/// Bytes before every packet body: one type byte, then the total packet size as a
		/// little-endian ushort that counts these three bytes too.
		/// </summary>
		public const int HeaderSize = 3;

		public const uint udpBroadcastBytes = 0x86753099;
		public const int TcpServerPort = 8675;
		public const int TcpClientPort = 8676;
		public const int UdpServerPort = 3309;
		public const int UdpClientPort = 3310;

		
		/// <summary>
		/// Encodes the packet into the caller's buffer and writes exactly the encoded bytes to the
		/// connection stream. The lock on buffer covers both the encode and the write, so two
		/// threads that share one buffer cannot overwrite each other's packet before it is sent.
		/// The stream is flushed only when flush is true.
		/// </summary>
		public static void SendMessage(TcpClient tcpClient, IPacket packet, byte[] buffer, bool flush)
		{
			lock (buffer)
			{
				int packetSize = packet.Encode(buffer);
				tcpClient.GetStream().Write(buffer, 0, packetSize);
				if (flush)
				{
					tcpClient.GetStream().Flush();
				}
			}
		}
		/// <summary>
		/// Sends one encoded packet as a single datagram to the limited broadcast address on the
		/// given port, so the packet must fit in one datagram. The same buffer lock as in
		/// SendMessage applies.
		/// </summary>
		public static void SendMessageBroadcast(UdpClient udpClient, int port, IPacket packet, byte[] buffer)
		{
			lock (buffer)
			{
				int packetSize = packet.Encode(buffer);
				udpClient.Send(buffer, packetSize, new IPEndPoint(IPAddress.Broadcast, port));
			}
		}
		/// <summary>
		/// Unicast counterpart of SendMessageBroadcast; it sends one datagram to the given endpoint
		/// under the same buffer lock.
		/// </summary>
		public static void SendMessageUDP(UdpClient udpClient, IPEndPoint ipEndPoint, IPacket packet, byte[] buffer)
		{
			lock (buffer)
			{
				int packetSize = packet.Encode(buffer);
				udpClient.Send(buffer, packetSize, ipEndPoint);
			}
		}
		
		
		/// <summary>
		/// Writes the type byte and a little-endian 16-bit size at the start of buffer and returns
		/// 3. The size covers the whole packet, header included; for example, 300 is written as
		/// 0x2C then 0x01. Sizes above 0xFFFF throw, so no packet can exceed 65535 bytes.
		/// </summary>
		public static int EncodeHeader(MessageType type, int size, byte[] buffer)
		{
			if (size > 0xFFFF)
			{
				throw new ArgumentOutOfRangeException("size", "Message size does not fit in the header");
			}
			buffer[0] = (byte)type;
			buffer[1] = (byte)(size & 0xFF);
			buffer[2] = (byte)((size >> 8) & 0xFF);
			return HeaderSize;
		}
		/// <summary>
		/// Reverse of EncodeHeader. The type byte is cast as it stands, so a byte with no named
		/// value becomes an unnamed MessageType. Only the first three bytes are read, so buffer
		/// must already hold them.
		/// </summary>
		public static int DecodeHeader(out MessageType type, out int size, byte[] buffer)
		{
			type = (MessageType)buffer[0];
			size = buffer[1];
			size |= buffer[2] << 8;
			return HeaderSize;
		}

		/// <summary>
		/// Every primitive takes an explicit offset and returns the number of bytes it used, so
		/// callers advance their offset by the return value.
		/// </summary>
		public static int EncodeByte(byte val, byte[] buffer, int offset)
		{
			buffer[offset] = val;
			return 1;
		}
		public static int DecodeByte(out byte val, byte[] buffer, int offset)
		{
			val = buffer[offset];
			return 1;
		}
		public static int EncodeBool(bool val, byte[] buffer, int offset)
		{
			buffer[offset] = (byte)(val ? 1 : 0);
			return 1;
		}
		/// <summary>
		/// Any non-zero byte decodes as true, while encoding always writes 0 or 1.
		/// </summary>
		public static int DecodeBool(out bool val, byte[] buffer, int offset)
		{
			val = buffer[offset] != 0 ? true : false;
			return 1;
		}
		/// <summary>
		/// Writes the low byte first; all the fixed-size integers below use the same little-endian
		/// order.
		/// </summary>
		public static int EncodeShort(short val, byte[] buffer, int offset)
		{
			buffer[offset] = (byte)((int)val & 0xFF);
			buffer[offset + 1] = (byte)(((int)val >> 8) & 0xFF);
			return 2;
		}
		/// <summary>
		/// Shifting the high byte into an int and casting back to short restores the sign: bytes
		/// 0xFE 0xFF give 0xFFFE, which is -2.
		/// </summary>
		public static int DecodeShort(out short val, byte[] buffer, int offset)
		{
			val = (short)buffer[offset];
			val = (short)(val | (buffer[offset + 1] << 8));
			return 2;
		}
		public static int EncodeUShort(ushort val, byte[] buffer, int offset)
		{
			buffer[offset] = (byte)(val & 0xFF);
			buffer[offset + 1] = (byte)((val >> 8) & 0xFF);
			return 2;
		}
		public static int DecodeUShort(out ushort val, byte[] buffer, int offset)
		{
			val = (ushort)buffer[offset];
			val = (ushort)(val | (buffer[offset + 1] << 8));
			return 2;
		}
		public static int EncodeInt(int val, byte[] buffer, int offset)
		{
			buffer[offset] = (byte)(val & 0xFF);
			buffer[offset + 1] = (byte)((val >> 8) & 0xFF);
			buffer[offset + 2] = (byte)((val >> 16) & 0xFF);
			buffer[offset + 3] = (byte)((val >> 24) & 0xFF);
			return 4;
		}
		/// <summary>
		/// The shift by 24 puts the top byte into the sign bit, so negative ints round-trip without
		/// a separate sign step.
		/// </summary>
		public static int DecodeInt(out int val, byte[] buffer, int offset)
		{
			val = (int)buffer[offset];
			val = val | (buffer[offset + 1] << 8);
			val = val | (buffer[offset + 2] << 16);
			val = val | (buffer[offset + 3] << 24);
			return 4;
		}
		public static int EncodeUInt(uint val, byte[] buffer, int offset)
		{
			buffer[offset] = (byte)(val & 0xFF);
			buffer[offset + 1] = (byte)((val >> 8) & 0xFF);
			buffer[offset + 2] = (byte)((val >> 16) & 0xFF);
			buffer[offset + 3] = (byte)((val >> 24) & 0xFF);
			return 4;
		}
		public static int DecodeUInt(out uint val, byte[] buffer, int offset)
		{
			val = (uint)buffer[offset];
			val = val | ((uint)buffer[offset + 1] << 8);
			val = val | ((uint)buffer[offset + 2] << 16);
			val = val | ((uint)buffer[offset + 3] << 24);
			return 4;
		}
		public static int EncodeLong(long val, byte[] buffer, int offset)
		{
			buffer[offset] = (byte)(val & 0xFF);
			buffer[offset + 1] = (byte)((val >> 8) & 0xFF);
			buffer[offset + 2] = (byte)((val >> 16) & 0xFF);
			buffer[offset + 3] = (byte)((val >> 24) & 0xFF);
			buffer[offset + 4] = (byte)((val >> 32) & 0xFF);
			buffer[offset + 5] = (byte)((val >> 40) & 0xFF);
			buffer[offset + 6] = (byte)((val >> 48) & 0xFF);
			buffer[offset + 7] = (byte)((val >> 56) & 0xFF);
			return 8;
		}
		/// <summary>
		/// Each byte is widened to long before shifting. A byte shifted as an int by 32 or more
		/// would have its shift count wrapped and lose the upper half.
		/// </summary>
		public static int DecodeLong(out long val, byte[] buffer, int offset)
		{
			val = (long)buffer[offset];
			val = val | ((long)buffer[offset + 1] << 8);
			val = val | ((long)buffer[offset + 2] << 16);
			val = val | ((long)buffer[offset + 3] << 24);
			val = val | ((long)buffer[offset + 4] << 32);
			val = val | ((long)buffer[offset + 5] << 40);
			val = val | ((long)buffer[offset + 6] << 48);
			val = val | ((long)buffer[offset + 7] << 56);
			return 8;
		}
		
		/// <summary>
		/// Copies the float's IEEE 754 bit pattern into a uint without numeric conversion and
		/// writes it as a little-endian uint. The pointer cast needs unsafe code enabled for the
		/// project.
		/// </summary>
		public static unsafe int EncodeFloat(float val, byte[] buffer, int offset)
		{
			uint uval = *(uint*)&val;
			return EncodeUInt(uval, buffer, offset);
		}
		
		/// <summary>
		/// Reads the four bytes as a uint and reinterprets the same bits as a float, so the exact
		/// bit pattern, including NaN payloads, comes back.
		/// </summary>
		public static unsafe int DecodeFloat(out float val, byte[] buffer, int offset)
		{
			uint uval;
			int size = DecodeUInt(out uval, buffer, offset);
			val = *(float*)&uval;
			return size;
		}
		
		/// <summary>
		/// Writes a length-prefixed string: a 7-bit varint of the character count, then the ASCII
		/// bytes. null is written as -1, which the varint stores in five bytes (0xFF 0xFF 0xFF 0xFF
		/// 0x0F), so null stays distinct from the empty string, which is the single byte 0x00.
		/// </summary>
		public static int EncodeString(string val, byte[] buffer, int offset)
		{
			if (val == null)
			{
				return Encode7BitInt(-1, buffer, offset);
			}
			else
			{
				int strSizeSize = Encode7BitInt(val.Length, buffer, offset);
				int strLen = encoder.GetBytes(val, 0, val.Length, buffer, offset + strSizeSize);
				int size = strSizeSize + strLen;
				return size;
			}
		}
		/// <summary>
		/// Reads the prefix and maps -1 back to null. It throws for any other negative count, or
		/// for one that would run past the end of buffer, before reading any characters. The bound
		/// is the buffer's length, not the packet size from the header.
		/// </summary>
		public static int DecodeString(out string val, byte[] buffer, int offset)
		{
			int strLen = 0;
			int strSizeSize = Decode7BitInt(out strLen, buffer, offset);
			if (strLen == -1)
			{
				val = null;
				return strSizeSize;
			}
			else
			{
				if (strLen < 0 || strLen > buffer.Length - offset - strSizeSize)
				{
					throw new InvalidDataException("String length out of range");
				}
				val = encoder.GetString(buffer, offset + strSizeSize, strLen);
				int size = strSizeSize + strLen;
				return size;
			}
		}
		
		
		/// <summary>
		/// Writes no prefix, so the reader must learn the byte count another way. The packets here
		/// take it from the header size, which is why these strings are always a packet's final
		/// field.
		/// </summary>
		public static int EncodeStringWithoutSize(string val, byte[] buffer, int offset)
		{
			int byteLen = encoder.GetBytes(val, 0, val.Length, buffer, offset);
			return byteLen;
		}
		/// <summary>
		/// The caller supplies byteLength, usually the header size minus the current offset; a
		/// byteLength of zero yields an empty string.
		/// </summary>
		public static int DecodeStringWithoutSize(out string val, byte[] buffer, int byteLength, int offset)
		{
			val = encoder.GetString(buffer, offset, byteLength);
			return byteLength;
		}


		// This is really here for 'small' arrays
		public static int EncodeBytesWithoutSize(byte[] val, int byteCount, byte[] buffer, int offset)
		{
			// Copies the first byteCount bytes of val, so val must hold at least that many.
			System.Array.Copy(val, 0, buffer, offset, byteCount);
			return byteCount;
		}
		/// <summary>
		/// Allocates a new array, so the decoded data does not share storage with the receive
		/// buffer and stays valid after that buffer is reused.
		/// </summary>
		public static int DecodeBytesWithoutSize(out byte[] val, byte[] buffer, int byteLength, int offset)
		{
			val = new byte[byteLength];
			System.Array.Copy(buffer, offset, val, 0, byteLength);
			return byteLength;
		}
		
		
		
		/// <summary>
		/// Emits the value 7 bits at a time from the low end and sets the high bit on every byte
		/// except the last. The int is reinterpreted as a uint first, so the loop ends for
		/// negatives too, and every negative value takes five bytes. Example: 200 (0xC8) gives low
		/// bits 0x48 with 1 left over, so 0xC8 is written, then 0x01. Because the loop is a
		/// do-while, 0 still writes one 0x00 byte.
		/// </summary>
		public static int Encode7BitInt(int val, byte[] buffer, int offset)
		{
			uint rotval = (uint)val;
			int retSize = 0;
			// Chunk it in 7 bits, 8th is carry
			do
			{
				uint writeVal = rotval & 0x7F;
				rotval >>= 7;
				if (rotval > 0)
				{
					writeVal |= 0x80;
				}
				buffer[offset + retSize] = (byte)writeVal;
				retSize++;

			} while (rotval > 0);
			
			return retSize;
		}
		/// <summary>
		/// Adds 7-bit groups at shifts of 0, 7, 14 and so on until a byte with a clear high bit
		/// ends the value, then returns the number of bytes read. For 0xC8 0x01: 0x48 | (0x01
		/// &lt;&lt; 7) = 200. On the fifth byte the shift is 28 and bits pushed past bit 31 drop
		/// off, so five-byte negatives such as -1 come back intact.
		/// </summary>
		public static int Decode7BitInt(out int val, byte[] buffer, int offset)
		{
			bool carryCheck = false;
			int readIndex = 0;
			uint retVal = 0;
			do
			{
				uint readVal = (uint)buffer[offset + readIndex];
				carryCheck = (readVal & 0x80) == 0;
				retVal |= (readVal & 0x7F) << (7 * readIndex);
				readIndex++;

			} while(carryCheck == false);
			val = (int)retVal;
			return readIndex;
		}

		/// <summary>
		/// Rotates x left by r bits; it is called here only with 13 and 15.
		/// </summary>
		private static uint rotl32 ( uint x, byte r )
		{
		  	return (x << r) | (x >> (32 - r));
		}
		
		/// <summary>
		/// Final mixing, applied once in FinalizeHash: alternating xor-shifts and multiplies spread
		/// each bit of h across the result.
		/// </summary>
		private static uint fmix(uint h)
		{
		  h ^= h >> 16;
		  h *= 0x85ebca6b;
		  h ^= h >> 13;
		  h *= 0xc2b2ae35;
		  h ^= h >> 16;
		  return h;
		}
		
		/// <summary>
		/// An incremental 32-bit hash. AddData folds bytes into h1 and counts them in lengthTotal,
		/// and FinalizeHash mixes in that count and returns the result. FinalizeHash changes h1, so
		/// each hash needs a fresh instance and exactly one FinalizeHash call, after the last
		/// AddData.
		/// </summary>
		public class MurmurHasher
		{
			private const uint seed = 0xD55BCE47;
			
			/// <summary>
			/// Running byte count across all AddData calls; as a uint it wraps after 4 GiB.
			/// </summary>
			private uint lengthTotal = 0;
			
			private uint h1 = seed;
			
			public MurmurHasher()
			{
			}
			
			/// <summary>
			/// Reads dataLength bytes from the start of data as little-endian 4-byte blocks. Each
			/// block is multiplied, rotated and multiplied again, then xored into h1, which is then
			/// rotated and scaled. A leftover of 1 to 3 bytes is scrambled the same way and xored
			/// in without the h1 rotate step. Example: 10 bytes give two full blocks and a 2-byte
			/// tail.
			/// </summary>
			public void AddData(byte[] data, uint dataLength)
			{
				int byteSize = (int)dataLength;
				uint k1 = 0;
				
				int index = 0;
				while(byteSize >= 4)
				{
					// C# evaluates operands left to right, so the four index++ reads take bytes
					// index through index+3 as bits 0–7, 8–15, 16–23 and 24–31.
					k1 = (uint)(data[index++] | data[index++] << 8 | data[index++] << 16) | ((uint)data[index++] << 24);
					// Supposed to only be 4 bytes, so no &
					k1 *= 0xcc9e2d51;
				k1 = rotl32(k1,15);
				k1 *= 0x1b873593;
			    h1 ^= k1;
				h1 = rotl32(h1,13); 
				h1 = h1 * 5 + 0xe6546b64;
					
					byteSize -= 4;
				}
				int remainingByteSize = byteSize;
				
				switch(remainingByteSize)
				{
					case 3:

						k1 = (uint)(data[index++] | data[index++] << 8) | ((uint)data[index++] << 16);
						// Supposed to only be 4 bytes, so no &
						k1 *= 0xcc9e2d51;
					k1 = rotl32(k1,15);
					k1 *= 0x1b873593;
				    h1 ^= k1;
	    			break;

	    			case 2:

						k1 = (uint)data[index++] | ((uint)data[index++] << 8);
						// Supposed to only be 4 bytes, so no &
						k1 *= 0xcc9e2d51;
					k1 = rotl32(k1,15);
					k1 *= 0x1b873593;
				    h1 ^= k1;
	    			break;
	    			
	    			case 1:

						k1 = data[index++];
						// Supposed to only be 4 bytes, so no &
						k1 *= 0xcc9e2d51;
					k1 = rotl32(k1,15);
					k1 *= 0x1b873593;
				    h1 ^= k1;
	    			break;
	    		}
	    		
	    		lengthTotal += dataLength;
			}
			
			/// <summary>
			/// Xors in the total byte count, then applies fmix to give the final value.
			/// </summary>
			public uint FinalizeHash()
			{
				h1 ^= lengthTotal;
			
				h1 = fmix(h1);
				return h1;
			}
		}

		

		/// <summary>
		/// Each Test method encodes one value into a fresh 4096-byte buffer and decodes it back
		/// into a local.
		/// </summary>
		public class UnitTest
		{
			static UnitTest()
			{
			}
			
			public static void TestInt(int origVal)
			{
				byte[] buffer = new byte[4096];
				int encSize = HP.Encode7BitInt(origVal, buffer, 0);
				int t = 0;
				HP.Decode7BitInt(out t, buffer, 0);
			}
			
			public static void TestLong(long origVal)
			{
				byte[] buffer = new byte[4096];
				HP.EncodeLong(origVal, buffer, 0);
				long t = 0;
				HP.DecodeLong(out t, buffer, 0);
			}
			
			public static void TestString(string origVal)
			{
				byte[] buffer = new byte[4096];
				HP.EncodeString(origVal, buffer, 0);
				string t;
				HP.DecodeString(out t, buffer, 0);
			}
			
			/// <summary>
			/// The integer cases cover one-, two-, three-, four- and five-byte varints, including a
			/// negative value that needs five bytes. There are two longs with opposite signs, and a
			/// 187-character string whose prefix needs two bytes because it exceeds 127.
			/// </summary>
			public static void RunUnitTests()
			{
				TestInt(25);
				TestInt(200);
				TestInt(69000);
				TestInt(0x888888);
				TestInt(0x78888888);
				TestInt(-0x78888888);

				TestLong(325115522962701041L);
				TestLong(-2022213768838L);

				TestString("BlahBlahBlah");
				TestString("dfkljasdhfkahjl dfhjklasd hkfhjksd fhkasdhjf askjdfh asjkdfh asdjkfh asjkdfh asdkjfh askdjfh asdfhj askdjfh askjdf askjdhf askjdh fkajsd fjkasd fkasjdh faksjdfh kjasdhf kasjdfh askdf ks f");
				
				byte[] buffer = new byte[4096];
				string m_testString = "dfkljasdhfkahjl dfhjklasd hkfhjksd fhkasdhjf askjdfh asjkdfh asdjkfh asjkdfh asdkjfh askdjfh asdfhj askdjfh askjdf askjdhf askjdh fkajsd fjkasd fkasjdh faksjdfh kjasdhf kasjdfh askdf ks f";

				// The packet round-trips below share one buffer. Each Encode overwrites the
				// previous packet, and each Decode reads back the size from the header just
				// written.
				DebugLogMessage logmessageA = new DebugLogMessage(m_testString);
				logmessageA.Encode(buffer);
				
				DebugLogMessage logmessageB = new DebugLogMessage();
				logmessageB.Decode(buffer);
                     
				// The negative handle takes a five-byte varint, which moves the filename's start
				// to offset 8.
				FileRequestBlocking fileRequestA = new FileRequestBlocking(m_testString, -34722);
				fileRequestA.Encode(buffer);
				
				FileRequestBlocking fileRequestB = new FileRequestBlocking();
				fileRequestB.Decode(buffer);
				

				byte[] m_testArray = { 5, 3, 2, 1, 23, 6, 123, 23, 0, 12 };
				// fileOffset 24783 is above 16383, so its varint takes three bytes. The total is 3
				// + 5 + 3 + 10 = 21 bytes, so Decode sets byteCount to 21 - 11 = 10.
				FileResponseData fileResponseA = new FileResponseData(m_testArray, -34722, 24783, m_testArray.Length);
				fileResponseA.Encode(buffer);
				
				FileResponseData fileResponseB = new FileResponseData();
				fileResponseB.Decode(buffer);
				for(int i = 0; i < m_testArray.Length; i++)
				{
				}
			}
		}
	}
	
	/// <summary>
	/// The body is the raw ASCII message with no length prefix, and its length is the header size
	/// minus 3. A 10-character message makes a 13-byte packet.
	/// </summary>
	public struct DebugLogMessage : IPacket
	{
		/// <summary>
		/// Each packet struct keeps its header type in a static field, which Encode writes into
		/// byte 0.
		/// </summary>
		public static MessageType messageType = MessageType.DebugLog;
		
		public string message;

		public DebugLogMessage(string s) { message = s; }
		
		public int Encode(byte[] buffer)
		{
			int byteLen = HP.encoder.GetBytes(message, 0, message.Length, buffer, HP.HeaderSize);
			int fullSize = byteLen + HP.HeaderSize;
			HP.EncodeHeader(messageType, fullSize, buffer);
			return fullSize;
		}
		
		public void Decode(byte[] buffer)
		{
			MessageType temp;
			int fullSize;
			HP.DecodeHeader(out temp, out fullSize, buffer);
			// The type byte read here is discarded; only the size is used.
			message = HP.encoder.GetString(buffer, HP.HeaderSize, fullSize - HP.HeaderSize);
		}
	}

	/// <summary>
	/// Layout: the header, the client handle as a varint, then the filename as raw ASCII filling
	/// the rest of the packet.
	/// </summary>
	public struct FileRequestBlocking : IPacket
	{
		public static MessageType messageType = MessageType.FileRequestBlocking;
		
		public string filename;
		public int clientHandle;

		public FileRequestBlocking(string _filename, int handle) { filename = _filename; clientHandle = handle; }
		
		public int Encode(byte[] buffer)
		{
			int offset = HP.HeaderSize;
			offset += HP.Encode7BitInt(clientHandle, buffer, HP.HeaderSize);
			offset += HP.EncodeStringWithoutSize(filename, buffer, offset);
			HP.EncodeHeader(messageType, offset, buffer);
			return offset;
		}
		
		public void Decode(byte[] buffer)
		{
			MessageType type;
			int size;
			int offset = HP.DecodeHeader(out type, out size, buffer);
			offset += HP.Decode7BitInt(out clientHandle, buffer, offset);
			// size - offset is the filename's byte count: the header size minus the header and
			// handle bytes already read.
			offset += HP.DecodeStringWithoutSize(out filename, buffer, size - offset, offset);
		}
	}
	
	/// <summary>
	/// Layout: handle (varint), hash (4 bytes), length (varint), date (8 bytes), then the filename
	/// up to the end of the packet. Decode reads the fields in exactly this order.
	/// </summary>
	public struct FileRequestCachedBlocking : IPacket
	{
		public static MessageType messageType = MessageType.FileRequestCachedBlocking;
		
		public int clientHandle;
		public uint hash;
		public int fileLength;
		public DateTime fileDate;
		public string filename;

		public FileRequestCachedBlocking(string _filename, int _fileLength, uint _hash, int _clientHandle, DateTime _fileDate) { filename = _filename; fileLength = _fileLength; hash = _hash; clientHandle = _clientHandle; fileDate = _fileDate;}
		
		public int Encode(byte[] buffer)
		{
			int offset = HP.HeaderSize;
			offset += HP.Encode7BitInt(clientHandle, buffer, offset);
			offset += HP.EncodeUInt(hash, buffer, offset);
			offset += HP.Encode7BitInt(fileLength, buffer, offset);
			// ToBinary packs the ticks and the DateTimeKind into one long, and FromBinary in
			// Decode restores both.
			offset += HP.EncodeLong(fileDate.ToBinary(), buffer, offset);
			offset += HP.EncodeStringWithoutSize(filename, buffer, offset);
			HP.EncodeHeader(messageType, offset, buffer);
			return offset;
		}
		
		public void Decode(byte[] buffer)
		{
			MessageType type;
			int size;
			int offset = HP.DecodeHeader(out type, out size, buffer);
			offset += HP.Decode7BitInt(out clientHandle, buffer, offset);
			offset += HP.DecodeUInt(out hash, buffer, offset);
			offset += HP.Decode7BitInt(out fileLength, buffer, offset);
			long time;
			offset += HP.DecodeLong(out time, buffer, offset);
			fileDate = DateTime.FromBinary(time);
			offset += HP.DecodeStringWithoutSize(out filename, buffer, size - offset, offset);
		}
	}

	/// <summary>
	/// Layout: handle and file offset as varints, then byteCount raw data bytes filling the rest of
	/// the packet; the count itself is not sent.
	/// </summary>
	public struct FileResponseData : IPacket
	{
		public static MessageType messageType = MessageType.FileResponseData;
		public const int MaxBytesPerPacket = 1024;
		
		public byte[] data;
		public int clientHandle;
		public int fileOffset;
		public int byteCount;

		public FileResponseData(byte[] _data, int _clientHandle, int _fileOffset, int _byteCount) { data = _data; clientHandle = _clientHandle; fileOffset = _fileOffset; byteCount = _byteCount; }

		public int Encode(byte[] buffer)
		{
			int offset = HP.HeaderSize;
			offset += HP.Encode7BitInt(clientHandle, buffer, offset);
			offset += HP.Encode7BitInt(fileOffset, buffer, offset);
			// Only the first byteCount bytes of data are copied, so data can be a larger array
			// that is only partly filled.
			offset += HP.EncodeBytesWithoutSize(data, byteCount, buffer, offset);
			HP.EncodeHeader(messageType, offset, buffer);
			return offset;
		}
		
		public void Decode(byte[] buffer)
		{
			MessageType type;
			int size;
			int offset = HP.DecodeHeader(out type, out size, buffer);
			offset += HP.Decode7BitInt(out clientHandle, buffer, offset);
			offset += HP.Decode7BitInt(out fileOffset, buffer, offset);
			// The data length is whatever the header size leaves after the header and the two
			// varints.
			byteCount = size - offset;
			offset += HP.DecodeBytesWithoutSize(out data, buffer, byteCount, offset);
		}
	}
	
	/// <summary>
	/// Failure reply for a handle. The error code travels as a varint of its int value, and Decode
	/// casts that int straight back to ErrorType.
	/// </summary>
	public struct FileResponseFailure : IPacket
	{
		public static MessageType messageType = MessageType.FileResponseFailure;

		public int clientHandle;
		public ErrorType errorType;

		public FileResponseFailure(int _clientHandle, ErrorType _errorType) { clientHandle = _clientHandle; errorType = _errorType; }

		public int Encode(byte[] buffer)
		{
			int offset = HP.HeaderSize;
			offset += HP.Encode7BitInt(clientHandle, buffer, offset);
			offset += HP.Encode7BitInt((int)errorType, buffer, offset);
			HP.EncodeHeader(messageType, offset, buffer);
			return offset;
		}
		
		public void Decode(byte[] buffer)
		{
			MessageType type;
			int size;
			int offset = HP.DecodeHeader(out type, out size, buffer);
			offset += HP.Decode7BitInt(out clientHandle, buffer, offset);
			int tempErr;
			offset += HP.Decode7BitInt(out tempErr, buffer, offset);
			errorType = (ErrorType)tempErr;
		}
		

	}

	/// <summary>
	/// Starts a file transfer for a handle by announcing the file size; both fields are varints.
	/// </summary>
	public struct FileResponseBegin : IPacket
	{
		public static MessageType messageType = MessageType.FileResponseBegin;

		public int clientHandle;
		public int fileSize;

		public FileResponseBegin(int _clientHandle, int _fileSize) { clientHandle = _clientHandle; fileSize = _fileSize; }

		public int Encode(byte[] buffer)
		{
			int offset = HP.HeaderSize;
			offset += HP.Encode7BitInt(clientHandle, buffer, offset);
			offset += HP.Encode7BitInt(fileSize, buffer, offset);
			HP.EncodeHeader(messageType, offset, buffer);
			return offset;
		}
		
		public void Decode(byte[] buffer)
		{
			MessageType type;
			int size;
			int offset = HP.DecodeHeader(out type, out size, buffer);
			offset += HP.Decode7BitInt(out clientHandle, buffer, offset);
			offset += HP.Decode7BitInt(out fileSize, buffer, offset);
		}
		

	}
	
	/// <summary>
	/// Carries handle, hash, size and date in the same order and encodings as the leading fields of
	/// FileRequestCachedBlocking, with no filename.
	/// </summary>
	public struct FileResponseCachedBegin : IPacket
	{
		public static MessageType messageType = MessageType.FileResponseCachedBegin;

		public int clientHandle;
		public uint hash;
		public int fileSize;
		public DateTime fileDate;

		public FileResponseCachedBegin(int _clientHandle, int _fileSize, uint _hash, DateTime _fileDate) { clientHandle = _clientHandle; fileSize = _fileSize; hash = _hash; fileDate = _fileDate; }

		public int Encode(byte[] buffer)
		{
			int offset = HP.HeaderSize;
			offset += HP.Encode7BitInt(clientHandle, buffer, offset);
			offset += HP.EncodeUInt(hash, buffer, offset);
			offset += HP.Encode7BitInt(fileSize, buffer, offset);
			offset += HP.EncodeLong(fileDate.ToBinary(), buffer, offset);
			HP.EncodeHeader(messageType, offset, buffer);
			return offset;
		}
		
		public void Decode(byte[] buffer)
		{
			MessageType type;
			int size;
			int offset = HP.DecodeHeader(out type, out size, buffer);
			offset += HP.Decode7BitInt(out clientHandle, buffer, offset);
			offset += HP.DecodeUInt(out hash, buffer, offset);
			offset += HP.Decode7BitInt(out fileSize, buffer, offset);
			long time;
			offset += HP.DecodeLong(out time, buffer, offset);
			fileDate = DateTime.FromBinary(time);
		}
		

	}
	
	/// <summary>
	/// Ends a transfer for a handle; the body is just the handle varint.
	/// </summary>
	public struct FileResponseEnd : IPacket
	{
		public static MessageType messageType = MessageType.FileResponseEnd;

		public int clientHandle;
		
		public FileResponseEnd(int _clientHandle) { clientHandle = _clientHandle; }
		
		public int Encode(byte[] buffer)
		{
			int offset = HP.HeaderSize;
			offset += HP.Encode7BitInt(clientHandle, buffer, offset);
			HP.EncodeHeader(messageType, offset, buffer);
			return offset;
		}
		
		public void Decode(byte[] buffer)
		{
			MessageType type;
			int size;
			int offset = HP.DecodeHeader(out type, out size, buffer);
			offset += HP.Decode7BitInt(out clientHandle, buffer, offset);
		}
	}
	
	/// <summary>
	/// Both strings are length-prefixed because they sit next to each other. A null path or pattern
	/// encodes as -1 and decodes as null.
	/// </summary>
	public struct DirectoryGetFiles : IPacket
	{
		public static MessageType messageType = MessageType.DirectoryGetFiles;

		public string path;
		public string searchPattern;
		public int clientHandle;

		public DirectoryGetFiles(string _path, string _searchPattern, int handle) { path = _path; searchPattern = _searchPattern; clientHandle = handle; }
		
		public int Encode(byte[] buffer)
		{
			int offset = HP.HeaderSize;
			offset += HP.Encode7BitInt(clientHandle, buffer, offset);
			offset += HP.EncodeString(path, buffer, offset);
			offset += HP.EncodeString(searchPattern, buffer, offset);
			HP.EncodeHeader(messageType, offset, buffer);
			return offset;
		}
		
		public void Decode(byte[] buffer)
		{
			MessageType type;
			int size;
			int offset = HP.DecodeHeader(out type, out size, buffer);
			offset += HP.Decode7BitInt(out clientHandle, buffer, offset);
			offset += HP.DecodeString(out path, buffer, offset);
			offset += HP.DecodeString(out searchPattern, buffer, offset);
		}
		

	}
	
	/// <summary>
	/// Layout: handle, error code, file count, then each path as a length-prefixed string. A null
	/// files array is sent as a count of 0, so the receiver gets an empty array rather than null.
	/// </summary>
	public struct DirectoryGetFilesResponse : IPacket
	{
		public static MessageType messageType = MessageType.DirectoryGetFilesResponse;

		public string[] files;
		public int clientHandle;
		public ErrorType errorType;

		public DirectoryGetFilesResponse(string[] _files, int _clientHandle, ErrorType _errorType) { files = _files; clientHandle = _clientHandle; errorType = _errorType; }
		
		public int Encode(byte[] buffer)
		{
			int offset = HP.HeaderSize;
			offset += HP.Encode7BitInt(clientHandle, buffer, offset);
			offset += HP.Encode7BitInt((int)errorType, buffer, offset);
			if (files != null)
			{
				offset += HP.Encode7BitInt(files.Length, buffer, offset);

				foreach (string path in files)
				{
					offset += HP.EncodeString(path, buffer, offset);
				}
			}
			else
			{
			
				offset += HP.Encode7BitInt(0, buffer, offset);
			}

			HP.EncodeHeader(messageType, offset, buffer);
			return offset;
		}
		
		public void Decode(byte[] buffer)
		{
			MessageType type;
			int size;
			int offset = HP.DecodeHeader(out type, out size, buffer);
			offset += HP.Decode7BitInt(out clientHandle, buffer, offset);
			int tempErr;
			offset += HP.Decode7BitInt(out tempErr, buffer, offset);
			errorType = (ErrorType)tempErr;

			int fileCount;
			offset += HP.Decode7BitInt(out fileCount, buffer, offset);
			// Every entry takes at least one byte, so the count cannot exceed the remaining packet size
			if (fileCount < 0 || fileCount > size - offset)
			{
				throw new InvalidDataException("File count out of range");
			}
			files = new string[fileCount];
			for (int i = 0; i < fileCount; i++)
			{
				string origPath;
				offset += HP.DecodeString(out origPath, buffer, offset);
				// Each path is converted to this machine's separators; passing false keeps any
				// leading content folder.
				files[i] = HP.CleanPath(origPath, false);
			}
		}
		

	}

	/// <summary>
	/// The body is the client name without a prefix, running to the end of the packet.
	/// </summary>
	public struct ClientAnnounce : IPacket
	{
		public static MessageType messageType = MessageType.ClientAnnounce;

		public string clientName;
		public ClientAnnounce(string _clientName) { clientName = _clientName; }
		
		public int Encode(byte[] buffer)
		{
			int offset = HP.HeaderSize;
			offset += HP.EncodeStringWithoutSize(clientName, buffer, offset);
			HP.EncodeHeader(messageType, offset, buffer);
			return offset;
		}
		
		public void Decode(byte[] buffer)
		{
			MessageType type;
			int size;
			int offset = HP.DecodeHeader(out type, out size, buffer);
			offset += HP.DecodeStringWithoutSize(out clientName, buffer, size - offset, offset);
		}
		

	}
	
	/// <summary>
	/// Header-only packet: the size is 3 and there is no body, so Decode has nothing to read.
	/// </summary>
	public struct ClientConnectionAnnounce : IPacket
	{
		public static MessageType messageType = MessageType.ClientConnectionAnnounce;

		public int Encode(byte[] buffer)
		{
			return HP.EncodeHeader(messageType, HP.HeaderSize, buffer);
		}

		public void Decode(byte[] buffer)
		{
		}
		

	}

	/// <summary>
	/// Header-only, like ClientConnectionAnnounce; only the type byte differs.
	/// </summary>
	public struct ServerAccept : IPacket
	{
		public static MessageType messageType = MessageType.ServerAccept;

		public int Encode(byte[] buffer)
		{
			return HP.EncodeHeader(messageType, HP.HeaderSize, buffer);
		}

		public void Decode(byte[] buffer)
		{
		}
		

	}

	/// <summary>
	/// Header-only; the type byte alone carries the meaning.
	/// </summary>
	public struct ServerReject : IPacket
	{
		public static MessageType messageType = MessageType.ServerReject;

		public int Encode(byte[] buffer)
		{
			return HP.EncodeHeader(messageType, HP.HeaderSize, buffer);
		}

		public void Decode(byte[] buffer)
		{
		}
		

	}


	
	/// <summary>
	/// Header-only; the type byte alone carries the meaning.
	/// </summary>
	public struct ServerAnnounce : IPacket
	{
		public static MessageType messageType = MessageType.ServerAnnounce;

		public int Encode(byte[] buffer)
		{
			return HP.EncodeHeader(messageType, HP.HeaderSize, buffer);
		}

		public void Decode(byte[] buffer)
		{
		}
		

	}

	
	/// <summary>
	/// The key is a fixed four-byte little-endian uint, not a varint.
	/// </summary>
	public struct CheatKey : IPacket
	{
		public static MessageType messageType = MessageType.CheatKey;

		public uint key;
		
		public CheatKey(uint _key) { key = _key; }

		public int Encode(byte[] buffer)
		{
			int offset = HP.HeaderSize;
			offset += HP.EncodeUInt(key, buffer, offset);
			HP.EncodeHeader(messageType, offset, buffer);
			return offset;
		}
		
		public void Decode(byte[] buffer)
		{
			MessageType type;
			int size;
			int offset = HP.DecodeHeader(out type, out size, buffer);
			offset += HP.DecodeUInt(out key, buffer, offset);
		}
	}
	
	/// <summary>
	/// Layout: the handle varint, one bool byte, then the name up to the end of the packet.
	/// isDirectory must stay ahead of the name because the name has no length prefix.
	/// </summary>
	public struct FileExistsRequest : IPacket
	{
		public static MessageType messageType = MessageType.FileExistsRequest;

		public string filename;
		public int clientHandle;
		public bool isDirectory;
		
		public FileExistsRequest(string _filename, int _clientHandle, bool _isDirectory) { filename = _filename; clientHandle = _clientHandle; isDirectory = _isDirectory; }

		public int Encode(byte[] buffer)
		{
			int offset = HP.HeaderSize;
			offset += HP.Encode7BitInt(clientHandle, buffer, HP.HeaderSize);
			offset += HP.EncodeBool(isDirectory, buffer, offset);
			offset += HP.EncodeStringWithoutSize(filename, buffer, offset);
			HP.EncodeHeader(messageType, offset, buffer);
			return offset;
		}
		
		public void Decode(byte[] buffer)
		{
			MessageType type;
			int size;
			int offset = HP.DecodeHeader(out type, out size, buffer);
			offset += HP.Decode7BitInt(out clientHandle, buffer, offset);
			offset += HP.DecodeBool(out isDirectory, buffer, offset);
			offset += HP.DecodeStringWithoutSize(out filename, buffer, size - offset, offset);
		}
		

	}


	
	/// <summary>
	/// Layout: handle and error code as varints, then one bool byte.
	/// </summary>
	public struct FileExistsResponse : IPacket
	{
		public static MessageType messageType = MessageType.FileExistsResponse;
		
		public int clientHandle;
		public ErrorType errorType;
		public bool exists;

		public FileExistsResponse(int _clientHandle, ErrorType _errorType, bool _exists) { clientHandle = _clientHandle; errorType = _errorType; exists = _exists; }

		public int Encode(byte[] buffer)
		{
			int offset = HP.HeaderSize;
			offset += HP.Encode7BitInt(clientHandle, buffer, HP.HeaderSize);
			offset += HP.Encode7BitInt((int)errorType, buffer, offset);
			offset += HP.EncodeBool(exists, buffer, offset);
			HP.EncodeHeader(messageType, offset, buffer);
			return offset;
		}
		
		public void Decode(byte[] buffer)
		{
			MessageType type;
			int size;
			int offset = HP.DecodeHeader(out type, out size, buffer);
			offset += HP.Decode7BitInt(out clientHandle, buffer, offset);
			int err = 0;
			offset += HP.Decode7BitInt(out err, buffer, offset);
			errorType = (ErrorType)err;
			offset += HP.DecodeBool(out exists, buffer, offset);
		}
		

	}


	/// <summary>
	/// Header-only. Its whole wire form is the type byte, then size 3 written as 0x03 0x00.
	/// </summary>
	public struct KeepAlive : IPacket
	{
		public static MessageType messageType = MessageType.KeepAlive;

		public int Encode(byte[] buffer)
		{
			return HP.EncodeHeader(messageType, HP.HeaderSize, buffer);
		}

		public void Decode(byte[] buffer)
		{
		}

	}


	/// <summary>
	/// Same layout as ClientAnnounce under a different type byte.
	/// </summary>
	public struct SetClientName : IPacket
	{
		public static MessageType messageType = MessageType.SetClientName;

		public string clientName;
		
		public SetClientName(string _clientName) { clientName = _clientName; }

		public int Encode(byte[] buffer)
		{
			int offset = HP.HeaderSize;
			offset += HP.EncodeStringWithoutSize(clientName, buffer, offset);
			HP.EncodeHeader(messageType, offset, buffer);
			return offset;
		}
		
		public void Decode(byte[] buffer)
		{
			MessageType type;
			int size;
			int offset = HP.DecodeHeader(out type, out size, buffer);
			offset += HP.DecodeStringWithoutSize(out clientName, buffer, size - offset, offset);
		}
	}
	
	/// <summary>
	/// Same layout as DebugLogMessage: the raw ASCII code text follows the header and its length
	/// comes from the header size. Text longer than 65532 characters makes EncodeHeader throw.
	/// </summary>
	public struct LuaCommand : IPacket
	{
		public static MessageType messageType = MessageType.LuaCommand;
		
		public string luaCode;

		public LuaCommand(string s) { luaCode = s; }
		
		public int Encode(byte[] buffer)
		{
			int byteLen = HP.encoder.GetBytes(luaCode, 0, luaCode.Length, buffer, HP.HeaderSize);
			int fullSize = byteLen + HP.HeaderSize;
			HP.EncodeHeader(messageType, fullSize, buffer);
			return fullSize;
		}
		
		public void Decode(byte[] buffer)
		{
			MessageType temp;
			int fullSize;
			HP.DecodeHeader(out temp, out fullSize, buffer);
			luaCode = HP.encoder.GetString(buffer, HP.HeaderSize, fullSize - HP.HeaderSize);
		}
	}
}
