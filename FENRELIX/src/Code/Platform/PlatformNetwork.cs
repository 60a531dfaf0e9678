using FENRELIX.Code.Network;

namespace FENRELIX.Code.Platform
{
    /// <summary>
    /// Static front end over the platform's datagram transport; every call is a no-op while Service
    /// is null. Received datagrams are queued to NetworkManager during Update.
    /// </summary>
    public abstract class PlatformNetwork
    {
        public static PlatformNetwork Service = null;

        public abstract int IncomingBytesPerSecond { get; protected set; }
        public abstract int OutgoingBytesPerSecond { get; protected set; }

        #region Subclass API

        protected abstract void Internal_Update();
        protected abstract bool Internal_IsLocalAddress(IPlatformNetworkAddress address);
        protected abstract void Internal_Send(NetworkMessage message);
        protected abstract void Internal_SendOutOfBand(NetworkMessage message);

        #endregion

        #region Public API

        /// <summary>
        /// Drains the datagrams that arrived since the last call; run once per frame.
        /// </summary>
        public static void Update()
        {
            Service?.Internal_Update();
        }

        public static bool IsLocalAddress(IPlatformNetworkAddress address)
        {
            return Service != null && Service.Internal_IsLocalAddress(address);
        }

        public static void Send(NetworkMessage message)
        {
            Service?.Internal_Send(message);
        }

        /// <summary>
        /// For messages outside a connection, such as connect requests.
        /// </summary>
        public static void SendOutOfBand(NetworkMessage message)
        {
            Service?.Internal_SendOutOfBand(message);
        }

        #endregion
    }
}
