/*
 * Loads a cursor file, with the name's extension replaced by .Cur, and wraps it in a
 * WindowsCursor. On Unix, WinForms reads the file; elsewhere, user32's LoadCursorFromFile supplies
 * a handle.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Game.Windows
{
	public class WindowsCursorFactory : FENRELIX.Code.Platform.PlatformCursorFactory
	{
		[DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		static extern IntPtr LoadCursorFromFile(string path);

		public override FENRELIX.Code.Platform.PlatformCursor Create(string name)
		{
			var path = Path.ChangeExtension(name, ".Cur");
			// No user32 outside Windows: the WinForms runtime loads the cursor file itself.
			if (Environment.OSVersion.Platform == PlatformID.Unix)
				return new WindowsCursor(new System.Windows.Forms.Cursor(path));
			var handle = LoadCursorFromFile(path);
			// A zero handle means the load failed; the parameterless Win32Exception picks up the
			// error code the call recorded.
			if (handle == IntPtr.Zero) {
				throw new Win32Exception();
			}
			var cursor = new System.Windows.Forms.Cursor(handle);
			// When the private ownHandle field exists, it is set so the Cursor treats the handle
			// as its own; otherwise this step is skipped.
			var fieldInfo = typeof(System.Windows.Forms.Cursor).GetField("ownHandle", BindingFlags.NonPublic | BindingFlags.Instance);
		    if (fieldInfo != null)
		        fieldInfo.SetValue(cursor, true);
			return new WindowsCursor(cursor);
		}
	}
}
