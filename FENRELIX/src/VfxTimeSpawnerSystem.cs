/*
 * Runs on the main thread and advances each time-based effect spawner by the frame's elapsed
 * seconds.
 */
namespace FENRELIX
{
    public class VfxTimeSpawnerSystem : MainThreadTimeDependentSystem<VfxTimeSpawner>
    {
        public VfxTimeSpawnerSystem(EntityManager manager) : base(manager)
        {
        }

        protected override void Execute(ref VfxTimeSpawner spawner, float elapsedSeconds)
        {
            spawner.Spawner.UpdateVfxTimeInterval(elapsedSeconds);
        }
    }
}
