using System;
using System.Collections.Generic;
using System.Diagnostics;
using FENRELIX.Code.Platform;
using FENRELIX.Code.Things;

namespace FENRELIX.Code.Network
{
    /// <summary>
    /// The authoritative side of network play. A client joins through the out-of-band handshake
    /// (Connect, ReadyToLoad, LoadingMap, MapLoaded, each answered by ConnectResponse, LoadMap or
    /// ClientInfo); once Active it sends ServerInput messages and gets a ClientSnapshot every
    /// SnapshotInterval with the server time, the events added since its last acknowledged
    /// snapshot (so an event is resent until a snapshot holding it is acknowledged), and the
    /// state of every unit and of the ball.
    /// </summary>
    public static class Server
    {
        public const int MaxClients = 4;
        public const float SnapshotInterval = 0.05f;
        public const float Timeout = 15f;
        public const int MaxMessageSize = 1400;
        const int MaxEventsPerSnapshot = 64;
        /// <summary>The most a UnitState and a BallState take in a message.</summary>
        const int MaxUnitStateSize = 22, MaxBallStateSize = 25;

        class RemoteClient
        {
            public ConnectionInfo Connection;
            public ServerClientState State;
            public int[] DraftPicks;
            public InputState Input;
            /// <summary>Highest event number the client is known to have.</summary>
            public int AckedEvent;
            /// <summary>Highest event number in each recent snapshot, by its sequence.</summary>
            public readonly int[] SentEvent = new int[ConnectionInfo.PacketBackup];
        }

        struct NumberedEvent
        {
            public int Number;
            public Event Event;
        }

        static readonly List<RemoteClient> s_clients = new List<RemoteClient>();
        static readonly Queue<NetworkMessage> s_messages = new Queue<NetworkMessage>();
        static readonly List<NumberedEvent> s_events = new List<NumberedEvent>();
        static readonly Stopwatch s_clock = new Stopwatch();
        static int s_lastEvent;
        static int s_nextClientId = 1;
        static float s_nextSnapshotTime;

        public static bool IsServer { get; private set; }

        /// <summary>The map the clients are told to load.</summary>
        public static string Map { get; private set; }

        /// <summary>Seconds since Start; snapshots carry it to the clients.</summary>
        public static float Time { get { return (float)s_clock.Elapsed.TotalSeconds; } }

        /// <summary>
        /// Starts accepting clients on the platform network (PlatformNetwork.Service must be
        /// listening).
        /// </summary>
        public static void Start( string map )
        {
            Stop();
            IsServer = true;
            Map = map;
            s_clock.Restart();
            Log.Info( "Network server: serving {0}", map );
        }

        public static void Stop()
        {
            IsServer = false;
            s_clients.Clear();
            s_messages.Clear();
            s_events.Clear();
            s_lastEvent = 0;
            s_nextSnapshotTime = 0f;
        }

        /// <summary>
        /// Queues an event for every active client to replicate.
        /// </summary>
        public static void AddEvent( Event e )
        {
            if ( !IsServer )
                return;
            s_events.Add( new NumberedEvent { Number = ++s_lastEvent, Event = e } );
        }

        /// <summary>
        /// The newest input of an active client, for the game to drive that client's player.
        /// </summary>
        public static bool TryGetInput( int clientId, out InputState input )
        {
            foreach ( RemoteClient client in s_clients )
            {
                if ( client.Connection.Id == clientId && client.State == ServerClientState.Active )
                {
                    input = client.Input;
                    // Its presses and releases are for the first frame that drives the player.
                    client.Input.HasBeenApplied = true;
                    return true;
                }
            }
            input = default( InputState );
            return false;
        }

        /// <summary>
        /// The id of the index-th client to join (from 0), or 0 when fewer have joined.
        /// </summary>
        public static int GetClientId( int index )
        {
            return index >= 0 && index < s_clients.Count ? s_clients[index].Connection.Id : 0;
        }

        /// <summary>
        /// Takes an in-band message with ReadCount on its type byte; Update handles it.
        /// </summary>
        public static void QueueMessage( NetworkMessage msg )
        {
            if ( IsServer )
                s_messages.Enqueue( msg );
        }

