/*
 * Calls DrawManager.ResetAmbientLight when run; it has no RunZ method.
 */
namespace FENRELIX.Rendering
{
    public sealed class RenderCommandResetAmbientLight
    {
        public void Run()
        {
            DrawManager.ResetAmbientLight();
        }
    }
}
