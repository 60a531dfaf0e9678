// Stands in for the ScintillaNET editor control (a Scintilla wrapper for WinForms): a small
// working replacement over a multi-line TextBox. Text, caret, selection, lines, positions and the
// change events are real; styles are recorded per character but not drawn.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace ScintillaNET
{
    public class Scintilla : TextBox, ISupportInitialize, INativeScintilla
    {
        private string _text = "";
        private List<int> _lineStarts;
        private readonly List<byte> _styles = new List<byte>();
        private int _stylingPosition;
        private readonly Dictionary<int, HashSet<int>> _markers = new Dictionary<int, HashSet<int>>();
        private int _suppressChanges;
        private int _editHint = int.MaxValue;
        private char _typedChar;

        public Scintilla()
        {
            Multiline = true;
            MaxLength = int.MaxValue;
            WordWrap = false;
            AcceptsTab = true;
            AcceptsReturn = true;
            HideSelection = false;
            ScrollBars = ScrollBars.Both;
            Lines = new LineCollection(this);
            Styles = new StyleCollection();
            Indicators = new SettingsList<Indicator>();
            Markers = new SettingsList<Marker>();
            Margins = new SettingsList<MarginInfo>();
            Indentation = new Indentation();
            Lexing = new Lexing();
            Caret = new Caret();
            EndOfLine = new EndOfLine();
            Selection = new Selection(this);
            UndoRedo = new UndoRedo(this);
            CallTip = new CallTip(this);
            AutoComplete = new AutoComplete(this);
            Commands = new Commands(this);
            FindReplace = new FindReplace(this);
        }

        public event EventHandler<CharAddedEventArgs> CharAdded;
        public event EventHandler<StyleNeededEventArgs> StyleNeeded;
        public event EventHandler<TextModifiedEventArgs> TextInserted;
        public event EventHandler<TextModifiedEventArgs> TextDeleted;

        public new LineCollection Lines { get; private set; }
        public StyleCollection Styles { get; private set; }
        public SettingsList<Indicator> Indicators { get; private set; }
        public SettingsList<Marker> Markers { get; private set; }
        public SettingsList<MarginInfo> Margins { get; private set; }
        public Indentation Indentation { get; private set; }
        public Lexing Lexing { get; private set; }
        public Caret Caret { get; private set; }
        public EndOfLine EndOfLine { get; private set; }
        public Selection Selection { get; private set; }
        public UndoRedo UndoRedo { get; private set; }
        public CallTip CallTip { get; private set; }
        public AutoComplete AutoComplete { get; private set; }
        public Commands Commands { get; private set; }
        public FindReplace FindReplace { get; private set; }
        public bool IsBraceMatching { get; set; }

        public INativeScintilla NativeInterface
        {
            get { return this; }
        }

        /// <summary>
        /// The caret: the end of the selection.
        /// </summary>
        public int CurrentPos
        {
            get { return SelectionStart + SelectionLength; }
            set
            {
                Select(Math.Max(0, Math.Min(value, _text.Length)), 0);
                ScrollToCaret();
            }
        }

        internal string DocumentText
        {
            get { return _text; }
        }

        internal int LineCount
        {
            get { return LineStarts.Count; }
        }

        private List<int> LineStarts
        {
            get
            {
                if (_lineStarts == null)
                {
                    _lineStarts = new List<int> { 0 };
                    for (int i = 0; i < _text.Length; i++)
                    {
                        if (_text[i] == '\n')
                        {
                            _lineStarts.Add(i + 1);
                        }
                    }
                }
                return _lineStarts;
            }
        }

        internal int LineStart(int line)
        {
            return LineStarts[Math.Max(0, Math.Min(line, LineStarts.Count - 1))];
        }

        internal void AddMarker(int line, int marker)
        {
            HashSet<int> lines;
            if (!_markers.TryGetValue(marker, out lines))
            {
                lines = new HashSet<int>();
                _markers[marker] = lines;
            }
            lines.Add(line);
        }

        public Range GetRange(int start, int end)
        {
            return new Range(start, end, this);
        }

        /// <summary>
        /// The character at position, or '\0' outside the document.
        /// </summary>
        public char CharAt(int position)
        {
            return position >= 0 && position < _text.Length ? _text[position] : '\0';
        }

        public string GetWordFromPosition(int position)
        {
            position = Math.Max(0, Math.Min(position, _text.Length));
            int start = position;
            while (start > 0 && IsWordChar(_text[start - 1]))
            {
                start--;
            }
            int end = position;
            while (end < _text.Length && IsWordChar(_text[end]))
            {
                end++;
            }
            return _text.Substring(start, end - start);
        }

        /// <summary>
        /// Inserts at the caret and leaves the caret after the new text.
        /// </summary>
        public void InsertText(string text)
        {
            ReplaceRange(CurrentPos, 0, text);
        }

        /// <summary>
        /// Replaces length characters at start, raising TextDeleted for the old text and then
        /// TextInserted for the new.
        /// </summary>
        internal void ReplaceRange(int start, int length, string text)
        {
            start = Math.Max(0, Math.Min(start, _text.Length));
            length = Math.Max(0, Math.Min(length, _text.Length - start));
            string deleted = _text.Substring(start, length);
            _suppressChanges++;
            try
            {
                Select(start, length);
                SelectedText = text;
            }
            finally
            {
                _suppressChanges--;
            }
            Select(start + text.Length, 0);
            ApplyChange(base.Text, start, deleted, text);
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            if (_suppressChanges > 0)
            {
                return;
            }

            // The edit is found as the part between the longest common head and tail, with the
            // head no longer than the caret before the edit, so a repeated character is placed
            // where it was typed.
            string newText = base.Text;
            int prefix = 0;
            int maxPrefix = Math.Min(Math.Min(_text.Length, newText.Length), _editHint);
            while (prefix < maxPrefix && _text[prefix] == newText[prefix])
            {
                prefix++;
            }
            int suffix = 0;
            int maxSuffix = Math.Min(_text.Length, newText.Length) - prefix;
            while (suffix < maxSuffix && _text[_text.Length - 1 - suffix] == newText[newText.Length - 1 - suffix])
            {
                suffix++;
            }
            _editHint = int.MaxValue;
            ApplyChange(newText,
                prefix,
                _text.Substring(prefix, _text.Length - suffix - prefix),
                newText.Substring(prefix, newText.Length - suffix - prefix));
        }

        private void ApplyChange(string newText, int position, string deleted, string inserted)
        {
            _text = newText;
            _lineStarts = null;
            int styleStart = Math.Min(position, _styles.Count);
            _styles.RemoveRange(styleStart, Math.Min(deleted.Length, _styles.Count - styleStart));
            _styles.InsertRange(styleStart, new byte[inserted.Length]);

            if (deleted.Length > 0)
            {
                TextDeleted?.Invoke(this, new TextModifiedEventArgs(position, deleted));
            }
            if (inserted.Length > 0)
            {
                TextInserted?.Invoke(this, new TextModifiedEventArgs(position, inserted));
            }
            // Scintilla raises StyleNeeded lazily before painting, for text after the last styled
            // position. This stub raises it at once after each change, and only for the lines that
            // change touched.
            if (Lexing.Lexer == Lexer.Container && (deleted.Length > 0 || inserted.Length > 0))
            {
                int startLine = LineFromPosition(position);
                int endLine = LineFromPosition(position + inserted.Length);
                StyleNeeded?.Invoke(this, new StyleNeededEventArgs(
                    GetRange(LineStart(startLine), Lines[endLine].EndPosition)));
            }

            char typed = _typedChar;
            _typedChar = '\0';
            if (typed != '\0' && inserted.Length > 0 && inserted[inserted.Length - 1] == typed
                && (inserted.Length == 1 || typed == '\n'))
            {
                if (typed == '\n' && Indentation.SmartIndentType != SmartIndent.None)
                {
                    string previous = Lines[LineFromPosition(position)].Text;
                    int indent = 0;
                    while (indent < previous.Length && (previous[indent] == ' ' || previous[indent] == '\t'))
                    {
                        indent++;
                    }
                    if (indent > 0)
                    {
                        InsertText(previous.Substring(0, indent));
                    }
                }
                CharAdded?.Invoke(this, new CharAddedEventArgs(typed));
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            _editHint = SelectionStart;
            if (AutoComplete.HandleKey(e.KeyCode))
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                return;
            }
            if (e.KeyCode == Keys.Escape)
            {
                CallTip.Hide();
            }
            base.OnKeyDown(e);
            if (!e.Handled && Commands.Execute(new KeyBinding(e.KeyCode, e.Modifiers)))
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
            }
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            base.OnKeyPress(e);
            if (e.Handled || ReadOnly)
            {
                return;
            }
            if (e.KeyChar == '\r' || e.KeyChar == '\n')
            {
                // The line end is written in the document's mode rather than the text box's.
                e.Handled = true;
                _typedChar = '\n';
                string eol = EndOfLine.Mode == EndOfLineMode.LF ? "\n" : EndOfLine.Mode == EndOfLineMode.CR ? "\r" : "\r\n";
                ReplaceRange(SelectionStart, SelectionLength, eol);
                _typedChar = '\0';
            }
            else if (e.KeyChar == '\t' || !char.IsControl(e.KeyChar))
            {
                _typedChar = e.KeyChar;
                _editHint = SelectionStart;
            }
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            _editHint = int.MaxValue;
            base.OnKeyUp(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            AutoComplete.Cancel();
            CallTip.Hide();
            base.OnMouseDown(e);
        }

        protected override void OnLostFocus(EventArgs e)
        {
            if (!AutoComplete.HasFocus)
            {
                AutoComplete.Cancel();
                CallTip.Hide();
            }
            base.OnLostFocus(e);
        }

        private static bool IsWordChar(char c)
        {
            return char.IsLetterOrDigit(c) || c == '_';
        }

        #region ISupportInitialize

        void ISupportInitialize.BeginInit()
        {
        }

        void ISupportInitialize.EndInit()
        {
        }

        #endregion

        #region INativeScintilla

        void INativeScintilla.StartStyling(int position, int mask)
        {
            // The mask is ignored in this stub, so SetStyling writes the whole style value. In
            // Scintilla the mask limits which style bits SetStyling changes.
            _stylingPosition = Math.Max(0, position);
        }

        void INativeScintilla.SetStyling(int length, int style)
        {
            int end = Math.Min(_stylingPosition + length, _styles.Count);
            for (int i = _stylingPosition; i < end; i++)
            {
                _styles[i] = (byte)style;
            }
            _stylingPosition = end;
        }

        int INativeScintilla.DocLineFromVisible(int displayLine)
        {
            // Scintilla maps display lines to document lines, which differ once lines are folded
            // or wrapped. This stub has neither, so it returns the number unchanged.
            return displayLine;
        }

        int INativeScintilla.LinesOnScreen()
        {
            return Math.Max(1, ClientSize.Height / Math.Max(1, Font.Height));
        }

        /// <summary>
        /// Makes the line the given number of lines below the top one the new top line, by
        /// scrolling the caret past the page and back (the caret ends on that line).
        /// </summary>
        void INativeScintilla.LineScroll(int columns, int lines)
        {
            // The columns argument is ignored here, and the caret is moved to scroll. Scintilla's
            // line scroll shifts the view horizontally by columns and vertically by lines without
            // moving the caret.
            INativeScintilla native = this;
            int top = Math.Max(0, Math.Min(Lines.FirstVisibleIndex + lines, LineCount - 1));
            Select(LineStart(Math.Min(top + native.LinesOnScreen() - 1, LineCount - 1)), 0);
            ScrollToCaret();
            Select(LineStart(top), 0);
            ScrollToCaret();
        }

        int INativeScintilla.PositionFromLine(int line)
        {
            // Out-of-range lines are clamped to the first or last line here. Scintilla returns -1
            // for a line past the end, and for a negative line it returns the start of the line
            // holding the selection start.
            return LineStart(line);
        }

        public int LineFromPosition(int position)
        {
            int index = LineStarts.BinarySearch(Math.Max(0, Math.Min(position, _text.Length)));
            return index >= 0 ? index : ~index - 1;
        }

        int INativeScintilla.WordStartPosition(int position, bool onlyWordCharacters)
        {
            // With onlyWordCharacters false and whitespace before the position, this stub stays
            // put. Scintilla would instead move back across the run of whitespace, since it treats
            // whitespace as its own character class.
            position = Math.Max(0, Math.Min(position, _text.Length));
            if (position == 0)
            {
                return 0;
            }
            char before = _text[position - 1];
            Func<char, bool> sameKind = IsWordChar(before) || onlyWordCharacters
                ? (Func<char, bool>)IsWordChar
                : c => !IsWordChar(c) && !char.IsWhiteSpace(c);
            while (position > 0 && sameKind(_text[position - 1]))
            {
                position--;
            }
            return position;
        }

        void INativeScintilla.MarkerDeleteAll(int marker)
        {
            _markers.Remove(marker);
        }

        #endregion
    }
}
