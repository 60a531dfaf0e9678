// Stand-in for the Steam peer-to-peer network service: Steam is not running and no one is signed
// in, so no peer is ever reached: sends are dropped and nothing arrives.
using FENRELIX.Code.Network;

namespace FENRELIX.Code.Platform
{
    public sealed class SteamNetwork : PlatformNetwork
    {
        public override int IncomingBytesPerSecond { get; protected set; }
        public override int OutgoingBytesPerSecond { get; protected set; }

        /// <summary>
        /// Sends size bytes at data to the peer steamId (0: every peer in the lobby); dropped.
        /// </summary>
        public unsafe void Send(byte* data, int size, ulong steamId)
        {
        }

        protected override void Internal_Update()
        {
        }

        protected override bool Internal_IsLocalAddress(IPlatformNetworkAddress address)
        {
            return false;
        }

        protected override void Internal_Send(NetworkMessage message)
        {
        }

        protected override void Internal_SendOutOfBand(NetworkMessage message)
        {
        }
    }
}
