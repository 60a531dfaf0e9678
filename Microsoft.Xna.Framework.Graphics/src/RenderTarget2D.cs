/*
 * Creates a 2D texture that can be drawn into, optionally paired with an OpenGL depth renderbuffer
 * of the same size. Every constructor chains to the nine-argument one, which lets Texture2D create
 * the GL texture and then allocates the renderbuffer. Dispose deletes the renderbuffer before the
 * base releases the texture.
 */
using OpenTK.Graphics.OpenGL;

namespace Microsoft.Xna.Framework.Graphics
{
    public partial class RenderTarget2D : Texture2D
	{
		public RenderTargetUsage RenderTargetUsage { get; internal set; }

		public DepthFormat DepthStencilFormat { get; internal set; }

        /// <summary>
        /// Defaults to no mipmaps, the Color format and no depth buffer, and through the next
        /// constructor to a multisample count of 0, PreserveContents usage and nearest set to
        /// false.
        /// </summary>
        public RenderTarget2D (GraphicsDevice graphicsDevice, int width, int height)
			: this (graphicsDevice, width, height, false, SurfaceFormat.Color, DepthFormat.None)
		{
		}

        public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height, bool mipMap, SurfaceFormat preferredFormat, DepthFormat preferredDepthFormat) : this(graphicsDevice, width, height, mipMap, preferredFormat, preferredDepthFormat, 0, RenderTargetUsage.PreserveContents)
            {
            }

			/// <summary>
			/// GL name of the depth renderbuffer; it stays -1 when DepthStencilFormat is None,
			/// because no renderbuffer is generated then.
			/// </summary>
			public int depthBuffer = -1;

			public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height, bool mipMap,
                SurfaceFormat preferredFormat, DepthFormat preferredDepthFormat, int preferredMultiSampleCount,
                RenderTargetUsage usage)
				: this(graphicsDevice, width, height, mipMap, preferredFormat, preferredDepthFormat, preferredMultiSampleCount, usage, false)
			{
			}

		public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height, bool mipMap,
					SurfaceFormat preferredFormat, DepthFormat preferredDepthFormat, int preferredMultiSampleCount,
					RenderTargetUsage usage, bool nearest)
            : base (graphicsDevice, width, height, mipMap, preferredFormat, nearest)
		{
            DepthStencilFormat = preferredDepthFormat;
            RenderTargetUsage = usage;

			GL.BindTexture (TextureTarget.Texture2D, ID);

			if (DepthStencilFormat != DepthFormat.None) {
				int prevRenderbuffer = -1;

				var renderbufferStorage = DepthFormatToRenderStorage (DepthStencilFormat);
				// The current renderbuffer binding is saved so it can be rebound below, leaving
				// the renderbuffer binding other code relies on as it was.
				GL.GetInteger (GetPName.RenderbufferBinding, out prevRenderbuffer);

				GL.GenRenderbuffers (1, out depthBuffer);
				GL.BindRenderbuffer (RenderbufferTarget.Renderbuffer, depthBuffer);
				// The depth storage uses the same width and height as the colour texture.
				GL.RenderbufferStorage (RenderbufferTarget.Renderbuffer,
					renderbufferStorage, width, height);

				GL.BindRenderbuffer (RenderbufferTarget.Renderbuffer, prevRenderbuffer);
			}
		}

		/// <summary>
		/// Depth24 and Depth16 map to plain depth formats, and every other value falls through to
		/// Depth24Stencil8. None never arrives here because the constructor checks for it first.
		/// </summary>
		static RenderbufferStorage DepthFormatToRenderStorage(DepthFormat format)
		{
			switch (format){
			case DepthFormat.Depth24:
				return RenderbufferStorage.DepthComponent24;
			case DepthFormat.Depth16:
				return RenderbufferStorage.DepthComponent16;
			}
			return RenderbufferStorage.Depth24Stencil8;
		}

		protected override void Dispose(bool disposing)
		{
			if (IsDisposed)
				return;

			if (disposing) {
				// Delete the renderbuffer attachment.
				GL.DeleteRenderbuffer (depthBuffer);
			}

			// Pass the call to Texture2D to dispose of the GL texture.
			base.Dispose (disposing);
        }
    }
}
