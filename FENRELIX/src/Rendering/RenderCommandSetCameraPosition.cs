/*
 * Stores its Position and Zoom in the shared RenderCommands.CameraLocation and CameraZoom, the
 * same way in Run and RunZ.
 */
namespace FENRELIX.Rendering
{
    using Microsoft.Xna.Framework;

    public sealed class RenderCommandSetCameraPosition
    {
        public Vector2 Position;
        public float Zoom;

        public void Run()
        {
            RenderCommands.CameraLocation = Position;
            RenderCommands.CameraZoom = Zoom;
        }

        public void RunZ()
        {
            RenderCommands.CameraLocation = Position;
            RenderCommands.CameraZoom = Zoom;
        }
    }
}
