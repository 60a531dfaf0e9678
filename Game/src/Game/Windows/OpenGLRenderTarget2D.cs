/*
 * Backs a render target with an OpenGL framebuffer object. Its colour attachment is this texture's
 * GL name, and its depth attachment, plus stencil for the packed format, is the Depth texture.
 * GenFramebuffer builds the FBO and Delete releases it. Dispose passes the object to
 * OpenGLThreadHelper.Delete, then disposes the separate RenderTarget texture, which also serves
 * PNG export.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework.Graphics;
using OpenTK.Graphics.OpenGL;

namespace Game.Windows
{
    internal sealed class OpenGLRenderTarget2D : RenderTarget2D, IOpenGLResource
    {
        /// <summary>
        /// Separate texture that SaveAsPng reads from; Dispose disposes it along with this object.
        /// </summary>
        internal OpenGLTexture2D RenderTarget;
        /// <summary>
        /// GL framebuffer name; 0 means none has been generated or it has already been deleted.
        /// </summary>
        internal int fbo;
        internal int DepthId
        {
            get
            {
                // Yields 0 when there is no Depth texture.
                return Depth != null ? (Depth as OpenGLTexture2D).Id : 0;
            }
        }

        public uint MemoryUsage
        {
            // Always reports zero bytes for render targets.
            get { return 0; }
        }

        public OpenGLRenderTarget2D(
            int width, 
            int height, 
            SurfaceFormat preferredFormat = SurfaceFormat.Color, 
            DepthFormat preferredDepthFormat = DepthFormat.None
        ) : base(width, height, preferredFormat, preferredDepthFormat)
        {
        }

        protected override void Dispose(bool disposing)
        {
            OpenGLThreadHelper.Delete(this);
            RenderTarget.Dispose();
            base.Dispose(disposing);
        }

        public void Delete()
        {
            // The zero check makes repeated calls harmless, and resetting fbo below keeps it that
            // way.
            if (fbo == 0)
                return;

            GL.DeleteFramebuffer(fbo);
            fbo = 0;
        }

        public void GenFramebuffer()
        {
            fbo = GL.GenFramebuffer();
            // The FBO stays bound to the framebuffer target after this method returns, so later
            // draws in this context go to it until another framebuffer is bound.
            GL.BindFramebuffer(FramebufferTarget.Framebuffer, fbo);
            GL.FramebufferTexture2D(
                FramebufferTarget.Framebuffer,
                FramebufferAttachment.ColorAttachment0,
                TextureTarget.Texture2D,
                Id,
                0
            );
            // Any depth format gets the depth attachment; a combined depth-stencil format gets the
            // stencil attachment as well.
            if (DepthStencilFormat != DepthFormat.None)
            {
                /* A non-combined depth-stencil does not consitute a complete FBO
                 * according to the spec, so here we attach our combined image to
                 * both the depth and stencil attachments.
                 * https://www.opengl.org/registry/specs/EXT/packed_depth_stencil.txt
                 */
                GL.FramebufferTexture2D(
                    FramebufferTarget.Framebuffer,
                    FramebufferAttachment.DepthAttachment,
                    TextureTarget.Texture2D,
                    DepthId,
                    0
                );
                if (DepthStencilFormat == DepthFormat.Depth24Stencil8)
                {
                    GL.FramebufferTexture2D(
                        FramebufferTarget.Framebuffer,
                        FramebufferAttachment.StencilAttachment,
                        TextureTarget.Texture2D,
                        DepthId,
                        0
                    );
                }
            }
            // Completeness is checked only after all attachments are made. An incomplete FBO
            // throws with the GL status in the message, and fbo stays set, so Delete can still
            // release it.
            FramebufferErrorCode status = GL.CheckFramebufferStatus(FramebufferTarget.Framebuffer);
            if (status != FramebufferErrorCode.FramebufferComplete)
                throw new Exception("GL: Error creating framebuffer: " + status);
        }

        public override void SaveAsPng(Stream stream)
        {
            // Export reads from the separate RenderTarget texture, not from this object's own Id.
            RenderTarget.SaveAsPng(stream);
        }
    }
}
