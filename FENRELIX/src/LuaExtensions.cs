using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using NLua;

namespace FENRELIX
{
    /// <summary>
    /// Typed reads of Lua tables and globals. Lua numbers arrive as long or double, so every read
    /// converts; a missing key (nil) or a value of the wrong kind gives the default.
    /// </summary>
    public static class LuaExtensions
    {
        private static GCHandle s_rawHandle;
        private static readonly FieldInfo s_tableOwner = typeof(LuaTable).BaseType.GetField("_lua", BindingFlags.NonPublic | BindingFlags.Instance);

        /// <summary>
        /// False once the Lua state the table came from has been closed (e.g. by
        /// ScriptManager.Reset).
        /// </summary>
        public static bool IsValid(this LuaTable table)
        {
            if (table == null)
                return false;
            var owner = s_tableOwner != null ? s_tableOwner.GetValue(table) as Lua : null;
            return owner != null && owner.State != null;
        }

        public static float Float(this LuaTable table, string name, float def = 0f)
        {
            double value;
            return ToDouble(table[name], out value) ? (float)value : def;
        }

        public static int Int(this LuaTable table, string name, int def = 0)
        {
            double value;
            return ToDouble(table[name], out value) ? (int)value : def;
        }

        public static byte Byte(this LuaTable table, string name)
        {
            return (byte)MathHelper.Clamp(table.Int(name), 0, 255);
        }

        /// <summary>
        /// Booleans as they are; numbers are true when not zero; strings "true"/"false".
        /// </summary>
        public static bool Bool(this LuaTable table, string name, bool def = false)
        {
            object value = table[name];
            if (value is bool)
                return (bool)value;
            double number;
            if (value != null && !(value is string) && ToDouble(value, out number))
                return number != 0;
            bool parsed;
            return value is string && bool.TryParse((string)value, out parsed) ? parsed : def;
        }

        public static string String(this LuaTable table, string name, string def = null)
        {
            object value = table[name];
            return value == null || value is LuaTable ? def : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public static LuaTable LuaTable(this LuaTable table, string name, LuaTable def = null)
        {
            return table[name] as LuaTable ?? def;
        }

        /// <summary>
        /// A member name (any case) or its number.
        /// </summary>
        public static TEnum Enum<TEnum>(this LuaTable table, string name, TEnum def) where TEnum : struct
        {
            object value = table[name];
            TEnum result;
            if (value is string && System.Enum.TryParse((string)value, true, out result))
                return result;
            double number;
            if (value != null && !(value is string) && ToDouble(value, out number))
                return (TEnum)System.Enum.ToObject(typeof(TEnum), (long)number);
            return def;
        }

        /// <summary>
        /// A colour name known to the game data, or a table of R, G, B, A (or 1 to 4) from 0 to 255;
        /// A defaults to 255.
        /// </summary>
        public static Color Color(this LuaTable table, string name)
        {
            object value = table[name];
            if (value is string)
                return GameDataManager.GetColor((string)value);
            var parts = value as LuaTable;
            if (parts == null)
                return Microsoft.Xna.Framework.Color.White;
            return new Color(Channel(parts, "R", 1, 0), Channel(parts, "G", 2, 0), Channel(parts, "B", 3, 0), Channel(parts, "A", 4, 255));
        }

        private static int Channel(LuaTable parts, string key, int index, int def)
        {
            double value;
            if (ToDouble(parts[key], out value) || ToDouble(parts[index], out value))
                return (int)MathHelper.Clamp((float)value, 0f, 255f);
            return def;
        }

        /// <summary>
        /// {X = 1, Y = 2} or {1, 2}.
        /// </summary>
        public static bool Vector2(this LuaTable table, string name, out Vector2 result)
        {
            result = Microsoft.Xna.Framework.Vector2.Zero;
            var parts = table[name] as LuaTable;
            if (parts == null)
                return false;
            double x, y;
            if ((ToDouble(parts["X"], out x) || ToDouble(parts[1], out x)) && (ToDouble(parts["Y"], out y) || ToDouble(parts[2], out y)))
            {
                result = new Vector2((float)x, (float)y);
                return true;
            }
            return false;
        }

        /// <summary>
        /// The array part of a table value, or the single value itself, converted to T; empty when
        /// the key is missing.
        /// </summary>
        public static List<T> List<T>(this LuaTable table, string name)
        {
            var list = new List<T>();
            foreach (object value in Items(table[name]))
                list.Add((T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture));
            return list;
        }

        public static List<int> IntList(this LuaTable table, string name)
        {
            var list = new List<int>();
            foreach (object value in Items(table[name]))
            {
                double number;
                if (ToDouble(value, out number))
                    list.Add((int)number);
            }
            return list;
        }

        /// <summary>
        /// The values under name (one or a list), then those under name1, name2, ... up to the first
        /// missing one, as strings.
        /// </summary>
        public static List<string> ListAsStrings(this LuaTable table, string name)
        {
            var list = new List<string>();
            foreach (object value in Items(table[name]))
                list.Add(Convert.ToString(value, CultureInfo.InvariantCulture));
            for (int i = 1; table[name + i] != null; i++)
            {
                foreach (object value in Items(table[name + i]))
                    list.Add(Convert.ToString(value, CultureInfo.InvariantCulture));
            }
            return list;
        }

        public static Dictionary<string, string> StringDict(this LuaTable table, string name)
        {
            var dict = new Dictionary<string, string>();
            var entries = table[name] as LuaTable;
            if (entries != null)
            {
                foreach (object key in entries.Keys)
                    dict[Convert.ToString(key, CultureInfo.InvariantCulture)] = Convert.ToString(entries[key], CultureInfo.InvariantCulture);
            }
            return dict;
        }

        /// <summary>
        /// The bytes of a global Lua string, pinned until the next call; length is 0 and the
        /// pointer zero when the global is not a string.
        /// </summary>
        public static IntPtr GetRawPtr(this Lua lua, string name, out uint length)
        {
            if (s_rawHandle.IsAllocated)
                s_rawHandle.Free();
            lua.State.GetGlobal(name);
            byte[] bytes = lua.State.IsString(-1) ? lua.State.ToBuffer(-1) : null;
            lua.State.Pop(1);
            if (bytes == null)
            {
                length = 0;
                return IntPtr.Zero;
            }
            length = (uint)bytes.Length;
            s_rawHandle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            return s_rawHandle.AddrOfPinnedObject();
        }

        private static IEnumerable<object> Items(object value)
        {
            var table = value as LuaTable;
            if (table == null)
            {
                if (value != null)
                    yield return value;
                yield break;
            }
            for (int i = 1; table[i] != null; i++)
                yield return table[i];
        }

        private static bool ToDouble(object value, out double result)
        {
            result = 0;
            if (value == null || value is LuaTable || value is bool)
                return false;
            if (value is string)
                return double.TryParse((string)value, NumberStyles.Float, CultureInfo.InvariantCulture, out result);
            try
            {
                result = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                return true;
            }
            catch (InvalidCastException)
            {
                return false;
            }
        }
    }
}
