using System;

namespace Valvanix.ToolsUI
{
	/// <summary>
	/// Groups every Push made on the manager until Dispose into one undo entry, for a using block;
	/// caption is not kept. Transactions may nest; the outermost one makes the entry.
	/// </summary>
	public sealed class UndoTransaction : IDisposable {

		private UndoRedoManager _manager;

		public UndoTransaction( UndoRedoManager manager, string caption ) {
			_manager = manager;
			_manager.BeginTransaction();
		}

		public void Dispose() {
			if ( _manager == null )
				return;
			_manager.EndTransaction();
			_manager = null;
		}
	}
}