        /// <summary>
        /// Handles the queued messages, drops clients silent for Timeout seconds and sends the
        /// snapshots that are due. Run once per frame after NetworkManager.Update.
        /// </summary>
        public static void Update()
        {
            if ( !IsServer )
                return;

            float now = Time;
            while ( s_messages.Count > 0 )
            {
                NetworkMessage msg = s_messages.Dequeue();
                HandleMessage( ref msg, now );
            }

            for ( int i = s_clients.Count - 1; i >= 0; --i )
            {
                if ( now - s_clients[i].Connection.LastRecvTime > Timeout )
                {
                    DebugOverlay.AddText( "client {0} timed out", s_clients[i].Connection.Address, DebugOverlay.Category.Network );
                    s_clients.RemoveAt( i );
                }
            }

            if ( now >= s_nextSnapshotTime )
            {
                s_nextSnapshotTime = now + SnapshotInterval;
                foreach ( RemoteClient client in s_clients )
                {
                    if ( client.State == ServerClientState.Active )
                        SendSnapshot( client, now );
                }
            }

            // Events every active client has are dropped.
            int acked = s_lastEvent;
            foreach ( RemoteClient client in s_clients )
            {
                if ( client.State == ServerClientState.Active )
                    acked = Math.Min( acked, client.AckedEvent );
            }
            s_events.RemoveAll( e => e.Number <= acked );
        }

        static void HandleMessage( ref NetworkMessage msg, float now )
        {
            byte type;
            int id;
            ushort sequence, ack;
            uint ackBits;
            if ( !msg.ReadByte( out type ) || !msg.Read7BitInt( out id ) || !msg.ReadUShort( out sequence ) ||
                 !msg.ReadUShort( out ack ) || !msg.ReadUInt( out ackBits ) )
                return;

            RemoteClient client = Find( id, msg.Address );
            if ( client == null || client.State != ServerClientState.Active )
                return;
            // Late or repeated packets carry nothing newer.
            if ( !ConnectionInfo.IsSequenceMoreRecent( sequence, client.Connection.IncomingSequence ) )
                return;
            client.Connection.UpdateIncomingSequence( sequence );
            client.Connection.LastRecvTime = now;

            // ack is the newest snapshot the client got; it held every event up to the number
            // recorded for it.
            ushort age = (ushort)( client.Connection.OutgoingSequence - ack );
            if ( age >= 1 && age <= ConnectionInfo.PacketBackup )
                client.AckedEvent = Math.Max( client.AckedEvent, client.SentEvent[ack & ConnectionInfo.PacketMask] );

            if ( type == (byte)Protocol.MessageType.ServerInput )
            {
                // A fresh state, because only the controls that are down are sent.
                InputState input = new InputState();
                input.Read( ref msg );
                // Logged when the client's controls go down or all come up.
                if ( input.HasControlState() != client.Input.HasControlState() )
                    Log.Info( "Network server: client {0} input {1}", id, input );
                client.Input = input;
            }
        }

        static void SendSnapshot( RemoteClient client, float now )
        {
            NetworkMessage msg = NewMessage( client.Connection.Address );
            Protocol.InitMessage( ref msg, Protocol.MessageType.ClientSnapshot );
            client.Connection.WriteSequence( ref msg );
            msg.WriteFloat( now );

            int first = s_events.FindIndex( e => e.Number > client.AckedEvent );
            int count = first < 0 ? 0 : Math.Min( s_events.Count - first, MaxEventsPerSnapshot );
            int lastSent = client.AckedEvent;
            msg.Write7BitInt( count );
            for ( int i = first; i < first + count; ++i )
            {
                NumberedEvent e = s_events[i];
                msg.Write7BitInt( e.Number );
                msg.WriteByte( (byte)e.Event.EventType );
                msg.Write7BitInt( e.Event.UserId );
                msg.Write7BitInt( e.Event.UsedId );
                lastSent = e.Number;
            }

            // The units as many as fit (a flag tells whether all did), then the ball if there is one.
            List<Unit> units = UnitManager.GetAll();
            int unitCount = Math.Min( units.Count, ( msg.Capacity - msg.Size - MaxBallStateSize - 8 ) / MaxUnitStateSize );
            msg.WriteBool( unitCount == units.Count );
            msg.Write7BitInt( unitCount );
            for ( int i = 0; i < unitCount; ++i )
            {
                Unit unit = units[i];
                PlayerUnit playerUnit = unit as PlayerUnit;
                new UnitState
                {
                    Id = unit.Id, Location = unit.getLocation(), Angle = unit.getAngle(),
                    Stamina = playerUnit != null ? playerUnit.Stamina : 0f,
                    Health = (byte)Math.Min( 255.0, Math.Ceiling( unit.Life.Health ) ),
                }.Write( ref msg );
            }
            Thing ball = Ball.Get();
            msg.WriteBool( ball != null );
            if ( ball != null )
            {
                new BallState
                {
                    Id = ball.Id, Location = ball.getLocation(), ZLocation = ball.getZLocation(), Angle = ball.getAngle(),
                    AttachedTo = ball.AttachedTo != null ? ball.AttachedTo.Id : -1,
                }.Write( ref msg );
            }

            client.SentEvent[client.Connection.OutgoingSequence & ConnectionInfo.PacketMask] = lastSent;
            client.Connection.OutgoingSequence++;
            PlatformNetwork.Send( msg );
        }

