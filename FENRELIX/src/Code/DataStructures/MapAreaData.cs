/*
 * Holds the border look and timing for a map area: graphic, material, spacing, trace effect speeds
 * and counts, scale, fade time, width, and the obstacles placed along it. ReadXml walks a file and
 * creates a new instance for each MapArea element, so every entry starts from the constructor's
 * values and only the attributes present in the XML change them. Read handles those attributes,
 * resolving BorderMaterial by name and passing every other attribute to SetPropertyByName. A later
 * BorderMaterial child element replaces the material of the most recent entry. Default is one
 * shared instance built once with the constructor's values.
 */
namespace FENRELIX.Code.DataStructures
{
    using System.Collections.Generic;
    using System.Xml;

    using FENRELIX.Code.Helpers;
    using FENRELIX.Code.Platform;

    using Microsoft.Xna.Framework.Graphics;

    public sealed class MapAreaData : GameData
    {
        private string borderGraphic;

        private Material borderMaterial;

        private int borderSpacing;

        private string borderTraceFx;

        private float borderFirstTraceSpeed;

        private float borderTraceSpeed;

        private int borderTraceCount;

        private float borderTraceSpawnTime;

        private bool borderTraceBidirectional;

        private float borderScale;

        private string borderAttachObstacle;

        private string borderAttachObstacleHorizontal;

        private string borderAttachObstacleVertical;

        private float borderFadeTime;

        private int borderWidth;

        private float borderTraceFxSpawnInterval;
        #region Properties

        /// <summary>
        /// The properties carrying the Package attribute hold names as strings, not loaded objects;
        /// the three obstacle properties also pass GameDataType.Obstacle to the attribute.
        /// </summary>
        [Package]
        public string BorderGraphic { get { return this.borderGraphic; } private set { this.borderGraphic = value; } }

        /// <summary>
        /// BorderMaterial has no Package attribute and holds a Material object rather than a name;
        /// Read and ReadXml both obtain it through MaterialManager.
        /// </summary>
        public Material BorderMaterial { get { return this.borderMaterial; } private set { this.borderMaterial = value; } }

        public int BorderSpacing { get { return this.borderSpacing; } private set { this.borderSpacing = value; } }

        [Package]
        public string BorderTraceFx { get { return this.borderTraceFx; } private set { this.borderTraceFx = value; } }

        public float BorderFirstTraceSpeed { get { return this.borderFirstTraceSpeed; } private set { this.borderFirstTraceSpeed = value; } }

        public float BorderTraceSpeed { get { return this.borderTraceSpeed; } private set { this.borderTraceSpeed = value; } }

        public int BorderTraceCount { get { return this.borderTraceCount; } private set { this.borderTraceCount = value; } }

        public float BorderTraceSpawnTime { get { return this.borderTraceSpawnTime; } private set { this.borderTraceSpawnTime = value; } }

        public bool BorderTraceBidirectional { get { return this.borderTraceBidirectional; } private set { this.borderTraceBidirectional = value; } }

        public float BorderScale { get { return this.borderScale; } private set { this.borderScale = value; } }

        /// <summary>
        /// Exposes the borderAttachObstacle field under a different name, and the horizontal and
        /// vertical variants below do the same with their fields.
        /// </summary>
        [Package(GameDataType.Obstacle)]
        public string BorderObstacle { get { return this.borderAttachObstacle; } private set { this.borderAttachObstacle = value; } }

        [Package(GameDataType.Obstacle)]
        public string BorderObstacleHorizontal { get { return this.borderAttachObstacleHorizontal; } private set { this.borderAttachObstacleHorizontal = value; } }

        [Package(GameDataType.Obstacle)]
        public string BorderObstacleVertical { get { return this.borderAttachObstacleVertical; } private set { this.borderAttachObstacleVertical = value; } }

        public float BorderFadeTime { get { return this.borderFadeTime; } private set { this.borderFadeTime = value; } }

