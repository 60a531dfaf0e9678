/*
 * Describes a thing's look and footprint and fills that description from XML. Read is the entry
 * point: ReadAttributes passes each attribute of the Thing element by name to
 * XmlGameDataReader.SetProperty, then child elements are handled until the closing Thing tag.
 * Interact, Light3D, Metering and ColorMask each have their own helper, and each helper leaves the
 * reader on its element so Read's loop continues from there. GetResources then reports the values
 * marked [Package], and those of Interact, to the resource collection.
 */
using System.Collections.Generic;
using System.Xml;
using FENRELIX.Code.Helpers;
using FENRELIX.Code.Helpers.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FENRELIX.Code.DataStructures
{
    /// <summary>
    /// How a thing looks and occupies the map: graphic, scale, shape (Points), shadow, light and
    /// selection extents. Read from a Thing element whose Point and OccluderPoint children give
    /// the shapes.
    /// </summary>
    public class ThingData : IPackageInfo
    {
        /// <summary>
        /// [Package] marks the string values that GetResources collects by passing this instance to
        /// PackageAttribute.GetResources.
        /// </summary>
        [Package]
        public string Graphic { get; set; }
        [Package]
        public string FidgetGraphic { get; set; }
        [Package]
        public string ActivateGraphic { get; set; }
        [Package]
        public string TouchdownGraphic { get; set; }
        [Package]
        public string ImpulsedAnimation { get; set; }
        public float Scale { get; set; }
        public float MinScale { get; set; }
        public float MaxScale { get; set; }
        public Vector2 Offset { get; set; }
        public float OffsetZ { get; set; }
        public float StartAngle { get; set; }
        public Color Color { get; set; }
        public float Hue { get; set; }
        public float Saturation { get; set; }
        public float Value { get; set; }
        public float Ambient { get; set; }
        public Material Material { get; set; }
        public RenderMeshType MeshType { get; set; }
        public bool Invisible { get; set; }
        public bool RotateGeometry { get; set; }
        public bool ZShiftGeometry { get; set; }
        public bool EditorOutlineDrawBounds { get; set; }
        public bool DrawEmbeddedBehind { get; set; }
        public List<Point> Points { get; set; }
        public List<Point> OccluderPoints { get; set; }

        [Package]
        public string Shadow { get; set; }
        public float ShadowScale { get; set; }
        public ShadowAutoScaleType ShadowAutoScale { get; set; }
        public Vector2 m_shadowOffset;

        [Package]
        public string Light { get; set; }
        public bool Light3D { get; set; }
        public Color Light3DColor { get; set; }
        public float Light3DIntensity { get; set; }
        public float Light3DRadius { get; set; }
        public float Light3DZ { get; set; }

        [Package]
        public string ColorMask { get; set; }
        public float ColorMaskRatio { get; set; }
        public float ColorMaskEmissiveRatio { get; set; }

        public float SelectionRadius { get; set; }
        public float SelectionWidth { get; set; }
        public float SelectionHeight { get; set; }
        public float SelectionShiftY { get; set; }
        public bool CanSelectSelf { get; set; }
        public float OverheadOffset { get; set; }

        public SoundCue TouchdownSound { get; set; }
        public float ImpulsingSoundFadeOutDuration { get; set; }
        public float TerminalVelocity { get; set; }
        public float BounceUpwardForce { get; set; }
        public bool ImmuneToVacuum { get; set; }

        public InteractData Interact { get; set; }
        public MeteringData Metering { get; set; }

        public ThingData()
        {
            // Defaults for omitted attributes: scale 1, white with full ambient, drawn as a
            // billboard, and empty point lists that Read appends to.
            Scale = 1f;
            Color = Color.White;
            Ambient = 1f;
            MeshType = RenderMeshType.Billboard;
            ShadowScale = 1f;
            Light3DColor = Color.White;
            Light3DIntensity = 1f;
            CanSelectSelf = true;
            TerminalVelocity = 1000f;
            Points = new List<Point>();
            OccluderPoints = new List<Point>();
        }

        public ThingData(ThingData original)
        {
            Copy(original);
        }

        /// <summary>
        /// Takes every value of original; the point lists become copies, the Interact and
        /// Metering settings are shared.
        /// </summary>
        public void Copy(ThingData original)
        {
            GameDataReader.CopyFields(this, original);
        }

        /// <summary>
        /// Applies the Thing element's attributes, then reads its children up to its end tag.
        /// </summary>
        public static void Read(ThingData data, XmlTextReader reader, string fileName)
        {
            // An empty Thing element has no end tag, so returning here keeps the loop below from
            // reading on into the elements after it.
            if (ReadAttributes(data, reader, fileName)) return;
            while (reader.Read())
            {
                // Stops on the Thing end tag and leaves the reader there for the caller; text,
                // whitespace and other end tags are passed over by the next check.
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "Thing") return;
                if (reader.NodeType != XmlNodeType.Element) continue;
                // Elements with names not listed here are ignored.
                switch (reader.Name)
                {
                    // Each Point appends to the list, so the shape keeps the order of the file.
                    case "Point": data.Points.Add(reader.ReadPoint()); break;
                    case "OccluderPoint": data.OccluderPoints.Add(reader.ReadPoint()); break;
                    case "Color": data.Color = reader.ReadColor(data.Color); break;
                    case "Material": data.Material = MaterialManager.CreateFromXml(reader); break;
                    case "Interact": ReadInteract(data, reader); break;
                    case "Light3D": ReadLight3D(data, reader); break;
                    case "Metering": ReadMetering(data, reader); break;
                    case "ColorMask": ReadColorMask(data, reader); break;
                }
            }
        }

        /// <summary>
        /// Returns whether the element has no children.
        /// </summary>
        private static bool ReadAttributes(object data, XmlReader reader, string fileName)
        {
            while (reader.MoveToNextAttribute())
            {
                // fileName is passed along with every attribute to SetProperty.
                XmlGameDataReader.SetProperty(reader, data, fileName);
            }
            // Moving back is needed because IsEmptyElement reports false while the reader sits on
            // an attribute; it also leaves the caller on the element.
            reader.MoveToElement();
            return reader.IsEmptyElement;
        }

        public static void ReadInteract(ThingData data, XmlTextReader reader)
        {
            data.Interact = new InteractData();
            // Only the attributes are read, and whether the element is empty is not used here.
            ReadAttributes(data.Interact, reader, string.Empty);
        }

        /// <summary>
        /// A Light3D element makes the thing a 3D light; its Color, Intensity, Radius and Z
        /// attributes set the Light3D values.
        /// </summary>
        public static void ReadLight3D(ThingData data, XmlTextReader reader)
        {
            // Set before the attributes are read, so even an element with none turns the 3D light
            // on, with the constructor's white color and intensity 1.
            data.Light3D = true;
            while (reader.MoveToNextAttribute())
            {
                if (reader.Name == "Color") data.Light3DColor = GameDataManager.GetColor(reader.ReadContentAsCleanString());
                else if (reader.Name == "Intensity") data.Light3DIntensity = reader.ReadContentAsFloat();
                else if (reader.Name == "Radius") data.Light3DRadius = reader.ReadContentAsFloat();
                else if (reader.Name == "Z") data.Light3DZ = reader.ReadContentAsFloat();
            }
            // Returns the reader to the element so Read's loop continues from it; unknown
            // attribute names are passed over.
            reader.MoveToElement();
        }

        public static void ReadMetering(ThingData data, XmlTextReader reader)
        {
            data.Metering = new MeteringData();
            // MeteringData.read reads up to a closing Metering tag, which an empty element lacks.
            if (reader.IsEmptyElement) reader.SetAllPropertiesByName(data.Metering);
            else MeteringData.read(data.Metering, reader);
        }

        /// <summary>
        /// A ColorMask element names the mask texture (Graphic) and its Ratio and EmissiveRatio.
        /// </summary>
        public static void ReadColorMask(ThingData data, XmlTextReader reader)
        {
            while (reader.MoveToNextAttribute())
            {
                if (reader.Name == "Graphic") data.ColorMask = reader.ReadContentAsCleanString();
                else if (reader.Name == "Ratio") data.ColorMaskRatio = reader.ReadContentAsFloat();
                else if (reader.Name == "EmissiveRatio") data.ColorMaskEmissiveRatio = reader.ReadContentAsFloat();
            }
            // Leaves the reader on the element as ReadLight3D does; attributes other than the
            // three are ignored.
            reader.MoveToElement();
        }

        public void GetResources(Dictionary<string, ResourceInfo> resources, HashSet<IPackageInfo> visited)
        {
            // visited.Add fails for an instance already seen, so one shared by several things,
            // such as an Interact setting given to copies, is reported once and cycles end.
            if (!visited.Add(this)) return;
            PackageAttribute.GetResources(this, resources, visited);
            // Interact is the only nested setting walked here; it is null when the element had no
            // Interact child.
            if (Interact != null) Interact.GetResources(resources, visited);
        }
    }
}
