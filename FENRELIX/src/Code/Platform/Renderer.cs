namespace FENRELIX.Code.Platform
{
    /// <summary>
    /// Global slot for the active IPlatformRenderer; it is null until something assigns it.
    /// </summary>
    public static class Renderer
    {
        public static IPlatformRenderer Instance;
    }
}
