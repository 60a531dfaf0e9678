/*
 * Holds tuning values for connection paths, starting from constructor defaults that matching XML
 * attributes overwrite through GameDataManager.setPropertyByName. ReadXml walks a whole file and
 * creates one instance per ConnectedPathsData element, returning them in file order. For each
 * EnabledOnMap element it adds the Name to the static EnabledOnMaps list and the
 * ConnectedDataManager.ComputeMapId result to EnabledOnMapIds. Every caller shares these static
 * collections and this code only appends to them, so a second ReadXml call adds to what the first
 * left. The static constructor builds Default once, and ReadXml does not change it.
 */
using System.Collections.Generic;
using System.Xml;
using FENRELIX.Code.Things;
using FENRELIX.Code.Helpers;
using FENRELIX.Code.Players;

namespace FENRELIX.Code.DataStructures
{
    /// <summary>
    /// ConnectedPathsData defines what client connection lines look like in online games.
    /// In each map, if the constants here are not present, the Default connection type is used.
    /// </summary>
    public sealed class ConnectedPathsData
    {
        public string Name { get; private set; }
        public float MinSegmentDist { get; private set; }
        public int MinPathSegments { get; private set; }
        public int MaxPathSegments { get; private set; }
        public int MaxPaths { get; private set; }
        public float PathSpeed { get; private set; }
        public string PathFx { get; private set; }
        public float PathFadeTime { get; private set; }
        public float SpawnRadius { get; private set; }
        public float MaxDistance { get; private set; }
        public float TimeBetweenMovingFx { get; private set; }

        public static ConnectedPathsData Default { get; private set; }
        /// <summary>
        /// Capacity 32 is only a starting size; the list grows and keeps duplicate names in the
        /// order they were read.
        /// </summary>
        public static List<string> EnabledOnMaps = new List<string>(32);
        /// <summary>
        /// Because this is a set, a map id computed twice is stored once, unlike the name list.
        /// </summary>
        public static HashSet<int> EnabledOnMapIds = new HashSet<int>();

        static ConnectedPathsData()
        {
            Default = new ConnectedPathsData();
        }

        /// <summary>
        /// Any attribute missing from an XML element leaves that property at the value set here.
        /// </summary>
        public ConnectedPathsData()
        {
            this.Name = "DefaultDefault";
            this.MinSegmentDist = 15;
            this.MinPathSegments = 224;
            this.MaxPathSegments = 256;
            this.MaxPaths = 200;
            this.PathSpeed = 20;
            this.PathFx = "ConnectedPathMarker";
            this.PathFadeTime = 60;
            this.SpawnRadius = 20f;
            this.MaxDistance = 200f;
            this.TimeBetweenMovingFx = 0.1f;
        }

        public void Read(XmlReader reader)
        {
            // Acts only when the reader is on a ConnectedPathsData element; attributes are
            // consumed one at a time, and child elements are not read here.
            if (reader.Name == "ConnectedPathsData")
            {
                while (reader.MoveToNextAttribute())
                {
                    GameDataManager.setPropertyByName(this, reader);
                }
            }
        }

        public static List<ConnectedPathsData> ReadXml(string fileName)
        {
            var connectedPathsData = new List<ConnectedPathsData>();
            using (var reader = Helpers.FileFactory.CreateXmlTextReader(fileName))
            {
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            if (reader.Name == "ConnectedPathsData")
                            {
                                var data = new ConnectedPathsData();
                                data.Read(reader);
                                connectedPathsData.Add(data);
                            }
                            else if (reader.Name == "EnabledOnMap")
                            {
                                // Only the Name attribute counts; an EnabledOnMap element without
                                // it adds nothing to either collection.
                                while (reader.MoveToNextAttribute())
                                {
                                    if (reader.Name == "Name")
                                    {
                                        string mapName = reader.ReadContentAsString();
                                        EnabledOnMaps.Add(mapName);
                                        int id = ConnectedDataManager.ComputeMapId(mapName);
                                        EnabledOnMapIds.Add(id);
                                    }
                                }
                            }
                            break;
                    }
                }
            }
            return connectedPathsData;
        }
    }

}
