/*
 * Passes every command key pressed in this form to the parent editor's hotkey handler, then
 * continues normal key processing.
 */
using System.Windows.Forms;

namespace Editor
{
    public partial class FullScreenForm : Form
    {
        private EditorMain _parent;

        public FullScreenForm(EditorMain parent)
        {
            InitializeComponent();
            _parent = parent;
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            _parent.HandleHotKeys(keyData);
            return base.ProcessCmdKey(ref msg, keyData);
        }
    }
}
