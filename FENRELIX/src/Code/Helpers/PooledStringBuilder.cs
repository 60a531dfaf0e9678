using System;
using System.Collections.Generic;
using System.Text;

namespace FENRELIX.Code.Helpers
{
	/// <summary>
	/// A StringBuilder (Text) taken from a shared pool with Create() and given back by Dispose;
	/// Text is empty when handed out. Thread-safe to create and dispose.
	/// </summary>
	public sealed class PooledStringBuilder : IDisposable
	{
		private static readonly Stack<PooledStringBuilder> s_free = new Stack<PooledStringBuilder>();
		private bool _inPool;

		public readonly StringBuilder Text = new StringBuilder( 256 );

		private PooledStringBuilder()
		{
		}

		public static PooledStringBuilder Create()
		{
			lock( s_free )
			{
				if( s_free.Count == 0 )
					return new PooledStringBuilder();
				var builder = s_free.Pop();
				builder._inPool = false;
				return builder;
			}
		}

		public static PooledStringBuilder create()
		{
			return Create();
		}

		/// <summary>
		/// A second Dispose of the same builder does nothing.
		/// </summary>
		public void Dispose()
		{
			lock( s_free )
			{
				if( _inPool )
					return;
				Text.Clear();
				_inPool = true;
				s_free.Push( this );
			}
		}
	}
}
