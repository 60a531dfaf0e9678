/*
 * Applies the stored scissor rectangle by reference through DrawManager, the same way in both the
 * main pass and the Z pass.
 */
namespace FENRELIX.Rendering
{
    using Microsoft.Xna.Framework;

    public sealed class RenderCommandSetScissor
    {
        public Rectangle ScissorRectangle;

        public void Run()
        {
            DrawManager.DoSetScissorRectangle(ref ScissorRectangle);
        }

        public void RunZ()
        {
            DrawManager.DoSetScissorRectangle(ref ScissorRectangle);
        }
    }
}
