
/*
 * Queued mesh draw: Run draws the mesh with its Drawable unless Skip is set; RunZ draws the mesh
 * alone, and only when it is not skipped and is flagged UseForZPass.
 */
namespace FENRELIX.Rendering
{
    using Microsoft.Xna.Framework.Graphics;

    public sealed class RenderCommandDraw
    {
        public Drawable Drawable;
        public RenderMesh Mesh;
        public bool Skip;

        public void Run()
        {
            if (Skip)
            {
                return;
            }

            DrawManager.DoDraw(ref Mesh, ref Drawable);
        }

        public void RunZ()
        {
            if (!Skip && Mesh.UseForZPass)
            {
                DrawManager.DoDraw(ref Mesh);
            }
        }
    }
}
