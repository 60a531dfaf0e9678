namespace FENRELIX.Code.Platform
{
    /// <summary>
    /// Slot for the platform's lobby and matchmaking service; null until the program sets it.
    /// </summary>
    public abstract class PlatformMatchmaking
    {
        public static PlatformMatchmaking Service = null;
    }
}
