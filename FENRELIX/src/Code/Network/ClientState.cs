namespace FENRELIX.Code.Network
{
    /// <summary>
    /// Client connection stages from Disconnected (0, the default) to Active (5).
    /// </summary>
    public enum ClientState
    {
        Disconnected,
        Connecting,
        ReadyToLoad,
        Loading,
        Loaded,
        Active,
    }
}
