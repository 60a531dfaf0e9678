// Stands in for the ScintillaNET editor control (a Scintilla wrapper for WinForms): the enums the
// script editor sets. They are stored; only SmartIndent and EndOfLineMode change behaviour.
namespace ScintillaNET
{
    public enum SmartIndent
    {
        None,
        CPP,
        CPP2,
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
        TT,
        Diagonal,
        Strike,
        Hidden,
        Box,
        RoundBox,
    }

    public enum MarkerSymbol
    {
        Circle,
        RoundRectangle,
        Arrow,
        SmallRectangle,
        ShortArrow,
        Empty,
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
