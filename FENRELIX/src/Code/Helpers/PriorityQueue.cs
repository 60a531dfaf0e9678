using System;

namespace FENRELIX.Code.Helpers
{
	/// <summary>
	/// Binary min-heap: remove() returns the entry with the lowest priority. The capacity given
	/// is the starting size; the heap grows when full.
	/// </summary>
	public sealed class PriorityQueue<T>
	{
		public struct Entry
		{
			public T Element;
			public int Priority;
		}

		private Entry[] _heap;
		private int _count;

		public PriorityQueue( int capacity )
		{
			_heap = new Entry[Math.Max( capacity, 1 )];
		}

		public bool isEmpty()
		{
			return _count == 0;
		}

		public void clear()
		{
			Array.Clear( _heap, 0, _count );
			_count = 0;
		}

		public void insert( T element, int priority )
		{
			if( _count == _heap.Length )
				Array.Resize( ref _heap, _heap.Length * 2 );
			// Sift up from the new last slot.
			int i = _count++;
			while( i > 0 )
			{
				int parent = ( i - 1 ) / 2;
				if( _heap[parent].Priority <= priority )
					break;
				_heap[i] = _heap[parent];
				i = parent;
			}
			_heap[i] = new Entry { Element = element, Priority = priority };
		}

		/// <summary>
		/// Takes out the lowest-priority entry; throws when the queue is empty.
		/// </summary>
		public Entry remove()
		{
			if( _count == 0 )
				throw new InvalidOperationException( "Queue is empty" );
			Entry top = _heap[0];
			Entry last = _heap[--_count];
			_heap[_count] = default( Entry );
			// Sift the former last entry down from the root.
			int i = 0;
			while( true )
			{
				int child = 2 * i + 1;
				if( child >= _count )
					break;
				if( child + 1 < _count && _heap[child + 1].Priority < _heap[child].Priority )
					++child;
				if( last.Priority <= _heap[child].Priority )
					break;
				_heap[i] = _heap[child];
				i = child;
			}
			if( _count > 0 )
				_heap[i] = last;
			return top;
		}
	}
}
