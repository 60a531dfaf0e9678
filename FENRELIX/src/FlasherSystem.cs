/*
 * Advances each entity's flasher by the frame time. Through IsDone it reports the component
 * finished once the flasher is disposed, or stops the animation's flashing once the flasher has
 * expired.
 */
namespace FENRELIX
{
	public class FlasherSystem : TimeDependentSystem<FlasherComponent>
	{
		public FlasherSystem( EntityManager manager ) : base( manager, 64 )
		{
			InitIsWorkDone();
		}

		public override void Execute( ref FlasherComponent component, float elapsedSeconds )
		{
			component.Flasher.update( elapsedSeconds );
		}

		public override bool IsDone( ref FlasherComponent component )
		{
			if( component.Flasher.IsDisposed )
				return true;

			if( component.Flasher.hasExpired() )
			{
				component.Anim.StopFlashing();
				return true;
			}

			return false;
		}
	}
}
