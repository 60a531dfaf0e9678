// Stands in for the ScintillaNET editor control (a Scintilla wrapper for WinForms): its find and
// replace window, searching the control's text from the caret and wrapping at the ends.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ScintillaNET
{
    public class FindReplace
    {
        private readonly Scintilla _scintilla;
        private Form _window;
        private TextBox _findBox;
        private TextBox _replaceBox;
        private CheckBox _matchCase;

        internal FindReplace(Scintilla scintilla)
        {
            _scintilla = scintilla;
        }

        /// <summary>
        /// The find/replace window; closing it only hides it.
        /// </summary>
        public Form Window
        {
            get
            {
                if (_window == null)
                {
                    CreateWindow();
                }
                return _window;
            }
        }

        internal void ShowWindow()
        {
            Form window = Window;
            if (_scintilla.SelectedText.Length > 0 && _scintilla.SelectedText.IndexOf('\n') < 0)
            {
                _findBox.Text = _scintilla.SelectedText;
            }
            if (!window.Visible)
            {
                window.Show(_scintilla.FindForm());
            }
            window.Activate();
            _findBox.Focus();
            _findBox.SelectAll();
        }

        /// <summary>
        /// Selects the next (or previous) match of the find text from the caret, wrapping round;
        /// with no find text the window is shown instead. False when there is no match.
        /// </summary>
        internal bool Find(bool forward)
        {
            Form window = Window;
            string what = _findBox.Text;
            if (what.Length == 0)
            {
                ShowWindow();
                return false;
            }
            string text = _scintilla.DocumentText;
            StringComparison comparison = _matchCase.Checked ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            int index;
            if (forward)
            {
                index = text.IndexOf(what, Math.Min(_scintilla.CurrentPos, text.Length), comparison);
                if (index < 0)
                {
                    index = text.IndexOf(what, comparison);
                }
            }
            else
            {
                int before = _scintilla.SelectionStart - 1;
                index = before >= 0 ? text.LastIndexOf(what, before, comparison) : -1;
                if (index < 0 && text.Length > 0)
                {
                    index = text.LastIndexOf(what, text.Length - 1, comparison);
                }
            }
            if (index < 0)
            {
                return false;
            }
            _scintilla.Select(index, what.Length);
            _scintilla.ScrollToCaret();
            return true;
        }

        /// <summary>
        /// Replaces the selection when it is a match, then finds the next one.
        /// </summary>
        internal void ReplaceNext()
        {
            Form window = Window;
            StringComparison comparison = _matchCase.Checked ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            if (_findBox.Text.Length > 0 && string.Equals(_scintilla.SelectedText, _findBox.Text, comparison))
            {
                _scintilla.ReplaceRange(_scintilla.SelectionStart, _scintilla.SelectionLength, _replaceBox.Text);
            }
            Find(true);
        }

        private void ReplaceAll()
        {
            if (_findBox.Text.Length == 0)
            {
                return;
            }
            StringComparison comparison = _matchCase.Checked ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            int index = 0;
            while ((index = _scintilla.DocumentText.IndexOf(_findBox.Text, index, comparison)) >= 0)
            {
                _scintilla.ReplaceRange(index, _findBox.Text.Length, _replaceBox.Text);
                index += _replaceBox.Text.Length;
            }
        }

        /// <summary>
        /// The window offers only the find and replace boxes and a match-case option, unlike
        /// ScintillaNET's dialog, which also has whole-word, regular-expression and
        /// search-direction options.
        /// </summary>
        private void CreateWindow()
        {
            _window = new Form
            {
                Text = "Find and Replace",
                FormBorderStyle = FormBorderStyle.FixedToolWindow,
                ShowInTaskbar = false,
                StartPosition = FormStartPosition.CenterParent,
                ClientSize = new Size(380, 110),
            };
            _findBox = new TextBox { Location = new Point(70, 10), Width = 190 };
            _replaceBox = new TextBox { Location = new Point(70, 40), Width = 190 };
            _matchCase = new CheckBox { Text = "Match case", Location = new Point(70, 72), AutoSize = true };
            var findNext = new Button { Text = "Find Next", Location = new Point(275, 8), Width = 95 };
            var replace = new Button { Text = "Replace", Location = new Point(275, 38), Width = 95 };
            var replaceAll = new Button { Text = "Replace All", Location = new Point(275, 68), Width = 95 };
            findNext.Click += (s, e) => Find(true);
            replace.Click += (s, e) => ReplaceNext();
            replaceAll.Click += (s, e) => ReplaceAll();
            _window.Controls.AddRange(new Control[]
            {
                new Label { Text = "Find:", Location = new Point(10, 13), AutoSize = true },
                new Label { Text = "Replace:", Location = new Point(10, 43), AutoSize = true },
                _findBox, _replaceBox, _matchCase, findNext, replace, replaceAll,
            });
            _window.AcceptButton = findNext;
            _window.FormClosing += (s, e) =>
            {
                if (e.CloseReason == CloseReason.UserClosing)
                {
                    e.Cancel = true;
                    _window.Hide();
                }
            };
        }
    }
}
