/*
 * Advances each entity's Z wobble offset by the frame time and, through IsDone, reports finished
 * wobbles after disposing their offset.
 */
using FENRELIX.Code.Things;
using Microsoft.Xna.Framework;

namespace FENRELIX
{
    public class WobbleOffsetZSystem : TimeDependentSystem<WobbleOffsetZ>
    {
        public WobbleOffsetZSystem(EntityManager manager) : base(manager, SystemsManager.DefaultWorkCount)
        {
            InitIsWorkDone();
        }

        public override void Execute(ref WobbleOffsetZ component, float elapsedSeconds)
        {
            component.Offset.Update(elapsedSeconds);
        }

        public override bool IsDone(ref WobbleOffsetZ component)
        {
            // An unfinished offset is left untouched and reports false.
            if (component.Offset.isDone())
            {
                component.Offset.Dispose();
                return true;
            }

            return false;
        }
    }
}
