/*
 * Sends two protocol messages through a loopback TCP connection and decodes them on the accepting
 * side, then round-trips seven-bit integers and strings through a plain buffer. ReadPacket reads
 * the fixed-size header first, takes the packet's total size from it, and only then reads the
 * rest, so each packet is read whole.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using HostessProtocol;
using Xunit;

namespace Tests
{
	public class HostessProtocolTests
	{
		/// <summary>
		/// A TCP read may return fewer bytes than asked for, so both the header and the body are
		/// read in loops. The size from the header covers the whole packet, header included, and
		/// must fit the 4096-byte buffer.
		/// </summary>
		private static byte[] ReadPacket(Stream stream)
		{
			var packet = new byte[4096];
			int read = 0;
			while (read < HP.HeaderSize)
				read += stream.Read(packet, read, HP.HeaderSize - read);
			MessageType type;
			int size;
			HP.DecodeHeader(out type, out size, packet);
			while (read < size)
				read += stream.Read(packet, read, size - read);
			return packet;
		}

		[Fact]
		public void PacketsSentOverTcpAreReadBack()
		{
			// Port 0 lets the system choose a free port, which is read back from LocalEndpoint for
			// the connect.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			try
			{
				using (var client = new TcpClient())
				{
					client.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
					using (var server = listener.AcceptTcpClient())
					{
						var buffer = new byte[4096];
						var date = new DateTime(2017, 5, 4, 3, 2, 1, DateTimeKind.Utc);
						byte[] data = { 5, 3, 2, 1, 23, 6, 123 };
						HP.SendMessage(client, new FileRequestCachedBlocking("Content/Maps/level1.map", 4000, 0xDEADBEEF, -34722, date), buffer, false);
						HP.SendMessage(client, new FileResponseData(data, 12, 70000, data.Length), buffer, true);

						var stream = server.GetStream();
						var request = new FileRequestCachedBlocking();
						byte[] packet = ReadPacket(stream);
						// The first byte of each packet holds its message type.
						Assert.Equal(MessageType.FileRequestCachedBlocking, (MessageType)packet[0]);
						request.Decode(packet);
						Assert.Equal("Content/Maps/level1.map", request.filename);
						Assert.Equal(4000, request.fileLength);
						Assert.Equal(0xDEADBEEF, request.hash);
						Assert.Equal(-34722, request.clientHandle);
						Assert.Equal(date, request.fileDate);

						var response = new FileResponseData();
						// One stream keeps the send order, so the second packet read is the data
						// response.
						response.Decode(ReadPacket(stream));
						Assert.Equal(12, response.clientHandle);
						Assert.Equal(70000, response.fileOffset);
						Assert.Equal(data, response.data);
					}
				}
			}
			finally
			{
				// Stops the listener even when an assertion has failed.
				listener.Stop();
			}
		}

		[Theory]
		[InlineData(127)]
		[InlineData(-0x78888888)]
		public void SevenBitIntsRoundTrip(int value)
		{
			var buffer = new byte[16];
			// Writing at offset 1 checks that the offset is used; decoding must consume exactly
			// the bytes written.
			int written = HP.Encode7BitInt(value, buffer, 1);
			int decoded;
			Assert.Equal(written, HP.Decode7BitInt(out decoded, buffer, 1));
			Assert.Equal(value, decoded);
		}

		[Fact]
		public void StringsRoundTripIncludingNull()
		{
			var buffer = new byte[64];
			string decoded;
			int written = HP.EncodeString("Maps\\a.map", buffer, 0);
			Assert.Equal(written, HP.DecodeString(out decoded, buffer, 0));
			Assert.Equal("Maps\\a.map", decoded);
			// A null string is written over the same start and must decode as null, not as an
			// empty string.
			HP.EncodeString(null, buffer, 0);
			HP.DecodeString(out decoded, buffer, 0);
			Assert.Null(decoded);
		}
	}
}
