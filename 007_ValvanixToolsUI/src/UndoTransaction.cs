using System;

namespace Valvanix.ToolsUI
{
	/// <summary>
	/// Groups every Push made on the manager until Dispose into one undo entry named by caption, for
	/// a using block. Transactions may nest; the outermost one makes the entry.
	/// </summary>
	public sealed class UndoTransaction : IDisposable {

		private UndoRedoManager _manager;

		public UndoTransaction( UndoRedoManager manager, string caption ) {
			_manager = manager;
			_manager.BeginTransaction( caption );
		}

		public void Dispose() {
			if ( _manager == null )
				return;
			_manager.EndTransaction();
			_manager = null;
		}
	}
}
