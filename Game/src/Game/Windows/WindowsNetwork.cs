/*
 * Runs engine networking over one non-blocking UDP socket bound to a local IPv4 address and port.
 * Internal_Update turns byte counters into per-second rates and drains waiting datagrams. Each
 * datagram's sender is wrapped in a WindowsNetworkAddress and handed to
 * NetworkManager.QueueMessage. Sends go out with SendTo, except that a message to the socket's own
 * endpoint is copied and queued as if received. While Socket is null, after Stop, a failed Start
 * or a fatal receive error, updates and sends skip all socket work.
 */
using System;
using System.Net;
using System.Net.Sockets;
using FENRELIX;
using FENRELIX.Code.Network;
using FENRELIX.Code.Platform;

namespace Game.Windows
{
    /// <summary>
    /// Equality and hashing defer to the wrapped endpoint, so two wrappers of the same IP and port
    /// compare equal and can key dictionaries.
    /// </summary>
    public class WindowsNetworkAddress : IPlatformNetworkAddress
    {
        public EndPoint EndPoint;

        public override bool Equals(object obj)
        {
            WindowsNetworkAddress other = obj as WindowsNetworkAddress;
            if (other != null)
                return EndPoint.Equals(other.EndPoint);

            // Against a non-wrapper the endpoint compares itself directly, so a wrapper equals a
            // bare endpoint with the same address.
            return EndPoint.Equals(obj);
        }

        public override int GetHashCode()
        {
            return EndPoint.GetHashCode();
        }

        public override string ToString()
        {
            return EndPoint.ToString();
        }
    }

    public class WindowsNetwork : PlatformNetwork
    {
        /// <summary>
        /// Rates last computed by Internal_Update.
        /// </summary>
        private int _incomingBytesPerSecond;
        private int _outgoingBytesPerSecond;
        /// <summary>
        /// Bytes counted since _rateStart; cleared whenever rates are computed.
        /// </summary>
        private int _incomingBytes;
        private int _outgoingBytes;
        private int _rateStart = Environment.TickCount;
        
        public Socket Socket;
        public int Port;

        public override int IncomingBytesPerSecond {
            get {
                return _incomingBytesPerSecond;
            }
            protected set {
                _incomingBytesPerSecond = value;
            }
        }
        
        public override int OutgoingBytesPerSecond {
            get {
                return _outgoingBytesPerSecond;
            }
            protected set {
                _outgoingBytesPerSecond = value;
            }
        }

        public void Start(int port)
        {
            // Closing any earlier socket first lets Start be called again to rebind.
            Stop();
            Port = port;

            // Determine the local address by first checking if it was specified in the config file.
            // If it wasn't, simply pick the first local address that's an IP V4 address.
            IPAddress localIp;
            // An address in ConfigOptions.LocalAddress that fails to parse falls back to the
            // host's DNS addresses.
            if (!IPAddress.TryParse(ConfigOptions.LocalAddress, out localIp))
            {
                // The first IPv4 address is taken; if there is none, localIp stays null from the
                // failed TryParse.
                IPHostEntry entry = Dns.GetHostEntry(Dns.GetHostName());
                for (int i = 0; i < entry.AddressList.Length; i++)
                {
                    if (entry.AddressList[i].AddressFamily != AddressFamily.InterNetwork)
                        continue;

                    localIp = entry.AddressList[i];
                    break;
                }
            }

            // Without an address no socket is created, so the network stays inert.
            if (localIp == null)
            {
                DebugOverlay.AddText("Unable to determine local ip", DebugOverlay.Category.WINDOW_2);
                return;
            }

            Log.Info("Localhost ip: {0}", localIp);

            try
            {
                Socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

                IPEndPoint localEndpoint = new IPEndPoint(localIp, port);
                Socket.Bind(localEndpoint);

                // Very important to tune the receive buffer size. Increasing this value will fix an issue with lost packets.
                Socket.ReceiveBufferSize = 16384;
                // Non-blocking mode keeps ReceiveFrom in Internal_Update from stalling.
                Socket.Blocking = false;
            }
            catch (Exception e)
            {
                DebugOverlay.AddText("Error creating socket {0}", e, DebugOverlay.Category.WINDOW_2);
                // A failure while creating, binding or configuring closes the partly set-up
                // socket.
                Stop();
            }
        }

        public void Stop()
        {
            if (Socket == null)
                return;

            Socket.Close();
            Socket = null;
        }

