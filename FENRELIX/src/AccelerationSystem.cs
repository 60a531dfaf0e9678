namespace FENRELIX
{
	public class AccelerationSystem : TimeDependentSystem<Speed, Acceleration>
	{
		public AccelerationSystem( EntityManager manager, int workCount = 64 ) : base( manager, workCount )
		{
		}

		public override void Execute( ref Speed speed, ref Acceleration acceleration, float elapsedSeconds )
		{
			// Speed is not clamped; a negative acceleration can take it below zero.
			speed.Value += acceleration.Value * elapsedSeconds;
		}
	}
}
