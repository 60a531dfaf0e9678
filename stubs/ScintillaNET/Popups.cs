// Stands in for the ScintillaNET editor control (a Scintilla wrapper for WinForms): the call tip
// (a label shown under a position) and the autocomplete list (a list box under the caret).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace ScintillaNET
{
    public class CallTip
    {
        private readonly Scintilla _scintilla;
        private Label _label;

        internal CallTip(Scintilla scintilla)
        {
            _scintilla = scintilla;
            BackColor = SystemColors.Info;
        }

        public Color BackColor { get; set; }

        /// <summary>
        /// Shows the text in a box just below the character at position until Escape, a click or
        /// the next Show.
        /// </summary>
        public void Show(string text, int position)
        {
            if (_label == null)
            {
                _label = new Label { AutoSize = true, BorderStyle = BorderStyle.FixedSingle, Padding = new Padding(2) };
                _scintilla.Controls.Add(_label);
            }
            _label.BackColor = BackColor;
            _label.ForeColor = SystemColors.InfoText;
            _label.Font = _scintilla.Font;
            _label.Text = text;
            Point at = _scintilla.GetPositionFromCharIndex(Math.Max(0, Math.Min(position, _scintilla.DocumentText.Length)));
            _label.Location = new Point(Math.Max(0, Math.Min(at.X, _scintilla.ClientSize.Width - _label.Width)), at.Y + _scintilla.Font.Height + 2);
            _label.Visible = true;
            _label.BringToFront();
        }

        public void Hide()
        {
            if (_label != null)
            {
                _label.Visible = false;
            }
        }
    }

    public class AutoComplete
    {
        private readonly Scintilla _scintilla;
        private ListBox _list;
        private int _lengthEntered;

        internal AutoComplete(Scintilla scintilla)
        {
            _scintilla = scintilla;
            ListString = "";
        }

        public bool IsCaseSensitive { get; set; }

        /// <summary>
        /// Words, separated by spaces, that Show(lengthEntered) offers.
        /// </summary>
        public string ListString { get; set; }

        public bool IsActive
        {
            get { return _list != null && _list.Visible; }
        }

        internal bool HasFocus
        {
            get { return _list != null && _list.Focused; }
        }

        /// <summary>
        /// Lists the ListString words that start with the lengthEntered characters before the
        /// caret, sorted; none closes the list. Enter, Tab or a double click puts the chosen word
        /// in place of those characters.
        /// </summary>
        public void Show(int lengthEntered)
        {
            IEnumerable<string> list = ListString.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            int caret = _scintilla.CurrentPos;
            lengthEntered = Math.Max(0, Math.Min(lengthEntered, caret));
            string prefix = _scintilla.DocumentText.Substring(caret - lengthEntered, lengthEntered);
            StringComparison comparison = IsCaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            string[] words = list.Where(w => w.StartsWith(prefix, comparison) && w != prefix)
                .Distinct().OrderBy(w => w, StringComparer.OrdinalIgnoreCase).ToArray();
            if (words.Length == 0)
            {
                Cancel();
                return;
            }

            if (_list == null)
            {
                _list = new ListBox { TabStop = false, IntegralHeight = false };
                _list.DoubleClick += (s, e) => Accept();
                _list.Click += (s, e) => _scintilla.Focus();
                _scintilla.Controls.Add(_list);
            }
            _lengthEntered = lengthEntered;
            _list.Font = _scintilla.Font;
            _list.BeginUpdate();
            _list.Items.Clear();
            _list.Items.AddRange(words);
            _list.EndUpdate();
            _list.SelectedIndex = 0;
            _list.Size = new Size(240, Math.Min(words.Length, 8) * _list.ItemHeight + 6);
            Point at = _scintilla.GetPositionFromCharIndex(caret - lengthEntered);
            int y = at.Y + _scintilla.Font.Height + 2;
            if (y + _list.Height > _scintilla.ClientSize.Height)
            {
                y = Math.Max(0, at.Y - _list.Height);
            }
            _list.Location = new Point(Math.Max(0, Math.Min(at.X, _scintilla.ClientSize.Width - _list.Width)), y);
            _list.Visible = true;
            _list.BringToFront();
        }

        public void Cancel()
        {
            if (_list != null)
            {
                _list.Visible = false;
            }
        }

        /// <summary>
        /// Up/Down move in the open list, Enter/Tab take the word, Escape closes it; false for
        /// any other key or when the list is closed.
        /// </summary>
        internal bool HandleKey(Keys key)
        {
            if (!IsActive)
            {
                return false;
            }
            switch (key)
            {
                case Keys.Up:
                    _list.SelectedIndex = Math.Max(0, _list.SelectedIndex - 1);
                    return true;
                case Keys.Down:
                    _list.SelectedIndex = Math.Min(_list.Items.Count - 1, _list.SelectedIndex + 1);
                    return true;
                case Keys.Enter:
                case Keys.Tab:
                    Accept();
                    return true;
                case Keys.Escape:
                    Cancel();
                    return true;
                default:
                    return false;
            }
        }

        private void Accept()
        {
            string word = _list.SelectedItem as string;
            Cancel();
            _scintilla.Focus();
            if (word != null)
            {
                _scintilla.ReplaceRange(_scintilla.CurrentPos - _lengthEntered, _lengthEntered, word);
            }
        }
    }
}
