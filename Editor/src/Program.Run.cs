using System.IO;
using System.Windows.Forms;

namespace Editor
{
    static partial class Program
    {
        /// <summary>
        /// Runs the editor from the current directory, which holds Content/: textures are read
        /// from Content/Textures and the log goes to EditorLog.txt there. Ends the process when the
        /// main window closes.
        /// </summary>
        static void Run(string[] args)
        {
            WorkingDirectory = Directory.GetCurrentDirectory();
            TEXTURE_PATH = Path.Combine(WorkingDirectory, "Content", "Textures");

            // The render view makes its GL context on the control's own window (GLX, WGL), so
            // OpenTK must use the native platform rather than SDL2.
            OpenTK.Toolkit.Init(new OpenTK.ToolkitOptions { Backend = OpenTK.PlatformBackend.PreferNative });
            FENRELIX.Code.Platform.PlatformFile.Initialize(new Game.Windows.WindowsFile());

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            m_editor = new EditorMain(Path.Combine(WorkingDirectory, "EditorLog.txt"));
            Application.Run(m_editor);
            // Ends the process as the game's Program.Main does: under Mono the runtime's shutdown
            // waits on graphics resources' finalizers, which wait for the GL (UI) thread that no
            // longer runs.
            System.Diagnostics.Process.GetCurrentProcess().Kill();
        }
    }
}
