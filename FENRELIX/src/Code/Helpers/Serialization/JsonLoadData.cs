/*
 * Reads a JSON object written by JsonSaveData and gives its values back in the order they appear.
 * fromStream parses the whole stream up front into a queue. Scalars are queued as the raw token
 * values, and arrays are queued as a List<object>. Each load call then dequeues the next value and
 * converts it with the invariant culture. The calls must therefore come in the same order and with
 * the same kinds as the save calls that wrote the file.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Newtonsoft.Json;

namespace FENRELIX.Code.Helpers.Serialization
{
    /// <summary>
    /// Reads back, in order, the values of a JsonSaveData object; the names are skipped.
    /// </summary>
    public class JsonLoadData : ILoadData
    {
        /// <summary>
        /// Holds parsed values in file order. Each load method takes exactly one entry.
        /// </summary>
        private readonly Queue<object> m_values = new Queue<object>();

        public int Version { get; set; }

        public JsonLoadData(Stream stream)
        {
            fromStream(stream);
        }

        public void fromStream(Stream stream)
        {
            // Clears the queue first, so reading a second stream drops any values left over from
            // the first.
            m_values.Clear();
            // Byte order marks are detected. The final true leaves the caller's stream open after
            // reading.
            using (StreamReader sr = new StreamReader(stream, System.Text.Encoding.UTF8, true, 1024, true))
            using (JsonTextReader reader = new JsonTextReader(sr))
            {
                while (reader.Read())
                {
                    if (reader.TokenType != JsonToken.PropertyName) continue;
                    // Moves from the property name to its value token.
                    reader.Read();
                    if (reader.TokenType == JsonToken.StartArray)
                    {
                        var items = new List<object>();
                        while (reader.Read() && reader.TokenType != JsonToken.EndArray) items.Add(reader.Value);
                        m_values.Enqueue(items);
                    }
                    else
                    {
                        m_values.Enqueue(reader.Value);
                    }
                }
            }
        }

        private object Next()
        {
            // Once every value has been taken, Queue.Dequeue throws InvalidOperationException.
            return m_values.Dequeue();
        }

        public bool loadBool() { return Convert.ToBoolean(Next(), CultureInfo.InvariantCulture); }
        public int loadInt() { return Convert.ToInt32(Next(), CultureInfo.InvariantCulture); }
        public long loadLong() { return Convert.ToInt64(Next(), CultureInfo.InvariantCulture); }
        public float loadFloat() { return Convert.ToSingle(Next(), CultureInfo.InvariantCulture); }

        public string loadString()
        {
            object value = Next();
            return value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public Vector2 loadVector2()
        {
            // The next value must be a two-item array, X then Y, as saveVector2 writes it. Any
            // other value makes the cast throw.
            var items = (List<object>)Next();
            return new Vector2(Convert.ToSingle(items[0], CultureInfo.InvariantCulture), Convert.ToSingle(items[1], CultureInfo.InvariantCulture));
        }

        private static object ToEnum(Type enumType, object value)
        {
            string name = value as string;
            // Names are parsed case-insensitively. A number is taken as the enum's underlying
            // value, so both "Fast" and 2 can be read.
            return name != null ? Enum.Parse(enumType, name, true) : Enum.ToObject(enumType, Convert.ToInt64(value, CultureInfo.InvariantCulture));
        }

        public object loadEnum(Type enumType) { return ToEnum(enumType, Next()); }

        public List<object> loadEnumList(Type enumType)
        {
            return ((List<object>)Next()).Select(v => ToEnum(enumType, v)).ToList();
        }

        public List<string> loadStringList()
        {
            var items = Next() as List<object>;
            return items == null ? null : items.Select(v => v == null ? null : Convert.ToString(v, CultureInfo.InvariantCulture)).ToList();
        }

        public byte[] loadLuaString()
        {
            // The text is decoded as base64, which is the form saveRawBytes writes. A null value
            // gives an empty array.
            return Convert.FromBase64String(loadString() ?? string.Empty);
        }
    }
}
