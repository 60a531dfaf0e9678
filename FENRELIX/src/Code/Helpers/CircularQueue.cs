namespace FENRELIX.Code.Helpers
{
	/// <summary>
	/// First-in first-out queue over a fixed ring of Capacity slots; enqueuing into a full queue
	/// drops the oldest item.
	/// </summary>
	public sealed class CircularQueue<T>
	{
		private readonly T[] _items;
		private int _head;

		public CircularQueue( int capacity )
		{
			_items = new T[capacity];
		}

		public int Count { get; private set; }

		public bool IsEmpty => Count == 0;

		public void Enqueue( T item )
		{
			if( Count == _items.Length )
				Dequeue();
			_items[( _head + Count++ ) % _items.Length] = item;
		}

		/// <summary>
		/// Throws when the queue is empty.
		/// </summary>
		public T Dequeue()
		{
			if( Count == 0 )
				throw new System.InvalidOperationException( "Queue is empty" );
			T item = _items[_head];
			_items[_head] = default( T );
			_head = ( _head + 1 ) % _items.Length;
			--Count;
			return item;
		}
	}
}
