/*
 * Exposes the IGameDataReader reading operations as extension methods on a plain XmlReader. Every
 * call builds a new wrapper around the same reader and forwards its arguments and result. No state
 * is kept between calls, and the reader is left wherever the forwarded operation leaves it.
 */
using System.Collections.Generic;
using System.Xml;
using FENRELIX.Code.Helpers.Serialization;
using Microsoft.Xna.Framework;

namespace FENRELIX
{
    /// <summary>
    /// The GameDataReaderExtensions reads for code that walks an XmlReader directly; each wraps
    /// the reader in an XmlGameDataReader positioned where the XmlReader is.
    /// </summary>
    public static class XmlReaderExtensions
    {
        /// <summary>
        /// The return type is the interface, so every extension resolves to the IGameDataReader
        /// member.
        /// </summary>
        private static IGameDataReader Wrap(XmlReader reader)
        {
            return new XmlGameDataReader(reader);
        }

        public static string ReadContentAsCleanString(this XmlReader reader)
        {
            return Wrap(reader).ReadContentAsCleanString();
        }

        public static Color ReadColor(this XmlReader reader, Color defaultColor = default(Color))
        {
            return Wrap(reader).ReadColor(defaultColor);
        }

        public static Point ReadPoint(this XmlReader reader)
        {
            return Wrap(reader).ReadPoint();
        }

        public static T InheritFrom<T>(this XmlReader reader, T data, List<T> dataList, string fileName = "") where T : GameData
        {
            return Wrap(reader).InheritFrom(data, dataList, fileName);
        }

        /// <summary>
        /// T has no constraint here, while InheritFrom requires T to be GameData so it can search a
        /// list of them.
        /// </summary>
        public static bool ClearList<T>(this XmlReader reader, T data, string fileName = "")
        {
            return Wrap(reader).ClearList(data, fileName);
        }

        public static void SetPropertyByName(this XmlReader reader, GameData data)
        {
            Wrap(reader).SetPropertyByName(data);
        }

        /// <summary>
        /// Returns whatever the wrapped SetPropertyByName returns for the named member of data.
        /// </summary>
        public static object SetPropertyByName(this XmlReader reader, object data, string dataName)
        {
            return Wrap(reader).SetPropertyByName(data, dataName);
        }

        public static void SetAllPropertiesByName(this XmlReader reader, object data)
        {
            Wrap(reader).SetAllPropertiesByName(data);
        }
    }
}
