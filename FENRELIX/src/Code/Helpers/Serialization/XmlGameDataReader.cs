using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Xml;
using FENRELIX.Code.Platform;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FENRELIX.Code.Helpers.Serialization
{
    /// <summary>
    /// IGameDataReader over an XmlReader: elements are objects, attributes are the values read by
    /// name. Also holds the element loop shared by the XML data files.
    /// </summary>
    public class XmlGameDataReader : IGameDataReader
    {
        private readonly XmlReader m_reader;
        private readonly string m_fileName;

        public XmlGameDataReader(XmlReader reader, string fileName = null)
        {
            m_reader = reader;
            m_fileName = fileName;
        }

        public GameDataNodeType NodeType
        {
            get
            {
                switch (m_reader.NodeType)
                {
                    case XmlNodeType.Element: return GameDataNodeType.StartObject;
                    case XmlNodeType.EndElement: return GameDataNodeType.EndObject;
                    case XmlNodeType.Comment: return GameDataNodeType.Comment;
                    case XmlNodeType.Attribute:
                    case XmlNodeType.Text:
                    case XmlNodeType.CDATA: return GameDataNodeType.String;
                    default: return GameDataNodeType.None;
                }
            }
        }

        public string Name { get { return m_reader.Name; } }
        public string Value { get { return m_reader.Value; } }

        /// <summary>
        /// The reader's own URI, else the file it was opened on, else the working directory, so
        /// messages built from it always have a path.
        /// </summary>
        public string BaseURI
        {
            get
            {
                if (!string.IsNullOrEmpty(m_reader.BaseURI)) return m_reader.BaseURI;
                return string.IsNullOrEmpty(m_fileName) ? "." : m_fileName;
            }
        }

        public int Depth { get { return m_reader.Depth; } }
        public bool HasLineInfo { get { return LineInfo != null && LineInfo.HasLineInfo(); } }
        public int LineNumber { get { return LineInfo != null ? LineInfo.LineNumber : 0; } }
        public int LinePosition { get { return LineInfo != null ? LineInfo.LinePosition : 0; } }
        public bool IsEmptyElement { get { return m_reader.IsEmptyElement; } }
        private IXmlLineInfo LineInfo { get { return m_reader as IXmlLineInfo; } }

        public bool Read() { return m_reader.Read(); }
        public bool ReadToFollowing(string name) { return m_reader.ReadToFollowing(name); }
        public bool MoveToNextAttribute() { return m_reader.MoveToNextAttribute(); }
        public bool MoveToElement() { return m_reader.MoveToElement(); }
        public string GetAttribute(string name) { return m_reader.GetAttribute(name); }
        public string ReadElementContentAsString() { return m_reader.ReadElementContentAsString(); }
        public string ReadContentAsString() { return m_reader.ReadContentAsString(); }
        public float ReadContentAsFloat() { return m_reader.ReadContentAsFloat(); }
        public int ReadContentAsInt() { return m_reader.ReadContentAsInt(); }
        public object ReadContentAs(Type type) { return m_reader.ReadContentAs(type, null); }

        public void Dispose()
        {
            m_reader.Dispose();
        }

        /// <summary>
        /// Logs an entry whose name an earlier entry of the same file, or data already loaded,
        /// uses; the later entry still loads.
        /// </summary>
        public static void CheckDupes<T>(GameDataType type, string name, List<T> dataList, string fileName) where T : GameData
        {
            foreach (T data in dataList)
            {
                if (data.Name == name)
                {
                    Log.Error("{0}: duplicate {1} entry {2}", fileName, type, name);
                    return;
                }
            }
            if (GameDataManager.Find(type, name) != null)
            {
                Log.Error("{0}: {1} entry {2} is already defined in another file", fileName, type, name);
            }
        }

        /// <summary>
        /// Sets the property the current attribute names. Beyond what SetPropertyByName reads, a
        /// Color takes a tint name, a Vector2 "x,y", a Material a material name and a string list
        /// comma-separated names.
        /// </summary>
        public static void SetProperty(XmlReader reader, object data, string fileName)
        {
            PropertyInfo property = data.GetType().GetProperty(reader.Name, BindingFlags.Instance | BindingFlags.Public);
            System.Type type = property != null ? property.PropertyType : null;
            if (type == typeof(Color))
            {
                property.SetValue(data, GameDataManager.GetColor(reader.ReadContentAsCleanString()), null);
            }
            else if (type == typeof(Vector2))
            {
                string[] parts = reader.ReadContentAsString().Split(',');
                property.SetValue(data, new Vector2(float.Parse(parts[0], CultureInfo.InvariantCulture),
                    parts.Length > 1 ? float.Parse(parts[1], CultureInfo.InvariantCulture) : 0f), null);
            }
            else if (type == typeof(Material))
            {
                property.SetValue(data, MaterialManager.FromName(reader.ReadContentAsString()), null);
            }
            else if (type == typeof(List<string>))
            {
                var names = new List<string>();
                foreach (string name in reader.ReadContentAsString().Split(','))
                {
                    if (name.Trim().Length > 0) names.Add(string.Intern(name.Trim()));
                }
                property.SetValue(data, names, null);
            }
            else
            {
                reader.SetPropertyByName(data, fileName);
            }
        }

        /// <summary>
        /// Reads every elementName element of a data file. Each starts from create(organization),
        /// where the organization is the file name; its attributes are applied in order (Name,
        /// InheritFrom, readAttribute when it returns true, Clear lists, then properties by name).
        /// Every other element is handed to readChild with the entry opened last.
        /// </summary>
        public static List<T> ReadXml<T>(string fileName, string elementName, Func<string, T> create, Action<T, XmlTextReader> readChild,
            Func<T, XmlTextReader, bool> readAttribute = null) where T : GameData
        {
            GameDataType type = GameDataManager.GetType(typeof(T));
            string organization = PlatformFile.GetFileNameWithoutExtension(fileName);
            List<T> dataList = new List<T>();
            using (XmlTextReader reader = PlatformFile.CreateXmlTextReader(fileName))
            {
                T data = null;
                while (reader.Read())
                {
                    if (reader.NodeType != XmlNodeType.Element) continue;
                    if (reader.Name == elementName)
                    {
                        data = create(organization);
                        while (reader.MoveToNextAttribute())
                        {
                            if (reader.Name == "Name" || reader.Name == "Id")
                            {
                                data.Name = reader.ReadContentAsCleanString();
                                CheckDupes(type, data.Name, dataList, fileName);
                            }
                            else if (reader.Name == GameDataReader.InheritKey)
                            {
                                data = reader.InheritFrom(data, dataList, fileName);
                            }
                            else if (readAttribute != null && readAttribute(data, reader))
                            {
                            }
                            else if (!reader.ClearList(data, fileName))
                            {
                                SetProperty(reader, data, fileName);
                            }
                        }
                        reader.MoveToElement();
                        dataList.Add(data);
                    }
                    else if (data != null && readChild != null)
                    {
                        readChild(data, reader);
                    }
                }
            }
            return dataList;
        }
    }
}
