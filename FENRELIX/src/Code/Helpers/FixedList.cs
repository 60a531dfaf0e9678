using System;
using System.Collections;
using System.Collections.Generic;

namespace FENRELIX.Code.Helpers
{
	/// <summary>
	/// Fixed-capacity list that keeps its item objects and copies values into them through
	/// ICopyable, so Add never stores the caller's instance. Items past Count stay allocated for
	/// reuse.
	/// </summary>
	public sealed class FixedList< T > : IEnumerable< T > where T : ICopyable< T >, new()
	{
		public int Count
		{
			get;
			private set;
		}

		// Indexer for accessing elements.
		public T this[ int i ]
		{
			get { return m_internal[ i ]; }
			set { m_internal[ i ] = value; }
		}
		public FixedList( int capacity )
		{
			m_internal = new T[ capacity ];
			// Only the first half is pre-allocated. Add creates the remaining slots when they are
			// first reached.
			for ( int i = 0; i < capacity / 2; i++ )
			{
				m_internal[ i ] = new T();
			}
			Count = 0;
		}

		public void Clear()
		{
			// Leaves the items in place for Add to overwrite.
			Count = 0;
		}

		public void Add( T item )
		{
			if ( item == null )
			{
				throw new ArgumentNullException( "item" );
			}
			// Capacity never grows. Going past it throws instead.
			if ( Count == m_internal.Length )
			{
				throw new InvalidOperationException( "capacity exceeded" );
			}
			if ( m_internal[ Count ] == null )
			{
				m_internal[ Count ] = new T();
			}
			m_internal[ Count ].Copy( item );
			Count++;
		}

		/// <summary>
		/// Scans every slot, including those past Count, and overwrites each one equal to
		/// currentItem.
		/// </summary>
		public void Replace( T currentItem, T newItem )
		{
			if ( newItem == null )
			{
				throw new ArgumentNullException( "item" );
			}
			for ( int i = 0; i < m_internal.Length; i++ )
			{
				if ( m_internal[ i ] != null && m_internal[ i ].Equals( currentItem ) )
				{
					m_internal[ i ].Copy( newItem );
				}
			}
		}

		public Enumerator GetEnumerator()
		{
			return new Enumerator( this );
		}

		IEnumerator< T > IEnumerable< T >.GetEnumerator()
		{
			return GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// Iterates the first Count items. Any Add or Clear during iteration makes MoveNext or
		/// Reset throw.
		/// </summary>
		public struct Enumerator : IEnumerator< T >
		{
			public Enumerator( FixedList< T > values )
			{
				// It is comparatively expensive to construct an enumerator. Therefore, structs are preferred
				// for data structure enumerators, even though this sacrifices the user's ability to distinguish
				// between a null reference and a zero-initialized value. It also guards against accidental heap
				// allocations.
				m_values = values;
				m_count = values.Count;   // How many are defined
				m_index = -1;  // 'before the first element'
			}

			// IEnumerator< T >.
			public T Current
			{
				get
				{
					try
					{
						// Indexes the backing array directly, so a stale index below capacity
						// returns a leftover item instead of throwing.
						return m_values[ m_index ];
					}
					catch ( IndexOutOfRangeException )
					{
						throw new InvalidOperationException();
					}
				}
			}

			// IEnumerator< T >
			public void Dispose()
			{
				// Nothing to dispose.
			}

			// IEnumerator
			object IEnumerator.Current
			{
				get { return Current; }
			}

			// IEnumerator.
			public bool MoveNext()
			{
				if ( m_count != m_values.Count )
				{  // Check stamp.
					throw new InvalidOperationException();
				}
				m_index++;
				return ( m_index < m_count );
			}

			// IEnumerator
			public void Reset()
			{
				if ( m_count != m_values.Count )
				{  // Check stamp.
					throw new InvalidOperationException();
				}
				m_index = -1;
			}

			FixedList< T >      m_values;
			int                 m_count;  // Copy of the list's count.
			int                 m_index;
		}

		T[] m_internal;
	}
}