        public int BorderWidth { get { return this.borderWidth; } private set { this.borderWidth = value; } }

        public float BorderTraceFxSpawnInterval
        {
            get { return this.borderTraceFxSpawnInterval; }
            private set { this.borderTraceFxSpawnInterval = value; }
        }

        /// <summary>
        /// Set once by the static constructor and not replaced in this class, so every caller sees
        /// the same instance with the constructor's values.
        /// </summary>
        public static  MapAreaData Default { get; private set; }
        #endregion
        static MapAreaData()
        {
            Default = new MapAreaData();
        }
        /// <summary>
        /// Every border field gets a value here, and ReadXml relies on this because it builds each
        /// entry with this constructor and then overwrites only the attributes found in the file.
        /// For example, a MapArea element with only BorderWidth="6" keeps BorderSpacing 2,
        /// BorderScale 1 and the emissive material.
        /// </summary>
        public MapAreaData()
        {
            this.Name = "DefaultDefault";
            this.BorderObstacle = "VirusWall";
            this.BorderObstacleHorizontal = "VirusWallHorizontal";
            this.BorderObstacleVertical = "VirusWallVertical";
            this.BorderGraphic = @"Particles\particle_isoSquare_01";
            this.BorderSpacing = 2;
            this.BorderTraceSpeed = 200;
            this.BorderFirstTraceSpeed = 2000;
            this.BorderTraceCount = 1;
            this.BorderTraceSpawnTime = 0.25f;
            this.BorderTraceBidirectional = true;
            this.BorderScale = 1;
            this.BorderMaterial = MaterialManager.Emissive;
            this.BorderFadeTime = .25f;
            this.BorderWidth = 4;
            this.BorderTraceFxSpawnInterval = .0166666f;
        }

        public void Read(XmlReader reader)
        {
            // Precondition: the reader sits on a MapArea element; on any other node nothing is
            // read.
            if (reader.Name != "MapArea") return;
            // MoveToNextAttribute steps through the element's attributes one at a time. When it
            // returns false the reader stays on the last attribute, or on the element if it has
            // none, and ReadXml's next Read continues from there into the element's content.
            while (reader.MoveToNextAttribute())
            {
                if (reader.Name == "BorderMaterial")
                {
                    // For an attribute node the content is just its value text, which
                    // MaterialManager.FromName turns into a material.
                    string material = reader.ReadContentAsString();
                    this.BorderMaterial = MaterialManager.FromName(material);
                }
                else
                {
                    // The reader is still positioned on this attribute, so its name and value are
                    // what get applied to this object.
                    reader.SetPropertyByName(this);
                }
            }
        }
        /// <summary>
        /// Returns the entries in document order, and a file with no MapArea elements yields an
        /// empty list. The using block disposes the reader even if reading throws.
        /// </summary>
        public static List<MapAreaData> ReadXml(string fileName)
        {
            List<MapAreaData> datas = new List<MapAreaData>();
            using (XmlReader reader = PlatformFile.CreateXmlTextReader(fileName))
            {
                // Tracks the entry opened most recently, so a BorderMaterial element that follows
                // attaches to it rather than to a new object.
                MapAreaData mapAreaData = null;
                while (reader.Read())
                {
                    // Only element start nodes are acted on; text, comments and end elements fall
                    // through the switch.
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            if (reader.Name == "MapArea")
                            {
                                mapAreaData = new MapAreaData();
                                mapAreaData.Read(reader);
                                datas.Add(mapAreaData);
                            }
                            else if (reader.Name == "BorderMaterial")
                            {
                                // This element comes after the MapArea attributes in document
                                // order, so it overrides both the constructor's emissive material
                                // and any BorderMaterial attribute.
                                mapAreaData.BorderMaterial = MaterialManager.CreateFromXml(reader);
                            }
                            break;
                    }
                }
            }
            return datas;
        }

    }
}
