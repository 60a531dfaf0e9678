using System;
using System.Collections.Generic;

namespace Valvanix.ToolsUI
{
	/// <summary>
	/// The newest item is First. Pushing beyond MaxSize drops the oldest from the end. Example:
	/// with MaxSize 3, pushing a, b, c, d leaves d, c, b.
	/// </summary>
	public class StackFixedSize<T> : LinkedList<T> {

		private int _maxSize;

		#region Public variables
		///<summary>
		/// This variable holds the number of elements to allow in the list.
		///</summary>
		public int MaxSize {
			get { return _maxSize;  }
			set {
				_maxSize = value;
				if ( _maxSize <= 0 )
				{
					throw new InvalidOperationException( "MaxSize must be positive, non-zero" );
				}

				// Lowering MaxSize trims the oldest items at once.
				GuardSize();
			}
		}
		#endregion

		#region Constructors & destructors
		///<summary>
		/// The only constructor for this class.
		///</summary>
		public StackFixedSize( int maxSize ) {
			MaxSize = maxSize;
		}
		#endregion

		#region Public methods
		///<summary>
		/// This method adds a new item to the front of the LinkedList, and
		/// removes the one from the end if the size has been grown too large.
		///</summary>
		public void Push( T instance ) {
			// Items added through the inherited LinkedList methods are not limited until the next
			// Push or MaxSize change.
			AddFirst(instance);
			GuardSize();
		}

		private void GuardSize() {
			while ( Count > _maxSize ) {
				RemoveLast();
			}
		}
		/// <summary>Remove and return T.First.Value</summary>
		public T Pop() {
			// The stack must not be empty, since First is null then.
			var head = First.Value;
			RemoveFirst();
			return head;
		}

		/// <summary>Return T.First.Value for not-T.Empty; otherwise return T's default value.</summary>
		public T Peek() {
			// default(T) on a refrence type is null.
			if ( First == null )
				return default(T);

			return First.Value;
		}

		#endregion
	}
}
