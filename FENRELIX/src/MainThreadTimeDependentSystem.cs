/*
 * Base for systems that update every component of type T on the calling thread with a time step.
 * RunJobs makes two passes: entities without ModifiedTime get the frame's elapsedSeconds, and
 * entities carrying ModifiedTime get their own stored value instead. Because the first query
 * excludes ModifiedTime, no entity is updated twice in one call.
 */
using FENRELIX.Code.Helpers;

namespace FENRELIX
{
	public abstract class MainThreadTimeDependentSystem<T> : ISystem
		where T : struct, IComponentValue
	{
		#region Public

		public EntityManager Manager { get; }
		public string Name { get; }

		protected MainThreadTimeDependentSystem( EntityManager manager )
		{
			Manager = manager;
			Name = GetType().Name;
		}

		public void RunJobs( float elapsedSeconds, WorkList<WorkHandle> workHandles )
		{
			var query = Manager.Query( _onlyQuery );
			for( int i = 0 ; i != query.Chunks.Count ; ++i )
			{
				var chunk = query.Chunks[i];
				var count = chunk.Entities.Count;
				if( count == 0 )
					continue;

				var t = chunk.Get<T>( _onlyQuery[0] );

				for( int j = 0 ; j != count ; ++j )
					Execute( ref t.Value[j], elapsedSeconds );
			}

			var modifiedQuery = Manager.Query( _modifiedQuery );
			for( int i = 0 ; i != modifiedQuery.Chunks.Count ; ++i )
			{
				var chunk = modifiedQuery.Chunks[i];
				var count = chunk.Entities.Count;
				if( count == 0 )
					continue;

				var t = chunk.Get<T>( _modifiedQuery[0] );
				var mt = chunk.Get<ModifiedTime>( _modifiedQuery[1] );

				// The stored ModifiedTime value takes the place of elapsedSeconds; with a stored
				// 0.5, the entity advances by 0.5 whatever the frame time.
				for( int j = 0 ; j != count ; ++j )
					Execute( ref t.Value[j], mt.Value[j].Value );
			}
		}

		#endregion

		#region Protected

		protected abstract void Execute( ref T component, float elapsedSeconds );

		#endregion

		#region Local

		private ComponentType[] _onlyQuery = new[] {
			( ComponentType )typeof( T ),
			ComponentType.Exclude<ModifiedTime>(),
		};

		private ComponentType[] _modifiedQuery = new[] {
			( ComponentType )typeof( T ),
			( ComponentType )typeof( ModifiedTime ),
		};

		#endregion
	}
}
