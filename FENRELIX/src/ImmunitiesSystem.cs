/*
 * Counts each immunity down by the elapsed time and compacts the list in place, keeping the
 * survivors in their original order.
 */
using FENRELIX.Code.Helpers;
using FENRELIX.Code.Things;

namespace FENRELIX
{
    public class ImmunitiesSystem : TimeDependentSystem<Immunities>
    {
        public ImmunitiesSystem(EntityManager manager, int workCount = 64) 
            : base(manager, workCount)
        {
        }

        public override void Execute(ref Immunities component, float elapsedSeconds)
        {
            int size = 0;
            for (int i = 0; i < component.Value.Count; ++i)
            {
                var immunity = component.Value[i];
                immunity.Duration -= elapsedSeconds;
                // A duration of exactly zero survives one more tick; only negative durations are
                // dropped.
                if (immunity.Duration < 0)
                    continue;
                component.Value[size++] = immunity;
            }
            component.Value.Count = size;
        }
    }
}
