using System;
using System.Collections.Generic;

namespace FENRELIX.Code.Helpers
{
	/// <summary>
	/// A HashSet taken from a shared pool with create() and given back, emptied, by Dispose.
	/// Thread-safe to create and dispose.
	/// </summary>
	public sealed class PooledSet<T> : HashSet<T>, IDisposable
	{
		private static readonly Stack<PooledSet<T>> s_free = new Stack<PooledSet<T>>();
		private bool _inPool;

		private PooledSet()
		{
		}

		public static PooledSet<T> create()
		{
			lock( s_free )
			{
				if( s_free.Count == 0 )
					return new PooledSet<T>();
				var set = s_free.Pop();
				set._inPool = false;
				return set;
			}
		}

		public void AddRange( IEnumerable<T> items )
		{
			foreach( var item in items )
				Add( item );
		}

		/// <summary>
		/// A second Dispose of the same set does nothing.
		/// </summary>
		public void Dispose()
		{
			lock( s_free )
			{
				if( _inPool )
					return;
				Clear();
				_inPool = true;
				s_free.Push( this );
			}
		}
	}
}
