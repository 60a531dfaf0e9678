using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using FENRELIX.Code.Platform;
using FENRELIX.Code.Things;

namespace FENRELIX.Code.Network
{
    /// <summary>
    /// The joining side of network play. Connect starts the out-of-band handshake with a Server:
    /// Connect, then ReadyToLoad, LoadingMap while the map the server names loads, and MapLoaded,
    /// each step resent every ResendInterval until the server answers. Once Active it sends Input
    /// as a ServerInput message every InputInterval and applies the events of each ClientSnapshot
    /// in order, each once, then its units' and ball's states.
    /// </summary>
    public static class Client
    {
        public const float ResendInterval = 1f;
        public const float InputInterval = 1f / 30f;
        public const float Timeout = Server.Timeout;

        static ConnectionAttemptInfo s_attempt;
        static ConnectionInfo s_connection;
        static readonly Queue<NetworkMessage> s_messages = new Queue<NetworkMessage>();
        static readonly Stopwatch s_clock = new Stopwatch();
        static int s_lastEvent;
        static byte s_packetNum;

        public static ClientState State { get; private set; }

        /// <summary>The server time of the newest snapshot.</summary>
        public static float ServerTime { get; private set; }

        /// <summary>The input sent to the server; the game sets it each frame.</summary>
        public static InputState Input;

        static float Time { get { return (float)s_clock.Elapsed.TotalSeconds; } }

        public static void Connect( IPlatformNetworkAddress server, int[] draftPicks )
        {
            Reset();
            s_attempt.Server = server;
            s_attempt.DraftPicks = draftPicks;
            State = ClientState.Connecting;
            s_clock.Restart();
            Log.Info( "Network client: connecting to {0}", server );
        }

        /// <summary>
        /// Drops the connection and everything received.
        /// </summary>
        public static void Reset()
        {
            State = ClientState.Disconnected;
            s_attempt = new ConnectionAttemptInfo();
            s_connection = new ConnectionInfo();
            s_messages.Clear();
            s_lastEvent = 0;
            ServerTime = 0f;
        }

        /// <summary>
        /// Takes an in-band message with ReadCount on its type byte; Update handles it.
        /// </summary>
        public static void QueueMessage( NetworkMessage msg )
        {
            if ( State != ClientState.Disconnected )
                s_messages.Enqueue( msg );
        }

        /// <summary>
        /// Handles the queued messages and sends what the state calls for; gives up when the
        /// server has been silent for Timeout seconds. Run once per frame after
        /// NetworkManager.Update.
        /// </summary>
        public static void Update()
        {
            if ( State == ClientState.Disconnected )
                return;

            float now = Time;
            while ( s_messages.Count > 0 )
            {
                NetworkMessage msg = s_messages.Dequeue();
                HandleMessage( ref msg, now );
            }

            // Loading waits on this game, not on the server.
            if ( State == ClientState.Loading )
                s_attempt.LastRecvTime = now;
            if ( now - s_attempt.LastRecvTime > Timeout )
            {
                DebugOverlay.AddText( "connection to {0} timed out", s_attempt.Server, DebugOverlay.Category.Network );
                Reset();
                return;
            }

            if ( State == ClientState.Loading && IsMapLoaded( s_attempt.Map ) )
            {
                State = ClientState.Loaded;
                s_attempt.NextSendTime = now;
            }

            if ( State == ClientState.Active )
            {
                if ( now >= s_attempt.NextSendTime )
                {
                    s_attempt.NextSendTime = now + InputInterval;
                    SendInput();
                }
            }
            else if ( now >= s_attempt.NextSendTime )
            {
                s_attempt.NextSendTime = now + ResendInterval;
                switch ( State )
                {
                    case ClientState.Connecting:
                        NetworkMessage connect = NewOobMessage( Protocol.OobMessageType.Connect );
                        int[] picks = s_attempt.DraftPicks ?? new int[0];
                        connect.Write7BitInt( picks.Length );
                        foreach ( int pick in picks )
                            connect.Write7BitInt( pick );
                        PlatformNetwork.SendOutOfBand( connect );
                        break;
                    case ClientState.ReadyToLoad:
                        SendStep( Protocol.OobMessageType.ReadyToLoad );
                        break;
                    case ClientState.Loading:
                        SendStep( Protocol.OobMessageType.LoadingMap );
                        break;
                    case ClientState.Loaded:
                        SendStep( Protocol.OobMessageType.MapLoaded );
                        break;
                }
            }
        }

