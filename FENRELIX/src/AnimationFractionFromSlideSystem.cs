using Microsoft.Xna.Framework;

namespace FENRELIX
{
	/// <summary>
	/// For slide animations without a Duration: the fraction runs from 0 on the first slide to 1
	/// on the last.
	/// </summary>
	public class AnimationFractionFromSlideSystem : IndependentSystem<AnimFraction, SlideFrame>
	{
		public AnimationFractionFromSlideSystem( EntityManager manager, int workCount = 64 ) : base( manager, workCount )
		{
			_exclude = ComponentType.Exclude<Duration>();
		}

		public override void Execute( ref AnimFraction fraction, ref SlideFrame slide )
		{
			fraction.Value = slide.Count > 1 ? MathHelper.Clamp( slide.Current / (float)( slide.Count - 1 ), 0, 1 ) : 0;
		}
	}
}
