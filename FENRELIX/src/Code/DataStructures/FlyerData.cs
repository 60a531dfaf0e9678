/*
 * Holds the tuning values for one set of spawned moving sprites: spawn limits, speed, angle and
 * rotation ranges, lifetimes, intensity cycling, lighting and per-texture color and material. The
 * static read parses an XML file into a list of these objects, one per FlyerSettings element.
 * Layer and Texture elements that follow are attached to the most recently read FlyerSettings.
 * Each Texture's Path attribute grows three parallel lists together, and the color and material
 * attributes after it adjust the newest entry. GetResources then reports each texture path as an
 * Animation resource.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.ComponentModel;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using FENRELIX;
using FENRELIX.Code.Helpers.Serialization;
using FENRELIX.Code.Helpers;
using FENRELIX.Code.Platform;

namespace FENRELIX.Code.DataStructures
{
    public class FlyerData : GameData
    {
        #region Various

        public int MaxFlyers
        { get; protected set; }
        public float MinTimeBetweenSpawns
        { get; protected set; }
        public float Speed
        { get; protected set; }
        public float MinSpeed
        { get; protected set; }
        public float MaxSpeed
        { get; protected set; }
        [TypeConverter(typeof(AngleConverter))]
        public float MinAngle
        { get; set; }   // For some reason, setters don't load automatically unless it's also a getter.
        [TypeConverter(typeof(AngleConverter))]
        public float MaxAngle
        { get; protected set; }
        [TypeConverter(typeof(AngleConverter))]
        public float MinRotation
        { get; protected set; }
        [TypeConverter(typeof(AngleConverter))]
        public float MaxRotation
        { get; protected set; }
        public bool SnapOrthogonal
        { get; protected set; }
        public float MinLifetime
        { get; protected set; }
        public float MaxLifetime
        { get; protected set; }
        
        #endregion

        #region Layer Framework

        /// <summary>
        /// One Layer is built for each Layer element and appended, in document order, to the Layers
        /// list of the most recently read FlyerSettings.
        /// </summary>
        public class Layer
        {
            public float Opacity
            { get; set; }
            public float Scale
            { get; set; }
            public float Speed
            { get; set; }

            public Layer()
            { }
        };

        #endregion

        #region Textures, Opacity, Scale, Speed

        /// <summary>
        /// TexturePaths, Colors and Materials are parallel lists: index i in each describes the
        /// same texture. read appends to all three together, so their counts stay equal.
        /// </summary>
        public List<string> TexturePaths
        { get; set; }
        public List<Color> Colors
        { get; set; }
        public List<Material> Materials
        { get; set; }
        public List<Layer> Layers
        { get; set; }

        #endregion

        #region Intensity / Opacity

        public float MinIntensity
        { get; protected set; }
        public float MaxIntensity
        { get; protected set; }
        public float MinTransitionTime
        { get; protected set; }
        public float MaxTransitionTime
        { get; protected set; }
        public float MinIntensityTime
        { get; protected set; }
        public float MaxIntensityTime
        { get; protected set; }
        public float FadeInTime
        { get; protected set; }
        public float FadeOutTime
        { get; protected set; }

        #endregion

        #region Visual Effects Management

        public bool UseLightEffect
        { get; protected set; }
        public float RefractRate
        { get; protected set; }
        public float RefractAmount
        { get; protected set; }

        #endregion

        #region Spawning

        public bool RandomFlipHorizontal
        { get; protected set; }
        public bool RandomFlipVertical
        { get; protected set; }
        public bool UseWorldLocation
        { get; protected set; }
        public bool CameraWrap
        { get; protected set; }
        public bool SpawnAtScreenEdges
        { get; protected set; }

        #endregion

        #region Material Properties (Virtual Lighting)

        public float Ambient
        {
            get;
            protected set;
        }
        public float Diffuse
        {
            get;
            protected set;
        }
        public float Directionality
        {
            get;
            protected set;
        }

        #endregion

        /// <summary>
        /// The lists start empty so read can append to them. The defaults set here stand for any
        /// attribute the XML leaves out, since read fills properties only after construction.
        /// Properties not set here keep the C# default, so for example MaxFlyers is 0 and
        /// FadeInTime is 0.
        /// </summary>
        public FlyerData() 
        {
            TexturePaths = new List<string>();
            Colors = new List<Color>();
            Materials = new List<Material>();
            Layers = new List<Layer>();

            MinIntensity = 0.4f;
            MaxIntensity = 1.0f;

            MinTransitionTime = 1.0f;
            MaxTransitionTime = 5.0f;

            MinIntensityTime = 5.0f;
            MaxIntensityTime = 20.0f;

            UseWorldLocation = false;
            CameraWrap = true;

            SnapOrthogonal = false;
            SpawnAtScreenEdges = true;

            FadeOutTime = 1.0f;
        }

        public override void Copy(GameData original)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns the flyer data in document order, or an empty list when the file has no
        /// FlyerSettings element. A Layer or Texture element must come after some FlyerSettings
        /// element, because it is attached through flyerData.
        /// </summary>
        public static List<FlyerData> read(string fileName)
        {
            List<FlyerData> flyerDataList = new List<FlyerData>();
            
            using (XmlTextReader reader = PlatformFile.CreateXmlTextReader(fileName))
            {
                // Tracks the newest FlyerSettings. Element depth is not checked, so any later
                // Layer or Texture attaches here, whether or not it is nested inside that element.
                FlyerData flyerData = null;

                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            {
                                if (reader.Name.Equals("FlyerSettings"))
                                {
                                    // Create New Flyer Data
                                    flyerData = new FlyerData();

                                    // Push Data Read Into Actual Objects
                                    reader.SetAllPropertiesByName(flyerData);

                                    flyerDataList.Add(flyerData);
                                    break;
                                }
                                if (reader.Name.Equals("Layer"))
                                {
                                    Layer newLayer = new Layer();
                                    reader.SetAllPropertiesByName(newLayer);

                                    flyerData.Layers.Add(newLayer);

                                    break;
                                }
                                // Attributes are visited in document order, and Path must come
                                // first on each Texture. The color and material attributes change
                                // the last list entry, which belongs to the previous texture or
                                // does not exist yet. For example, <Texture Path="a" Red="0.5"/>
                                // gives TexturePaths ["a"] and Colors [White with red set from
                                // 0.5].
                                if (reader.Name.Equals("Texture"))
                                {
                                    while (reader.MoveToNextAttribute())
                                    {
                                        if (reader.Name.Equals("Path"))
                                        {
                                            string trimmedFileName = reader.ReadContentAsCleanString();

                                            flyerData.TexturePaths.Add(trimmedFileName);
                                            // White and a fresh Material are the per-texture
                                            // defaults that any later attributes on the same
                                            // element override.
                                            flyerData.Colors.Add(Color.White);
                                            flyerData.Materials.Add(new Material());
                                        }
                                        // COLORS
                                        else if (reader.Name.Equals("Red"))
                                        {
                                            float colorVal = reader.ReadContentAsFloat();
                                            // Color is a value type, so the adjusted copy returned
                                            // by setRed has to be written back into the list slot,
                                            // or the change would be lost.
                                            flyerData.Colors[flyerData.Colors.Count-1] =
                                                flyerData.Colors[flyerData.Colors.Count - 1].setRed(colorVal);
                                        }
                                        else if (reader.Name.Equals("Green"))
                                        {
                                            float colorVal = reader.ReadContentAsFloat();
                                            flyerData.Colors[flyerData.Colors.Count - 1] =
                                                flyerData.Colors[flyerData.Colors.Count - 1].setGreen(colorVal);
                                        }
                                        else if (reader.Name.Equals("Blue"))
                                        {
                                            float colorVal = reader.ReadContentAsFloat();
                                            flyerData.Colors[flyerData.Colors.Count - 1] =
                                                flyerData.Colors[flyerData.Colors.Count - 1].setBlue(colorVal);
                                        }
                                        // MATERIALS
                                        else if (reader.Name.Equals("Ambient"))
                                        {
                                            float matVal = reader.ReadContentAsFloat();
                                            // Materials entries are changed in place. This
                                            // compiles only because Material is a reference type,
                                            // so the object in the list itself is updated.
                                            flyerData.Materials[flyerData.Materials.Count - 1].Ambient = matVal;
                                        }
                                        else if (reader.Name.Equals("Diffuse"))
                                        {
                                            float matVal = reader.ReadContentAsFloat();
                                            flyerData.Materials[flyerData.Materials.Count - 1].Diffuse = matVal;
                                        }
                                        else if (reader.Name.Equals("Directionality"))
                                        {
                                            float matVal = reader.ReadContentAsFloat();
                                            flyerData.Materials[flyerData.Materials.Count - 1].Directionality = matVal;
                                        }
                                    }
                                    break;
                                }

                                // Elements other than FlyerSettings, Layer and Texture are
                                // skipped.
                                break;
                            }
                    }
                }
            }

            return flyerDataList;
        }

        /// <summary>
        /// this is added to visited before anything else is walked, so a repeat visit through the
        /// same set returns at once. Each texture path is then resolved as Animation data.
        /// </summary>
        public override void GetResources(Dictionary<string, ResourceInfo> resources, HashSet<IPackageInfo> visited)
        {
            if (visited.Contains(this))
                return;
            visited.Add(this);

            PackageAttribute.GetResources(this, resources, visited);

            foreach (string texturePath in TexturePaths)
            {
                GameDataManager.GetResources(GameDataType.Animation, texturePath, resources, visited);
            }
        }
    }
}
