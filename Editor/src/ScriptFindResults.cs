/*
 * Shows script errors in a list box that sorts its entries, and sends the script editor to an
 * entry's file and line on request or double-click.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace Editor
{
    public partial class ScriptFindResults : Form
    {
        private ScriptEditor m_editor;

        public ScriptFindResults(ScriptEditor editor)
        {
            InitializeComponent();
            m_editor = editor;
        }

        public void SetResults(List<ScriptErrors.ScriptError> res)
        {
            resultsListBox.Items.Clear();
            foreach (ScriptErrors.ScriptError error in res)
            {
                resultsListBox.Items.Add(error);
            }
        }

        /// <summary>
        /// Because the list box sorts its items, the first item is the first in sorted order, not
        /// necessarily the first one passed to SetResults.
        /// </summary>
        public void GoToFirst()
        {
            if (resultsListBox.Items.Count > 0)
            {
                resultsListBox.SelectedIndex = 0;
                var error = resultsListBox.Items[0] as ScriptErrors.ScriptError;
                m_editor.GotoNearestError(error.File, error.Line, null);
            }
        }

        private void resultsListBox_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            var listBox = sender as ListBox;
            var error = listBox.SelectedItem as ScriptErrors.ScriptError;
            if (error != null)
            {
                m_editor.GotoNearestError(error.File, error.Line, null);
            }
        }
    }
}
