// Stands in for the ScintillaNET editor control (a Scintilla wrapper for WinForms): the few
// native Scintilla messages the script editor sends, answered from the control's text.
namespace ScintillaNET
{
    public interface INativeScintilla
    {
        /// <summary>
        /// Styling starts at position; the mask is accepted for compatibility (all 8 bits are kept).
        /// </summary>
        void StartStyling(int position, int mask);

        /// <summary>
        /// Gives the next length characters from the styling position the style, then moves on.
        /// </summary>
        void SetStyling(int length, int style);

        /// <summary>
        /// Lines are never folded, so a display line is the document line.
        /// </summary>
        int DocLineFromVisible(int displayLine);

        int LinesOnScreen();

        void LineScroll(int columns, int lines);

        int PositionFromLine(int line);

        int LineFromPosition(int position);

        /// <summary>
        /// The start of the word before position (letters, digits and '_'); with
        /// onlyWordCharacters false a run of other non-space characters counts as a word too.
        /// </summary>
        int WordStartPosition(int position, bool onlyWordCharacters);

        void MarkerDeleteAll(int marker);
    }
}
