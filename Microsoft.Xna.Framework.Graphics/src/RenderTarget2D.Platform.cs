namespace Microsoft.Xna.Framework.Graphics
{
    public partial class RenderTarget2D
    {
        /// <summary>
        /// A platform render target: no GL call is made; the platform subclass creates the
        /// framebuffer and its textures.
        /// </summary>
        public RenderTarget2D(int width, int height, SurfaceFormat preferredFormat, DepthFormat preferredDepthFormat)
            : base(width, height, preferredFormat)
        {
            DepthStencilFormat = preferredDepthFormat;
            RenderTargetUsage = RenderTargetUsage.PreserveContents;
        }

        /// <summary>
        /// The depth texture attached by the platform renderer, or null when there is none.
        /// </summary>
        public Texture2D Depth { get; set; }
    }
}
