/*
 * Moves each shift fraction by its speed times elapsed time, then passes the result through
 * Functions.wrap with bounds 0 and 1.
 */
namespace FENRELIX
{
	public class ShiftFractionSystem : TimeDependentSystem<ShiftFraction>
	{
		public ShiftFractionSystem( EntityManager manager, int workCount = 64 ) : base( manager, workCount )
		{
		}

		public override void Execute( ref ShiftFraction shiftFraction, float elapsedSeconds )
		{
			// base of 1 because neverending
			shiftFraction.Value += shiftFraction.Speed * elapsedSeconds;
			shiftFraction.Value = Functions.wrap( shiftFraction.Value, 0, 1 );
		}
	}
}
