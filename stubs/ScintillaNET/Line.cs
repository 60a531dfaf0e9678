// Stands in for the ScintillaNET editor control (a Scintilla wrapper for WinForms): the lines of
// the document. A line's Text and Length include its line end, as in Scintilla.
using System.Collections;
using System.Collections.Generic;

namespace ScintillaNET
{
    public class Line
    {
        private readonly Scintilla _scintilla;

        public Line(Scintilla scintilla, int number)
        {
            _scintilla = scintilla;
            Number = number;
        }

        public int Number { get; private set; }

        public int StartPosition
        {
            get { return _scintilla.LineStart(Number); }
        }

        public int EndPosition
        {
            get { return Number + 1 < _scintilla.Lines.Count ? _scintilla.LineStart(Number + 1) : _scintilla.DocumentText.Length; }
        }

        public int Length
        {
            get { return EndPosition - StartPosition; }
        }

        public string Text
        {
            get { return _scintilla.DocumentText.Substring(StartPosition, Length); }
        }

        /// <summary>
        /// The next line, or null after the last one.
        /// </summary>
        public Line Next
        {
            get { return Number + 1 < _scintilla.Lines.Count ? new Line(_scintilla, Number + 1) : null; }
        }

        public void AddMarker(int marker)
        {
            _scintilla.AddMarker(Number, marker);
        }
    }

    public class LineCollection : IEnumerable<Line>
    {
        private readonly Scintilla _scintilla;

        internal LineCollection(Scintilla scintilla)
        {
            _scintilla = scintilla;
        }

        public int Count
        {
            get { return _scintilla.LineCount; }
        }

        public Line this[int index]
        {
            get { return new Line(_scintilla, System.Math.Max(0, System.Math.Min(index, Count - 1))); }
        }

        /// <summary>
        /// The line holding the caret.
        /// </summary>
        public Line Current
        {
            get { return this[_scintilla.LineFromPosition(_scintilla.CurrentPos)]; }
        }

        /// <summary>
        /// The first line shown at the top of the control.
        /// </summary>
        public int FirstVisibleIndex
        {
            get { return _scintilla.LineFromPosition(_scintilla.GetCharIndexFromPosition(new System.Drawing.Point(1, 1))); }
        }

        public IEnumerator<Line> GetEnumerator()
        {
            for (int i = 0; i < Count; i++)
            {
                yield return new Line(_scintilla, i);
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
