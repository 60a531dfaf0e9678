namespace Microsoft.Xna.Framework.Graphics
{
    public partial class Texture2DStream
    {
        /// <summary>
        /// A platform stream texture: the platform subclass creates its GL texture and buffer and
        /// uploads the data itself, so RenderThreadCreate, RenderThreadUpdate and Dispose make no GL
        /// call for it.
        /// </summary>
        public Texture2DStream(int width, int height, SurfaceFormat surfaceFormat)
            : base(width, height, surfaceFormat)
        {
            _needsCreate = false;
            _needsUpdate = false;
            // 0 keeps Dispose from deleting a buffer this class never made.
            _bufferId = 0;
        }
    }
}
