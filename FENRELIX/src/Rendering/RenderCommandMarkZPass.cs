/*
 * Carries only a Begin flag and has no Run or RunZ method.
 */
namespace FENRELIX.Rendering
{
    public sealed class RenderCommandMarkZPass
    {
        public bool Begin;
    }
}
