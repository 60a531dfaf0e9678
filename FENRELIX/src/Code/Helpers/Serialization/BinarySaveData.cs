/*
 * Writes values into an in-memory buffer in call order, ignoring their names, and copies the
 * buffer to a stream on toStream. Nothing marks where a value starts, so BinaryLoadData must load
 * the same types in the same order. clear lets one instance be reused for another save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using Microsoft.Xna.Framework;

namespace FENRELIX.Code.Helpers.Serialization
{
    /// <summary>
    /// Saves values in order as binary (names are not stored). With a checksum the written file
    /// starts with the MD5 hash of the values, which BinaryLoadData checks.
    /// </summary>
    public class BinarySaveData : ISaveData
    {
        private readonly MemoryStream m_stream;
        private readonly BinaryWriter m_writer;
        private readonly bool m_checksum;

        public BinarySaveData(int size, bool checksum)
        {
            // size only sets the starting capacity; the stream grows past it.
            m_stream = new MemoryStream(size);
            m_writer = new BinaryWriter(m_stream);
            m_checksum = checksum;
        }

        /// <summary>
        /// Drops everything saved so far.
        /// </summary>
        public void clear()
        {
            m_writer.Flush();
            // Capacity is kept, so a reused instance does not reallocate.
            m_stream.SetLength(0);
        }

        public void toStream(Stream stream)
        {
            m_writer.Flush();
            if (m_checksum)
            {
                using (MD5 md5 = MD5.Create())
                {
                    // GetBuffer can be longer than the written data, so Length bounds both the
                    // hash and the copy.
                    byte[] hash = md5.ComputeHash(m_stream.GetBuffer(), 0, (int)m_stream.Length);
                    // The 16-byte hash goes before the values, where fromStream expects it.
                    stream.Write(hash, 0, hash.Length);
                }
            }
            stream.Write(m_stream.GetBuffer(), 0, (int)m_stream.Length);
        }

        public void saveBool(string name, bool value) { m_writer.Write(value); }
        public void saveInt(string name, int value) { m_writer.Write(value); }
        public void saveLong(string name, long value) { m_writer.Write(value); }
        public void saveFloat(string name, float value) { m_writer.Write(value); }

        public void saveString(string name, string value)
        {
            // A presence flag comes before the text, so null can be told apart from a string.
            m_writer.Write(value != null);
            if (value != null) m_writer.Write(value);
        }

        public void saveVector2(string name, Vector2 value)
        {
            m_writer.Write(value.X);
            m_writer.Write(value.Y);
        }

        public void saveEnum(string name, Enum value)
        {
            m_writer.Write(Convert.ToInt64(value));
        }

        public void saveEnumList(string name, List<object> values)
        {
            m_writer.Write(values.Count);
            foreach (object value in values) m_writer.Write(Convert.ToInt64(value));
        }

        public void saveStringList(string name, List<string> values)
        {
            // -1 marks a null list; otherwise the count is followed by each string with its own
            // flag.
            m_writer.Write(values != null ? values.Count : -1);
            if (values == null) return;
            foreach (string value in values) saveString(name, value);
        }

        public void saveRawBytes(string name, IntPtr data, uint length)
        {
            byte[] bytes = new byte[length];
            // With length 0 only the zero count is written and data is not read; loadLuaString
            // reads the int count and then the bytes.
            if (length > 0) Marshal.Copy(data, bytes, 0, (int)length);
            m_writer.Write((int)length);
            m_writer.Write(bytes);
        }
    }
}
