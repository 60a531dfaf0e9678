/*
 * Binds the stored color and depth targets through DrawManager.DoSetRenderTarget, the same way in
 * both the main pass and the Z pass.
 */
namespace FENRELIX.Rendering
{
    using Microsoft.Xna.Framework.Graphics;

    public sealed class RenderCommandSetRenderTarget
    {
        public RenderTarget2D Color;
        public RenderTarget2D Depth;

        public void Run()
        {
            DrawManager.DoSetRenderTarget(Color, Depth);
        }

        public void RunZ()
        {
            DrawManager.DoSetRenderTarget(Color, Depth);
        }
    }
}
