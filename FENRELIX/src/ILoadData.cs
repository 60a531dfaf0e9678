using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;

namespace FENRELIX
{
    /// <summary>
    /// Reads back, in order, the values an ISaveData wrote. Values carry no names on the way in:
    /// each load call takes the next value, so readers must call them in the order of the saves.
    /// </summary>
    public interface ILoadData
    {
        /// <summary>
        /// The save format version, set by the caller once it has read the version value.
        /// </summary>
        int Version { get; set; }

        /// <summary>
        /// Fills this reader from the whole stream; handed to save devices as their read callback.
        /// </summary>
        void fromStream(Stream stream);

        bool loadBool();
        int loadInt();
        long loadLong();
        float loadFloat();
        string loadString();
        Vector2 loadVector2();
        /// <summary>
        /// Returns the value boxed as enumType.
        /// </summary>
        object loadEnum(Type enumType);
        List<object> loadEnumList(Type enumType);
        List<string> loadStringList();
        /// <summary>
        /// The bytes written by ISaveData.saveRawBytes, as Lua's Load function takes them.
        /// </summary>
        byte[] loadLuaString();
    }
}
