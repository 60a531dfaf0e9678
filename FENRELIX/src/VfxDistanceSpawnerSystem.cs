/*
 * Runs on the main thread and asks each distance-based spawner to update its effect interval,
 * without using elapsed time.
 */
namespace FENRELIX
{
    public class VfxDistanceSpawnerSystem : MainThreadIndependentSystem<VfxDistanceSpawner>
    {
        public VfxDistanceSpawnerSystem(EntityManager manager) : base(manager)
        {
        }

        protected override void Execute(ref VfxDistanceSpawner spawner)
        {
            spawner.Spawner.UpdateVfxDistanceInterval();
        }
    }
}
