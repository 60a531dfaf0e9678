/*
 * Defines the wire vocabulary both ends share: the three-byte packet header, the IPacket contract
 * that every packet struct implements, the type codes held in the header's first byte, and the
 * error codes that packets carry in their bodies.
 */
using System.Runtime.InteropServices;
using System.Net.Sockets;

namespace HostessProtocol
{
	/// <summary>
	/// The explicit offsets give the struct the wire header's three-byte shape: type at byte 0,
	/// then the size at bytes 1–2, which matches the byte order EncodeHeader writes when the host
	/// is little-endian.
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Size=HP.HeaderSize)]
	public struct Header
	{
		[FieldOffset(0)]
		public byte type;
		[FieldOffset(1)]
		public ushort size;
	}
	
	/// <summary>
	/// Encode writes a whole packet, header included, from index 0 of buffer and returns its total
	/// length. Decode reads one from index 0, so buffer must begin with the packet.
	/// </summary>
	public interface IPacket
	{
		int Encode(byte[] buffer);
		void Decode(byte[] buffer);
	}
	
	/// <summary>
	/// Each value travels as the header's single type byte, so every code must stay within 0–255.
	/// </summary>
	public enum MessageType
	{
		None = 0,
		FileRequestBlocking = 1,
		FileResponseData = 2,
		FileResponseFailure = 3,
		FileResponseBegin = 4,
		FileResponseEnd = 5,
		ClientAnnounce = 6,
		ServerAccept = 7,
		CheatKey = 8,
		DirectoryGetFiles = 9,
		DirectoryGetFilesResponse = 10,
		ServerAnnounce = 11,
		ClientConnectionAnnounce = 12,
		FileExistsRequest = 13,
		FileExistsResponse = 14,
		FileRequestCachedBlocking = 15,
		FileResponseCachedBegin = 16,
		KeepAlive = 17,
		SetClientName = 18,
		ServerReject = 19,
		
		LuaCommand = 20,
		DebugLog = 127,

		// The names HostessClient uses: the same messages, plus server notices with no packet body.
		SERVER_ANNOUNCE = ServerAnnounce,
		SERVER_QUERY = 21,
		SERVER_NO_SERVER = 22,
		SERVER_IS_GRACEFULLY_CLOSING = 23,
		DEBUG = DebugLog,
		KEEP_ALIVE = KeepAlive,
		FILE_RESPONSE_BEGIN = FileResponseBegin,
		FILE_RESPONSE_CACHED_BEGIN = FileResponseCachedBegin,
		FILE_RESPONSE_DATA = FileResponseData,
		FILE_RESPONSE_END = FileResponseEnd,
		FILE_RESPONSE_FAILURE = FileResponseFailure,
		DIRECTORY_GET_FILES_RESPONSE = DirectoryGetFilesResponse,
		CHEAT_KEY = CheatKey,
		FILE_EXISTS_RESPONSE = FileExistsResponse,
		LUA_COMMAND = LuaCommand
	}
	
	public enum ErrorType
	{
		Success = 0,
		/// <summary>
		/// The unassigned names count up from Success, so EpicFail is 1 and FileRequestMatchesCache
		/// is 5.
		/// </summary>
		EpicFail,
		FileOpenFailed,
		FileMasked,
		DirectoryDoesNotExist,
		FileRequestMatchesCache,

		// The names HostessClient uses; a missing file or folder has its own code.
		ERROR_NO_ERROR = Success,
		ERROR_NOT_CHANGED = FileRequestMatchesCache,
		ERROR_FILE_DOES_NOT_EXIST = 6
	}
}
