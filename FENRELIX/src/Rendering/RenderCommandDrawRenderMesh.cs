/*
 * Renders one mesh as a command: Run always draws it, while RunZ draws it in the depth pre-pass
 * only if the mesh is flagged for that pass.
 */
using FENRELIX.Code.Platform;

namespace FENRELIX.Rendering
{
    using Microsoft.Xna.Framework.Graphics;

    /// <summary>
    /// Draws a bare mesh with no drawable attached.
    /// </summary>
    public sealed class RenderCommandDrawRenderMesh
    {
        public RenderMesh Mesh;

        public void Run()
        {
            DrawManager.DoDraw(ref Mesh);
        }

        public void RunZ()
        {
            if (!Mesh.UseForZPass)
            {
                return;
            }

            DrawManager.DoDraw(ref Mesh);
        }
    }
}
