/*
 * Base for systems that call Execute on every component of type T directly on the calling thread,
 * chunk by chunk, with no time step. RunJobs schedules no work and adds nothing to workHandles.
 */
using FENRELIX.Code.Helpers;
using Microsoft.Xna.Framework;

namespace FENRELIX
{
	public abstract class MainThreadIndependentSystem<T> : ISystem
		where T : struct, IComponentValue
	{
		#region Public

		public EntityManager Manager { get; }
		public string Name { get; }

		protected MainThreadIndependentSystem(EntityManager manager)
		{
			Manager = manager;
			Name = GetType().Name;
		}

		public void RunJobs(float elapsedSeconds, WorkList<WorkHandle> workHandles)
		{
			var query = Manager.Query(_onlyQuery);
			for (int i = 0; i != query.Chunks.Count; ++i)
			{
				var chunk = query.Chunks[i];
				var count = chunk.Entities.Count;
				if (count == 0)
					continue;

				// The chunk's T array is indexed from 0 to count-1, in step with the chunk's
				// entities.
				var t = chunk.Get<T>(_onlyQuery[0]);

				for (int j = 0; j != count; ++j)
					Execute(ref t.Value[j]);
			}
		}

		#endregion

		#region Protected

		protected abstract void Execute(ref T component);

		#endregion

		#region Local

		private ComponentType[] _onlyQuery = new[] {
			(ComponentType)typeof( T ),
		};

		#endregion
	}
}
