/*
 * Carries a Label; its Run is empty and changes no rendering state.
 */
namespace FENRELIX.Rendering
{
    public sealed class RenderCommandDebug
    {
        public string Label;

        public void Run()
        {
        }
    }
}
