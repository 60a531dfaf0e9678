using Microsoft.Xna.Framework.Graphics;

namespace FENRELIX
{
    /// <summary>
    /// Shared render states the stock XNA ones lack.
    /// </summary>
    public static class RenderingStates
    {
        /// <summary>
        /// result = src * dst + dst * src: a source of 0.5 leaves the target as it is, brighter
        /// sources lighten it and darker ones darken it (used for lights).
        /// </summary>
        public static readonly BlendState Multiplicative2x = new BlendState
        {
            ColorSourceBlend = Blend.DestinationColor,
            ColorDestinationBlend = Blend.SourceColor,
            AlphaSourceBlend = Blend.DestinationAlpha,
            AlphaDestinationBlend = Blend.SourceAlpha,
        };

        /// <summary>
        /// No culling, clipped to the device scissor rectangle.
        /// </summary>
        public static readonly RasterizerState ScissorTest = new RasterizerState
        {
            CullMode = CullMode.None,
            ScissorTestEnable = true,
        };
    }
}
