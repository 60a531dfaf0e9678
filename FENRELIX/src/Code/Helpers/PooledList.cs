using System;
using System.Collections.Generic;

namespace FENRELIX.Code.Helpers
{
	/// <summary>
	/// A List taken from a shared pool with create() and given back, emptied, by Dispose, so
	/// temporary lists in a using block cost no allocation. Thread-safe to create and dispose.
	/// </summary>
	public sealed class PooledList<T> : List<T>, IDisposable
	{
		private static readonly Stack<PooledList<T>> s_free = new Stack<PooledList<T>>();
		private bool _inPool;

		private PooledList()
		{
		}

		public static PooledList<T> create()
		{
			lock( s_free )
			{
				if( s_free.Count == 0 )
					return new PooledList<T>();
				var list = s_free.Pop();
				list._inPool = false;
				return list;
			}
		}

		/// <summary>
		/// A second Dispose of the same list does nothing.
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
