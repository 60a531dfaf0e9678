namespace FENRELIX.Code.Network
{
    /// <summary>
    /// Server-side client stages. Unlike ClientState there is no Loaded, so Active is 4 here but 5
    /// there.
    /// </summary>
    public enum ServerClientState
    {
        Disconnected,
        Connecting,
        ReadyToLoad,
        Loading,
        Active
    }
}
