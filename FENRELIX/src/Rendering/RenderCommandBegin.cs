/*
 * Replays a stored batch start: Run passes the blend, depth, scissor, effect, params and matrix to
 * DrawManager.DoBegin, and RunZ may begin a depth-only batch instead.
 */
using FENRELIX.Code.Platform;

namespace FENRELIX.Rendering
{
    using Microsoft.Xna.Framework.Graphics;

    public sealed class RenderCommandBegin
    {
        public BlendState BlendState;
        public DepthStencilState DepthStencilState;
        public bool EnableScissorTest;
        public IPlatformEffect Effect;
        public RenderParams Params;
        public Microsoft.Xna.Framework.Matrix? ScaleMatrix;

        public void Run()
        {
            DrawManager.DoBegin(in BlendState, in DepthStencilState,
                EnableScissorTest, Effect, Params, ScaleMatrix);
        }

        /// <summary>
        /// Only batches whose color destination blend is Zero or InverseSourceAlpha take part in
        /// the Z pass; others return false. Participating batches swap in ZPassState, the shared
        /// Z-only effect and null params.
        /// </summary>
        public bool RunZ()
        {
            _ = BlendState;
            if (BlendState.ColorDestinationBlend != Blend.Zero &&
                BlendState.ColorDestinationBlend != Blend.InverseSourceAlpha)
            {
                return false;
            }
            
            DrawManager.DoBegin(in BlendState, in DepthStencilState.ZPassState,
                EnableScissorTest, RenderCommands.s_ZOnlyEffect, null, ScaleMatrix);
            return true;
        }
    }
}