        static void HandleMessage( ref NetworkMessage msg, float now )
        {
            byte type;
            int id;
            ushort sequence, ack;
            uint ackBits;
            if ( State != ClientState.Active || !IsFromServer( msg ) )
                return;
            if ( !msg.ReadByte( out type ) || !msg.Read7BitInt( out id ) || !msg.ReadUShort( out sequence ) ||
                 !msg.ReadUShort( out ack ) || !msg.ReadUInt( out ackBits ) || id != s_connection.Id )
                return;
            // Late or repeated snapshots carry nothing newer.
            if ( !ConnectionInfo.IsSequenceMoreRecent( sequence, s_connection.IncomingSequence ) )
                return;
            s_connection.UpdateIncomingSequence( sequence );
            s_attempt.LastRecvTime = now;

            float serverTime;
            int count;
            if ( type != (byte)Protocol.MessageType.ClientSnapshot || !msg.ReadFloat( out serverTime ) || !msg.Read7BitInt( out count ) )
                return;
            ServerTime = serverTime;
            for ( int i = 0; i < count; ++i )
            {
                int number, userId, usedId;
                byte eventType;
                if ( !msg.Read7BitInt( out number ) || !msg.ReadByte( out eventType ) ||
                     !msg.Read7BitInt( out userId ) || !msg.Read7BitInt( out usedId ) )
                    return;
                if ( number <= s_lastEvent )
                    continue;
                s_lastEvent = number;
                Apply( new Event { EventType = (EventType)eventType, UserId = userId, UsedId = usedId } );
            }

            bool allUnits, hasBall;
            int unitCount;
            if ( !msg.ReadBool( out allUnits ) || !msg.Read7BitInt( out unitCount ) )
                return;
            var listed = new HashSet<int>();
            for ( int i = 0; i < unitCount; ++i )
            {
                UnitState unit = new UnitState();
                if ( !unit.Read( ref msg ) )
                    return;
                listed.Add( unit.Id );
                Apply( unit );
            }
            // A unit missing from a full list is gone on the server: it dies here too.
            if ( allUnits )
            {
                foreach ( Unit unit in UnitManager.GetAll().ToArray() )
                {
                    if ( !listed.Contains( unit.Id ) && unit.isAlive() )
                        unit.Life.TakeDamage( unit.Life.Health );
                }
            }
            BallState ball = new BallState();
            if ( msg.ReadBool( out hasBall ) && hasBall && ball.Read( ref msg ) )
                Apply( ball );
        }

        /// <summary>
        /// Puts a unit where the server has it, with its angle, stamina and health (whole points).
        /// </summary>
        static void Apply( UnitState state )
        {
            Unit unit = UnitManager.Get( state.Id );
            if ( unit == null || !unit.isAlive() )
                return;
            unit.SetLocation( state.Location );
            unit.SetCompleteAngle( state.Angle );
            PlayerUnit playerUnit = unit as PlayerUnit;
            if ( playerUnit != null )
                playerUnit.Stamina = state.Stamina;
            float lost = unit.Life.Health - state.Health;
            if ( lost >= 1f )
                unit.Life.TakeDamage( lost );
            else if ( lost <= -1f )
                unit.Life.Heal( -lost );
        }

        /// <summary>
        /// Puts the ball where the server has it, on the carrier the server has it on.
        /// </summary>
        static void Apply( BallState state )
        {
            Thing ball = World.GetActiveThing( state.Id );
            if ( ball == null )
                return;
            Thing carrier = state.AttachedTo >= 0 ? World.GetActiveThing( state.AttachedTo ) : null;
            if ( carrier == null )
                ball.Detach();
            else if ( carrier != ball.AttachedTo )
                ball.AttachTo( carrier, state.Location - carrier.getLocation() );
            ball.SetLocation( state.Location );
            ball.ShiftZLocation( state.ZLocation - ball.getZLocation() );
            ball.setAngle( state.Angle );
        }

