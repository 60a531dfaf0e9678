/*
 * Applies the value read from RenderCommands.ReadAmbient when run; the command stores none itself.
 */
namespace FENRELIX.Rendering
{
    public sealed class RenderCommandSetAmbientLight
    {
        public void Run()
        {
            DrawManager.SetAmbientLight(RenderCommands.ReadAmbient);
        }
    }
}
