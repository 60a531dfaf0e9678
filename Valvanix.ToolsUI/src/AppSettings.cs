/*
 * Saves the public instance properties of a derived settings object as a flat XML document. The
 * root element is named by Name, and each property gets one child element. Reset gives every
 * property its declared or type default. Save writes only the properties whose value differs from
 * that default, sorted by name. Load matches elements back to properties by name, so a property
 * with no element in the file keeps whatever it held before Load. Name must be set before Save or
 * Load, because both use it as the root element name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;

namespace Valvanix.ToolsUI
{
	public abstract class AppSettings
	{
		public string Name;

		/// <summary>
		/// Zero values for the built-in numeric, char and bool types, looked up before falling back
		/// to Activator.CreateInstance.
		/// </summary>
		private static readonly Dictionary<Type, object> DefaultValues = new Dictionary<Type, object>()
		{
			{ typeof(bool), false },
			{ typeof(char), (char)0 },
			{ typeof(byte), (byte)0 },
			{ typeof(sbyte), (sbyte)0 },
			{ typeof(short), (short)0 },
			{ typeof(ushort), (ushort)0 },
			{ typeof(int), 0 },
			{ typeof(uint), (uint)0 },
			{ typeof(long), (long)0 },
			{ typeof(ulong), (ulong)0 },
			{ typeof(float), (float)0 },
			{ typeof(double), (double)0 },
			{ typeof(decimal), decimal.Zero },
		};

		const BindingFlags Flags = BindingFlags.Public | BindingFlags.Instance;

		/// <summary>
		/// Enums are parsed case-insensitively from their text. Any other type goes through
		/// ReadElementContentAs, which consumes the whole element and leaves the reader on the node
		/// after it.
		/// </summary>
		private static void SetPropertyFromElement(object o, PropertyInfo info, XmlReader reader)
		{
			if (info.PropertyType.IsEnum)
				info.SetValue(o, Enum.Parse(info.PropertyType, reader.ReadElementContentAsString(), true), BindingFlags.Default, null, null, CultureInfo.InvariantCulture);
			else
				info.SetValue(o, reader.ReadElementContentAs(info.PropertyType, null), BindingFlags.Default, null, null, CultureInfo.InvariantCulture);
		}

		public static object GetDefaultValue(PropertyInfo info)
		{
			// A [DefaultValue] attribute wins; without one the type's zero or null default is
			// used.
			var a = info.GetCustomAttribute<DefaultValueAttribute>();
			return a != null ? a.Value : GetDefaultValue(info.PropertyType);
		}

		public static object GetDefaultValue(Type t)
		{
			// Reference types, string included, default to null.
			if (!t.IsValueType)
				return null;
			object o;
			return DefaultValues.TryGetValue(t, out o) ? o : Activator.CreateInstance(t);
		}

		public void Reset()
		{
			var properties = GetType().GetProperties(Flags);
			foreach (var p in properties)
			{
				var value = GetDefaultValue(p);
				// An attribute default can be of another type than the property, so it is always
				// converted through the property type's converter.
				var converter = TypeDescriptor.GetConverter(p.PropertyType);
				if (value != null)
				{
					if (converter.CanConvertFrom(value.GetType()))
						value = converter.ConvertFrom(value);
					else
					{
						// Used when the converter can't take the value's type directly: the value
						// goes through its invariant string. For example, an int 5 becomes "5" and
						// is then parsed by the property's converter.
						var text = TypeDescriptor.GetConverter(value).ConvertToInvariantString(value);
						value = converter.ConvertFromInvariantString(text);
					}
				}
				p.SetValue(this, value);
			}
		}

		public void Save(Stream stream)
		{
			// CloseOutput = false leaves the caller's stream open after the writer is disposed.
			var settings = new XmlWriterSettings { Encoding = Encoding.UTF8, Indent = true, CloseOutput = false };

			using (XmlWriter writer = XmlWriter.Create(stream, settings))
			{
				writer.WriteStartDocument();
				writer.WriteStartElement(Name);
				var props = GetType().GetProperties(Flags);
				// Sorting by name keeps the element order in the file the same whatever order
				// reflection returns.
				Array.Sort(props, (a, b) => String.Compare(a.Name, b.Name, StringComparison.InvariantCulture));

				foreach (var p in props)
				{
					var defLoad = GetDefaultValue(p);
					var val = p.GetValue(this, null);
					// A property still at its default is left out of the file, so Load will not
					// touch it.
					if (Equals(defLoad, val)) continue;
					// Booleans are written in lowercase XML form so ReadElementContentAs can read
					// them back; a null value becomes an empty element.
					var value = p.PropertyType == typeof(bool)
						? (bool)val ? "true" : "false"
						: val == null ? string.Empty : TypeDescriptor.GetConverter(val).ConvertToInvariantString(val);
					writer.WriteElementString(p.Name, value);
				}

				writer.WriteEndElement();
			}
		}

		public void Load(Stream stream)
		{
			using (XmlReader reader = XmlReader.Create(stream))
			{
				Type t = GetType();
				while (reader.Read())
					if (reader.NodeType == XmlNodeType.Element)
						if (StringComparer.OrdinalIgnoreCase.Compare(reader.Name, Name) == 0)
						{
							// Steps past the root start tag to its first child node.
							reader.Read();
							while (!reader.EOF)
							{
								switch (reader.NodeType)
								{
								case XmlNodeType.Element:
									// An element with no public property of the same name is
									// skipped by the Read at the bottom of the loop.
									var p = t.GetProperty(reader.Name);
									if (p != null)
									{
										// Reading the element already moves to the next node.
										SetPropertyFromElement(this, p, reader);
										// Skips the trailing Read, which would otherwise step over
										// the node the element read has already reached.
										continue;
									}
									break;
								case XmlNodeType.EndElement:
									// Stops at the root's closing tag; end tags with other names
									// are stepped over.
									if (StringComparer.OrdinalIgnoreCase.Compare(reader.Name, Name) == 0)
										return;
									break;
								}
								reader.Read();
							}
						}
			}
		}
	}
}