        /// <summary>
        /// Replays an event the server made, e.g. a unit using a thing.
        /// </summary>
        static void Apply( Event e )
        {
            switch ( e.EventType )
            {
                case EventType.UseThing:
                    PlayerUnit user = World.GetActiveThing( e.UserId ) as PlayerUnit;
                    Thing used = World.GetActiveThing( e.UsedId );
                    if ( user != null && used != null )
                        user.Use( used, true );
                    break;
                default:
                    DebugOverlay.AddText( "event {0} is not replayed", e.EventType, DebugOverlay.Category.Network );
                    break;
            }
        }

        static void SendInput()
        {
            NetworkMessage msg = NewMessage();
            Protocol.InitMessage( ref msg, Protocol.MessageType.ServerInput );
            // The ack in the header tells the server which snapshot, and so which events, arrived.
            s_connection.WriteSequence( ref msg );
            s_connection.OutgoingSequence++;
            InputState input = Input;
            input.ServerTime = ServerTime;
            input.PacketNum = s_packetNum++;
            input.Write( ref msg );
            PlatformNetwork.Send( msg );
        }

        #region Out of band

        public static void HandleConnectResponse( NetworkMessage msg )
        {
            int id;
            if ( State != ClientState.Connecting || !IsFromServer( msg ) || !msg.Read7BitInt( out id ) )
                return;
            s_connection = new ConnectionInfo { Id = id, Address = s_attempt.Server, OutgoingSequence = 1 };
            NextStep( ClientState.ReadyToLoad );
        }

        /// <summary>
        /// LoadMap names the map to play; it starts loading unless it is already the one in play.
        /// </summary>
        public static void HandleLoadMap( NetworkMessage msg )
        {
            string map;
            if ( State != ClientState.ReadyToLoad || !IsFromServer( msg ) || !ReadString( ref msg, out map ) )
                return;
            s_attempt.Map = map;
            NextStep( ClientState.Loading );
            SendStep( Protocol.OobMessageType.LoadingMap );
            s_attempt.NextSendTime = Time + ResendInterval;
            // The server's map is no progress of the client's own: its load does not save.
            if ( !IsMapLoaded( map ) )
                World.RequestBegin( FENRELIX.Map.getFullName( map ), World.BeginRequest.WITHLOAD, false );
        }

        public static void HandleClientInfo( NetworkMessage msg )
        {
            int id;
            float serverTime;
            if ( State != ClientState.Loaded || !IsFromServer( msg ) || !msg.Read7BitInt( out id ) ||
                 id != s_connection.Id || !msg.ReadFloat( out serverTime ) )
                return;
            ServerTime = serverTime;
            NextStep( ClientState.Active );
        }

        #endregion

        static void NextStep( ClientState state )
        {
            Log.Info( "Network client: {0} (server {1}, id {2})", state, s_attempt.Server, s_connection.Id );
            State = state;
            s_attempt.LastRecvTime = Time;
            s_attempt.NextSendTime = Time;
        }

        static void SendStep( Protocol.OobMessageType type )
        {
            NetworkMessage msg = NewOobMessage( type );
            msg.Write7BitInt( s_connection.Id );
            PlatformNetwork.SendOutOfBand( msg );
        }

        static bool IsFromServer( NetworkMessage msg )
        {
            return ClientReplay.IsPlayback || Equals( s_attempt.Server, msg.Address );
        }

        static bool IsMapLoaded( string map )
        {
            return World.isInProgress() && World.getMap() != null && World.getMap().getName() == map;
        }

        /// <summary>
        /// Reads what NetworkMessage.WriteString wrote: a 7-bit length, then that many chars.
        /// </summary>
        static bool ReadString( ref NetworkMessage msg, out string value )
        {
            value = null;
            int length;
            if ( !msg.Read7BitInt( out length ) || length < 0 || length * 2 > msg.Size - msg.ReadCount )
                return false;
            var sb = new StringBuilder( length );
            for ( int i = 0; i < length; ++i )
            {
                char c;
                msg.ReadChar( out c );
                sb.Append( c );
            }
            value = sb.ToString();
            return true;
        }

        static NetworkMessage NewMessage()
        {
            return new NetworkMessage { Address = s_attempt.Server, Data = new byte[Server.MaxMessageSize], Capacity = Server.MaxMessageSize };
        }

        static NetworkMessage NewOobMessage( Protocol.OobMessageType type )
        {
            NetworkMessage msg = NewMessage();
            Protocol.InitOobMessage( ref msg, type );
            return msg;
        }
    }
}