        #region Out of band

        /// <summary>
        /// Connect carries the client's draft picks. A repeated Connect from a known address gets
        /// its id again; one from a client past the handshake starts it over.
        /// </summary>
        public static void HandleConnect( NetworkMessage msg )
        {
            if ( !IsServer )
                return;

            int count;
            if ( !msg.Read7BitInt( out count ) || count < 0 || count > msg.Size )
                return;
            int[] picks = new int[count];
            for ( int i = 0; i < count; ++i )
            {
                if ( !msg.Read7BitInt( out picks[i] ) )
                    return;
            }

            RemoteClient client = null;
            foreach ( RemoteClient c in s_clients )
            {
                if ( Equals( c.Connection.Address, msg.Address ) )
                    client = c;
            }
            if ( client == null || client.State != ServerClientState.Connecting )
            {
                if ( client == null && s_clients.Count >= MaxClients )
                    return;
                if ( client == null )
                {
                    client = new RemoteClient();
                    s_clients.Add( client );
                }
                client.Connection = new ConnectionInfo { Id = s_nextClientId++, Address = msg.Address, OutgoingSequence = 1 };
                client.State = ServerClientState.Connecting;
                Log.Info( "Network server: client {0} at {1} Connecting", client.Connection.Id, msg.Address );
            }
            client.DraftPicks = picks;
            client.Connection.LastRecvTime = Time;

            NetworkMessage reply = NewMessage( msg.Address );
            Protocol.InitOobMessage( ref reply, Protocol.OobMessageType.ConnectResponse );
            reply.Write7BitInt( client.Connection.Id );
            PlatformNetwork.SendOutOfBand( reply );
        }

        public static void HandleReadyToLoad( NetworkMessage msg )
        {
            bool moved;
            RemoteClient client = FindOutOfBand( ref msg, ServerClientState.ReadyToLoad, out moved );
            if ( client == null )
                return;

            NetworkMessage reply = NewMessage( msg.Address );
            Protocol.InitOobMessage( ref reply, Protocol.OobMessageType.LoadMap );
            reply.WriteString( Map ?? string.Empty );
            PlatformNetwork.SendOutOfBand( reply );
        }

        public static void HandleLoadingMap( NetworkMessage msg )
        {
            bool moved;
            FindOutOfBand( ref msg, ServerClientState.Loading, out moved );
        }

        /// <summary>
        /// The client becomes Active and is sent ClientInfo (its id and the server time). It gets
        /// only the events added from now on.
        /// </summary>
        public static void HandleMapLoaded( NetworkMessage msg )
        {
            bool joined;
            RemoteClient client = FindOutOfBand( ref msg, ServerClientState.Active, out joined );
            if ( client == null )
                return;
            if ( joined )
                client.AckedEvent = s_lastEvent;

            NetworkMessage reply = NewMessage( msg.Address );
            Protocol.InitOobMessage( ref reply, Protocol.OobMessageType.ClientInfo );
            reply.Write7BitInt( client.Connection.Id );
            reply.WriteFloat( Time );
            PlatformNetwork.SendOutOfBand( reply );
        }

        /// <summary>
        /// Reads the client id of a handshake message and moves the client on to state (moved
        /// tells whether it did); a repeat of an earlier step leaves the state alone, and a lost
        /// step may be skipped. Null for an unknown client.
        /// </summary>
        static RemoteClient FindOutOfBand( ref NetworkMessage msg, ServerClientState state, out bool moved )
        {
            int id;
            moved = false;
            if ( !IsServer || !msg.Read7BitInt( out id ) )
                return null;
            RemoteClient client = Find( id, msg.Address );
            if ( client == null )
                return null;
            moved = client.State < state;
            if ( moved )
            {
                client.State = state;
                Log.Info( "Network server: client {0} at {1} {2}", id, msg.Address, state );
            }
            client.Connection.LastRecvTime = Time;
            return client;
        }

        #endregion

        static RemoteClient Find( int id, IPlatformNetworkAddress address )
        {
            foreach ( RemoteClient client in s_clients )
            {
                if ( client.Connection.Id == id && Equals( client.Connection.Address, address ) )
                    return client;
            }
            return null;
        }

        static NetworkMessage NewMessage( IPlatformNetworkAddress address )
        {
            return new NetworkMessage { Address = address, Data = new byte[MaxMessageSize], Capacity = MaxMessageSize };
        }
    }
}
