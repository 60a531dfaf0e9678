/*
 * Lowers each entity's upward velocity by gravity times elapsed time; with gravity 10 and 0.1
 * seconds, upward velocity drops by 1.
 */
namespace FENRELIX
{
	public class GravitySystem : TimeDependentSystem<Gravity, UpwardVelocity>
	{
		public GravitySystem( EntityManager manager, int workCount = 64 ) : base( manager, workCount )
		{
		}

		public override void Execute( ref Gravity gravity, ref UpwardVelocity velocity, float elapsedSeconds )
		{
			velocity.Value -= gravity.Value * elapsedSeconds;
		}
	}
}
