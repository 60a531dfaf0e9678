/*
 * Loads loot tables from an XML file and holds each table's drop-count bounds and its loot
 * entries. readLootXml reads the file as a stream. A LootTable element starts a new table, each
 * Loot element is added to the table currently open, and the table goes into the result when its
 * end tag is read. Every table from one file gets the file name without its extension as its
 * Organization.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using FENRELIX.Code.Helpers;

namespace FENRELIX.Code.DataStructures
{
    public class LootTableData : GameData
    {
        /// <summary>
        /// Both bounds default to 1, and a NumDrops attribute sets both to the same value.
        /// </summary>
        public int NumDropsMin { get; protected set; }
        public int NumDropsMax { get; protected set; }

        public string Organization { get; protected set; }
        
        public List<LootData> m_loot = new List<LootData>();

        public LootTableData(string organization)
            :base()
        {
            Organization = organization;
            NumDropsMin = 1;
            NumDropsMax = 1;
        }

        /// <summary>
        /// Returns the first loot entry's graphic, so the table must hold at least one entry.
        /// </summary>
        public override string getGraphicName()
        {
            return m_loot[0].getGraphicName();
        }

        /// <summary>
        /// The visited set keeps a table from being gathered twice. The table's own packaged
        /// resources are gathered first, then those of each entry.
        /// </summary>
        public override void GetResources(Dictionary<string, ResourceInfo> resources, HashSet<IPackageInfo> visited)
        {
            if (visited.Contains(this))
            {
                return;
            }
            visited.Add(this);
            PackageAttribute.GetResources(this, resources, visited);
            foreach(LootData data in m_loot)
            {
                data.GetResources(resources, visited);
            }
        }

        /// <summary>
        /// Name and NumDrops on LootTable, and Name and Type on Loot, are handled here; every other
        /// attribute goes to GameDataManager.setPropertyByName on the object being built. For
        /// example, a LootTable with Name A and NumDrops 3 gives a table named A whose minimum and
        /// maximum drops are both 3.
        /// </summary>
        public static List<LootTableData> readLootXml(String fileName)
        {
            string tableName = FENRELIX.Code.Helpers.FileFactory.GetFileNameWithoutExtension(fileName);
            List<LootTableData> lootTables = new List<LootTableData>();
            using (XmlTextReader reader = FileFactory.CreateXmlTextReader(fileName))
            {
                LootTableData lt = null;
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            if (reader.Name.Equals("LootTable"))
                            {
                                lt = new LootTableData(tableName);
                                while (reader.MoveToNextAttribute())
                                {
                                    if (reader.Name.Equals("Name"))
                                    {
                                        lt.m_name = reader.ReadContentAsCleanString();
                                    }
                                    else if(reader.Name.Equals("NumDrops"))
                                    {
                                        lt.NumDropsMin = reader.ReadContentAsInt();
                                        lt.NumDropsMax = lt.NumDropsMin; //a single value sets both bounds
                                    }
                                    else
                                    {
                                        GameDataManager.setPropertyByName(lt, reader);
                                    }
                                }
                            }
                            else if(reader.Name.Equals("Loot"))
                            {
                                // Each entry starts from LootData's constructor defaults and is
                                // attached to whichever table is currently open.
                                LootData loot = new LootData();
                                while (reader.MoveToNextAttribute())
                                {
                                    if (reader.Name.Equals("Name"))
                                    {
                                        loot.m_name = reader.ReadContentAsCleanString();
                                    }
                                    else if (reader.Name.Equals("Type"))
                                    {
                                        // Enum parse that ignores case; a type name missing from
                                        // LootType throws.
                                        loot.TypeOfLoot = LootData.getType(reader.ReadContentAsCleanString());
                                    }
                                    else
                                    {
                                        GameDataManager.setPropertyByName(loot, reader);
                                    }
                                }//while get attribs
                                lt.m_loot.Add(loot);
                            }
                            break;
                        // A table is only collected on an explicit end tag. A LootTable written as
                        // an empty element produces no EndElement node with XmlTextReader, so it
                        // is never added.
                        case XmlNodeType.EndElement:
                            if (reader.Name.Equals("LootTable"))
                            {
                                lootTables.Add(lt);
                                lt = null;
                            }
                            break;
                        case XmlNodeType.Attribute:
                        break;
                        case XmlNodeType.Text:
                        break;
                    }
                }//while read
            }
            return lootTables;            
        }
    }
}
