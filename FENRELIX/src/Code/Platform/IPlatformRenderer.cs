/*
 * Backend-neutral rendering contract, held globally in Renderer.Instance. It covers Initialize and
 * Shutdown, per-draw state (render target, blend, depth-stencil, sampler, viewport, scissor),
 * triangle drawing with an effect and Present. It also creates effects, 2D and 3D textures, render
 * targets and streamed textures.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FENRELIX.Code.Platform
{
    public interface IPlatformRenderer
    {
        WindowOrigin WindowOrigin { get; }
        string RendererInfo { get; }

        bool Initialize();

        void Shutdown();

        //Features
        void Clear(ClearOptions options, Vector4 color, float depth, int stencil);

        void SetRenderTarget(RenderTarget2D renderTarget);

        void SetBlendState(BlendState state);

        void SetDepthStencilState(DepthStencilState state);

        void SetSamplerState(SamplerState state);

        void ResolveBackBuffer(Texture2D resolveTexture);

        void Present();

        void SetViewport(Viewport viewport);

        void EnableScissorRectangle();

        void DisableScissorRectangle();

        void SetScissorRectangle(int x, int y, int w, int h);

        /// <summary>
        /// VertexBuffer and IndexBuffer are structs, so these return copies of id, count and
        /// pointer, and each copy's pointer addresses the same memory.
        /// </summary>
        VertexBuffer GetVertexBuffer();

        IndexBuffer GetIndexBuffer();

        unsafe int GetBindlessTextureIndex(int textureId);

        /// <summary>
        /// Both buffers go by ref, so the structs are not copied and any change the implementation
        /// makes to them is seen by the caller.
        /// </summary>
        unsafe void DrawTriangles(IPlatformEffect effect, ref VertexBuffer vertexBuffer, ref IndexBuffer indexBuffer);

        IPlatformEffect CreateEffect(byte[] effectCode, string name);

        unsafe ulong GetTextureMemoryUsage(out ulong max);

        unsafe Texture2D CreateTexture2D(int width, int height, SurfaceFormat format, bool nearest);

        unsafe Texture2D CreateTexture2D(int width, int height, SurfaceFormat format, byte[] data, int dataLength, bool nearest);

        unsafe Texture2D CreateTexture2D(int width, int height, SurfaceFormat format, IntPtr data, int dataLength, bool nearest);

        Texture2D CreateTexture2D(System.IO.Stream stream, bool nearest = false);

        /// <summary>
        /// The defaults give a Color target with DepthFormat.None, nearest off and no name, so
        /// CreateRenderTarget2D(w, h) alone makes a plain target.
        /// </summary>
        RenderTarget2D CreateRenderTarget2D(int width, int height, SurfaceFormat format = SurfaceFormat.Color, DepthFormat depthFormat = DepthFormat.None, bool nearest = false, string name = null);

        unsafe Texture2DStream CreateTexture2DStream(int width, int height, SurfaceFormat format, IntPtr data, int dataLength, bool nearest);

        unsafe Texture2DStream CreateTexture2DStream_ThinTiled(int width, int height, SurfaceFormat format, IntPtr data, int dataLength, bool nearest);

        Texture3D CreateTexture3D(int width, int height, int depth, SurfaceFormat format, byte[] data, int dataLength);

        void SaveDepthShot(int width, int height);
    }
}
