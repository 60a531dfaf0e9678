/*
 * Collects named values in memory and writes them all as one indented JSON object when toStream is
 * called. The save methods only append to m_values. Each value is converted at that point to a
 * form that JsonLoadData reads back: enums become names, vectors become float arrays, and raw
 * bytes become base64 text. Values are written in the order they were saved, and that order is
 * what the loader relies on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Xna.Framework;
using Newtonsoft.Json;

namespace FENRELIX.Code.Helpers.Serialization
{
    /// <summary>
    /// Saves values in order as one readable JSON object, each value under its name (names may
    /// repeat). Enums are written by name, lists and vectors as arrays, raw bytes as base64.
    /// </summary>
    public class JsonSaveData : ISaveData
    {
        /// <summary>
        /// A list is used rather than a dictionary so that repeated names and the save order are
        /// both kept.
        /// </summary>
        private readonly List<KeyValuePair<string, object>> m_values = new List<KeyValuePair<string, object>>();

        private void Add(string name, object value)
        {
            m_values.Add(new KeyValuePair<string, object>(name, value));
        }

        public void toStream(Stream stream)
        {
            // UTF-8 is written without a byte order mark. The final true keeps the caller's stream
            // open.
            using (StreamWriter sw = new StreamWriter(stream, new UTF8Encoding(false), 1024, true))
            using (JsonTextWriter writer = new JsonTextWriter(sw) { Formatting = Formatting.Indented })
            {
                writer.WriteStartObject();
                foreach (var pair in m_values)
                {
                    writer.WritePropertyName(pair.Key);
                    var list = pair.Value as System.Collections.IEnumerable;
                    // Strings are enumerable, so they are excluded here to keep them as one value
                    // and not write them as an array of characters.
                    if (list != null && !(pair.Value is string))
                    {
                        writer.WriteStartArray();
                        foreach (object item in list) writer.WriteValue(item);
                        writer.WriteEndArray();
                    }
                    else
                    {
                        writer.WriteValue(pair.Value);
                    }
                }
                writer.WriteEndObject();
            }
        }

        public void saveBool(string name, bool value) { Add(name, value); }
        public void saveInt(string name, int value) { Add(name, value); }
        public void saveLong(string name, long value) { Add(name, value); }
        public void saveFloat(string name, float value) { Add(name, value); }
        public void saveString(string name, string value) { Add(name, value); }
        /// <summary>
        /// Stored as a two-float array [X, Y], which loadVector2 reads back by index.
        /// </summary>
        public void saveVector2(string name, Vector2 value) { Add(name, new[] { value.X, value.Y }); }
        public void saveEnum(string name, Enum value) { Add(name, value.ToString()); }

        public void saveEnumList(string name, List<object> values)
        {
            // Each item is stored by its ToString name, which loadEnumList parses back.
            Add(name, values.ConvertAll(v => v.ToString()));
        }

        public void saveStringList(string name, List<string> values) { Add(name, values); }

        public void saveRawBytes(string name, IntPtr data, uint length)
        {
            byte[] bytes = new byte[length];
            // Copies length bytes from the unmanaged pointer. When length is zero, nothing is read
            // and the result is an empty base64 string.
            if (length > 0) Marshal.Copy(data, bytes, 0, (int)length);
            Add(name, Convert.ToBase64String(bytes));
        }
    }
}
