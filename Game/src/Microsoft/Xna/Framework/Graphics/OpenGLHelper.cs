/*
 * Connects the game to OpenGL: it wraps an externally created context for OpenTK, offers shader,
 * uniform and error helpers, and manages a faux backbuffer. When the requested resolution matches
 * the window's drawable size, rendering goes straight to framebuffer 0. Otherwise it goes to an
 * offscreen FBO, which BlitFauxBackbuffer stretches onto the window at present time.
 * ResizeBackbuffer picks between the two and records the window size that ScaleMouseCoords uses to
 * map mouse positions into backbuffer pixels.
 */
using System;
using System.Diagnostics;
using System.Text;
using Microsoft.Xna.Framework;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;

#pragma warning disable 1591

namespace Microsoft.Xna.Framework.Graphics
{
    public static class OpenGLHelper
    {
        /// <summary>
        /// Set by InitGL; a later call replaces it.
        /// </summary>
        private static GraphicsContext Context;
        /// <summary>
        /// Window size in window coordinates. Only the ResizeBackbuffer delegate writes these, and
        /// ScaleMouseCoords reads them; both stay 0 until that delegate first runs.
        /// </summary>
        private static int WindowWidth;
        private static int WindowHeight;

        private static Action s_swapBuffer;
        public static Action SwapBuffer { get => s_swapBuffer; set => s_swapBuffer = value; }

        #region Delegate type definitions

        public delegate IntPtr GetAddressDelegate(string function);

        public delegate IntPtr GetCurrentContextDelegate();

        #endregion

        public static void InitGL(
            IntPtr glContext,
            GetAddressDelegate getAddress,
            GetCurrentContextDelegate getCurrent
        ) {
            // The raw pointer is cast to an OpenTK ContextHandle. The two lambdas adapt the
            // caller's loader and current-context query to OpenTK's delegate types, so OpenTK
            // resolves GL entry points through the caller.
            Context = new GraphicsContext(
                (ContextHandle) glContext,
                (string s) => getAddress(s),
                () => (ContextHandle) getCurrent()
            );
        }

        /// <summary>
        /// Calls are compiled out unless GL_DEBUG is defined, so in other builds even the label
        /// argument is not evaluated.
        /// </summary>
        [Conditional("GL_DEBUG")]
        public static void CheckGLError(string label)
        {
            ErrorCode error;
            // GL can hold several error flags at once, and GetError clears one per call. So this
            // loops until NoError, printing each error with the label.
            do
            {
                error = GL.GetError();
                if (error != ErrorCode.NoError)
                    Console.WriteLine("{0}: {1}", label, error.ToString());
            } while (error != ErrorCode.NoError);
        }

        internal static void UniformMatrix4(int location, ref Matrix matrix)
        {
            // Passes a reference to M11 as the start of 16 floats, relying on Matrix storing its
            // fields contiguously. Transpose is false, so the fields reach GL in their in-memory
            // order.
            GL.UniformMatrix4(
                location,
                1,
                false,
                ref matrix.M11
            );
        }

        public static void ShaderSource(int shader, string source)
        {
            // The length is passed explicitly, so GL does not look for a terminating null in the
            // source.
            int inputLen = source.Length;
            GL.ShaderSource(
                shader,
                1,
                new string[] { source },
                ref inputLen
            );
        }

        public static string GetShaderInfoLog(int shader)
        {
            int infoLength;
            GL.GetShader(shader, ShaderParameter.InfoLogLength, out infoLength);
            // A zero length means the shader has no log, so the method returns an empty string
            // without a second GL call.
            if (infoLength == 0)
            {
                return String.Empty;
            }

            int charsWritten;
            // Capacity is twice the reported length, so a length of 120 gives 240, and that
            // capacity is the most GL may write.
            StringBuilder info = new StringBuilder(infoLength * 2);

            GL.GetShaderInfoLog(
                shader,
                info.Capacity,
                out charsWritten,
                info
            );

            return info.ToString();
        }

