/*
 * Collects script-check messages in one list box, with errors kept as a block at the top and
 * warnings after them. AddError inserts at the current error count and AddWarning appends, so that
 * order holds as long as only these methods fill the list. ErrorCount and TotalCount are recounted
 * from the list each time they are read. A double-click, or GoToFirstError, passes the entry's
 * file, 0-based line and message to the editor's GotoNearestError.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Editor
{
    /// <summary>
    /// The script editor's error-check results: errors first, then warnings, each as
    /// "file(line): message" with a 1-based line. Double-clicking an entry shows it in the editor.
    /// </summary>
    public class ScriptErrors : Form
    {
        /// <summary>
        /// A message at a 0-based line of a script file; also a find-all result.
        /// </summary>
        public class ScriptError
        {
            public string File { get; private set; }
            public int Line { get; private set; }
            public string Message { get; private set; }
            public bool IsWarning { get; set; }

            public ScriptError(string file, int line, string message)
            {
                File = file;
                Line = line;
                Message = message;
            }

            public override string ToString()
            {
                return string.Format("{0}({1}): {2}{3}", File, Line + 1, IsWarning ? "warning: " : "", Message);
            }
        }

        private readonly ScriptEditor m_editor;
        private readonly ListBox m_list;

        public ScriptErrors(ScriptEditor editor)
        {
            m_editor = editor;
            m_list = new ListBox
            {
                Dock = DockStyle.Fill,
                Font = new Font("Lucida Console", 9F),
                HorizontalScrollbar = true,
            };
            // SelectedItem is null when nothing is selected, and GoTo then does nothing.
            m_list.MouseDoubleClick += (s, e) => GoTo(m_list.SelectedItem as ScriptError);
            Controls.Add(m_list);
            ClientSize = new Size(835, 300);
            Text = "Script Errors";
        }

        /// <summary>
        /// Scans every item on each read, and the cast expects only ScriptError items in the list.
        /// </summary>
        public int ErrorCount { get { return m_list.Items.Cast<ScriptError>().Count(e => !e.IsWarning); } }

        public int TotalCount { get { return m_list.Items.Count; } }

        public void AddError(string file, int line, string message)
        {
            // Inserting at the current error count puts the new error after the earlier errors and
            // before the first warning. With 2 errors and 3 warnings it goes to index 2.
            m_list.Items.Insert(ErrorCount, new ScriptError(file, line, message));
        }

        public void AddWarning(string file, int line, string message)
        {
            m_list.Items.Add(new ScriptError(file, line, message) { IsWarning = true });
        }

        public void ClearErrors()
        {
            // ToList copies the matches first, so removing items does not change the collection
            // being enumerated.
            foreach (ScriptError error in m_list.Items.Cast<ScriptError>().Where(e => !e.IsWarning).ToList())
                m_list.Items.Remove(error);
        }

        public void ClearWarnings()
        {
            foreach (ScriptError error in m_list.Items.Cast<ScriptError>().Where(e => e.IsWarning).ToList())
                m_list.Items.Remove(error);
        }

        public void GoToFirstError()
        {
            if (m_list.Items.Count == 0)
                return;
            m_list.SelectedIndex = 0;
            // Because errors come first, index 0 is the first error when there is one, otherwise
            // the first warning.
            GoTo((ScriptError)m_list.Items[0]);
        }

        private void GoTo(ScriptError error)
        {
            if (error != null)
                m_editor.GotoNearestError(error.File, error.Line, error.Message);
        }
    }
}
