using FENRELIX.Code.Helpers;
using FENRELIX.Code.Things;

namespace FENRELIX
{
	/// <summary>
	/// Work item that passes each entity's T, with the Animation of its AnimHandle, to the
	/// CacheValue callback: used to copy component values into animations, or back.
	/// </summary>
	public sealed class CacheValueSystem<T> : IWork where T : struct, IComponentValue
	{
		private readonly EntityManager _manager;
		private readonly CacheValue<T> _cacheValue;
		private readonly ComponentType[] _query = { typeof( AnimHandle ), typeof( T ) };
		private readonly string _name = "CacheValueSystem<" + typeof( T ).Name + ">";

		public CacheValueSystem( EntityManager manager, CacheValue<T> cacheValue )
		{
			_manager = manager;
			_cacheValue = cacheValue;
		}

		public void Run()
		{
			using( Profile.Zone( _name ) )
			{
				var query = _manager.Query( _query );
				for( int i = 0 ; i < query.Chunks.Count ; ++i )
				{
					var chunk = query.Chunks[i];
					int count = chunk.Entities.Count;
					if( count == 0 )
						continue;
					var handles = chunk.Get<AnimHandle>( _query[0] );
					var values = chunk.Get<T>( _query[1] );
					for( int j = 0 ; j < count ; ++j )
						_cacheValue( AnimationManager.Get( handles.Value[j] ), ref values.Value[j] );
				}
			}
		}
	}
}