        /// <summary>
        /// Same steps as GetShaderInfoLog, applied to a program object.
        /// </summary>
        internal static string GetProgramInfoLog(int program)
        {
            int infoLength;
            GL.GetProgram(program, ProgramParameter.InfoLogLength, out infoLength);
            if (infoLength == 0)
                return String.Empty;

            int charsWritten;
            StringBuilder info = new StringBuilder(infoLength * 2);

            GL.GetProgramInfoLog(
                program,
                info.Capacity,
                out charsWritten,
                info
            );

            return info.ToString();
        }

        /// <summary>
        /// Starts as framebuffer 0 at 0x0; ResizeBackbuffer later resizes it or swaps in the other
        /// kind.
        /// </summary>
        public static FauxBackbuffer Backbuffer = new NullBackbuffer(0, 0);

        /// <summary>
        /// Handle is the framebuffer name that rendering targets, and Width and Height are the
        /// backbuffer resolution in pixels.
        /// </summary>
        public abstract class FauxBackbuffer
        {
            public int Width;
            public int Height;
            public int Handle;

            public abstract void Dispose();
            public abstract void Resize(int w, int h);
        }

        // This is used on platforms that directly render to the backbuffer handle 0
        private class NullBackbuffer : FauxBackbuffer
        {
            public NullBackbuffer(int w, int h)
            {
                Width = w;
                Height = h;
                Handle = 0; // this second Handle refers to FramebufferHandle but it needs to be zero to reset to the default apparently (???)
            }

            public override void Dispose() { }

            /// <summary>
            /// No GL objects exist here, so resizing only records the size.
            /// </summary>
            public override void Resize(int w, int h)
            {
                Width = w;
                Height = h;
            }
        }

        // Use this for most platforms, if we're either resizable or highdpi
        private class OpenGLBackbuffer : FauxBackbuffer
        {
            /// <summary>
            /// Renderbuffer names made once in the constructor and reused by every Resize; only
            /// Dispose deletes them.
            /// </summary>
            private readonly int ColorBuffer;
            private readonly int DepthStencilBuffer;

            public OpenGLBackbuffer(int w, int h)
            {

                Width = w;
                Height = h;

                // Creates the framebuffer and two renderbuffers and allocates RGBA8 colour and
                // packed Depth24Stencil8 storage. The packed buffer is then attached to both the
                // depth and stencil points.
                Handle = GL.GenFramebuffer();
                ColorBuffer = GL.GenRenderbuffer();
                DepthStencilBuffer = GL.GenRenderbuffer();

                GL.BindRenderbuffer(
                    RenderbufferTarget.Renderbuffer,
                    ColorBuffer
                );
                GL.RenderbufferStorage(
                    RenderbufferTarget.Renderbuffer,
                    RenderbufferStorage.Rgba8,
                    w,
                    h
                );
                GL.BindRenderbuffer(
                    RenderbufferTarget.Renderbuffer,
                    DepthStencilBuffer
                );

                // Don't laugh. Try using a depth-only !@#$%^ing buffer on
                // an nVidia card and see what happens.
                GL.RenderbufferStorage(
                    RenderbufferTarget.Renderbuffer,
                    RenderbufferStorage.Depth24Stencil8,
                    w,
                    h
                );

                GL.BindRenderbuffer(RenderbufferTarget.Renderbuffer, 0);
                // Binding to the plain Framebuffer target sets both the read and draw bindings. So
                // this FBO becomes the render target and the source that BlitFauxBackbuffer reads.
                GL.BindFramebuffer(FramebufferTarget.Framebuffer, Handle);

                GL.FramebufferRenderbuffer(
                    FramebufferTarget.Framebuffer,
                    FramebufferAttachment.ColorAttachment0,
                    RenderbufferTarget.Renderbuffer,
                    ColorBuffer
                );
                GL.FramebufferRenderbuffer(
                    FramebufferTarget.Framebuffer,
                    FramebufferAttachment.DepthAttachment,
                    RenderbufferTarget.Renderbuffer,
                    DepthStencilBuffer
                );
                GL.FramebufferRenderbuffer(
                    FramebufferTarget.Framebuffer,
                    FramebufferAttachment.StencilAttachment,
                    RenderbufferTarget.Renderbuffer,
                    DepthStencilBuffer
                );
            }

