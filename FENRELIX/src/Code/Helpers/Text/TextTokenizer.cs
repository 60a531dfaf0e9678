/*
 * Produces one token per call to Next. A token is marked by its Start and Length in Text and is
 * not copied into a substring. At moves past each token as it is read, so calls continue from
 * where the last one stopped. TextTokenizer is a struct, so copying it copies the position as
 * well. A copy can be used to look ahead without moving the original.
 */
namespace FENRELIX.Code.Helpers.Text
{
    /// <summary>
    /// Splits Text into tokens from position At: runs of whitespace, words (a letter or '_' and
    /// then letters, digits and '_'), numbers (an optional '-', digits, and for FloatingPoint a
    /// '.' and more digits) and single punctuation characters. Loc is the language code of the
    /// text; numbers always use '.' as their decimal point.
    /// </summary>
    public struct TextTokenizer
    {
        public int At;
        public string Text;
        public string Loc;

        public Token Next()
        {
            // The default token is EndOfStream with length zero. It is returned, and At is left
            // unchanged, when Text is null or fully consumed.
            var token = new Token { Type = TokenType.EndOfStream, Text = Text, Start = At };
            if (Text == null || At >= Text.Length)
            {
                return token;
            }

            char c = Text[At];
            int end = At + 1;
            if (char.IsWhiteSpace(c))
            {
                token.Type = TokenType.Whitespace;
                while (end < Text.Length && char.IsWhiteSpace(Text[end])) end++;
            }
            else if (char.IsLetter(c) || c == '_')
            {
                token.Type = TokenType.Word;
                while (end < Text.Length && (char.IsLetterOrDigit(Text[end]) || Text[end] == '_')) end++;
            }
            else if (char.IsDigit(c) || (c == '-' && end < Text.Length && char.IsDigit(Text[end])))
            {
                token.Type = TokenType.Integer;
                while (end < Text.Length && char.IsDigit(Text[end])) end++;
                // A '.' is part of a number only when a digit follows it. "-12.5x" gives
                // FloatingPoint "-12.5" and then Word "x". "3." gives Integer "3" and then Period.
                // "1.2.3" gives "1.2", Period, then "3".
                if (end + 1 < Text.Length && Text[end] == '.' && char.IsDigit(Text[end + 1]))
                {
                    token.Type = TokenType.FloatingPoint;
                    end++;
                    while (end < Text.Length && char.IsDigit(Text[end])) end++;
                }
            }
            else
            {
                token.Type = GetPunctuation(c);
            }

            // Every branch leaves end past the last character of the token, so the length is
            // always at least 1 here.
            token.Length = end - At;
            At = end;
            return token;
        }

        public void EatWhitespace()
        {
            while (Text != null && At < Text.Length && char.IsWhiteSpace(Text[At])) At++;
        }

        /// <summary>
        /// Maps one character to its token type. Any character not listed, including '-', '=', '/',
        /// '|' and '"', becomes Unknown.
        /// </summary>
        private static TokenType GetPunctuation(char c)
        {
            switch (c)
            {
                case '(': return TokenType.OpenParen;
                case ')': return TokenType.CloseParen;
                case '[': return TokenType.OpenBracket;
                case ']': return TokenType.CloseBracket;
                case '{': return TokenType.OpenBrace;
                case '}': return TokenType.CloseBrace;
                case '<': return TokenType.OpenAngle;
                case '>': return TokenType.CloseAngle;
                case ',': return TokenType.Comma;
                case '.': return TokenType.Period;
                case '!': return TokenType.Bang;
                case '@': return TokenType.At;
                case '#': return TokenType.Hash;
                case '$': return TokenType.Dollar;
                case '%': return TokenType.Percent;
                case '^': return TokenType.Hat;
                case '&': return TokenType.Ampersand;
                case '*': return TokenType.Star;
                case '\\': return TokenType.Backslash;
                case ':': return TokenType.Colon;
                case ';': return TokenType.Semicolon;
                case '+': return TokenType.Plus;
                case '?': return TokenType.QuestionMark;
                case '\'': return TokenType.Apostrophe;
                default: return TokenType.Unknown;
            }
        }
    }
}
