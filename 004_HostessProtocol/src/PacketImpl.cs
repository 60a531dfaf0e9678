using System.Runtime.InteropServices;
using System.Net.Sockets;

namespace HostessProtocol
{
	[StructLayout(LayoutKind.Explicit, Size=HP.HeaderSize)]
	public struct Header
	{
		[FieldOffset(0)]
		public byte type;
		[FieldOffset(1)]
		public ushort size;
	}
	
	public interface IPacket
	{
		int Encode(byte[] buffer);
		void Decode(byte[] buffer);
	}
	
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
		DebugLog = 127
	}
	
	public enum ErrorType
	{
		Success = 0,
		EpicFail,
		FileOpenFailed,
		FileMasked,
		DirectoryDoesNotExist,
		FileRequestMatchesCache
	}
}