            public override void Dispose()
            {
                // Deleting a framebuffer that is currently bound returns that binding to 0, so
                // after ResizeBackbuffer disposes this object, rendering goes to the default
                // framebuffer.
                GL.DeleteFramebuffer(Handle);
                GL.DeleteRenderbuffer(ColorBuffer);
                GL.DeleteRenderbuffer(DepthStencilBuffer);
            }

            public override void Resize(int w, int h)
            {
                // Throw out the data!
                Width = w;
                Height = h;
                // Attachment calls act on whatever FBO is bound to the Framebuffer target, so this
                // one must be bound. Storage is detached, reallocated at the new size and
                // reattached, and the old pixels are lost.
                GL.FramebufferRenderbuffer(
                    FramebufferTarget.Framebuffer,
                    FramebufferAttachment.ColorAttachment0,
                    RenderbufferTarget.Renderbuffer,
                    0
                );
                GL.FramebufferRenderbuffer(
                    FramebufferTarget.Framebuffer,
                    FramebufferAttachment.DepthAttachment,
                    RenderbufferTarget.Renderbuffer,
                    0
                );
                GL.FramebufferRenderbuffer(
                    FramebufferTarget.Framebuffer,
                    FramebufferAttachment.StencilAttachment,
                    RenderbufferTarget.Renderbuffer,
                    0
                );
                GL.BindRenderbuffer(
                    RenderbufferTarget.Renderbuffer,
                    ColorBuffer
                );
                GL.RenderbufferStorage(
                    RenderbufferTarget.Renderbuffer,
                    RenderbufferStorage.Rgba8,
                    w,
                    h
                );
                GL.BindRenderbuffer(
                    RenderbufferTarget.Renderbuffer,
                    DepthStencilBuffer
                );
                GL.RenderbufferStorage(
                    RenderbufferTarget.Renderbuffer,
                    RenderbufferStorage.Depth24Stencil8,
                    w,
                    h
                );
                // Unbinds the renderbuffer before reattaching, as the constructor does.
                GL.BindRenderbuffer(RenderbufferTarget.Renderbuffer, 0);

                // Reassign the data!
                GL.FramebufferRenderbuffer(
                    FramebufferTarget.Framebuffer,
                    FramebufferAttachment.ColorAttachment0,
                    RenderbufferTarget.Renderbuffer,
                    ColorBuffer
                );
                GL.FramebufferRenderbuffer(
                    FramebufferTarget.Framebuffer,
                    FramebufferAttachment.DepthAttachment,
                    RenderbufferTarget.Renderbuffer,
                    DepthStencilBuffer
                );
                GL.FramebufferRenderbuffer(
                    FramebufferTarget.Framebuffer,
                    FramebufferAttachment.StencilAttachment,
                    RenderbufferTarget.Renderbuffer,
                    DepthStencilBuffer
                );
            }
        }

