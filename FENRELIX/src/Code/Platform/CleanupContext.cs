namespace FENRELIX.Code.Platform
{
    /// <summary>
    /// Different kinds of cleanup operations we may want to perform.
    /// </summary>
    public enum CleanupContext
    {
        /// <summary>
        /// Members name the moment at which a cleanup pass runs.
        /// </summary>
        MenuClose,
        InfoPanelOpen,
        StartupComplete,
        PackageLoadComplete,
        UnloadComplete,
    }
}   // namespace FENRELIX.Code.Platform
