using System;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// Timing for one update or draw: the time since the game started and the time since the
    /// previous frame.
    /// </summary>
    public class GameTime
    {
        public GameTime(TimeSpan totalGameTime, TimeSpan elapsedGameTime)
        {
            TotalGameTime = totalGameTime;
            ElapsedGameTime = elapsedGameTime;
        }

        public TimeSpan TotalGameTime { get; set; }

        public TimeSpan ElapsedGameTime { get; set; }
    }
}
