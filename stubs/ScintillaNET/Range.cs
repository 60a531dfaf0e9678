// Stands in for the ScintillaNET editor control (a Scintilla wrapper for WinForms): a span of
// the document, from Start up to, not including, End.
namespace ScintillaNET
{
    public class Range
    {
        private readonly Scintilla _scintilla;

        public Range(int start, int end, Scintilla scintilla)
        {
            int length = scintilla.DocumentText.Length;
            Start = System.Math.Max(0, System.Math.Min(start, length));
            End = System.Math.Max(Start, System.Math.Min(end, length));
            _scintilla = scintilla;
        }

        public int Start { get; private set; }
        public int End { get; private set; }
        public int Length { get { return End - Start; } }

        public string Text
        {
            get { return _scintilla.DocumentText.Substring(Start, Length); }
        }

        public Line StartingLine
        {
            get { return _scintilla.Lines[_scintilla.LineFromPosition(Start)]; }
        }

        /// <summary>
        /// The line holding the last character of the range (the start line for an empty range).
        /// </summary>
        public Line EndingLine
        {
            get { return _scintilla.Lines[_scintilla.LineFromPosition(End > Start ? End - 1 : End)]; }
        }
    }
}
