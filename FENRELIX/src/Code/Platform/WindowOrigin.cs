namespace FENRELIX.Code.Platform
{
    /// <summary>
    /// Window origin corner reported by IPlatformRenderer.WindowOrigin; TopLeft is 0.
    /// </summary>
    public enum WindowOrigin
    {
        TopLeft,
        BottomLeft
    }
}
