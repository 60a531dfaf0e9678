// Stands in for the ScintillaNET editor control (a Scintilla wrapper for WinForms): the enums the
// script editor sets. They are stored; only SmartIndent and EndOfLineMode change behaviour.
namespace ScintillaNET
{
    public enum SmartIndent
    {
        None,
        Simple,
    }

    public enum EndOfLineMode
    {
        Crlf,
        CR,
        LF,
    }

    public enum Lexer
    {
        Null,
        Container,
    }

    public enum IndicatorStyle
    {
        Plain,
        Squiggle,
    }

    public enum MarkerSymbol
    {
        Circle,
        ShortArrow,
    }

    public enum BindableCommand
    {
        ShowFind,
        ShowReplace,
        FindNext,
        FindPrevious,
        ReplaceNext,
    }
}
