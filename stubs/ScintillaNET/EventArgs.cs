// Stands in for the ScintillaNET editor control (a Scintilla wrapper for WinForms): the event
// arguments of its CharAdded, StyleNeeded, TextInserted and TextDeleted events.
using System;

namespace ScintillaNET
{
    public class CharAddedEventArgs : EventArgs
    {
        public CharAddedEventArgs(char ch)
        {
            Ch = ch;
        }

        public char Ch { get; private set; }
    }

    public class StyleNeededEventArgs : EventArgs
    {
        public StyleNeededEventArgs(Range range)
        {
            Range = range;
        }

        /// <summary>
        /// The whole lines that changed and need styling.
        /// </summary>
        public Range Range { get; private set; }
    }

    public class TextModifiedEventArgs : EventArgs
    {
        public TextModifiedEventArgs(int position, string text)
        {
            Position = position;
            Text = text;
        }

        public int Position { get; private set; }
        public int Length { get { return Text.Length; } }
        public string Text { get; private set; }
    }
}
