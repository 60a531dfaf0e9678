/*
 * Reads game data definitions and ties entries together by name. GetData looks a name up first
 * among the entries read so far from the current file, and then in GameDataManager. InheritFrom
 * and CopyFields copy one object's values onto another by reflection. CopyFields gives lists their
 * own new list, so the copy and the source never share a list. ReadDefs walks an XML file and
 * builds one struct per entry element. It sets fields from attributes through SetDefField and
 * fills list fields from child elements found by FindListField. Because the entries are structs,
 * each change is made on a boxed copy and then unboxed back into current.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using BelbeVo;
using FENRELIX.Code.Platform;
using Microsoft.Xna.Framework;

namespace FENRELIX.Code.Helpers.Serialization
{
    /// <summary>
    /// Lookup and inheritance rules shared by every game data reader.
    /// </summary>
    public static class GameDataReader
    {
        /// <summary>
        /// Attribute name that other readers use for a parent entry. ReadDefs does not use it; it
        /// takes its key from the type's [InheritData] attribute instead.
        /// </summary>
        public const string InheritKey = "InheritFrom";

        /// <summary>
        /// Finds name among the entries read so far from the current file, then among the data
        /// GameDataManager has already loaded.
        /// </summary>
        public static T GetData<T>(GameDataType type, string name, Dictionary<string, T> dataList) where T : GameData
        {
            T data;
            // The null checks matter because Dictionary.TryGetValue throws on a null key. A null
            // name or a null dataList falls through to GameDataManager.Find.
            if (name != null && dataList != null && dataList.TryGetValue(name, out data))
            {
                return data;
            }
            return GameDataManager.Find(type, name) as T;
        }

        /// <summary>
        /// Searches from the last entry back to the first, so a repeated name resolves to the
        /// latest entry. For example, with [A, B, A2] where A2 is also named A, the result is A2.
        /// </summary>
        public static T GetData<T>(GameDataType type, string name, List<T> dataList) where T : GameData
        {
            if (dataList != null)
            {
                for (int i = dataList.Count - 1; i >= 0; --i)
                {
                    if (dataList[i].Name == name) return dataList[i];
                }
            }
            return GameDataManager.Find(type, name) as T;
        }

        /// <summary>
        /// Gives data every value of parent except its own name, organization and [NoInherit]
        /// members, which keep the values data had.
        /// </summary>
        public static T InheritFrom<T>(T data, T parent) where T : GameData
        {
            // Name and organization are saved first because Copy overwrites them with the parent's
            // values.
            string name = data.Name;
            string organization = data.Organization;
            List<KeyValuePair<MemberInfo, object>> kept = new List<KeyValuePair<MemberInfo, object>>();
            // The [NoInherit] values are read before Copy, because afterwards data holds the
            // parent's values. Reference-typed values are kept as the same reference.
            foreach (MemberInfo member in NoInheritMembers(data.GetType()))
            {
                kept.Add(new KeyValuePair<MemberInfo, object>(member, GetValue(member, data)));
            }
            // Copy is the only step that brings over the parent's values. The loop that follows
            // puts the kept members back on top of them.
            data.Copy(parent);
            data.Name = name;
            data.Organization = organization;
            foreach (var pair in kept)
            {
                SetValue(pair.Key, data, pair.Value);
            }
            return data;
        }

        /// <summary>
        /// Copies every instance field of original's class (from type down to object, or only
        /// those declared by declaredOnly) onto target; lists become new lists of the same items.
        /// </summary>
        public static void CopyFields(object target, object original, System.Type declaredOnly = null)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            // When declaredOnly is given, the loop makes one pass over that type only, because
            // type becomes null. Otherwise it climbs from the runtime type through each BaseType
            // and stops before object. DeclaredOnly in flags makes each level return only its own
            // fields, including private ones, so no field is copied twice.
            for (System.Type type = declaredOnly ?? original.GetType(); type != null && type != typeof(object); type = declaredOnly != null ? null : type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(flags))
                {
                    object value = field.GetValue(original);
                    // Any generic IList, such as List<string>, is rebuilt through its constructor
                    // that takes a collection. Edits to the target's list then never reach the
                    // original's list. Arrays are not generic, so they stay shared. The items
                    // inside a list are shared in every case.
                    if (value is IList && value.GetType().IsGenericType)
                    {
                        value = Activator.CreateInstance(value.GetType(), value);
                    }
                    // When the target is a boxed struct, SetValue changes the box and not the
                    // caller's variable. ReadDefs unboxes afterwards for this reason.
                    field.SetValue(target, value);
                }
            }
        }

        private static IEnumerable<MemberInfo> NoInheritMembers(System.Type type)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            foreach (PropertyInfo property in type.GetProperties(flags))
            {
                // A property must have a setter to be kept, because InheritFrom writes its value
                // back. Fields are kept whether or not they are readonly.
                if (property.CanWrite && property.IsDefined(typeof(NoInheritAttribute), true)) yield return property;
            }
            foreach (FieldInfo field in type.GetFields(flags))
            {
                if (field.IsDefined(typeof(NoInheritAttribute), true)) yield return field;
            }
        }

        private static object GetValue(MemberInfo member, object obj)
        {
            PropertyInfo property = member as PropertyInfo;
            return property != null ? property.GetValue(obj, null) : ((FieldInfo)member).GetValue(obj);
        }

        private static void SetValue(MemberInfo member, object obj, object value)
        {
            PropertyInfo property = member as PropertyInfo;
            if (property != null) property.SetValue(obj, value, null);
            else ((FieldInfo)member).SetValue(obj, value);
        }

        /// <summary>
        /// Reads every elementName element of a file into a data definition struct keyed by its
        /// Name attribute. An entry naming a parent under the type's [InheritData] key starts from
        /// the parent's values (parents must already be in defs); attributes set
        /// fields by name; child elements named after a list field, or after its [MapDataKey],
        /// add an item to that list.
        /// </summary>
        public static void ReadDefs<T>(string fileName, string elementName, Dictionary<string, T> defs) where T : struct
        {
            // When T has no [InheritData] attribute, inheritKey is null. Inheritance is then off,
            // and only the Name attribute is skipped as a field.
            InheritDataAttribute inherit = (InheritDataAttribute)Attribute.GetCustomAttribute(typeof(T), typeof(InheritDataAttribute));
            string inheritKey = inherit != null ? inherit.KeyName : null;
            using (XmlTextReader xml = PlatformFile.CreateXmlTextReader(fileName))
            {
                IGameDataReader reader = new XmlGameDataReader(xml, fileName);
                string name = null;
                T current = default(T);
                while (reader.Read())
                {
                    // End elements are ignored and nesting is not tracked. Any non-entry element
                    // belongs to the entry that started most recently.
                    if (reader.NodeType != GameDataNodeType.StartObject) continue;
                    if (reader.Name == elementName)
                    {
                        name = reader.GetAttribute("Name");
                        // Resets current so that an entry without a parent starts from default
                        // field values, not from the previous entry's values.
                        current = default(T);
                        string parentName = inheritKey != null ? reader.GetAttribute(inheritKey) : null;
                        if (parentName != null)
                        {
                            // The parent must appear earlier in this file or already be in defs
                            // from an earlier call. A forward reference logs an error and throws.
                            if (!defs.TryGetValue(parentName, out current))
                            {
                                string message = string.Format("{0}: {1} trying to inherit from {2} which does not exist.", fileName, name, parentName);
                                Log.Error(message);
                                throw new ArgumentException(message);
                            }
                            // Copying the entry onto itself gives its lists new lists of the same items.
                            object copy = current;
                            // This step gives the child its own lists. Without it, list items
                            // added to the child would also land in the parent's lists.
                            CopyFields(copy, copy);
                            current = (T)copy;
                        }
                        while (reader.MoveToNextAttribute())
                        {
                            // Name and the parent key are read above and are not fields, so
                            // SetDefField must not see them.
                            if (reader.Name == "Name" || reader.Name == inheritKey) continue;
                            SetDefField(reader, ref current, fileName);
                        }
                        // An entry with no Name attribute is not stored. Because name stays null,
                        // its child elements are skipped as well.
                        if (name != null) defs[name] = current;
                    }
                    else if (name != null)
                    {
                        // A child element that matches no list field is skipped without any
                        // message.
                        FieldInfo list = FindListField(typeof(T), reader.Name);
                        if (list == null) continue;
                        // current is boxed so the new list can be stored in it. The list's own Add
                        // calls need no re-boxing, because the list is a reference.
                        object boxed = current;
                        IList items = (IList)list.GetValue(boxed);
                        if (items == null)
                        {
                            items = (IList)Activator.CreateInstance(list.FieldType);
                            list.SetValue(boxed, items);
                            current = (T)boxed;
                        }
                        System.Type itemType = list.FieldType.GetGenericArguments()[0];
                        if (itemType == typeof(string))
                        {
                            // String list items take the Name attribute, or Value when Name is
                            // absent. For example, with a List<string> Tags field, <Tags
                            // Value="fire"/> adds "fire".
                            items.Add(reader.GetAttribute("Name") ?? reader.GetAttribute("Value"));
                        }
                        else
                        {
                            object item = Activator.CreateInstance(itemType);
                            reader.SetAllPropertiesByName(item);
                            // If the item type has a public parameterless postRead, it runs after
                            // the attributes are set and before the item is added.
                            MethodInfo postRead = itemType.GetMethod("postRead", System.Type.EmptyTypes);
                            if (postRead != null) postRead.Invoke(item, null);
                            items.Add(item);
                        }
                        // The dictionary holds a copy of the struct, so current is stored again
                        // after each change.
                        defs[name] = current;
                    }
                }
            }
        }

        private static void SetDefField<T>(IGameDataReader reader, ref T current, string fileName) where T : struct
        {
            // Only public instance fields can be set. An unknown attribute is logged with its line
            // number and skipped, and reading goes on.
            FieldInfo field = typeof(T).GetField(reader.Name, BindingFlags.Instance | BindingFlags.Public);
            if (field == null)
            {
                Log.Error("{0}:{1} Unknown field {2} in {3}", fileName, reader.LineNumber, reader.Name, typeof(T).Name);
                return;
            }
            object boxed = current;
            if (field.FieldType == typeof(Color))
            {
                // Color fields are parsed from the attribute text by GameDataManager.GetColor and
                // not by the reader.
                field.SetValue(boxed, GameDataManager.GetColor(reader.ReadContentAsCleanString()));
                current = (T)boxed;
                return;
            }
            // Generic fields are skipped here. List fields are filled only from child elements.
            if (field.FieldType.IsGenericType) return;
            // Conversion of every other field type is left to reader.SetFieldByName.
            reader.SetFieldByName(ref current, fileName);
            DeserializationFunc func = (DeserializationFunc)Attribute.GetCustomAttribute(field, typeof(DeserializationFunc));
            // A float field whose DeserializationFunc name ends in DeserializeAngle is read as
            // degrees and stored in radians. For example, 90 becomes about 1.5708.
            if (func != null && func.Name.EndsWith("DeserializeAngle") && field.FieldType == typeof(float))
            {
                boxed = current;
                field.SetValue(boxed, MathHelper.ToRadians((float)field.GetValue(boxed)));
                current = (T)boxed;
            }
        }

        /// <summary>
        /// Matches only public generic IList fields, either by field name or by the key of the
        /// field's [MapDataKey] attribute. The first match in GetFields order wins.
        /// </summary>
        private static FieldInfo FindListField(System.Type type, string elementName)
        {
            foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                if (!field.FieldType.IsGenericType || !typeof(IList).IsAssignableFrom(field.FieldType)) continue;
                MapDataKeyAttribute key = (MapDataKeyAttribute)Attribute.GetCustomAttribute(field, typeof(MapDataKeyAttribute));
                if (field.Name == elementName || (key != null && key.Key == elementName)) return field;
            }
            return null;
        }
    }
}
