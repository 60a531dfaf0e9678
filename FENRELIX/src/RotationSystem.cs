/*
 * Adds rotation speed times elapsed time to each rotation, without wrapping; speed 2 over 0.25
 * seconds adds 0.5.
 */
namespace FENRELIX
{
	public class RotationSystem : TimeDependentSystem<Rotation, RotationSpeed>
	{
		public RotationSystem( EntityManager manager, int workCount = 64 ) : base( manager, workCount )
		{
		}

		public override void Execute( ref Rotation rotation, ref RotationSpeed rotationSpeed, float elapsedSeconds )
		{
			rotation.Value += rotationSpeed.Value * elapsedSeconds;
		}
	}
}
