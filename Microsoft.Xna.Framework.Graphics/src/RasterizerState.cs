namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// Face culling, fill mode and scissor test. GLStateManager.SetRasterizerStates applies cull and
    /// fill; SpriteBatch.End applies the scissor test with GraphicsDevice.ScissorRectangle.
    /// </summary>
    public class RasterizerState
    {
        /// <summary>
        /// Culls triangles that wind counter-clockwise on screen; RenderMesh emits clockwise ones.
        /// </summary>
        public static readonly RasterizerState CullCounterClockwise = new RasterizerState
        {
            CullMode = CullMode.CullCounterClockwiseFace,
        };

        public CullMode CullMode { get; set; }
        public FillMode FillMode { get; set; }
        public bool ScissorTestEnable { get; set; }
    }
}
