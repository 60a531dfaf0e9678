/*
 * Receives queued network messages and drains them once per Update, routing each by its header. An
 * out-of-band packet has a tag plus version in its first uint and dispatches on a type byte to a
 * Server or Client handshake handler. An in-band packet is checked for protocol id and version,
 * then handed to the Server or Client queue by the high bit of its message type. During replay
 * playback, one recorded message is handled per update and live messages are thrown away.
 * DebugDraw shows bandwidth figures.
 */
using System;
using FENRELIX.Code.GUI;
using FENRELIX.Code.Helpers;
using FENRELIX.Code.Platform;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FENRELIX.Code.Network
{
    public static class NetworkManager
    {
        static CircularQueue<NetworkMessage> s_msgQueue = new CircularQueue<NetworkMessage>( MaxQueueSize );
        const int MaxQueueSize = 128;

        public static void Update()
        {
            if ( ClientReplay.IsPlayback )
            {
                NetworkMessage msg;
                int deltaTime;
                // Each playback step gets a fresh 1024-byte buffer for the recorded message.
                msg = new NetworkMessage { Data = new byte[1024], Capacity = 1024 };
                if ( ClientReplay.Playback( ref msg, out deltaTime ) )
                {
                    HandleMessage( ref msg );
                }
                else
                {
                    // A false result from Playback resets the client.
                    Client.Reset();
                }
                // Live traffic is discarded during playback so it cannot mix with recorded
                // messages.
                while ( !s_msgQueue.IsEmpty )
                    s_msgQueue.Dequeue();
            }
            else
            {
                while ( !s_msgQueue.IsEmpty )
                {
                    var message = s_msgQueue.Dequeue();
                    HandleMessage( ref message );
                }
            }
        }

        static void HandleMessage( ref NetworkMessage msg )
        {
            uint idStamp;
            byte msgVersion;
            msg.ReadUInt( out idStamp );
            // Masks off the low byte, which holds the version for out-of-band packets. With
            // Version 11 the tag is 0x4F4F420B; masked it equals OutOfBand, and the low byte 0x0B
            // matches 11.
            if ( ( idStamp & 0xFFFFFF00 ) == Protocol.OutOfBand )
            {
                byte id = (byte)( idStamp & 0xFF );
                if ( id == Protocol.Version )
                {
                    // The struct is passed by value, so the handler reads from a copy whose cursor
                    // sits just past the 4-byte tag.
                    HandleOutOfBand( msg );
                }
            }
            else
            {
                msg.ReadByte( out msgVersion );
                if ( msgVersion != Protocol.Version )
                {
                    return;
                }

                if ( idStamp != Protocol.Id )
                {
                    return;
                }
                byte msgType;
                if( !msg.ReadByte( out msgType ) )
                    return;
                // Steps back over the type byte so the receiving queue's reader sees it again;
                // ReadCount ends at the header size of 5.
                msg.ReadCount -= 1;
                // A type below 0x80 goes to the server queue, and 0x80 or above goes to the client
                // queue.
                if ( Protocol.IsServerMessage( msgType ) )
                {
                    Server.QueueMessage( msg );
                }
                else
                {
                    Client.QueueMessage( msg );
                }
            }
        }

        public static void QueueMessage( NetworkMessage networkMessage )
        {
            s_msgQueue.Enqueue( networkMessage );
        }

        public static void HandleOutOfBand( NetworkMessage msg )
        {
            byte b;
            if ( !msg.ReadByte( out b ) )
                return;
            // The range check comes before the cast, so only defined types reach the switch.
            if ( b >= (byte)Protocol.OobMessageType.Max )
                return;
            Protocol.OobMessageType msgType = (Protocol.OobMessageType)b;
            switch ( msgType )
            {
                case Protocol.OobMessageType.Connect:
                    Server.HandleConnect( msg );
                    break;
                case Protocol.OobMessageType.ConnectResponse:
                    Client.HandleConnectResponse( msg );
                    break;
                case Protocol.OobMessageType.ReadyToLoad:
                    Server.HandleReadyToLoad( msg );
                    break;
                case Protocol.OobMessageType.LoadMap:
                    Client.HandleLoadMap( msg );
                    break;
                case Protocol.OobMessageType.LoadingMap:
                    Server.HandleLoadingMap( msg );
                    break;
                case Protocol.OobMessageType.MapLoaded:
                    Server.HandleMapLoaded( msg );
                    break;
                case Protocol.OobMessageType.ClientInfo:
                    Client.HandleClientInfo( msg );
                    break;
                default:
                    DebugOverlay.AddText( "bad connectionless packet from {0}", msg.Address, DebugOverlay.Category.Network );
                    break;
            }
        }

        public static void DebugDraw( SpriteBatch spriteBatch )
        {
            // Nothing is drawn unless this process is a server or a client that is not
            // disconnected.
            if ( !Server.IsServer && Client.State == ClientState.Disconnected )
                return;

            using ( var text = PooledStringBuilder.Create() )
            {
                var sb = text.Text;
                FontHandle debugFontHandle = Fonts.GetFont( Fonts.DebugSmall );
                int rowHeight = (int)(Fonts.GetSpriteFont(debugFontHandle).LineSpacing * debugFontHandle.FontSizeRatio);
                // Anchored at 90% of the screen size and raised by three rows so the three lines
                // fit above that point.
                Vector2 loc = new Vector2( GUIConstants.SCREEN_WIDTH * 0.9f, GUIConstants.SCREEN_HEIGHT * 0.9f - ( rowHeight * 3 ) );
                var drawable = DrawManager.getStringDrawable();
                drawable.Location = loc;
                // The drawable keeps the same builder. Each line empties it with Length = 0,
                // refills it and draws again at the moved location.
                drawable.Text = sb;
                drawable.Color = Color.White;
                drawable.Font = (SpriteFont)debugFontHandle;
                drawable.Scale = debugFontHandle.FontSizeRatio;

                sb.Append( "Bandwidth:" );
                DrawManager.DrawString( spriteBatch, drawable );
                loc.Y += rowHeight;
                sb.Length = 0;
                sb.Append( "in: " );
                // Bytes per second divided by 1024, shown with two decimals.
                sb.Concat( PlatformNetwork.Service.IncomingBytesPerSecond / 1024f, 2 );
                sb.Append( "kb/s" );
                drawable.Location = loc;
                DrawManager.DrawString( spriteBatch, drawable );
                loc.Y += rowHeight;
                sb.Length = 0;
                sb.Append( "out: " );
                sb.Concat( PlatformNetwork.Service.OutgoingBytesPerSecond / 1024f, 2 );
                sb.Append( "kb/s" );
                drawable.Location = loc;
                DrawManager.DrawString( spriteBatch, drawable );
                loc.Y += rowHeight;
            }
        }
    }
}
