using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;

namespace FENRELIX
{
    /// <summary>
    /// Writes named values in order. The names label the values for readable formats; ILoadData
    /// reads them back by position.
    /// </summary>
    public interface ISaveData
    {
        /// <summary>
        /// Writes everything saved so far to the stream; handed to save devices as their write
        /// callback.
        /// </summary>
        void toStream(Stream stream);

        void saveBool(string name, bool value);
        void saveInt(string name, int value);
        void saveLong(string name, long value);
        void saveFloat(string name, float value);
        void saveString(string name, string value);
        void saveVector2(string name, Vector2 value);
        void saveEnum(string name, Enum value);
        /// <summary>
        /// Each item is an enum value boxed as object.
        /// </summary>
        void saveEnumList(string name, List<object> values);
        void saveStringList(string name, List<string> values);
        /// <summary>
        /// Copies length bytes from unmanaged memory, such as a Lua string buffer.
        /// </summary>
        void saveRawBytes(string name, IntPtr data, uint length);
    }
}
