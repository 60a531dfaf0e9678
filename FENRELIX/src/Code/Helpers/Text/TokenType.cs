namespace FENRELIX.Code.Helpers.Text
{
    /// <summary>
    /// Token kinds for a text tokenizer: one member per punctuation character, plus Integer,
    /// FloatingPoint, Whitespace, Word and EndOfStream. Unknown, at 0, is the default value.
    /// </summary>
    public enum TokenType
    {
        Unknown,
        OpenParen,
        CloseParen,
        OpenBracket,
        CloseBracket,
        OpenBrace,
        CloseBrace,
        OpenAngle,
        CloseAngle,
        Comma,
        Period,
        Bang,
        At,
        Hash,
        Dollar,
        Percent,
        Hat,
        Ampersand,
        Star,
        Backslash,
        Colon,
        Semicolon,
        Plus,
        QuestionMark,
        Apostrophe,
        Integer,
        FloatingPoint,
        Whitespace,
        Word,
        EndOfStream
    }
}
