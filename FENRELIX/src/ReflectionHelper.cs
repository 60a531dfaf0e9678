using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace FENRELIX
{
    /// <summary>
    /// Cached reflection lookups by name, and setting members from loosely typed values (text from
    /// the console or editor, numbers from Lua) converted to the member's type.
    /// </summary>
    public static class ReflectionHelper
    {
        public enum ValueChangeType
        {
            /// <summary>The value replaces the current one.</summary>
            Absolute,
            /// <summary>The value is added to the current (numeric) one.</summary>
            Relative,
        }

        private const BindingFlags AnyMember = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        private static ConcurrentDictionary<Tuple<Type, string>, PropertyInfo> s_properties = new ConcurrentDictionary<Tuple<Type, string>, PropertyInfo>();
        private static ConcurrentDictionary<Tuple<Type, string>, FieldInfo> s_fields = new ConcurrentDictionary<Tuple<Type, string>, FieldInfo>();

        /// <summary>
        /// Sets up the lookup caches with room for capacity entries each. Calling it again empties
        /// them.
        /// </summary>
        public static void Init(int capacity)
        {
            s_properties = new ConcurrentDictionary<Tuple<Type, string>, PropertyInfo>(Environment.ProcessorCount, capacity);
            s_fields = new ConcurrentDictionary<Tuple<Type, string>, FieldInfo>(Environment.ProcessorCount, capacity);
        }

        /// <summary>
        /// The public property called name, static or instance; null when there is none.
        /// </summary>
        public static PropertyInfo GetProperty(Type type, string name)
        {
            if (type == null || string.IsNullOrEmpty(name))
            {
                return null;
            }
            return s_properties.GetOrAdd(Tuple.Create(type, name), key =>
            {
                try
                {
                    return key.Item1.GetProperty(key.Item2, BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static);
                }
                catch (AmbiguousMatchException)
                {
                    // A property hidden with new in a derived class: take the most derived one.
                    foreach (PropertyInfo property in key.Item1.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static))
                    {
                        if (property.Name == key.Item2 && property.DeclaringType == key.Item1)
                        {
                            return property;
                        }
                    }
                    return null;
                }
            });
        }

        public static PropertyInfo GetProperty(object data, string name)
        {
            return data == null ? null : GetProperty(data.GetType(), name);
        }

        public static bool HasProperty(Type type, string name)
        {
            return GetProperty(type, name) != null;
        }

        /// <summary>
        /// The field called name, public or not; null when there is none.
        /// </summary>
        public static FieldInfo GetField(Type type, string name)
        {
            if (type == null || string.IsNullOrEmpty(name))
            {
                return null;
            }
            return s_fields.GetOrAdd(Tuple.Create(type, name), key => key.Item1.GetField(key.Item2, AnyMember));
        }

        public static PropertyInfo[] GetProperties(Type type, BindingFlags flags)
        {
            return type.GetProperties(flags);
        }

        public static MethodInfo[] GetMethods(Type type, BindingFlags flags)
        {
            return type.GetMethods(flags);
        }

        public static T GetAttribute<T>(MemberInfo member) where T : Attribute
        {
            return member == null ? null : member.GetCustomAttribute<T>(true);
        }

        public static object GetStaticValue(Type type, string name)
        {
            PropertyInfo property = GetProperty(type, name);
            if (property != null)
            {
                return property.GetValue(null, null);
            }
            FieldInfo field = GetField(type, name);
            return field != null && field.IsStatic ? field.GetValue(null) : null;
        }

        /// <summary>
        /// The property's value converted to T, or defaultValue when the property is missing or
        /// its value does not convert.
        /// </summary>
        public static T GetValue<T>(object data, string name, T defaultValue)
        {
            PropertyInfo property = GetProperty(data, name);
            if (property == null || !property.CanRead)
            {
                return defaultValue;
            }
            try
            {
                return (T)ConvertValue(property.GetValue(data, null), typeof(T));
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Sets a static property from text, converted to the property's type. Throws when the
        /// property is missing or the text does not convert.
        /// </summary>
        public static void SetStaticProperty(Type type, string name, string value)
        {
            PropertyInfo property = GetProperty(type, name);
            if (property == null)
            {
                throw new ArgumentException(string.Format("{0} has no property {1}", type.Name, name));
            }
            property.SetValue(null, ConvertValue(value, property.PropertyType), null);
        }

        /// <summary>
        /// Sets the property from value converted to its type; a missing property or a value that
        /// does not convert is logged and skipped.
        /// </summary>
        public static void SetProperty(object data, string name, object value)
        {
            SetProperty(data, name, value, ValueChangeType.Absolute, false);
        }

        /// <summary>
        /// As SetProperty, with Relative adding value to the current number; quiet leaves out the
        /// log line for a missing property or a failed conversion.
        /// </summary>
        public static void SetProperty(object data, string name, object value, ValueChangeType changeType, bool quiet)
        {
            PropertyInfo property = GetProperty(data, name);
            if (property == null || !property.CanWrite)
            {
                if (!quiet)
                {
                    Log.Error("SetProperty: {0} has no settable property {1}", data, name);
                }
                return;
            }
            try
            {
                object converted = ConvertValue(value, property.PropertyType);
                if (changeType == ValueChangeType.Relative)
                {
                    double sum = Convert.ToDouble(property.GetValue(data, null), CultureInfo.InvariantCulture)
                        + Convert.ToDouble(converted, CultureInfo.InvariantCulture);
                    converted = Convert.ChangeType(sum, property.PropertyType, CultureInfo.InvariantCulture);
                }
                property.SetValue(data, converted, null);
            }
            catch (Exception e)
            {
                if (!quiet)
                {
                    Log.Error("SetProperty: cannot set {0}.{1} to {2}: {3}", data, name, value, e.Message);
                }
            }
        }

        /// <summary>
        /// Calls the public static method called name when it needs no arguments (optional ones
        /// take their defaults). Returns false when there is no such method.
        /// </summary>
        public static bool RunStaticMethod(Type type, string name, out object result)
        {
            result = null;
            foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.Static))
            {
                if (method.Name != name || method.IsGenericMethodDefinition)
                {
                    continue;
                }
                ParameterInfo[] parameters = method.GetParameters();
                var args = new object[parameters.Length];
                bool callable = true;
                for (int i = 0; i < parameters.Length; i++)
                {
                    if (!parameters[i].HasDefaultValue)
                    {
                        callable = false;
                        break;
                    }
                    args[i] = parameters[i].DefaultValue;
                }
                if (callable)
                {
                    result = method.Invoke(null, args);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Converts value to type: enums from their names or numbers, other types from text
        /// through their TypeConverter, numbers through Convert.
        /// </summary>
        internal static object ConvertValue(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
            {
                return value;
            }
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            if (target.IsEnum)
            {
                return value is string text ? Enum.Parse(target, text, true) : Enum.ToObject(target, Convert.ToInt64(value, CultureInfo.InvariantCulture));
            }
            if (value is string s)
            {
                return TypeDescriptor.GetConverter(target).ConvertFromInvariantString(s);
            }
            return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }
    }
}
