using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Microsoft.Xna.Framework.Graphics;

namespace FENRELIX
{
    /// <summary>
    /// Named materials: Default (lit normally), Emissive (full ambient, ignores lights) and Flat
    /// (lit without regard to light direction).
    /// </summary>
    public static class MaterialManager
    {
        public static readonly Material Emissive = new Material(1f, 0f, 0f);

        public static readonly Dictionary<string, Material> Predefined = new Dictionary<string, Material>
        {
            { "Default", Material.Default },
            { "Emissive", Emissive },
            { "Flat", new Material(1f, 1f, 0f) },
        };

        /// <summary>
        /// The predefined material of that name, or Default for an unknown name.
        /// </summary>
        public static Material FromName(string name)
        {
            Material material;
            if (name != null && Predefined.TryGetValue(name, out material))
            {
                return material;
            }
            Log.Error("Unknown material {0}", name);
            return Material.Default;
        }

        /// <summary>
        /// A material from the element's attributes: Name picks a predefined one, and Ambient,
        /// Diffuse and Directionality set (or override) its parts.
        /// </summary>
        public static Material CreateFromXml(XmlReader reader)
        {
            var material = new Material();
            while (reader.MoveToNextAttribute())
            {
                switch (reader.Name)
                {
                    case "Name":
                        Material named = FromName(reader.Value);
                        material.Set(named.Ambient, named.Diffuse, named.Directionality);
                        break;
                    case "Ambient":
                        material.Ambient = float.Parse(reader.Value, CultureInfo.InvariantCulture);
                        break;
                    case "Diffuse":
                        material.Diffuse = float.Parse(reader.Value, CultureInfo.InvariantCulture);
                        break;
                    case "Directionality":
                        material.Directionality = float.Parse(reader.Value, CultureInfo.InvariantCulture);
                        break;
                }
            }
            reader.MoveToElement();
            return material;
        }
    }
}
