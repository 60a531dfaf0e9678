/*
 * Wraps a WinForms cursor so the platform layer can switch to it by making it the current cursor.
 */
namespace Game.Windows
{
    public class WindowsCursor : FENRELIX.Code.Platform.PlatformCursor
    {
		private System.Windows.Forms.Cursor _cursor;

		public WindowsCursor(System.Windows.Forms.Cursor cursor) {
			_cursor = cursor;
		}

		public override void MakeCurrent()
		{
			System.Windows.Forms.Cursor.Current = _cursor;
		}
    }
}
