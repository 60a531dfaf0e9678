namespace FENRELIX.Code.Platform
{
    /// <summary>
    /// Loads the platform cursors by resource name (CursorManager.Initialize names them).
    /// </summary>
    public abstract class PlatformCursorFactory
    {
        public abstract PlatformCursor Create(string name);
    }
}
