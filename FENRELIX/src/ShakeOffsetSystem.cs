/*
 * Updates each shake offset with the frame time. In IsDone, once the offset reports it is done, it
 * disposes the offset and reports the component finished.
 */
namespace FENRELIX
{
	public class ShakeOffsetSystem : TimeDependentSystem<ShakeOffset>
	{
		public ShakeOffsetSystem( EntityManager manager ) : base( manager, 64 )
		{
			InitIsWorkDone();
		}

		public override void Execute( ref ShakeOffset component, float elapsedSeconds )
		{
			component.Offset.Update( elapsedSeconds );
		}

		public override bool IsDone( ref ShakeOffset component )
		{
			if( component.Offset.isDone() )
			{
				component.Offset.Dispose();
				return true;
			}
			return false;
		}
	}
}
