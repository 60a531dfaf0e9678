/*
 * Runs the game's renderer on OpenGL. Initialize probes the context and sets fixed pixel-store and
 * test state. RenderThread then loops on the render thread: it runs queued GL work, replays each
 * published frame into the back buffer and presents it. Texture, stream, render target and 3D
 * texture creators build the managed object at once and send their GL calls through
 * OpenGLThreadHelper.ForceToGLThread, adding each size to OpenGLThreadHelper.TextureMemoryUsage,
 * which GetTextureMemoryUsage reports against the cap found in Initialize. Drawing shares one pair
 * of unmanaged vertex and index arrays, made on first request and freed in Shutdown, which
 * DrawTriangles reads as client-side arrays.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using FENRELIX;
using FENRELIX.Code.Platform;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using OpenTK.Graphics.OpenGL;
using GLPixelFormat = OpenTK.Graphics.OpenGL.PixelFormat;
using Rectangle = Microsoft.Xna.Framework.Rectangle;

namespace Game.Windows
{
    /// <summary>
    /// The renderer over OpenGL (3.0 or later, compatibility profile, client-side vertex arrays).
    /// Its GL calls run on the render thread: resources made from other threads are created
    /// through OpenGLThreadHelper, which blocks the caller until the render thread has run them.
    /// </summary>
    public sealed class OpenGLRenderer : IPlatformRenderer
    {
        /// <summary>
        /// 65536 is exactly the number of vertices a 16-bit index can reach (0 to 65535), matching
        /// the UnsignedShort indices that DrawTriangles passes to GL.
        /// </summary>
        private const int MaxVertices = 65536;
        /// <summary>
        /// Six indices per four vertices, the ratio of quads split into two triangles: 65536 / 4 *
        /// 6 = 98304 indices.
        /// </summary>
        private const int MaxIndices = MaxVertices / 4 * 6;

        /// <summary>
        /// Made lazily by the first ResolveBackBuffer and reused by every later one; zero means
        /// none exists yet, which Shutdown checks before deleting it.
        /// </summary>
        private int _resolveFramebuffer;
        /// <summary>
        /// _vertices and _indices are allocated together in AllocateBuffers and freed together in
        /// Shutdown, so a non-zero _vertices means both arrays exist.
        /// </summary>
        private IntPtr _vertices;
        private IntPtr _indices;
        /// <summary>
        /// One counter for both GetVertexBuffer and GetIndexBuffer, so every handed-out buffer gets
        /// a fresh Id even though all of them point at the same memory.
        /// </summary>
        private int _bufferId;
        /// <summary>
        /// In bytes, set once by Initialize: the NVX total when reported, otherwise
        /// PlatformService.TotalRam.
        /// </summary>
        private ulong _textureMemoryMax;

        public WindowOrigin WindowOrigin
        {
            // GL window coordinates count rows from the bottom, which is why SetViewport and
            // SetScissorRectangle can pass their values straight to GL.
            get { return WindowOrigin.BottomLeft; }
        }

        public string RendererInfo { get; private set; }

        /// <summary>
        /// BC7 compressed textures can be used (GL 4.2 or ARB_texture_compression_bptc).
        /// </summary>
        public bool HasBc7Support { get; private set; }

        #region Start and end

        /// <summary>
        /// Reads the context's version and extensions; false when it is older than GL 3.0. Runs on
        /// the thread where the context is current.
        /// </summary>
        public bool Initialize()
        {
            // A null version string becomes empty; the split then yields an empty number, TryParse
            // fails and Initialize returns false instead of throwing.
            string version = GL.GetString(StringName.Version) ?? "";
            // RendererInfo is filled before the version check, so it is set even when Initialize
            // rejects the context.
            RendererInfo = string.Format("OpenGL {0}, {1} ({2}), GLSL {3}", version,
                GL.GetString(StringName.Renderer), GL.GetString(StringName.Vendor),
                GL.GetString(StringName.ShadingLanguageVersion));

            Version glVersion;
            // Vendor text may follow the number after a space: "4.6.0 plus driver text" yields
            // "4.6.0", which parses with Major 4.
            string number = version.Split(' ')[0];
            // Version.TryParse needs at least major.minor, so a bare "3" is rejected here just
            // like a version below 3.
            if (!Version.TryParse(number, out glVersion) || glVersion.Major < 3)
                return false;

            bool bptc = false, nvxMemory = false;
            int extensionCount;
            // Extensions are listed one at a time through the indexed query, which needs GL 3.0;
            // the check above has already ensured that.
            GL.GetInteger(GetPName.NumExtensions, out extensionCount);
            for (int i = 0; i < extensionCount; i++)
            {
                string extension = GL.GetString(StringNameIndexed.Extensions, i);
                // Exact string matches; |= keeps a flag true once any entry has matched.
                bptc |= extension == "GL_ARB_texture_compression_bptc";
                nvxMemory |= extension == "GL_NVX_gpu_memory_info";
            }
            // BPTC is core from GL 4.2, so either route enables BC7: GL 3.3 listing the extension
            // gives true, and so does GL 4.5 without it.
            HasBc7Support = bptc || glVersion >= new Version(4, 2);

            // GL_GPU_MEMORY_TOTAL_AVAILABLE_MEMORY_NVX, in kilobytes; without it textures share the
            // system memory (software and integrated renderers).
            const GetPName TotalAvailableMemoryNvx = (GetPName)0x9048;
            // Stays 0 when the extension is absent, so the fallback below is taken.
            int memoryKb = 0;
            if (nvxMemory)
                GL.GetInteger(TotalAvailableMemoryNvx, out memoryKb);
            // The cast to ulong comes before the multiply to avoid int overflow: 8388608 KB gives
            // 8589934592 bytes (8 GiB). A zero or negative report falls back to total RAM.
            _textureMemoryMax = memoryKb > 0 ? (ulong)memoryKb * 1024UL : PlatformService.TotalRam;

            // Alignment 1 makes GL take every uploaded and read row as tightly packed, whatever
            // its byte width, matching the packed arrays the texture creators build.
            GL.PixelStore(PixelStoreParameter.UnpackAlignment, 1);
            GL.PixelStore(PixelStoreParameter.PackAlignment, 1);
            // The depth test and scissor test start off. Scissor comes back on only through
            // EnableScissorRectangle, or through ResolveBackBuffer restoring a scissor that was
            // already on.
            GL.Disable(EnableCap.DepthTest);
            GL.Disable(EnableCap.ScissorTest);
            return true;
        }

        public void Shutdown()
        {
            if (_resolveFramebuffer != 0)
            {
                GL.DeleteFramebuffer(_resolveFramebuffer);
                _resolveFramebuffer = 0;
            }
            // Only _vertices is tested, since both arrays exist together. Resetting both to zero
            // makes a second Shutdown do nothing and lets AllocateBuffers allocate again.
            if (_vertices != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(_vertices);
                Marshal.FreeHGlobal(_indices);
                _vertices = _indices = IntPtr.Zero;
            }
        }

        /// <summary>
        /// The render thread's loop: runs the GL work queued by other threads, replays each frame
        /// the main thread publishes (app.RenderFrame) and presents it, until the app stops.
        /// </summary>
        public static void RenderThread(App app, SpriteBatchStats stats)
        {
            Profiler.ThreadName("Render Thread");
            // The helper is set up on this thread before the loop first runs queued work.
            OpenGLThreadHelper.Init();
            // Waits for a frame about one target frame long, never under 1 ms: a 16.67 ms target
            // gives 16, a sub-millisecond one gives 1.
            int waitMilliseconds = Math.Max(1, (int)app.TargetElapsedTime.TotalMilliseconds);
            while (app.IsRunning)
            {
                // Queued GL work runs on every pass, even when no frame arrives, so resource
                // creation on other threads can finish while the main thread has nothing to draw.
                OpenGLThreadHelper.Run();
                // Timed out with no frame: go round again to run queued work and recheck
                // IsRunning.
                if (!RenderCommands.BeginRead(waitMilliseconds))
                    continue;

                using (new ProfileZone(ProfileZone.Render))
                {
                    stats.Reset();
                    // Each frame starts bound to the back buffer, because a render target set
                    // during the previous frame may still be bound.
                    GL.BindFramebuffer(FramebufferTarget.Framebuffer, OpenGLHelper.Backbuffer.Handle);
                    app.RenderFrame();
                }
                // The frame's commands are released with EndRead before the swap, so Present's
                // wait happens outside the read.
                RenderCommands.EndRead();

                using (new ProfileZone(ProfileZone.Present))
                {
                    Renderer.Instance.Present();
                }
            }
            // One last pass after the loop ends runs work queued during the final frame before the
            // renderer shuts down.
            OpenGLThreadHelper.Run();
            Renderer.Instance.Shutdown();
            OpenGLThreadHelper.Shutdown();
            Log.Info("Render thread ended");
        }

        #endregion

        #region State

        public void Clear(ClearOptions options, Vector4 color, float depth, int stencil)
        {
            // The mask starts empty, so options with none of the three flags clear nothing.
            ClearBufferMask mask = 0;
            if ((options & ClearOptions.Target) != 0)
            {
                // Components are taken as 0..1 floats from the Vector4.
                GL.ClearColor(color.X, color.Y, color.Z, color.W);
                mask |= ClearBufferMask.ColorBufferBit;
            }
            if ((options & ClearOptions.DepthBuffer) != 0)
            {
                GL.ClearDepth(depth);
                mask |= ClearBufferMask.DepthBufferBit;
            }
            if ((options & ClearOptions.Stencil) != 0)
            {
                GL.ClearStencil(stencil);
                mask |= ClearBufferMask.StencilBufferBit;
            }

            // A masked depth write would leave the depth untouched, so writes are on while clearing.
            bool depthWrite;
            // The current depth write flag is saved here and put back right after the clear, so
            // callers see no state change.
            GL.GetBoolean(GetPName.DepthWritemask, out depthWrite);
            GL.DepthMask(true);
            GL.Clear(mask);
            GL.DepthMask(depthWrite);
        }

        /// <summary>
        /// Null draws to the back buffer (the faux back buffer when the game renders at another
        /// size than the window).
        /// </summary>
        public void SetRenderTarget(RenderTarget2D renderTarget)
        {
            // A render target that is not an OpenGLRenderTarget2D is treated like null and draws
            // to the back buffer.
            var target = renderTarget as OpenGLRenderTarget2D;
            if (target == null)
            {
                GL.BindFramebuffer(FramebufferTarget.Framebuffer, OpenGLHelper.Backbuffer.Handle);
            }
            else if (target.fbo == 0)
            {
                // An fbo of 0 means the target has no framebuffer yet, and GenFramebuffer makes it
                // here. CreateRenderTarget2D normally does this at creation.
                target.GenFramebuffer();
            }
            else
            {
                GL.BindFramebuffer(FramebufferTarget.Framebuffer, target.fbo);
            }
        }

        public void SetBlendState(BlendState state)
        {
            GLStateManager.SetBlendState(state);
        }

        public void SetDepthStencilState(DepthStencilState state)
        {
            GLStateManager.SetDepthStencilState(state);
        }

        /// <summary>
        /// Sets filtering and wrapping of the texture bound to unit 0.
        /// </summary>
        public void SetSamplerState(SamplerState state)
        {
            // Point maps to nearest filtering; every other filter value maps to linear, for both
            // minification and magnification.
            int filter = state.Filter == TextureFilter.Point ? (int)All.Nearest : (int)All.Linear;
            // Selecting unit 0 is required because TexParameter acts on the texture bound to the
            // active unit. The texture to change must already be bound there, and unit 0 stays
            // active afterwards.
            GL.ActiveTexture(TextureUnit.Texture0);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, filter);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, filter);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapS, WrapMode(state.AddressU));
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapT, WrapMode(state.AddressV));
        }

        private static int WrapMode(TextureAddressMode mode)
        {
            switch (mode)
            {
                case TextureAddressMode.Wrap:
                    return (int)TextureWrapMode.Repeat;
                case TextureAddressMode.Mirror:
                    return (int)TextureWrapMode.MirroredRepeat;
                // Clamp and every other mode not listed above become ClampToEdge.
                default:
                    return (int)TextureWrapMode.ClampToEdge;
            }
        }

        /// <summary>
        /// GL's viewport, its origin at the bottom left of the target.
        /// </summary>
        public void SetViewport(Viewport viewport)
        {
            GL.Viewport(viewport.X, viewport.Y, viewport.Width, viewport.Height);
        }

        public void EnableScissorRectangle()
        {
            GL.Enable(EnableCap.ScissorTest);
        }

        public void DisableScissorRectangle()
        {
            GL.Disable(EnableCap.ScissorTest);
        }

        public void SetScissorRectangle(int x, int y, int w, int h)
        {
            // Same bottom-left origin as the viewport; the rectangle limits drawing only while
            // EnableScissorRectangle is in effect.
            GL.Scissor(x, y, w, h);
        }

        #endregion

        #region Frames

        /// <summary>
        /// Copies the back buffer into resolveTexture, scaled to the texture's size.
        /// </summary>
        public void ResolveBackBuffer(Texture2D resolveTexture)
        {
            // The read and draw framebuffer bindings and the scissor flag are saved so the call
            // leaves GL as it found it.
            int readPrevious, drawPrevious;
            GL.GetInteger(GetPName.ReadFramebufferBinding, out readPrevious);
            GL.GetInteger(GetPName.DrawFramebufferBinding, out drawPrevious);
            bool scissor = GL.IsEnabled(EnableCap.ScissorTest);
            // BlitFramebuffer is limited by the scissor test, so the test is off during the copy
            // or part of the image could be skipped.
            GL.Disable(EnableCap.ScissorTest);

            // Made once and reused; each call only changes which texture is attached.
            if (_resolveFramebuffer == 0)
                _resolveFramebuffer = GL.GenFramebuffer();
            GL.BindFramebuffer(FramebufferTarget.DrawFramebuffer, _resolveFramebuffer);
            // Attaches resolveTexture as colour attachment 0, replacing whatever texture the
            // previous resolve attached.
            GL.FramebufferTexture2D(FramebufferTarget.DrawFramebuffer, FramebufferAttachment.ColorAttachment0,
                TextureTarget.Texture2D, resolveTexture.Id, 0);
            GL.BindFramebuffer(FramebufferTarget.ReadFramebuffer, OpenGLHelper.Backbuffer.Handle);
            // Whole source to whole destination: a 1920x1080 back buffer into a 480x270 texture is
            // shrunk four times on each axis with linear filtering.
            GL.BlitFramebuffer(0, 0, OpenGLHelper.Backbuffer.Width, OpenGLHelper.Backbuffer.Height,
                0, 0, resolveTexture.Width, resolveTexture.Height,
                ClearBufferMask.ColorBufferBit, BlitFramebufferFilter.Linear);

            // Both bindings are restored separately, since they may have differed before the call.
            GL.BindFramebuffer(FramebufferTarget.ReadFramebuffer, readPrevious);
            GL.BindFramebuffer(FramebufferTarget.DrawFramebuffer, drawPrevious);
            if (scissor)
                GL.Enable(EnableCap.ScissorTest);
        }

        public void Present()
        {
            OpenGLHelper.SwapBuffer();
        }

        /// <summary>
        /// Saves the depth buffer of the bound target as a grey PNG (near dark, far light) under
        /// the user data folder's DepthShots.
        /// </summary>
        public unsafe void SaveDepthShot(int width, int height)
        {
            // One float per pixel, read from the bound read framebuffer starting at its
            // bottom-left corner.
            var depth = new float[width * height];
            GL.ReadPixels(0, 0, width, height, GLPixelFormat.DepthComponent, PixelType.Float, depth);

            // The timestamp is local time to the second, in a form that is valid in file names.
            string path = Path.Combine(PlatformService.GetUserDataPath(), "DepthShots",
                "DepthShot_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".png");
            // CreateDirectory does nothing when the folder already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var bitmap = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppArgb))
            {
                BitmapData bits = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, bitmap.PixelFormat);
                for (int y = 0; y < height; y++)
                {
                    // GL's rows run bottom-up.
                    uint* row = (uint*)((byte*)bits.Scan0 + (height - 1 - y) * bits.Stride);
                    for (int x = 0; x < width; x++)
                    {
                        // Clamped to 0..1, then scaled and truncated: 0.5 gives 127 (from 127.5)
                        // and 1.0 gives 255.
                        uint grey = (uint)(MathHelper.Clamp(depth[y * width + x], 0f, 1f) * 255f);
                        // The same grey goes into R, G and B with full alpha, packed as 0xAARRGGBB
                        // as Format32bppArgb expects in a 32-bit word.
                        row[x] = 0xFF000000u | (grey << 16) | (grey << 8) | grey;
                    }
                }
                bitmap.UnlockBits(bits);
                bitmap.Save(path, ImageFormat.Png);
            }
            Log.Info("Depth shot saved: {0}", path);
        }

        #endregion

        #region Drawing

        /// <summary>
        /// The shared client-side vertex memory (MaxVertices vertices); Count is its capacity and
        /// the caller sets it to the vertices written.
        /// </summary>
        public unsafe VertexBuffer GetVertexBuffer()
        {
            AllocateBuffers();
            // Every call returns the same memory under a new Id, so data written through an
            // earlier buffer is overwritten by the next writer.
            return new VertexBuffer { Id = ++_bufferId, Count = MaxVertices, Buffer = (VertexDefaultLit*)_vertices };
        }

        /// <summary>
        /// The shared client-side index memory (16-bit indices); Count as for GetVertexBuffer.
        /// </summary>
        public unsafe IndexBuffer GetIndexBuffer()
        {
            AllocateBuffers();
            return new IndexBuffer { Id = ++_bufferId, Count = MaxIndices, Buffer = (ushort*)_indices };
        }

        private unsafe void AllocateBuffers()
        {
            // Allocation happens once, on the first request; both getters go through here.
            if (_vertices != IntPtr.Zero)
                return;
            // Memory from AllocHGlobal starts unset. The index array takes 98304 * 2 = 196608
            // bytes.
            _vertices = Marshal.AllocHGlobal(MaxVertices * sizeof(VertexDefaultLit));
            _indices = Marshal.AllocHGlobal(MaxIndices * sizeof(ushort));
        }

        /// <summary>
        /// -1 for every texture: the renderer binds textures to units and has no bindless handles.
        /// </summary>
        public unsafe int GetBindlessTextureIndex(int textureId)
        {
            return -1;
        }

        /// <summary>
        /// Draws indexBuffer.Count indices of vertexBuffer as triangles with the effect's program,
        /// uniforms and textures.
        /// </summary>
        public unsafe void DrawTriangles(IPlatformEffect effect, ref VertexBuffer vertexBuffer, ref IndexBuffer indexBuffer)
        {
            // With no buffer objects bound to these targets, GL takes the pointers below as client
            // memory addresses rather than offsets into a buffer.
            GL.BindBuffer(BufferTarget.ArrayBuffer, 0);
            GL.BindBuffer(BufferTarget.ElementArrayBuffer, 0);
            ((OpenGLEffect)effect).Flush((IntPtr)vertexBuffer.Buffer);
            // Draws indexBuffer.Count indices, the count the caller set after writing. Being
            // 16-bit, they can only refer to the first 65536 vertices.
            GL.DrawElements(PrimitiveType.Triangles, indexBuffer.Count, DrawElementsType.UnsignedShort, (IntPtr)indexBuffer.Buffer);
        }

        public IPlatformEffect CreateEffect(byte[] effectCode, string name)
        {
            var effect = new OpenGLEffect();
            effect.Load(effectCode, name);
            return effect;
        }

        #endregion

        #region Textures

        public unsafe ulong GetTextureMemoryUsage(out ulong max)
        {
            // max is in bytes. The usage is the running total that the texture creators in this
            // class add to.
            max = _textureMemoryMax;
            return OpenGLThreadHelper.TextureMemoryUsage;
        }

        public unsafe Texture2D CreateTexture2D(int width, int height, SurfaceFormat format, bool nearest)
        {
            return NewTexture(width, height, format, nearest, IntPtr.Zero);
        }

        public unsafe Texture2D CreateTexture2D(int width, int height, SurfaceFormat format, byte[] data, int dataLength, bool nearest)
        {
            // A null or empty data array gives a null pointer, so the texture is created with
            // undefined contents. The pin lasts only for this block, which holds the whole upload.
            fixed (byte* pixels = data)
            {
                // dataLength is not passed on; NewTexture reads width * height pixels of the
                // format from the pointer.
                return NewTexture(width, height, format, nearest, (IntPtr)pixels);
            }
        }

        public unsafe Texture2D CreateTexture2D(int width, int height, SurfaceFormat format, IntPtr data, int dataLength, bool nearest)
        {
            // The caller's memory must stay valid and unmoved until this call returns.
            return NewTexture(width, height, format, nearest, data);
        }

        /// <summary>
        /// Decodes a PNG, JPEG or BMP image into a Color texture.
        /// </summary>
        public Texture2D CreateTexture2D(Stream stream, bool nearest = false)
        {
            using (var bitmap = new Bitmap(stream))
            {
                int width = bitmap.Width, height = bitmap.Height;
                // Four bytes per pixel, rows packed with no padding.
                var pixels = new byte[width * height * 4];
                // Asking LockBits for Format32bppArgb converts any source format, such as 24-bit
                // or indexed, to 32-bit pixels.
                BitmapData bits = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                for (int y = 0; y < height; y++)
                    Marshal.Copy(bits.Scan0 + y * bits.Stride, pixels, y * width * 4, width * 4);
                bitmap.UnlockBits(bits);

                // The bitmap holds B, G, R, A, the client order of Color textures; alpha is
                // premultiplied (the sprite blend is One, InverseSourceAlpha).
                for (int i = 0; i < pixels.Length; i += 4)
                {
                    byte alpha = pixels[i + 3];
                    // Integer math truncates: alpha 128 and channel 200 give 200 * 128 / 255 =
                    // 100; alpha 0 zeroes the colour and alpha 255 leaves it as it was.
                    pixels[i] = (byte)(pixels[i] * alpha / 255);
                    pixels[i + 1] = (byte)(pixels[i + 1] * alpha / 255);
                    pixels[i + 2] = (byte)(pixels[i + 2] * alpha / 255);
                }
                return CreateTexture2D(width, height, SurfaceFormat.Color, pixels, pixels.Length, nearest);
            }
        }

        /// <summary>
        /// A colour texture with a framebuffer, and a depth texture when depthFormat asks for one.
        /// </summary>
        public RenderTarget2D CreateRenderTarget2D(int width, int height, SurfaceFormat format = SurfaceFormat.Color, DepthFormat depthFormat = DepthFormat.None, bool nearest = false, string name = null)
        {
            // The colour texture is made first; its Id becomes the render target's Id.
            OpenGLTexture2D color = NewTexture(width, height, format, nearest, IntPtr.Zero);
            var target = new OpenGLRenderTarget2D(width, height, format, depthFormat) { RenderTarget = color, Name = name };
            target.Id = color.Id;
            if (depthFormat != DepthFormat.None)
            {
                OpenGLTexture2D depth = NewDepthTexture(width, height, depthFormat);
                target.Depth = depth;
                // The depth texture has no other owner, so it is disposed when the target raises
                // Disposing.
                target.Disposing += (sender, args) => depth.Dispose();
            }

            // The framebuffer binding is saved before GenFramebuffer and restored after it, so
            // making a target mid-frame does not change where drawing goes.
            OpenGLThreadHelper.ForceToGLThread(() =>
            {
                int previous;
                GL.GetInteger(GetPName.FramebufferBinding, out previous);
                target.GenFramebuffer();
                GL.BindFramebuffer(FramebufferTarget.Framebuffer, previous);
            });
            return target;
        }

        /// <summary>
        /// A texture refilled from data (owned by the caller) through a pixel buffer.
        /// </summary>
        public unsafe Texture2DStream CreateTexture2DStream(int width, int height, SurfaceFormat format, IntPtr data, int dataLength, bool nearest)
        {
            // The texture keeps data and dataLength; the memory stays the caller's and must
            // outlive the texture.
            var texture = new OpenGLTexture2DStream(data, dataLength, width, height, format);
            OpenGLThreadHelper.ForceToGLThread(() =>
            {
                // The texture is created with no initial pixels.
                texture.Id = CreateGLTexture(width, height, format, nearest, IntPtr.Zero);
                texture.BufferId = GL.GenBuffer();
                GL.BindBuffer(BufferTarget.PixelUnpackBuffer, texture.BufferId);
                // The pixel buffer is sized to dataLength bytes with no contents. The StreamDraw
                // hint suits data that is rewritten and uploaded repeatedly.
                GL.BufferData(BufferTarget.PixelUnpackBuffer, (IntPtr)dataLength, IntPtr.Zero, BufferUsageHint.StreamDraw);
                // ReinitFromData runs while the pixel buffer is bound as the unpack source.
                // Unbinding afterwards makes later uploads read client memory again.
                texture.ReinitFromData();
                GL.BindBuffer(BufferTarget.PixelUnpackBuffer, 0);
                OpenGLThreadHelper.TextureMemoryUsage += texture.MemoryUsage;
            });
            return texture;
        }

        /// <summary>
        /// The PC keeps linear rows, so a thin-tiled stream is an ordinary stream.
        /// </summary>
        public unsafe Texture2DStream CreateTexture2DStream_ThinTiled(int width, int height, SurfaceFormat format, IntPtr data, int dataLength, bool nearest)
        {
            // Same arguments, same result as CreateTexture2DStream.
            return CreateTexture2DStream(width, height, format, data, dataLength, nearest);
        }

        public unsafe Texture3D CreateTexture3D(int width, int height, int depth, SurfaceFormat format, byte[] data, int dataLength)
        {
            var texture = new OpenGLTexture3D(width, height, depth, format);
            // The product is in int before the cast. With format.Size() at 4, a 32x32x32 volume
            // counts 131072 bytes.
            texture.MemoryUsage = (uint)(width * height * depth * format.Size());
            OpenGLThreadHelper.ForceToGLThread(() =>
            {
                PixelInternalFormat internalFormat;
                GLPixelFormat glFormat;
                PixelType type;
                format.GetGLFormat(out internalFormat, out glFormat, out type);
                // Unbinding the unpack buffer makes GL read the data pointer as a client address,
                // not as an offset into a pixel buffer.
                GL.BindBuffer(BufferTarget.PixelUnpackBuffer, 0);
                int id = GL.GenTexture();
                GL.BindTexture(TextureTarget.Texture3D, id);
                // Always linear filtering and clamped on all three axes; no sampler settings reach
                // 3D textures.
                GL.TexParameter(TextureTarget.Texture3D, TextureParameterName.TextureMinFilter, (int)All.Linear);
                GL.TexParameter(TextureTarget.Texture3D, TextureParameterName.TextureMagFilter, (int)All.Linear);
                GL.TexParameter(TextureTarget.Texture3D, TextureParameterName.TextureWrapS, (int)TextureWrapMode.ClampToEdge);
                GL.TexParameter(TextureTarget.Texture3D, TextureParameterName.TextureWrapT, (int)TextureWrapMode.ClampToEdge);
                GL.TexParameter(TextureTarget.Texture3D, TextureParameterName.TextureWrapR, (int)TextureWrapMode.ClampToEdge);
                // Pinned inside the GL-thread action, where the upload happens. A null array gives
                // a null pointer and leaves the contents undefined.
                fixed (byte* pixels = data)
                {
                    GL.TexImage3D(TextureTarget.Texture3D, 0, internalFormat, width, height, depth, 0, glFormat, type, (IntPtr)pixels);
                }
                texture.Id = id;
                OpenGLThreadHelper.TextureMemoryUsage += texture.MemoryUsage;
            });
            return texture;
        }

        private OpenGLTexture2D NewTexture(int width, int height, SurfaceFormat format, bool nearest, IntPtr pixels)
        {
            var texture = new OpenGLTexture2D(width, height, format);
            // The size is set before the GL work: 256x256 with format.Size() at 4 counts 262144
            // bytes.
            texture.MemoryUsage = (uint)(width * height * format.Size());
            OpenGLThreadHelper.ForceToGLThread(() =>
            {
                // The Id is set on the GL thread, before ForceToGLThread lets this method return
                // the texture.
                texture.Id = CreateGLTexture(width, height, format, nearest, pixels);
                OpenGLThreadHelper.TextureMemoryUsage += texture.MemoryUsage;
            });
            return texture;
        }

        /// <summary>
        /// GL thread only: a 2D texture clamped at the edges, filled from pixels (or left
        /// undefined when pixels is zero).
        /// </summary>
        private static int CreateGLTexture(int width, int height, SurfaceFormat format, bool nearest, IntPtr pixels)
        {
            PixelInternalFormat internalFormat;
            GLPixelFormat glFormat;
            PixelType type;
            format.GetGLFormat(out internalFormat, out glFormat, out type);
            return CreateGLTexture(width, height, internalFormat, glFormat, type, nearest, pixels);
        }

        private static int CreateGLTexture(int width, int height, PixelInternalFormat internalFormat, GLPixelFormat glFormat, PixelType type, bool nearest, IntPtr pixels)
        {
            // Clears any pixel unpack buffer left bound, for example by a stream texture, which
            // would otherwise turn pixels into an offset into that buffer.
            GL.BindBuffer(BufferTarget.PixelUnpackBuffer, 0);
            int id = GL.GenTexture();
            GL.BindTexture(TextureTarget.Texture2D, id);
            // The minification filter is nearest or linear, never a mipmap mode, so the single
            // level uploaded below makes a complete texture.
            int filter = nearest ? (int)All.Nearest : (int)All.Linear;
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, filter);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, filter);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapS, (int)TextureWrapMode.ClampToEdge);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapT, (int)TextureWrapMode.ClampToEdge);
            // Only level 0 is defined and no mipmaps are generated.
            GL.TexImage2D(TextureTarget.Texture2D, 0, internalFormat, width, height, 0, glFormat, type, pixels);
            return id;
        }

        /// <summary>
        /// A depth (or packed depth-stencil) texture for a render target.
        /// </summary>
        private static OpenGLTexture2D NewDepthTexture(int width, int height, DepthFormat depthFormat)
        {
            // SurfaceFormat.Color only labels the managed object; the real GL format is chosen
            // from depthFormat below.
            var texture = new OpenGLTexture2D(width, height, SurfaceFormat.Color);
            // Counted as 4 bytes per pixel for every depthFormat.
            texture.MemoryUsage = (uint)(width * height * 4);
            OpenGLThreadHelper.ForceToGLThread(() =>
            {
                // Packed 24-bit depth with 8-bit stencil is the default, used for any depthFormat
                // other than Depth16 and Depth24.
                PixelInternalFormat internalFormat = PixelInternalFormat.Depth24Stencil8;
                GLPixelFormat glFormat = GLPixelFormat.DepthStencil;
                PixelType type = PixelType.UnsignedInt248;
                if (depthFormat == DepthFormat.Depth16)
                {
                    internalFormat = PixelInternalFormat.DepthComponent16;
                    glFormat = GLPixelFormat.DepthComponent;
                    type = PixelType.UnsignedShort;
                }
                else if (depthFormat == DepthFormat.Depth24)
                {
                    internalFormat = PixelInternalFormat.DepthComponent24;
                    glFormat = GLPixelFormat.DepthComponent;
                    type = PixelType.UnsignedInt;
                }
                // Depth textures are always made with nearest filtering.
                texture.Id = CreateGLTexture(width, height, internalFormat, glFormat, type, true, IntPtr.Zero);
                OpenGLThreadHelper.TextureMemoryUsage += texture.MemoryUsage;
            });
            return texture;
        }

        #endregion
    }
}
