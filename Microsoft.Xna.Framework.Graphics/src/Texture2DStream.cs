/*
 * Streams pixel data from an external pointer into an OpenGL texture through a pixel unpack
 * buffer. The constructor only records size, format, pointer and flags. RenderThreadCreate later
 * makes the GL texture and buffer. RenderThreadUpdate copies the pointed-to bytes into that buffer
 * and from there into the texture; it binds the ids that create generates, so create is expected
 * to run first. ReinitFromData only raises the dirty flag, so the next update reads the same
 * pointer again.
 */
using System;

using OpenTK.Graphics.OpenGL;

namespace Microsoft.Xna.Framework.Graphics
{
    public partial class Texture2DStream : Texture2D
    {
        protected int _dataLength;
        /// <summary>
        /// Set by RenderThreadCreate and set to 0 once Dispose deletes the buffer.
        /// </summary>
        protected int _bufferId = -1;
        protected bool _needsCreate;
        protected bool _needsUpdate;
        protected bool _nearest;

        public Texture2DStream (IntPtr data, int dataLength, SurfaceFormat surfaceFormat, int width, int height, bool nearest)
        {
            _needsCreate = true;
            _needsUpdate = true;
            Width = width;
            Height = height;
            // Reciprocals of the size; a width of 256 gives 0.00390625.
            _texWidthRatio = 1f / Width;
            _texHeightRatio = 1f / Height;
            Format = surfaceFormat;
            // Only the pointer is stored. Each update reads _dataLength bytes from it, so that
            // memory must stay valid for as long as updates can run.
            _pixelData = data;
            _dataLength = dataLength;
            _nearest = nearest;
        }

        protected override void Dispose (bool disposing)
        {
            if (IsDisposed)
                return;
            // The GL buffer is deleted only on explicit disposal, not from the finalizer. Zeroing
            // the id records that it is gone.
            if (disposing && _bufferId != 0) {
                GL.DeleteBuffer (_bufferId);
                _bufferId = 0;
            }

            base.Dispose (disposing);
        }
        
        public override void ReinitFromData ()
        {
            _needsUpdate = true;
        }

        // Render thread only
        public void RenderThreadCreate ()
        {
            if (_needsCreate && !IsDisposed) {
                // One filter is used for both minification and magnification; Nearest samples
                // single pixels with no blending.
                All scaling = _nearest ? All.Nearest : All.Linear;

                PixelInternalFormat glInternalFormat;
                PixelFormat glFormat;
                PixelType glType;
                this.Format.GetGLFormat (out glInternalFormat, out glFormat, out glType);

                // Generate the OpenGL texture object
                GL.GenTextures (1, out _textureId);
                GL.BindTexture (TextureTarget.Texture2D, _textureId);
                GL.TexParameter (TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)scaling);
                GL.TexParameter (TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)scaling);
                GL.TexParameter (TextureTarget.Texture2D, TextureParameterName.TextureWrapS, (int)TextureWrapMode.ClampToEdge);
                GL.TexParameter (TextureTarget.Texture2D, TextureParameterName.TextureWrapT, (int)TextureWrapMode.ClampToEdge);

                _bufferId = GL.GenBuffer ();
                GL.BindBuffer (BufferTarget.PixelUnpackBuffer, _bufferId);
                // reference: http://www.opengl.org/wiki/Pixel_Buffer_Object#Pixel_buffer_streaming
                // Use NULL as the time to notify OpenGL you want a new data store (faster)
                GL.BufferData (BufferTarget.PixelUnpackBuffer, new IntPtr (_dataLength), IntPtr.Zero, BufferUsageHint.StreamDraw);
                // With an unpack buffer bound, IntPtr.Zero is read as offset 0 into that empty
                // buffer. This only allocates texture storage; its contents stay undefined until
                // the first update.
                GL.TexImage2D (
                    TextureTarget.Texture2D, 0, 
                    glInternalFormat, this.Width, this.Height, 0, 
                    glFormat, glType, 
                    IntPtr.Zero);

                _needsCreate = false;
            }
        }

        // Render thread only
        public void RenderThreadUpdate ()
        {
            if (_needsUpdate && !IsDisposed) {
                PixelInternalFormat glInternalFormat;
                PixelFormat glFormat;
                PixelType glType;
                this.Format.GetGLFormat (out glInternalFormat, out glFormat, out glType);

                GL.BindTexture (TextureTarget.Texture2D, _textureId);
                GL.BindBuffer (BufferTarget.PixelUnpackBuffer, _bufferId);
                // reference: http://www.opengl.org/wiki/Pixel_Buffer_Object#Pixel_buffer_streaming
                // Use NULL first and then the data (avoid sync points)
                GL.BufferData (BufferTarget.PixelUnpackBuffer, new IntPtr (_dataLength), IntPtr.Zero, BufferUsageHint.StreamDraw);
                GL.BufferData (BufferTarget.PixelUnpackBuffer, new IntPtr (_dataLength), _pixelData, BufferUsageHint.StreamDraw);
                // IntPtr.Zero is again an offset into the bound buffer, so the whole image comes
                // from the bytes just uploaded.
                GL.TexSubImage2D (
                    TextureTarget.Texture2D, 0, 
                    0, 0, this.Width, this.Height, 
                    glFormat, glType, 
                    IntPtr.Zero);

                // Cleared only after a finished upload; ReinitFromData sets it again.
                _needsUpdate = false;
            }
        }
    }
}