        protected override void Internal_Update()
        {
            // Once a second the bytes counted over it become the rates.
            int elapsed = Environment.TickCount - _rateStart;
            if (elapsed >= 1000)
            {
                // For example 5000 bytes over 1250 ms gives 5000 * 1000 / 1250 = 4000 bytes per
                // second; the long multiply avoids overflow past about 2.1 million bytes.
                IncomingBytesPerSecond = (int)(_incomingBytes * 1000L / elapsed);
                OutgoingBytesPerSecond = (int)(_outgoingBytes * 1000L / elapsed);
                _incomingBytes = _outgoingBytes = 0;
                _rateStart += elapsed;
            }

            // Rates keep updating without a socket, so they fall to zero after Stop.
            if (Socket == null)
                return;
            
            try
            {
                EndPoint endpoint = new IPEndPoint(IPAddress.Any, 0);
                int available = Socket.Available;
                // Available can span several datagrams; each pass receives one and subtracts its
                // length. With 100 and 60 bytes queued, a 160-byte buffer gets 100, then a 60-byte
                // buffer gets 60.
                while(available > 0)
                {
                    byte[] buffer = new byte[available];
                    int received = Socket.ReceiveFrom(buffer, available, SocketFlags.None, ref endpoint);

                    if (received == 0)
                    {
                        // Zero bytes were received because no more packets are available.
                        break;
                    }

                    NetworkMessage message = new NetworkMessage
                    {
                        Address = new WindowsNetworkAddress { EndPoint = endpoint },
                        Data = buffer,
                        Capacity = available,
                        Size = received,
                    };

                    // Each message gets its own buffer, so queued messages never share data.
                    NetworkManager.QueueMessage(message);
                    _incomingBytes += received;

                    available -= received;
                }
            }
            catch(Exception exception)
            {
                DebugOverlay.AddText(exception.ToString(), DebugOverlay.Category.WINDOW_2);
                SocketException socketException = exception as SocketException;
                // Windows reports ConnectionReset on UDP when an earlier send drew an ICMP
                // port-unreachable reply; it is treated as non-fatal and the socket stays open.
                if (socketException != null && socketException.SocketErrorCode == SocketError.ConnectionReset)
                    return;
                // Any other receive error closes the socket; later updates and sends do nothing until
                // Start is called again.
                Stop();
            }
        }

        protected override bool Internal_IsLocalAddress(IPlatformNetworkAddress address)
        {
            if (Socket == null)
                return false;

            WindowsNetworkAddress windowsAddress = address as WindowsNetworkAddress;
            if (windowsAddress == null)
                return false;

            // Only the exact bound IP and port count as local.
            return Socket.LocalEndPoint.Equals(windowsAddress.EndPoint);
        }

        protected override void Internal_Send(NetworkMessage message)
        {
            WindowsNetworkAddress windowsAddress = message.Address as WindowsNetworkAddress;
            Send(windowsAddress.EndPoint, message);
        }

        protected override void Internal_SendOutOfBand(NetworkMessage message)
        {
            WindowsNetworkAddress windowsAddress = message.Address as WindowsNetworkAddress;
            Send(windowsAddress.EndPoint, message);
        }

        private void Send(EndPoint remote, NetworkMessage message)
        {
            if (Socket == null)
                return;

            // Counted before sending, so loopback and failed sends still add to the outgoing rate.
            _outgoingBytes += message.Size;
            try
            {
                if(Socket.LocalEndPoint.Equals(remote))
                {
                    byte[] buffer = new byte[message.Size];
                    // The Start..Start+Size slice is copied to a fresh zero-based buffer, so the
                    // queued message does not share the sender's array.
                    Array.Copy(message.Data, message.Start, buffer, 0, message.Size);

                    NetworkMessage sentMessage = new NetworkMessage
                    {
                        Address = new WindowsNetworkAddress { EndPoint = remote },
                        Data = buffer,
                        Capacity = buffer.Length,
                        Size = buffer.Length,
                    };

                    NetworkManager.QueueMessage(sentMessage);
                    return;
                }

                // Sends Size bytes beginning at offset Start.
                Socket.SendTo(message.Data, message.Start, message.Size, SocketFlags.None, remote);
            }
            catch(Exception exception)
            {
                // Send errors are only reported; unlike receive errors they leave the socket open.
                DebugOverlay.AddText(exception.ToString(), DebugOverlay.Category.WINDOW_2);
            }
        }
    }
}
