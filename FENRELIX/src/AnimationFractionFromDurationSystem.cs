using Microsoft.Xna.Framework;

namespace FENRELIX
{
	/// <summary>
	/// For animations with a fixed duration: the fraction is the part of the duration used up,
	/// from 0 at the start to 1 when TimeRemaining reaches zero.
	/// </summary>
	public class AnimationFractionFromDurationSystem : IndependentSystem<AnimFraction, Duration, TimeRemaining>
	{
		public AnimationFractionFromDurationSystem( EntityManager manager, int workCount = 64 ) : base( manager, workCount )
		{
		}

		public override void Execute( ref AnimFraction fraction, ref Duration duration, ref TimeRemaining timeRemaining )
		{
			// A zero duration counts as already over.
			fraction.Value = duration.Value > 0 ? MathHelper.Clamp( 1 - timeRemaining.Value / duration.Value, 0, 1 ) : 1;
		}
	}
}
