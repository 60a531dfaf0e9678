using OpenTK.Graphics.OpenGL;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// Applies blend, depth and rasterizer states to GL and remembers what was applied last, so a
    /// state equal to the current one costs no GL call. States are compared by value, since their
    /// properties can change after they were applied. Render thread only.
    /// (The program and vertex attribute cache is OpenGLStateManager in the game part.)
    /// </summary>
    public static class GLStateManager
    {
        private static bool s_rasterizerSet;
        private static CullMode s_cullMode;
        private static FillMode s_fillMode;

        private static bool s_blendSet;
        private static Blend s_colorSource, s_colorDest, s_alphaSource, s_alphaDest;
        private static BlendFunction s_colorFunction, s_alphaFunction;

        private static bool s_depthSet;
        private static bool s_depthEnable, s_depthWrite;

        /// <summary>
        /// RenderMesh emits triangles clockwise on screen (Y down); the camera matrices flip Y, so
        /// GL sees them clockwise too. The cull modes name the winding on screen.
        /// </summary>
        public static void SetRasterizerStates(RasterizerState state)
        {
            if (s_rasterizerSet && state.CullMode == s_cullMode && state.FillMode == s_fillMode)
                return;

            switch (state.CullMode)
            {
                case CullMode.None:
                    GL.Disable(EnableCap.CullFace);
                    break;
                case CullMode.CullCounterClockwiseFace:
                    GL.Enable(EnableCap.CullFace);
                    GL.FrontFace(FrontFaceDirection.Cw);
                    GL.CullFace(CullFaceMode.Back);
                    break;
                case CullMode.CullClockwiseFace:
                    GL.Enable(EnableCap.CullFace);
                    GL.FrontFace(FrontFaceDirection.Ccw);
                    GL.CullFace(CullFaceMode.Back);
                    break;
            }
            GL.PolygonMode(MaterialFace.FrontAndBack, state.FillMode == FillMode.WireFrame ? PolygonMode.Line : PolygonMode.Fill);

            s_cullMode = state.CullMode;
            s_fillMode = state.FillMode;
            s_rasterizerSet = true;
        }

        /// <summary>
        /// One/Zero with Add on both colour and alpha turns blending off.
        /// </summary>
        public static void SetBlendState(BlendState state)
        {
            if (s_blendSet
                && state.ColorSourceBlend == s_colorSource && state.ColorDestinationBlend == s_colorDest
                && state.AlphaSourceBlend == s_alphaSource && state.AlphaDestinationBlend == s_alphaDest
                && state.ColorBlendFunction == s_colorFunction && state.AlphaBlendFunction == s_alphaFunction)
                return;

            bool opaque = state.ColorSourceBlend == Blend.One && state.ColorDestinationBlend == Blend.Zero
                && state.AlphaSourceBlend == Blend.One && state.AlphaDestinationBlend == Blend.Zero
                && state.ColorBlendFunction == BlendFunction.Add && state.AlphaBlendFunction == BlendFunction.Add;
            if (opaque)
            {
                GL.Disable(EnableCap.Blend);
            }
            else
            {
                GL.Enable(EnableCap.Blend);
                GL.BlendFuncSeparate(
                    (BlendingFactorSrc)GetGLBlend(state.ColorSourceBlend),
                    (BlendingFactorDest)GetGLBlend(state.ColorDestinationBlend),
                    (BlendingFactorSrc)GetGLBlend(state.AlphaSourceBlend),
                    (BlendingFactorDest)GetGLBlend(state.AlphaDestinationBlend));
                GL.BlendEquationSeparate(GetGLBlendEquation(state.ColorBlendFunction), GetGLBlendEquation(state.AlphaBlendFunction));
            }

            s_colorSource = state.ColorSourceBlend;
            s_colorDest = state.ColorDestinationBlend;
            s_alphaSource = state.AlphaSourceBlend;
            s_alphaDest = state.AlphaDestinationBlend;
            s_colorFunction = state.ColorBlendFunction;
            s_alphaFunction = state.AlphaBlendFunction;
            s_blendSet = true;
        }

        public static void SetDepthStencilState(DepthStencilState state)
        {
            if (s_depthSet && state.DepthBufferEnable == s_depthEnable && state.DepthBufferWriteEnable == s_depthWrite)
                return;

            if (state.DepthBufferEnable)
            {
                GL.Enable(EnableCap.DepthTest);
                GL.DepthFunc(DepthFunction.Lequal);
            }
            else
            {
                GL.Disable(EnableCap.DepthTest);
            }
            GL.DepthMask(state.DepthBufferWriteEnable);

            s_depthEnable = state.DepthBufferEnable;
            s_depthWrite = state.DepthBufferWriteEnable;
            s_depthSet = true;
        }

        /// <summary>
        /// The Blend values are GL's own factors, except BlendFactor and InverseBlendFactor, which
        /// are GL's constant colour factors.
        /// </summary>
        private static int GetGLBlend(Blend blend)
        {
            switch (blend)
            {
                case Blend.BlendFactor:
                    return (int)BlendingFactorSrc.ConstantColor;
                case Blend.InverseBlendFactor:
                    return (int)BlendingFactorSrc.OneMinusConstantColor;
                default:
                    return (int)blend;
            }
        }

        private static BlendEquationMode GetGLBlendEquation(BlendFunction function)
        {
            switch (function)
            {
                case BlendFunction.Max:
                    return BlendEquationMode.Max;
                case BlendFunction.Min:
                    return BlendEquationMode.Min;
                case BlendFunction.ReverseSubtract:
                    return BlendEquationMode.FuncReverseSubtract;
                case BlendFunction.Subtract:
                    return BlendEquationMode.FuncSubtract;
                default:
                    return BlendEquationMode.FuncAdd;
            }
        }
    }
}
