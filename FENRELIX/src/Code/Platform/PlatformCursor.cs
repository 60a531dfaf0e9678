namespace FENRELIX.Code.Platform
{
    /// <summary>
    /// A hardware mouse cursor image made by the platform's PlatformCursorFactory.
    /// </summary>
    public abstract class PlatformCursor
    {
        /// <summary>
        /// Shows this image as the mouse pointer.
        /// </summary>
        public abstract void MakeCurrent();
    }
}
