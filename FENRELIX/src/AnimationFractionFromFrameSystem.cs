using Microsoft.Xna.Framework;

namespace FENRELIX
{
	/// <summary>
	/// For frame-driven animations without a Duration: the fraction is the position of the
	/// current frame between StartFrame (0) and EndFrame (1).
	/// </summary>
	public class AnimationFractionFromFrameSystem : IndependentSystem<AnimFraction, AnimFrame>
	{
		public AnimationFractionFromFrameSystem( EntityManager manager, int workCount = 64 ) : base( manager, workCount )
		{
			// Entities with a Duration get their fraction from AnimationFractionFromDurationSystem.
			_exclude = ComponentType.Exclude<Duration>();
		}

		public override void Execute( ref AnimFraction fraction, ref AnimFrame frame )
		{
			float range = frame.EndFrame - frame.StartFrame;
			// A single-frame animation stays at 0.
			fraction.Value = range != 0 ? MathHelper.Clamp( ( frame.FractionalFrame - frame.StartFrame ) / range, 0, 1 ) : 0;
		}
	}
}
