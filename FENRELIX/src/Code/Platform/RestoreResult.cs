namespace FENRELIX.Code.Platform
{
    /// <summary>
    /// Backup restore outcomes; NotFound is 0 and so the default, not Restored.
    /// </summary>
    public enum RestoreResult
    {
        NotFound,
        Corrupt,
        InternalError,
        Restored
    }
}
