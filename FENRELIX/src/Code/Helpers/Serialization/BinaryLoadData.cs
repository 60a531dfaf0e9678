/*
 * Reads values back from a byte stream in the order BinarySaveData wrote them. fromStream must
 * come first: it copies the whole stream into memory, checks and strips the optional 16-byte MD5
 * header, and points m_reader at the rest. Each load method then consumes the next value, so calls
 * have to follow the save order exactly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Microsoft.Xna.Framework;

namespace FENRELIX.Code.Helpers.Serialization
{
    /// <summary>
    /// Reads back, in order, what a BinarySaveData with the same checksum setting wrote.
    /// ChecksumFailed tells whether the stored hash did not match the values.
    /// </summary>
    public class BinaryLoadData : ILoadData
    {
        private const int HashSize = 16;
        private readonly bool m_checksum;
        /// <summary>
        /// Starts on an empty stream, so a load before fromStream throws EndOfStreamException
        /// rather than failing on null.
        /// </summary>
        private BinaryReader m_reader = new BinaryReader(new MemoryStream(new byte[0]));

        public int Version { get; set; }
        public bool ChecksumFailed { get; private set; }

        public BinaryLoadData(bool checksum)
        {
            m_checksum = checksum;
        }

        public void fromStream(Stream stream)
        {
            MemoryStream memory = new MemoryStream();
            stream.CopyTo(memory);
            byte[] bytes = memory.ToArray();
            int start = 0;
            ChecksumFailed = false;
            if (m_checksum)
            {
                // A 10-byte file gives start 10, an empty reader and ChecksumFailed true, since it
                // is shorter than the hash.
                start = Math.Min(HashSize, bytes.Length);
                using (MD5 md5 = MD5.Create())
                {
                    byte[] hash = md5.ComputeHash(bytes, start, bytes.Length - start);
                    ChecksumFailed = bytes.Length < HashSize || !hash.SequenceEqual(bytes.Take(HashSize));
                }
            }
            // The values are read even when the checksum failed; acting on ChecksumFailed is left
            // to the caller.
            m_reader = new BinaryReader(new MemoryStream(bytes, start, bytes.Length - start));
        }

        public bool loadBool() { return m_reader.ReadBoolean(); }
        public int loadInt() { return m_reader.ReadInt32(); }
        public long loadLong() { return m_reader.ReadInt64(); }
        public float loadFloat() { return m_reader.ReadSingle(); }

        public string loadString()
        {
            // A false flag stands for null, matching saveString.
            return m_reader.ReadBoolean() ? m_reader.ReadString() : null;
        }

        public Vector2 loadVector2()
        {
            float x = m_reader.ReadSingle();
            return new Vector2(x, m_reader.ReadSingle());
        }

        public object loadEnum(Type enumType)
        {
            // Every enum is read as 64 bits, whatever its underlying type.
            return Enum.ToObject(enumType, m_reader.ReadInt64());
        }

        public List<object> loadEnumList(Type enumType)
        {
            int count = m_reader.ReadInt32();
            var values = new List<object>(count);
            for (int i = 0; i < count; ++i) values.Add(loadEnum(enumType));
            return values;
        }

        public List<string> loadStringList()
        {
            int count = m_reader.ReadInt32();
            // -1 stands for a null list, as saveStringList writes it.
            if (count < 0) return null;
            var values = new List<string>(count);
            for (int i = 0; i < count; ++i) values.Add(loadString());
            return values;
        }

        public byte[] loadLuaString()
        {
            return m_reader.ReadBytes(m_reader.ReadInt32());
        }
    }
}
