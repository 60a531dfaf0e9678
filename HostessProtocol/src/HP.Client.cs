using System.Net.Sockets;

namespace HostessProtocol
{
	// The call forms HostessClient uses.
	public static partial class HP
	{
		/// <summary>
		/// Sends and flushes the stream, so each blocking request leaves at once.
		/// </summary>
		public static void SendMessage(TcpClient tcpClient, IPacket packet, byte[] buffer)
		{
			SendMessage(tcpClient, packet, buffer, true);
		}
	}
}
