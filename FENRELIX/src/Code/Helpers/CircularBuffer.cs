namespace FENRELIX.Code.Helpers
{
	/// <summary>
	/// Keeps the last capacity items added; once full, Add overwrites the oldest. Index 0 is the
	/// oldest item kept and Count - 1 the newest.
	/// </summary>
	public sealed class CircularBuffer<T>
	{
		private readonly T[] _items;
		private int _start;

		public CircularBuffer( int capacity )
		{
			_items = new T[capacity];
		}

		public int Count { get; private set; }

		public T this[ int index ] => _items[( _start + index ) % _items.Length];

		public void Add( T item )
		{
			if( Count < _items.Length )
			{
				_items[( _start + Count++ ) % _items.Length] = item;
			}
			else
			{
				_items[_start] = item;
				_start = ( _start + 1 ) % _items.Length;
			}
		}
	}
}
