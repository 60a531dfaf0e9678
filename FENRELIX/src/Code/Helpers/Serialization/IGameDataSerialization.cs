/*
 * Declares the writer and reader that game data serialization goes through. The writer emits named
 * objects, each passed along with a defaults object, and offers control over indentation, newlines
 * and comments. The reader is a forward cursor over nodes that exposes node type, name, value,
 * depth and line position, and offers typed reads of content.
 */
using System;

namespace FENRELIX.Code.Helpers.Serialization
{
    public interface IGameDataWriter : IDisposable
    {
        void Write(string name, object data, object defaults, int indentLevel = 1, bool writeIfEmpty = true, bool singleLine = false, bool writeStartObject = true);
        void WriteNewLine();
        void WriteComment(string comment);
        /// <summary>
        /// Redeclares Dispose with new, so a call through IGameDataWriter binds to this member; a
        /// single public Dispose in an implementing class satisfies both this and
        /// IDisposable.Dispose.
        /// </summary>
        new void Dispose();
    }

    /// <summary>
    /// The node kinds the reader reports through NodeType; None is the zero default.
    /// </summary>
    public enum GameDataNodeType
    {
        None,
        StartObject,
        Comment,
        String,
        EndObject,
        StartArray,
        EndArray,
    }

    public interface IGameDataReader : IDisposable
    {
        GameDataNodeType NodeType { get; }
        string Name { get; }
        string Value { get; }
        string BaseURI { get; }
        int Depth { get; }
        bool HasLineInfo { get; }
        int LineNumber { get; }
        int LinePosition { get; }
        bool IsEmptyElement { get; }

        bool Read();
        bool ReadToFollowing(string name);
        bool MoveToNextAttribute();
        bool MoveToElement();
        string GetAttribute(string name);

        string ReadElementContentAsString();
        string ReadContentAsString();
        float ReadContentAsFloat();
        int ReadContentAsInt();
        object ReadContentAs(Type type);
    }
}
