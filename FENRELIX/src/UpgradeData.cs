/*
 * Parses an Upgrade XML element into ranks of attribute changes, applies those changes to numbers,
 * and gathers the resources that text-valued changes refer to. Read handles the element's
 * attributes first (name, inheritance, other properties), then its child elements, appending each
 * Change to the most recent Rank. Change.Read decides whether a value is a name or a number by
 * reflecting on the AttributeType field for PackageEnumAttribute. GetResources repeats that lookup
 * to follow name-valued changes into the data types the attribute lists.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Xml;
using FENRELIX.Code.Combat;
using FENRELIX.Code.Helpers;
using FENRELIX.Code.Helpers.Serialization;

namespace FENRELIX
{
    /// <summary>
    /// An upgrade of a unit or weapon, read from an Upgrade element: each Rank child lists the
    /// Changes that rank makes to attributes.
    /// </summary>
    public class UpgradeData : GameData
    {
        public class Rank
        {
            public enum Operation
            {
                Add,
                Multiply,
                Set,
            }

            /// <summary>
            /// One change to an attribute. Attributes marked [PackageEnum] take a name (Text)
            /// rather than a number (Value).
            /// </summary>
            public class Change
            {
                public AttributeType Attribute { get; set; }
                public Operation Op { get; set; }
                public float Value { get; set; }
                public string Text { get; set; }

                /// <summary>
                /// Any Op other than Multiply or Set adds, and an unset Op defaults to Add as the
                /// first enum member. Example: 10 with Multiply 1.5 gives 15, Set 4 gives 4, Add 2
                /// gives 12.
                /// </summary>
                public static float ApplyUpgrade(float value, Change change)
                {
                    switch (change.Op)
                    {
                        case Operation.Multiply: return value * change.Value;
                        case Operation.Set: return change.Value;
                        default: return value + change.Value;
                    }
                }

                public static int ApplyUpgrade(int value, Change change)
                {
                    // Math.Round defaults to rounding halves to even. So 5 with Multiply 0.5 gives
                    // 2.5, which rounds to 2, while 7 gives 3.5, which rounds to 4.
                    return (int)Math.Round(ApplyUpgrade((float)value, change));
                }

                public static PackageEnumAttribute GetPackageEnum(AttributeType attribute)
                {
                    // Returns null when the enum value has no named field, such as a number
                    // outside the declared members, or when the field has no PackageEnumAttribute.
                    FieldInfo field = typeof(AttributeType).GetField(attribute.ToString());
                    return field == null ? null : field.GetCustomAttribute<PackageEnumAttribute>();
                }

                public static Change Read(XmlReader reader)
                {
                    Change change = new Change();
                    // The value is kept as a string until every attribute has been read, because
                    // whether it is a name or a number depends on Attribute, which may come later
                    // in the element.
                    string value = null;
                    while (reader.MoveToNextAttribute())
                    {
                        switch (reader.Name)
                        {
                            // Enum.Parse ignores case and throws on a name it does not recognise,
                            // which aborts reading the whole upgrade.
                            case "Attribute": change.Attribute = (AttributeType)Enum.Parse(typeof(AttributeType), reader.Value, true); break;
                            case "Operation": change.Op = (Operation)Enum.Parse(typeof(Operation), reader.Value, true); break;
                            case "Value": value = reader.Value; break;
                        }
                    }
                    // Moves the reader back from the last attribute to the Change element, so the
                    // caller's Read loop continues from there.
                    reader.MoveToElement();
                    if (value != null)
                    {
                        // Names are interned so repeated names share one instance. Numbers are
                        // parsed with invariant culture, so "1.5" reads the same under any locale.
                        // Without a Value attribute, Text stays null and Value stays 0.
                        if (GetPackageEnum(change.Attribute) != null) change.Text = string.Intern(value);
                        else change.Value = float.Parse(value, CultureInfo.InvariantCulture);
                    }
                    return change;
                }
            }

            public List<Change> Changes = new List<Change>();
        }

        [Package]
        public string Graphic { get; set; }
        [Package]
        public string Portrait { get; set; }
        public string StatName { get; set; }
        public string BioSummaryHelpTextId { get; set; }
        public string BioDetailsHelpTextId { get; set; }
        public List<Rank> Ranks { get; set; }

        public UpgradeData()
        {
            Ranks = new List<Rank>();
        }

        public string GetDisplayName()
        {
            return GameDataManager.GetDisplayName(m_name);
        }

        public string GetShortDescription()
        {
            return GameDataManager.GetShortDescription(m_name);
        }

        public string GetAdditionalDescription()
        {
            return GameDataManager.GetAdditionalDescription(m_name);
        }

        public string GetAdditionalOrShortDescription()
        {
            string text = GetAdditionalDescription();
            return string.IsNullOrEmpty(text) ? GetShortDescription() : text;
        }

        /// <summary>
        /// Reads the Upgrade element the reader is on, up to its end tag. InheritFrom names an
        /// upgrade already in upgrades.
        /// </summary>
        public static void Read(UpgradeData data, List<UpgradeData> upgrades, XmlTextReader reader)
        {
            // Attributes are handled in document order. The inherit key can only find parents
            // already read into upgrades, and its error message uses whatever Name was read before
            // it.
            while (reader.MoveToNextAttribute())
            {
                if (reader.Name == "Name")
                {
                    data.Name = reader.ReadContentAsCleanString();
                }
                else if (reader.Name == GameDataReader.InheritKey)
                {
                    string parentName = reader.ReadContentAsCleanString();
                    // Find returns the first match, so when names are duplicated, the
                    // earliest-read upgrade becomes the parent.
                    UpgradeData parent = upgrades.Find(u => u.Name == parentName);
                    if (parent == null) throw new ArgumentException(string.Format("Upgrade {0} trying to inherit from {1} which does not exist.", data.Name, parentName));
                    GameDataReader.InheritFrom(data, parent);
                }
                else
                {
                    XmlGameDataReader.SetProperty(reader, data, string.Empty);
                }
            }
            reader.MoveToElement();
            // A self-closing Upgrade has no children and no end tag, so reading on would consume
            // the following nodes.
            if (reader.IsEmptyElement) return;
            while (reader.Read())
            {
                // Stops with the reader on the Upgrade end tag. Text, whitespace and comment nodes
                // are skipped.
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "Upgrade") return;
                if (reader.NodeType != XmlNodeType.Element) continue;
                if (reader.Name == "Rank")
                {
                    data.Ranks.Add(new Rank());
                }
                else if (reader.Name == "Change")
                {
                    // A Change that appears before any Rank opens an implicit first rank. Nesting
                    // is not tracked, so each Change joins the most recently opened Rank.
                    if (data.Ranks.Count == 0) data.Ranks.Add(new Rank());
                    data.Ranks[data.Ranks.Count - 1].Changes.Add(Rank.Change.Read(reader));
                }
            }
        }

        /// <summary>
        /// Adds the annotated resources, then for every change naming data (a [PackageEnum]
        /// attribute) the resources that name stands for in each listed data type.
        /// </summary>
        public override void GetResources(Dictionary<string, ResourceInfo> resources, HashSet<IPackageInfo> visited)
        {
            // An upgrade that is already visited returns at once, which stops reference cycles
            // between data.
            if (visited.Contains(this)) return;
            base.GetResources(resources, visited);
            foreach (Rank rank in Ranks)
            {
                foreach (Rank.Change change in rank.Changes)
                {
                    PackageEnumAttribute packageEnum = Rank.Change.GetPackageEnum(change.Attribute);
                    // Numeric changes, and name changes whose name is empty, refer to no resource.
                    if (packageEnum == null || string.IsNullOrEmpty(change.Text)) continue;
                    // FieldName, when set, replaces the attribute's own name as the member looked
                    // up on each listed type.
                    string memberName = packageEnum.FieldName ?? change.Attribute.ToString();
                    foreach (System.Type type in packageEnum.Types)
                    {
                        // A property wins over a field of the same name. A type that lacks the
                        // member, or whose member has no PackageAttribute, adds nothing.
                        MemberInfo member = (MemberInfo)type.GetProperty(memberName) ?? type.GetField(memberName);
                        PackageAttribute package = member == null ? null : member.GetCustomAttribute<PackageAttribute>();
                        if (package != null) GameDataManager.GetResources(package.Type, change.Text, resources, visited);
                    }
                }
            }
        }
    }
}
