using System;
using OpenTK.Graphics.OpenGL;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// SurfaceFormat to GL texture formats and pixel sizes.
    /// </summary>
    public static class GraphicsExtensions
    {
        /// <summary>
        /// Color is 8-bit RGBA, in client memory as B, G, R, A.
        /// </summary>
        public static void GetGLFormat(this SurfaceFormat format, out PixelInternalFormat glInternalFormat, out PixelFormat glFormat, out PixelType glType)
        {
            switch (format)
            {
                case SurfaceFormat.Color:
                    // Client memory is B, G, R, A, the order of System.Drawing's 32-bit bitmaps,
                    // which textures are loaded from and screenshots are saved to.
                    glInternalFormat = PixelInternalFormat.Rgba;
                    glFormat = PixelFormat.Bgra;
                    glType = PixelType.UnsignedByte;
                    return;
                default:
                    throw new NotSupportedException("No GL format for " + format);
            }
        }

        /// <summary>
        /// Bytes per pixel.
        /// </summary>
        public static int Size(this SurfaceFormat format)
        {
            switch (format)
            {
                case SurfaceFormat.Color:
                    return 4;
                default:
                    throw new NotSupportedException("No pixel size for " + format);
            }
        }
    }
}