        public static void BlitFauxBackbuffer(IntPtr window)
        {
            if (Backbuffer is OpenGLBackbuffer)
            {
                int w, h;
                // The drawable size is in pixels, which can exceed the window size on high-DPI
                // displays.
                SDL2.SDL.SDL_GL_GetDrawableSize(window, out w, out h);
                GL.BindFramebuffer(FramebufferTarget.DrawFramebuffer, 0);
                // Reads from the bound read framebuffer, which the constructor set to the FBO.
                // Only the colour buffer is stretched, with linear filtering, for example 1280x720
                // onto a 2560x1440 drawable.
                GL.BlitFramebuffer(
                    0, 0, Backbuffer.Width, Backbuffer.Height,
                    0, 0, w, h,
                    ClearBufferMask.ColorBufferBit,
                    BlitFramebufferFilter.Linear
                );
                SDL2.SDL.SDL_GL_SwapWindow(window);
                // Rebinding the FBO as the draw target sends the next frame offscreen again; the
                // read binding never changed.
                GL.BindFramebuffer(FramebufferTarget.DrawFramebuffer, Backbuffer.Handle);
            }
            else
            {
                // Frames were drawn straight to framebuffer 0, so only a swap is needed.
                SDL2.SDL.SDL_GL_SwapWindow(window);
            }
        }

        public static void ResizeBackbuffer(int w, int h, IntPtr window, bool fullscreen)
        {
            // Because this operation changes GL context state, it must be run
            // on the main thread to prevent interference with ongoing rendering
            Action resizeBackbuffer = delegate()
            {
                // Set window size and add it to the math
                if (fullscreen)
                {
                    // In fullscreen, the size comes from the display mode of the display the
                    // window is on.
                    SDL2.SDL.SDL_DisplayMode mode;
                    SDL2.SDL.SDL_GetCurrentDisplayMode(
                        SDL2.SDL.SDL_GetWindowDisplayIndex(window),
                        out mode
                    );
                    WindowWidth = mode.w;
                    WindowHeight = mode.h;
                }
                else
                {
                    SDL2.SDL.SDL_GetWindowSize(
                        window,
                        out WindowWidth,
                        out WindowHeight
                    );
                }
                int realw, realh;
                // With AttemptHighDPI the pixel drawable size is compared against the request;
                // otherwise the window size is used.
                if (FENRELIX.ConfigOptions.AttemptHighDPI)
                {
                    SDL2.SDL.SDL_GL_GetDrawableSize(window, out realw, out realh);
                }
                else
                {
                    realw = WindowWidth;
                    realh = WindowHeight;
                }

                // Create or resize the backbuffer
                if (w != realw || h != realh)
                {
                    // We're changing FBO modes, kill or throw out the FBO...
                    if (Backbuffer is NullBackbuffer)
                    {
						// Couldn't resize the Backbuffer, create one instead
						Backbuffer = new OpenGLBackbuffer(w, h);
                    }
                    else if (	Backbuffer.Width != w || 
								Backbuffer.Height != h)
                    {
                        // Reached when the requested size differs from the drawable size. A
                        // NullBackbuffer is replaced by a new FBO, while an existing FBO is
                        // reallocated only if its size changed. With a 1920x1080 drawable and a
                        // 1280x720 request, rendering moves to a 1280x720 FBO.
                        Backbuffer.Resize(w, h);
                    }
                }
                else
                {
                    if (Backbuffer is OpenGLBackbuffer)
                    {
                        // The request equals the drawable size, so the FBO is deleted and
                        // rendering returns directly to framebuffer 0.
                        Backbuffer.Dispose();
                        Backbuffer = new NullBackbuffer(w, h);
                    }
                    else
                    {
                        // Rendering is already direct, so only the recorded size changes.
                        Backbuffer.Resize(w, h);
                    }
                }
            };
            // The closure captures w, h, window and fullscreen. Backbuffer and the window size
            // fields change only when the helper runs it.
            OpenGLThreadHelper.ForceToGLThreadNonBlocking(resizeBackbuffer);
        }

        public static void ScaleMouseCoords(ref int x, ref int y)
        {
            // Scales by the ratio of backbuffer to window size. With a 1920-wide window and a
            // 1280-wide backbuffer, x=960 becomes 640, and the cast from double drops any
            // fraction.
            x = (int) (x * (double) Backbuffer.Width / WindowWidth);
            y = (int) (y * (double) Backbuffer.Height / WindowHeight);
        }
    }
}
