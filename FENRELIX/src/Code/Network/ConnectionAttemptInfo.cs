/*
 * Mutable record of one connection attempt: server address, draft picks, map name, and next-send
 * and last-receive times.
 */
using FENRELIX.Code.Platform;

namespace FENRELIX.Code.Network
{
    public struct ConnectionAttemptInfo
    {
        public IPlatformNetworkAddress Server;
        public int[] DraftPicks;
        public string Map;
        public float NextSendTime;
        public float LastRecvTime;
    };
}   // namespace FENRELIX.Code.Network
