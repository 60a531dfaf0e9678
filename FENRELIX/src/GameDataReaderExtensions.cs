/*
 * Parses the attribute an IGameDataReader currently sits on and stores it into objects. Helpers
 * turn one attribute into a cleaned string, a sound cue, a bool, or a whole element into a colour
 * or point. The SetPropertyByName and SetFieldByName chains use reflection to find the public
 * member named by the attribute and convert the text to that member's type. Callers step the
 * reader through an element's attributes, or let SetAllPropertiesByName and SetAllFieldsByName
 * loop for them. InheritFrom resolves a named parent and copies it onto the child, ClearList
 * handles Clear-prefixed attributes that empty a list member, and struct members are changed on
 * boxed copies that are then written back.
 */
using FENRELIX.Code.Helpers.Serialization;
using Microsoft.Xna.Framework;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml;

namespace FENRELIX
{
    public static class GameDataReaderExtensions
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static string ReadContentAsCleanString(this IGameDataReader reader)
        {
            // Path strings are cleaned and interned so repeated names across data files share one
            // instance.
            var value = reader.ReadContentAsString();
            // A null result is passed through unchanged, so CleanPath and string.Intern never
            // receive null.
            if(value == null) return value;
            return string.Intern(AssetManager.CleanPath(value));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static SoundCue ReadContentAsSoundCue(this IGameDataReader reader)
        {
            var value = reader.ReadContentAsString();
            // The literal text "null" maps to the invalid cue rather than a lookup.
            if(value == "null") return SoundCueManager.InvalidCue;
            // Any other text, whatever its case, goes to the manager lookup, which decides what an
            // unknown name yields.
            return SoundCueManager.GetSoundCue(value);
        }

        /// <summary>
        /// Reads the parent name from the current attribute and copies the parent's data onto data;
        /// a missing parent is logged and thrown so a broken inheritance chain never loads
        /// silently.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static T InheritFrom<T>(this IGameDataReader reader, T data, Dictionary<string, T> dataList, string fileName = "") where T : GameData
        {
            // The check runs before the attribute is read, so a null target leaves the parent name
            // unconsumed; the empty parameter name leaves only the file name in the message.
            if(data == null)
            {
                throw new ArgumentException(string.Format("{0}: data == null", fileName), "");
            }

            GameDataType gameDataType = GameDataManager.GetType(typeof(T));
            string parentName = ReadContentAsCleanString(reader);
            // The parent is found by its cleaned name through GameDataReader.GetData, given the
            // type's GameDataType and the caller's dictionary.
            T parentData = GameDataReader.GetData<T>(gameDataType, parentName, dataList);
            if(parentData == null)
            {
                string errorMessage = string.Format("{0}: {1} trying to inherit from {2} which does not exist.", fileName, data.Name, parentName);
                Log.Error(errorMessage);
                throw new ArgumentException(errorMessage);
            }
            // The copy onto data is done by GameDataReader.InheritFrom, and its return value is
            // what the caller gets back.
            return GameDataReader.InheritFrom(data, parentData);
        }

        /// <summary>
        /// Same steps as the dictionary overload; only the container handed to GetData differs,
        /// here a list.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static T InheritFrom<T>(this IGameDataReader reader, T data, List<T> dataList, string fileName = "") where T : GameData
        {
            if(data == null)
            {
                throw new ArgumentException(string.Format("{0}: data == null", fileName), "");
            }

            GameDataType gameDataType = GameDataManager.GetType(typeof(T));
            string parentName = ReadContentAsCleanString(reader);
            T parentData = GameDataReader.GetData<T>(gameDataType, parentName, dataList);
            if(parentData == null)
            {
                string errorMessage = string.Format("{0}: {1} trying to inherit from {2} which does not exist.", fileName, data.Name, parentName);
                Log.Error(errorMessage);
                throw new ArgumentException(errorMessage);
            }
            return GameDataReader.InheritFrom(data, parentData);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool ClearList<T>(this IGameDataReader reader, T data, string fileName = "")
        {
            // Only attributes named Clear followed by a member name are handled, for example
            // ClearItems targets Items; any other name returns false so the caller can try its
            // other handlers.
            if(!reader.Name.StartsWith("Clear")) return false;
            string name = reader.Name.Substring("Clear".Length);

            var thisType = typeof(T);
            // Only public instance properties are searched, in reflection order, and the first
            // match by name or by item-name annotation wins.
            PropertyInfo[] properties = thisType.GetProperties(BindingFlags.Public | BindingFlags.Instance);
            PropertyInfo prop = null;
            foreach(var property in properties)
            {
                // The item-name annotation lets the singular element name address the list
                // property as well as its own name.
                if(property.Name == name)
                {
                    prop = property;
                    break;
                }
                var annotation = property.GetCustomAttribute<ItemNameAttribute>();
                if(annotation != null && annotation.Name == name)
                {
                    prop = property;
                    break;
                }
            }
            // A name with no matching property, or one whose type is not an IList, is reported as
            // unhandled and its value is not read.
            if(prop == null || !typeof(IList).IsAssignableFrom(prop.PropertyType))
            {
                return false;
            }
            // The attribute value decides whether to clear; ClearItems="false" still returns true
            // as handled but leaves the list alone.
            if(ReadBool(reader))
            {
                // The list is cleared in place, so a list inherited from a parent must already be
                // this object's own instance or the parent loses its items too.
                IList list = prop.GetValue(data) as IList;
                list.Clear();
            }
            return true;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Color ReadColor(this IGameDataReader reader, Color defaultColor = default(Color))
        {
            // Each attribute overwrites only its own part of the colour, so channels the element
            // leaves out keep the values of defaultColor.
            Color color = defaultColor;
            while(reader.MoveToNextAttribute())
            {
                if(reader.Name.Equals("Red"))
                {
                    // Channels are written as fractions from 0 to 1 and truncated: 1.0 gives 255
                    // and 0.5 gives 127, since 127.5 is cut toward zero.
                    byte r = (byte)(reader.ReadContentAsFloat() * 255);
                    color = new Color(r, color.G, color.B, color.A);
                }
                else if(reader.Name.Equals("Green"))
                {
                    byte g = (byte)(reader.ReadContentAsFloat() * 255);
                    color = new Color(color.R, g, color.B, color.A);
                }
                else if(reader.Name.Equals("Blue"))
                {
                    byte b = (byte)(reader.ReadContentAsFloat() * 255);
                    color = new Color(color.R, color.G, b, color.A);
                }
                else if(reader.Name.Equals("Tint"))
                {
                    // Tint replaces the whole colour, alpha included, so attribute order matters:
                    // a Red before Tint is lost, while a Red after Tint changes the tinted colour.
                    color = GameDataManager.GetColor(ReadContentAsCleanString(reader));
                }
                else if(reader.Name.Equals("Opacity") || reader.Name.Equals("Alpha"))
                {
                    // Opacity and Alpha are synonyms and apply on top of whatever colour has been
                    // built so far.
                    color = Functions.getColor(color, reader.ReadContentAsFloat());
                }
            }
            return color;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Point ReadPoint(this IGameDataReader reader)
        {
            // A missing X or Y stays 0, and attributes other than X and Y are skipped without
            // being read.
            Point point = new Point();
            while(reader.MoveToNextAttribute())
            {
                switch(reader.Name)
                {
                    case "X":
                    point.X = reader.ReadContentAsInt();
                    break;
                    case "Y":
                    point.Y = reader.ReadContentAsInt();
                    break;
                }
            }
            return point;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool ReadBool(this IGameDataReader reader)
        {
            // Only true, false and null are accepted, in any case; anything else raises an
            // XmlException carrying the file position.
            switch(reader.ReadContentAsString().ToLowerInvariant())
            {
                case "true":
                return true;
                case "false":
                // The text null reads as false, so a boolean written as null behaves like an
                // explicit false.
                case "null":
                return false;
                default:
                throw new XmlException("Xml_ReadContentAsFormatException", null, reader.LineNumber, reader.LinePosition);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void SetPropertyByName(this IGameDataReader reader, GameData data)
        {
            // The GameData overload passes the object's own Name as the context name that is
            // carried into nested calls and the unknown-property text.
            SetPropertyByName(reader, data, data.Name);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static object SetPropertyByName(this IGameDataReader reader, object data)
        {
            // Plain objects have no name, so the empty string is the context and the same object
            // is handed back.
            return SetPropertyByName(reader, data, string.Empty);
        }


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void SetPropertyByName(this IGameDataReader reader, ref object data, string dataName)
        {
            // Changes reach the caller even though the ref is never reassigned: data holds a boxed
            // struct, and reflection sets members inside that same box, which the caller reads
            // afterwards.
            SetPropertyByName(reader, data, dataName);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void SetAllPropertiesByName(this IGameDataReader reader, object data)
        {
            // Each remaining attribute is applied in turn; a struct-valued property met along the
            // way consumes the attributes after it, which also ends this loop.
            while(reader.MoveToNextAttribute())
            {
                SetPropertyByName(reader, data);
            }
        }

        /// <summary>
        /// Assigns the current attribute to the same-named public property. An enum value that does
        /// not parse leaves the property unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static object SetPropertyByName(this IGameDataReader reader, object data, string dataName)
        {
            // The branches below are tried in order, so enum, SoundCue and struct members never
            // reach the null-text check.
            PropertyInfo property = ReflectionHelper.GetProperty(data, reader.Name);
            if(property != null)
            {
                if(property.PropertyType.IsEnum)
                {
                    try
                    {
                        // Parsing ignores case, so Fire, fire and FIRE all set the same member.
                        property.SetValue(data,
                            Enum.Parse(property.PropertyType, ReadContentAsCleanString(reader), true),
                            BindingFlags.Default, null, null, CultureInfo.InvariantCulture);
                    }
                    catch(System.ArgumentException)
                    {
                    }
                }
                else if(property.PropertyType == typeof(SoundCue))
                {
                    // Routed through ReadContentAsSoundCue, so the text null stores the invalid
                    // cue rather than a null reference.
                    SoundCue soundCue = ReadContentAsSoundCue(reader);
                    property.SetValue(data, soundCue, BindingFlags.Default, null, null, CultureInfo.InvariantCulture);
                }
                else if(property.PropertyType.IsValueType &&
                    !property.PropertyType.IsPrimitive)
                {
                    // The attribute naming a struct property is not parsed itself; each following
                    // attribute is applied by name to a copy of the struct, and the copy is stored
                    // back after every step.
                    while(reader.MoveToNextAttribute())
                    {
                        //Work on a copy since this is a value type
                        object value = property.GetValue(data, null);
                        SetPropertyByName(reader, ref value, dataName);
                        property.SetValue(data, value, BindingFlags.Default, null, null, CultureInfo.InvariantCulture);
                    }
                }
                else if(ReadContentAsCleanString(reader) == "null")
                {
                    property.SetValue(data, null, BindingFlags.Default, null, null, CultureInfo.InvariantCulture);
                }
                else if(property.PropertyType == typeof(string))
                {
                    string s;
                    // Members marked ReadAsRawString skip path cleaning and interning, keeping the
                    // text as written.
                    if(property.IsDefined(typeof(ReadAsRawStringAttribute), true))
                    {
                        s = reader.ReadContentAsString();
                    }
                    else
                    {
                        s = ReadContentAsCleanString(reader);
                    }
                    property.SetValue(data, s, BindingFlags.Default, null, null, CultureInfo.InvariantCulture);
                }
                else
                {
                    object value = null;
                    // The converter type is resolved from the attribute's type name and a new
                    // converter instance is created for every attribute read.
                    TypeConverterAttribute typeConverterAttribute = ReflectionHelper.GetAttribute<TypeConverterAttribute>(property);
                    TypeConverter converter = null;
                    if(typeConverterAttribute != null)
                    {
                        // A TypeConverter attribute takes priority over the built-in numeric and
                        // bool parsing for any type it can convert from string.
                        converter = Activator.CreateInstance(Type.GetType(typeConverterAttribute.ConverterTypeName)) as TypeConverter;
                    }
                    // A converter that cannot convert from string is ignored, and the type checks
                    // below decide the conversion.
                    if(converter != null && converter.CanConvertFrom(typeof(string)))
                    {
                        value = converter.ConvertFromInvariantString(reader.ReadContentAsString());
                    }
                    else if(property.PropertyType == typeof(short))
                    {
                        int temp = reader.ReadContentAsInt();
                        // Values outside the short or byte range wrap silently instead of failing.
                        value = (short)temp;
                    }
                    else if(property.PropertyType == typeof(byte))
                    {
                        // For example 300 read into a byte becomes 44, and 40000 read into a short
                        // becomes -25536.
                        int temp = reader.ReadContentAsInt();
                        value = (byte)temp;
                    }
                    else if(property.PropertyType == typeof(float) ||
                        property.PropertyType == typeof(double))
                    {
                        // The float is boxed as float, so a double property relies on SetValue
                        // accepting the widening.
                        value = reader.ReadContentAsFloat();
                    }
                    else if(property.PropertyType == typeof(int) ||
                        property.PropertyType == typeof(uint) ||
                        property.PropertyType == typeof(long) ||
                        property.PropertyType == typeof(ulong))
                    {
                        // The text is read as an int and then converted, so long and ulong values
                        // beyond the int range cannot be written, and -1 into a uint makes
                        // ChangeType throw OverflowException.
                        value = Convert.ChangeType(reader.ReadContentAsInt(), property.PropertyType, CultureInfo.InvariantCulture);
                    }
                    else if(property.PropertyType == typeof(bool))
                    {
                        // Uses ReadBool, so only true, false or null in any case is accepted.
                        value = reader.ReadBool();
                    }
                    else
                    {
                        // Remaining types fall back to the reader's own conversion, which throws
                        // for types it cannot handle.
                        value = reader.ReadContentAs(property.PropertyType);
                    }
                    property.SetValue(data, value, BindingFlags.Default, null, null, CultureInfo.InvariantCulture);
                }
            }
            else
            {
                // Unknown attributes are only formatted here; nothing is thrown, so the read
                // continues.
                string value = string.Format("{0}:{1}:{2} Unknown Property {3} in {4} ({5})",
                                    Path.GetFullPath(reader.BaseURI), reader.LineNumber, reader.LinePosition,
                                    reader.Name, data, dataName);
            }
            // The same instance is returned, which lets the object overload hand its argument back
            // to the caller.
            return data;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void SetAllFieldsByName<T>(this IGameDataReader reader, ref T data) where T : struct
        {
            // The caller's struct is updated once per attribute through SetFieldByName, which
            // writes the result back through the ref each time.
            while(reader.MoveToNextAttribute())
            {
                SetFieldByName(reader, ref data, string.Empty);
            }
        }


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void SetFieldByName<T>(this IGameDataReader reader, ref T valueData, string dataName) where T : struct
        {
            // Fields are looked up on the static type T, and the struct is boxed once so every
            // SetValue below writes into the same box.
            FieldInfo field = ReflectionHelper.GetField(typeof(T), reader.Name);
            object data = valueData;
            if(field != null)
            {
                if(field.FieldType.IsEnum)
                {
                    try
                    {
                        field.SetValue(data,
                            Enum.Parse(field.FieldType, ReadContentAsCleanString(reader), true),
                            BindingFlags.Default, null, CultureInfo.InvariantCulture);
                    }
                    catch(System.ArgumentException)
                    {
                    }
                }
                else if(field.FieldType == typeof(SoundCue))
                {
                    SoundCue soundCue = ReadContentAsSoundCue(reader);
                    field.SetValue(data, soundCue, BindingFlags.Default, null, CultureInfo.InvariantCulture);
                }
                else if(field.FieldType.IsValueType &&
                    !field.FieldType.IsPrimitive)
                {
                    // As in the property path, the field's own attribute is not parsed; the
                    // following attributes are applied to a copy of the nested struct.
                    while(reader.MoveToNextAttribute())
                    {
                        //Work on a copy since this is a value type
                        object value = field.GetValue(data);
                        // Nested struct fields are set through the property path, so their members
                        // must be properties.
                        SetPropertyByName(reader, ref value, dataName);
                        field.SetValue(data, value, BindingFlags.Default, null, CultureInfo.InvariantCulture);
                    }
                }
                else if(ReadContentAsCleanString(reader) == "null")
                {
                    field.SetValue(data, null, BindingFlags.Default, null, CultureInfo.InvariantCulture);
                }
                else if(field.FieldType == typeof(string))
                {
                    string s;
                    // Field and property paths apply the same checks in the same order, so a
                    // member converts the same way whichever kind it is.
                    if(field.IsDefined(typeof(ReadAsRawStringAttribute), true))
                    {
                        s = reader.ReadContentAsString();
                    }
                    else
                    {
                        s = ReadContentAsCleanString(reader);
                    }
                    field.SetValue(data, s, BindingFlags.Default, null, CultureInfo.InvariantCulture);
                }
                else
                {
                    object value = null;
                    TypeConverterAttribute typeConverterAttribute = ReflectionHelper.GetAttribute<TypeConverterAttribute>(field);
                    TypeConverter converter = null;
                    if(typeConverterAttribute != null)
                    {
                        converter = Activator.CreateInstance(Type.GetType(typeConverterAttribute.ConverterTypeName)) as TypeConverter;
                    }
                    if(converter != null && converter.CanConvertFrom(typeof(string)))
                    {
                        // The converter receives the raw text, not the cleaned path string.
                        value = converter.ConvertFromInvariantString(reader.ReadContentAsString());
                    }
                    else if(field.FieldType == typeof(short))
                    {
                        int temp = reader.ReadContentAsInt();
                        value = (short)temp;
                    }
                    else if(field.FieldType == typeof(byte))
                    {
                        int temp = reader.ReadContentAsInt();
                        value = (byte)temp;
                    }
                    else if(field.FieldType == typeof(float) ||
                        field.FieldType == typeof(double))
                    {
                        value = reader.ReadContentAsFloat();
                    }
                    else if(field.FieldType == typeof(int) ||
                        field.FieldType == typeof(uint) ||
                        field.FieldType == typeof(long) ||
                        field.FieldType == typeof(ulong))
                    {
                        // Same int-only read and conversion as the property path, with the same
                        // limits on range and sign.
                        value = Convert.ChangeType(reader.ReadContentAsInt(), field.FieldType, CultureInfo.InvariantCulture);
                    }
                    else if(field.FieldType == typeof(bool))
                    {
                        value = reader.ReadBool();
                    }
                    else
                    {
                        value = reader.ReadContentAs(field.FieldType);
                    }
                    field.SetValue(data, value, BindingFlags.Default, null, CultureInfo.InvariantCulture);
                }
            }
            else
            {
                string value = string.Format("{0}:{1}:{2} Unknown Property {3} in {4} ({5})",
                                    Path.GetFullPath(reader.BaseURI), reader.LineNumber, reader.LinePosition,
                                    reader.Name, data, dataName);
            }
            // Unboxing copies every change made to the box back into the caller's struct; without
            // it each field set above would be lost.
            valueData = (T)data;
        }
    }
}
