namespace Game.Windows
{
    /// <summary>
    /// Interface for all OpenGL resources
    /// </summary>
    public interface IOpenGLResource
    {
        /// <summary>
        /// OpenGL resources can report their size
        /// </summary>
        uint MemoryUsage { get; }

        /// <summary>
        /// Cleanup the resource
        /// </summary>
        void Delete();        
    }
}
