/*
 * Ends the current DrawManager batch, the same way in both the main pass and the Z pass.
 */
namespace FENRELIX.Rendering
{
    public sealed class RenderCommandEnd
    {
        public void Run()
        {
            DrawManager.DoEnd();
        }

        public void RunZ()
        {
            DrawManager.DoEnd();
        }
    }
}
