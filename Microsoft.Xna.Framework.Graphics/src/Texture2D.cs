using System;
using System.IO;
using OpenTK.Graphics.OpenGL;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// A 2D texture held by its GL name. Textures built here (the device constructor, or
    /// Texture2DStream on the render thread) delete their GL texture on Dispose; textures built with
    /// the (width, height, format) constructor belong to the platform renderer, whose subclass
    /// creates and deletes the GL texture itself.
    /// </summary>
    public class Texture2D : GraphicsResource
    {
        /// <summary>
        /// Pixels to upload from (not owned here); used by ReinitFromData.
        /// </summary>
        protected IntPtr _pixelData;
        protected int _textureId;
        /// <summary>
        /// 1 / Width and 1 / Height: turn texel positions into texture coordinates.
        /// </summary>
        protected float _texWidthRatio;
        protected float _texHeightRatio;

        private readonly bool _platformOwned;

        /// <summary>
        /// For subclasses that fill in the size and create the GL texture later.
        /// </summary>
        protected Texture2D()
        {
        }

        /// <summary>
        /// A platform texture: no GL call is made and Dispose leaves the GL texture to the subclass.
        /// </summary>
        public Texture2D(int width, int height, SurfaceFormat format)
        {
            _platformOwned = true;
            SetSize(width, height, format);
        }

        /// <summary>
        /// Creates an empty GL texture of the given size, clamped at the edges, with nearest or
        /// linear filtering. Needs the GL context current.
        /// </summary>
        public Texture2D(GraphicsDevice graphicsDevice, int width, int height, bool mipMap, SurfaceFormat format, bool nearest)
        {
            this.graphicsDevice = graphicsDevice;
            SetSize(width, height, format);

            PixelInternalFormat glInternalFormat;
            PixelFormat glFormat;
            PixelType glType;
            format.GetGLFormat(out glInternalFormat, out glFormat, out glType);

            All magFilter = nearest ? All.Nearest : All.Linear;
            All minFilter = mipMap ? (nearest ? All.NearestMipmapNearest : All.LinearMipmapLinear) : magFilter;

            GL.GenTextures(1, out _textureId);
            GL.BindTexture(TextureTarget.Texture2D, _textureId);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)minFilter);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)magFilter);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapS, (int)TextureWrapMode.ClampToEdge);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapT, (int)TextureWrapMode.ClampToEdge);
            GL.TexImage2D(TextureTarget.Texture2D, 0, glInternalFormat, width, height, 0, glFormat, glType, IntPtr.Zero);
            if (mipMap)
                GL.GenerateMipmap(GenerateMipmapTarget.Texture2D);
        }

        public int Width { get; protected set; }
        public int Height { get; protected set; }
        public SurfaceFormat Format { get; protected set; }

        /// <summary>
        /// The GL texture name; 0 when none exists.
        /// </summary>
        public int Id
        {
            get { return _textureId; }
            set { _textureId = value; }
        }

        /// <summary>
        /// The same name as Id.
        /// </summary>
        public int ID
        {
            get { return _textureId; }
        }

        /// <summary>
        /// Uploads the whole texture again from _pixelData; does nothing without data or texture.
        /// </summary>
        public virtual void ReinitFromData()
        {
            if (_pixelData == IntPtr.Zero || _textureId == 0)
                return;

            PixelInternalFormat glInternalFormat;
            PixelFormat glFormat;
            PixelType glType;
            Format.GetGLFormat(out glInternalFormat, out glFormat, out glType);

            GL.BindTexture(TextureTarget.Texture2D, _textureId);
            GL.TexSubImage2D(TextureTarget.Texture2D, 0, 0, 0, Width, Height, glFormat, glType, _pixelData);
        }

        /// <summary>
        /// Reads the whole texture back from GL into data, in the texture's format (for Color,
        /// an array of Width * Height).
        /// </summary>
        public void GetData<T>(T[] data) where T : struct
        {
            PixelInternalFormat glInternalFormat;
            PixelFormat glFormat;
            PixelType glType;
            Format.GetGLFormat(out glInternalFormat, out glFormat, out glType);

            GL.BindTexture(TextureTarget.Texture2D, _textureId);
            GL.GetTexImage(TextureTarget.Texture2D, 0, glFormat, glType, data);
        }

        /// <summary>
        /// Reads the texture back from GL and writes it as PNG, rows in GL's order.
        /// </summary>
        public virtual unsafe void SaveAsPng(Stream stream)
        {
            PixelInternalFormat glInternalFormat;
            PixelFormat glFormat;
            PixelType glType;
            Format.GetGLFormat(out glInternalFormat, out glFormat, out glType);

            int stride = Width * Format.Size();
            byte[] data = new byte[stride * Height];
            GL.BindTexture(TextureTarget.Texture2D, _textureId);
            // Read as GetGLFormat's client order (B, G, R, A for Color), which is how a 32bpp ARGB
            // bitmap stores its pixels.
            GL.GetTexImage(TextureTarget.Texture2D, 0, glFormat, glType, data);

            fixed (byte* pixels = data)
            {
                using (var bitmap = new System.Drawing.Bitmap(Width, Height, stride,
                    System.Drawing.Imaging.PixelFormat.Format32bppArgb, new IntPtr(pixels)))
                {
                    bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                }
            }
        }

        /// <summary>
        /// GL calls are made only when disposing, since a finalizer may run off the GL thread.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (IsDisposed)
                return;

            if (disposing && !_platformOwned && _textureId != 0)
            {
                GL.DeleteTexture(_textureId);
                _textureId = 0;
            }

            base.Dispose(disposing);
        }

        private void SetSize(int width, int height, SurfaceFormat format)
        {
            Width = width;
            Height = height;
            Format = format;
            _texWidthRatio = 1f / width;
            _texHeightRatio = 1f / height;
        }
    }
}
