using System;

namespace FENRELIX.Code.Audio
{
    /// <summary>
    /// The audio system could not start (the sound device or driver refused); the start-up error
    /// message tells the player to update audio drivers.
    /// </summary>
    public class AudioDriverUpgradeException : Exception
    {
        public AudioDriverUpgradeException(string message) : base(message)
        {
        }
    }
}
