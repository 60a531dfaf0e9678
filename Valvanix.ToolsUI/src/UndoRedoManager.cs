using System;
using System.Collections.Generic;

namespace Valvanix.ToolsUI
{
	/// <summary>
	/// Undo and redo stacks of inverse actions. Push records the call that undoes a change; Undo runs
	/// the newest one, and whatever that call pushes becomes the redo entry (Redo works the same way
	/// back). A new Push outside Undo and Redo clears the redo stack. Pushes made while an
	/// UndoTransaction is open are kept as one entry, run newest first. Captions name the entries for
	/// the callers' reading only; nothing shows them, so they are not kept.
	/// </summary>
	public class UndoRedoManager {

		private abstract class Command {
			public abstract void Execute();
		}

		private sealed class Command<T1, T2> : Command {
			public Action<T1, T2> Method;
			public T1 Arg1;
			public T2 Arg2;
			public override void Execute() { Method( Arg1, Arg2 ); }
		}

		private sealed class Transaction : Command {
			public readonly List<Command> Commands = new List<Command>();
			public override void Execute() {
				for ( int i = Commands.Count - 1; i >= 0; i-- )
					Commands[i].Execute();
			}
		}

		private enum Mode { Normal, Undoing, Redoing }

		private readonly StackFixedSize<Command> _undo = new StackFixedSize<Command>( 100 );
		private readonly StackFixedSize<Command> _redo = new StackFixedSize<Command>( 100 );
		private Mode _mode = Mode.Normal;
		private Transaction _transaction;
		private int _transactionDepth;

		/// <summary>Entries kept on each stack; the oldest are dropped beyond it.</summary>
		public int MaxItems {
			get { return _undo.MaxSize; }
			set { _undo.MaxSize = value; _redo.MaxSize = value; }
		}

		public bool HasUndo { get { return _undo.Count > 0; } }
		public bool HasRedo { get { return _redo.Count > 0; } }

		public void Clear() {
			_undo.Clear();
			_redo.Clear();
		}

		/// <summary>Records method( arg ) as the way back from the change just made.</summary>
		public void Push<T>( Action<T> method, T arg, string caption ) {
			Add( new Command<T, object> { Method = ( a, b ) => method( a ), Arg1 = arg } );
		}

		public void Push<T1, T2>( Action<T1, T2> method, T1 arg1, T2 arg2, string caption ) {
			Add( new Command<T1, T2> { Method = method, Arg1 = arg1, Arg2 = arg2 } );
		}

		public void Undo() {
			Run( _undo.Pop(), Mode.Undoing );
		}

		public void Redo() {
			Run( _redo.Pop(), Mode.Redoing );
		}

		/// <summary>
		/// The pushes made by command become one entry on the opposite stack.
		/// </summary>
		private void Run( Command command, Mode mode ) {
			Mode previous = _mode;
			_mode = mode;
			BeginTransaction();
			try {
				command.Execute();
			}
			finally {
				EndTransaction();
				_mode = previous;
			}
		}

		internal void BeginTransaction() {
			if ( _transactionDepth++ == 0 )
				_transaction = new Transaction();
		}

		internal void EndTransaction() {
			if ( --_transactionDepth > 0 )
				return;
			Transaction transaction = _transaction;
			_transaction = null;
			if ( transaction.Commands.Count == 1 )
				Add( transaction.Commands[0] );
			else if ( transaction.Commands.Count > 1 )
				Add( transaction );
		}

		private void Add( Command command ) {
			if ( _transaction != null ) {
				_transaction.Commands.Add( command );
				return;
			}
			if ( _mode == Mode.Undoing ) {
				_redo.Push( command );
				return;
			}
			if ( _mode == Mode.Normal )
				_redo.Clear();
			_undo.Push( command );
		}
	}
}
