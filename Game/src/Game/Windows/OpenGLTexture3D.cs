/*
 * A 3D texture whose GL texture is released through OpenGLThreadHelper when disposed, so the
 * deletion runs on the GL thread or is queued for it.
 */
using Microsoft.Xna.Framework.Graphics;
using OpenTK.Graphics.OpenGL;

namespace Game.Windows
{
    internal sealed class OpenGLTexture3D : Texture3D, IOpenGLResource
    {
        public OpenGLTexture3D(int width, int height, int depth, SurfaceFormat format)
            : base(width, height, depth, format)
        {
        }


        protected override void Dispose(bool disposing)
        {
            // Guards against a second dispose queuing or deleting the same resource again.
            if (IsDisposed) return;
            OpenGLThreadHelper.Delete(this);
            base.Dispose(disposing);
        }


        public uint MemoryUsage { get; set; }


        public void Delete()
        {
            // An Id of 0 means no GL texture is held; zeroing it afterwards makes any later Delete
            // call a no-op.
            if (Id != 0)
            {
                GL.DeleteTexture(Id);
                Id = 0;
            }
        }
    }
}
