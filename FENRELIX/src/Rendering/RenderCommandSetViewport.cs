/*
 * Applies the stored Viewport by reference through DrawManager.DoSetViewport, the same way in Run
 * and RunZ.
 */
namespace FENRELIX.Rendering
{
    using Microsoft.Xna.Framework.Graphics;

    public sealed class RenderCommandSetViewport
    {
        public Viewport Viewport;

        public void Run()
        {
            DrawManager.DoSetViewport(ref Viewport);
        }

        public void RunZ()
        {
            DrawManager.DoSetViewport(ref Viewport);
        }
    }
}
