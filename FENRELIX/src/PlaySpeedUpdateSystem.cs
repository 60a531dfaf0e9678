/*
 * Advances each animation's fractional frame by play speed times multiplier times elapsed time.
 */
namespace FENRELIX
{
	public class PlaySpeedUpdateSystem : TimeDependentSystem<DataPlaySpeed, PlaySpeedMultiplier, PlayBackwards, AnimFrame>
	{
		public PlaySpeedUpdateSystem( EntityManager manager, int workCount = 64 ) :  base( manager, workCount )
		{
		}

		public override void Execute( ref DataPlaySpeed playSpeed, ref PlaySpeedMultiplier playSpeedMultiplier, ref PlayBackwards playBackwards, ref AnimFrame fractionalFrame, float elapsedSeconds )
		{
			// For example, speed 12, multiplier 0.5 and 0.25 seconds give a step of 1.5 frames.
			var frameStep = playSpeed.Value * playSpeedMultiplier.Value * elapsedSeconds;
			if( playSpeed.FrameTarget > 0 )
			{
				// With a positive FrameTarget the step is passed to stepToward, and PlayBackwards
				// is ignored.
				fractionalFrame.FractionalFrame = Functions.stepToward( fractionalFrame.FractionalFrame, playSpeed.FrameTarget, frameStep );
			}
			else
			{
				fractionalFrame.FractionalFrame += playBackwards.Value ? -frameStep : frameStep;
			}
		}
	}
}
