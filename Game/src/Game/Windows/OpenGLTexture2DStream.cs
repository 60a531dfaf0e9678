/*
 * A texture fed from a caller-supplied native pixel pointer and uploaded through a pixel unpack
 * buffer. ReinitFromData copies the bytes into BufferId, and TexSubImage2D then reads them from
 * that buffer. Delete frees both GL names. Dispose sends the object to OpenGLThreadHelper.Delete
 * and forgets the pointer.
 */
using System;
using System.Drawing;
using System.IO;
using Microsoft.Xna.Framework.Graphics;
using OpenTK.Graphics.OpenGL;

namespace Game.Windows
{
    internal sealed class OpenGLTexture2DStream : Texture2DStream, IOpenGLResource
    {
        /// <summary>
        /// This class never allocates or frees this memory; Dispose only clears the reference.
        /// </summary>
        private IntPtr _pixelData;
        /// <summary>
        /// Byte count read from _pixelData on each upload, also reported as MemoryUsage.
        /// </summary>
        private int _dataLength;
        internal int BufferId;

        public OpenGLTexture2DStream(IntPtr data, int length, int width, int height, SurfaceFormat format) : base(width, height, format)
        {
            _pixelData = data;
            _dataLength = length;
        }

        protected override void Dispose(bool disposing)
        {
            if (IsDisposed)
                return;

            // Only with disposing true is the object handed to OpenGLThreadHelper.Delete and the
            // pointer cleared; with false both steps are skipped.
            if (disposing)
            {
                OpenGLThreadHelper.Delete(this);
                _pixelData = IntPtr.Zero;
                _dataLength = 0;
            }
            base.Dispose(disposing);
        }

        public uint MemoryUsage
        {
            get { return (uint) _dataLength; }
        }

        public void Delete()
        {
            // Each name is checked on its own, so only the names that exist are deleted, and
            // repeated calls do nothing.
            if (BufferId != 0)
            {
                GL.DeleteBuffer(BufferId);
                BufferId = 0;
            }
            if (Id != 0)
            {
                GL.DeleteTexture(Id);
                Id = 0;
            }
        }

        public override void ReinitFromData()
        {
            PixelInternalFormat glInternalFormat;
            PixelFormat glFormat;
            PixelType glType;
            GraphicsExtensions.GetGLFormat(Format, out glInternalFormat, out glFormat, out glType);

            GL.BindTexture(TextureTarget.Texture2D, Id);
            GL.BindBuffer(BufferTarget.PixelUnpackBuffer, BufferId);
            // BufferSubData writes into storage that already exists, so the buffer behind BufferId
            // must already hold at least _dataLength bytes.
            GL.BufferSubData(BufferTarget.PixelUnpackBuffer, IntPtr.Zero, (IntPtr) _dataLength, _pixelData);
            // With an unpack buffer bound, the last argument is an offset into that buffer rather
            // than a client pointer. So IntPtr.Zero uploads from the start of the bytes just
            // copied, and the buffer remains bound when this method returns.
            GL.TexSubImage2D(TextureTarget.Texture2D, 0, 0, 0, Width, Height, glFormat, glType, IntPtr.Zero);
        }

        #region PNG Saving Code

        public unsafe override void SaveAsPng(Stream stream)
        {
            var size = Format.Size();
            var imageData = new byte[Width * Height * size];
            GetData(imageData);

            fixed (byte* imageDataP = imageData)
            {
                var stride = Width * size;

                // Unlike OpenGLTexture2D, this wraps the bytes as straight, not premultiplied,
                // 32-bit ARGB.
                using (var bitmap = new Bitmap(
                    Width,
                    Height,
                    stride,
                    System.Drawing.Imaging.PixelFormat.Format32bppArgb,
                    new IntPtr(imageDataP)
                )) {
                    // For some reason, the GL texture is upside-down?
                    bitmap.RotateFlip(RotateFlipType.Rotate180FlipX);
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

            GL.BindTexture(TextureTarget.Texture2D, Id);
            GL.GetTexImage<byte>(TextureTarget.Texture2D, 0, glFormat, glType, data);
        }

        #endregion
    }
}
