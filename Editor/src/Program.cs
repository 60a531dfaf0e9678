using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.Threading;
namespace Editor
{
	static partial class Program
	{
        public static string TEXTURE_PATH { get; private set; }
        private static EditorMain m_editor;

        public static string WorkingDirectory { get; private set; }
        public static EditorMain getEditor() { return m_editor; }

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[System.STAThread]
		static void Main(string[] args)
		{
            // Both hooks are installed before Run so errors during startup reach the same
            // reporting path; Application.ThreadException covers the UI thread, the AppDomain hook
            // every other thread.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            Application.ThreadException += Application_ThreadException;
            Run(args);
		}

        static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            // With a debugger attached the exception is rethrown so it breaks at the fault instead
            // of showing the dialog.
            if (Debugger.IsAttached)
                throw e.Exception;
            HandleException(e.Exception);
            Process.GetCurrentProcess().Kill();
        }
        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if (Debugger.IsAttached)
                throw (Exception)e.ExceptionObject;

            HandleException(e.ExceptionObject as Exception);

            // The process is ended on a separate thread that is joined, so it ends only after the
            // dialog has closed (as at the end of Run: Environment.Exit waits on the GL thread).
            Thread t = new Thread(delegate()
            {
                Process.GetCurrentProcess().Kill();
            });
            t.Start();
            t.Join();
        }
        private static void HandleException(Exception e)
        {
            // ExceptionObject may not be an Exception, leaving null here; nothing is logged or
            // shown then.
            if (e == null)
                return;

            FENRELIX.Debug.logError(e.ToString());
            new ExceptionDialog(e)
            {
                HowText = "When you click OK, the application will exit.",
                DoText = "Call over the nearest engineer or copy the text below into a Basecamp task"
            }.ShowDialog(null);
        }
    }
}
