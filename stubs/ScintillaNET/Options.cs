// Stands in for the ScintillaNET editor control (a Scintilla wrapper for WinForms): the option
// groups the script editor sets (indentation, lexing, caret, line ends, selection, undo).
using System.Drawing;

namespace ScintillaNET
{
    public class Indentation
    {
        /// <summary>
        /// Any mode but None copies the previous line's leading blanks onto a new line.
        /// </summary>
        public SmartIndent SmartIndentType { get; set; }
    }

    public class Lexing
    {
        public string LexerName { get; set; }

        /// <summary>
        /// With Container, the control raises StyleNeeded for every changed run of lines.
        /// </summary>
        public Lexer Lexer { get; set; }
    }

    public class Caret
    {
        public Color Color { get; set; }
    }

    public class EndOfLine
    {
        /// <summary>
        /// The line end the Enter key writes; Crlf unless set.
        /// </summary>
        public EndOfLineMode Mode { get; set; }
    }

    public class Selection
    {
        private readonly Scintilla _scintilla;

        internal Selection(Scintilla scintilla)
        {
            _scintilla = scintilla;
        }

        public string Text
        {
            get { return _scintilla.SelectedText; }
        }

        public Color BackColorUnfocused { get; set; }
    }

    public class UndoRedo
    {
        private readonly Scintilla _scintilla;

        internal UndoRedo(Scintilla scintilla)
        {
            _scintilla = scintilla;
        }

        /// <summary>
        /// Forgets the edits so far, so Undo cannot take the text back past this point.
        /// </summary>
        public void EmptyUndoBuffer()
        {
            _scintilla.ClearUndo();
        }
    }
}
