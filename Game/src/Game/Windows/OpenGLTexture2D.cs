/*
 * A Texture2D backed by a GL texture name. Delete frees the name once, and Dispose routes the
 * object through OpenGLThreadHelper.Delete. SaveAsPng reads mip level 0 back from GL and encodes
 * it through System.Drawing.
 */
using System;
using System.Drawing;
using System.IO;
using Microsoft.Xna.Framework.Graphics;
using OpenTK.Graphics.OpenGL;

namespace Game.Windows
{
    internal sealed class OpenGLTexture2D : Texture2D, IOpenGLResource
    {
        /// <summary>
        /// Written only through the public MemoryUsage setter.
        /// </summary>
        private uint _memoryUsage;

        public OpenGLTexture2D(int width, int height, SurfaceFormat format) : base(width, height, format)
        {
        }

        protected override void Dispose(bool disposing)
        {
            // Makes Dispose idempotent, so this class passes the object to
            // OpenGLThreadHelper.Delete at most once.
            if (IsDisposed)
                return;

            OpenGLThreadHelper.Delete(this);
            base.Dispose(disposing);
        }

        public uint MemoryUsage { get => _memoryUsage; set => _memoryUsage = value; }

        public void Delete()
        {
            if (Id == 0)
                return;

            GL.DeleteTexture(Id);
            Id = 0;
        }

        #region PNG Saving Code

        public unsafe override void SaveAsPng(Stream stream)
        {
            var size = Format.Size();
            // The buffer holds all of level 0. A 256x256 texture at 4 bytes per pixel needs
            // 262,144 bytes, with a stride of 1,024.
            var imageData = new byte[Width * Height * size];
            GetData(imageData);

            fixed (byte* imageDataP = imageData)
            {
                var stride = Width * size;

                // The Bitmap wraps the pinned array instead of copying it, so it is created and
                // saved inside the fixed block while the memory cannot move. The bytes are read as
                // 32-bit premultiplied ARGB.
                using (var bitmap = new Bitmap(
                    Width,
                    Height,
                    stride,
                    System.Drawing.Imaging.PixelFormat.Format32bppPArgb,
                    new IntPtr(imageDataP)
                )) {
                    // For some reason, the GL texture is upside-down?
                    bitmap.RotateFlip(RotateFlipType.Rotate180FlipX);
                    // Rotate180FlipX amounts to a vertical flip, so the PNG's top row is the last
                    // row GL returned.
                    bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                }
            }
        }

        private void GetData(byte[] data)
        {
            PixelInternalFormat glInternalFormat;
            PixelFormat glFormat;
            PixelType glType;
            GraphicsExtensions.GetGLFormat(Format, out glInternalFormat, out glFormat, out glType);

            // Leaves this texture bound to Texture2D on the active texture unit.
            GL.BindTexture(TextureTarget.Texture2D, Id);
            GL.GetTexImage<byte>(TextureTarget.Texture2D, 0, glFormat, glType, data);
        }

        #endregion
    }
}
