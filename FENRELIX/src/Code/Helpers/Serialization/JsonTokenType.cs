/*
 * Token kinds for the JSON reader; Unknown, first at 0, is the default.
 */
using System;

namespace FENRELIX.Code.Helpers.Serialization
{
    enum JsonTokenType
    {
        Unknown,
        Identifier,
        String,
        Number,
        OpenBracket,
        CloseBracket,
        OpenBrace,
        CloseBrace,
        Colon,
        Comma,
        EndOfStream
    }
}
