using Microsoft.Xna.Framework;

namespace FENRELIX.Code.Players
{
    /// <summary>
    /// A player's position, time and activity, as sent to peers in the same level to draw their
    /// ghost trail.
    /// </summary>
    public struct PlayerState
    {
        public enum StatusType : byte
        {
            Normal,
            Planning,
            Executing,
            Recovering,
            Firing,
            Flourishing,
            Singing,
        }

        public const int EncodedSize = 9;

        public Vector2 Position;
        /// <summary>World time in milliseconds.</summary>
        public int Time;
        public StatusType Status;

        /// <summary>
        /// Writes X and Y as rounded 16-bit values, the time as 32 bits, then the status byte, all
        /// little-endian. Returns the bytes written (9).
        /// </summary>
        public int Encode(byte[] buffer)
        {
            short x = (short)MathHelper.Clamp((float)System.Math.Round(Position.X), short.MinValue, short.MaxValue);
            short y = (short)MathHelper.Clamp((float)System.Math.Round(Position.Y), short.MinValue, short.MaxValue);
            buffer[0] = (byte)x;
            buffer[1] = (byte)(x >> 8);
            buffer[2] = (byte)y;
            buffer[3] = (byte)(y >> 8);
            buffer[4] = (byte)Time;
            buffer[5] = (byte)(Time >> 8);
            buffer[6] = (byte)(Time >> 16);
            buffer[7] = (byte)(Time >> 24);
            buffer[8] = (byte)Status;
            return EncodedSize;
        }
    }
}
