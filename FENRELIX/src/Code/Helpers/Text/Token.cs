using System;

namespace FENRELIX.Code.Helpers.Text
{
    /// <summary>
    /// One token of a TextTokenizer: Length characters of Text from Start.
    /// </summary>
    public struct Token
    {
        public TokenType Type;
        public string Text;
        public int Start;
        public int Length;

        public string GetString()
        {
            return Text == null ? string.Empty : Text.Substring(Start, Length);
        }

        /// <summary>
        /// Ordinal compare against the token's characters, without making a string.
        /// </summary>
        public bool EqualsString(string str)
        {
            return str != null && str.Length == Length && string.CompareOrdinal(Text, Start, str, 0, Length) == 0;
        }
    }
}
