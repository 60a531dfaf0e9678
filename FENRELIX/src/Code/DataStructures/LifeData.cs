/*
 * Holds a living thing's health settings and fills them from the Life element's attributes. Copy
 * takes the field values of another LifeData through GameDataReader.CopyFields. When Read runs
 * after it, the element's attributes are layered on top, so any attribute the element leaves out
 * keeps the copied or default value.
 */
using System.Collections.Generic;
using System.Xml;
using FENRELIX.Code.Helpers;
using FENRELIX.Code.Helpers.Serialization;

namespace FENRELIX.Code.DataStructures
{
    /// <summary>
    /// Health settings of a living thing, read from its Life element.
    /// </summary>
    public class LifeData : IPackageInfo
    {
        public float MaxHealth { get; set; }
        public float HealthRegen { get; set; }
        public bool Invulnerable { get; set; }
        public bool DieOnCollision { get; set; }
        public float HealthMeterFalloffSpeed { get; set; }
        [Package]
        public string HitGraphic { get; set; }
        [Package]
        public string DeathGraphic { get; set; }
        [Package]
        public string PreReviveAnimation { get; set; }
        [Package]
        public string Decal { get; set; }

        public LifeData()
        {
            MaxHealth = 100f;
            HealthMeterFalloffSpeed = 100f;
        }

        public void Copy(LifeData original)
        {
            GameDataReader.CopyFields(this, original);
        }

        /// <summary>
        /// Applies the Life element's attributes over the values data already has.
        /// </summary>
        public static void Read(LifeData data, XmlReader reader, string fileName)
        {
            // An element with no attributes leaves data untouched. Each attribute is matched to a
            // property by its name.
            while (reader.MoveToNextAttribute())
            {
                reader.SetPropertyByName(data, fileName);
            }
            // Moves the reader from the last attribute back to the Life element itself, so the
            // caller goes on reading from the element.
            reader.MoveToElement();
        }

        public void GetResources(Dictionary<string, ResourceInfo> resources, HashSet<IPackageInfo> visited)
        {
            if (visited.Add(this)) PackageAttribute.GetResources(this, resources, visited);
        }
    }
}
