/*
 * Describes a conversation: its title, speaker graphics and voices, prerequisite names, sounds,
 * and the ordered Line entries spoken in it. read parses an XML file and turns each Conversation
 * element into a new instance whose attributes are applied with GameDataManager.setPropertyByName.
 * Each Line element becomes a Line appended to the most recent Conversation read. Conversations
 * are returned in file order.
 */
using System.Collections.Generic;
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.Helpers;

namespace FENRELIX
{
    public class ConversationData : GameData
    {
        [Package]
        public string Title { get; protected set; }
        [Package]
        public string LeftGraphic { get; protected set; }
        [Package]
        public string RightGraphic { get; protected set; }
        public string Loot { get; protected set; }
        public float Elasticity { get; protected set; }
        public bool DissolveSpeakerOnComplete { get; protected set; }
        public string SchematicPrerequisite { get; protected set; }
        public string StructurePrerequisite { get; protected set; }
        public string ConversationPrerequisite { get; protected set; }
        public string EquippedWeaponPrerequisite { get; protected set; }
        public float MaxPlayerHealth { get; protected set; }
        public string LeftVoice { get; protected set; }
        public string LeftVoiceDone { get; protected set; }
        public string RightVoice { get; protected set; }
        public string RightVoiceDone { get; protected set; }
        [Package]
        public string CursorGraphic { get; protected set; }
        public float CursorScale { get; protected set; }
        [Package]
        public string Animation { get; protected set; }
        public SoundCue Sound { get; protected set; }
        public SoundCue Narration { get; protected set; }
        [Package]
        public string IconGraphic { get; protected set; }

        /// <summary>
        /// Holds lines in the order their Line elements appear after this conversation's element.
        /// </summary>
        public List<Line> m_lines = new List<Line>();

        public ConversationData()
        {
            // Properties not set here start at their type defaults: null strings and sounds, zero
            // floats such as MaxPlayerHealth, and false.
            Elasticity = 2000f;
            DissolveSpeakerOnComplete = false;
            CursorScale = .75f;
            IconGraphic = "GUI\\Lock02";
        }

        public static List<ConversationData> read(string fileName)
        {
            List<ConversationData> data = new List<ConversationData>();
            using (var reader = Code.Helpers.FileFactory.CreateXmlTextReader(fileName))
            {
                // current tracks the last Conversation seen, so a Line attaches to it whether or
                // not the Line is nested inside that element in the XML.
                ConversationData current = null;
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case System.Xml.XmlNodeType.Element:
                            if (reader.Name.Equals("Conversation"))
                            {
                                current = new ConversationData();
                                while (reader.MoveToNextAttribute())
                                {
                                    GameDataManager.setPropertyByName(current, reader);
                                }
                                data.Add(current);
                            }
                            else if (reader.Name.Equals("Line"))
                            {
                                Line line = new Line();
                                // A Line must come after some Conversation element; before one,
                                // current is still null and this line throws. The line is added
                                // before its attributes are set, which works because the list
                                // holds the same object.
                                current.m_lines.Add(line);
                                while (reader.MoveToNextAttribute())
                                {
                                    GameDataManager.setPropertyByName(line, reader);
                                }
                            }
                            break;
                    }
                }
            }
            return data;
        }

        /// <summary>
        /// Text and Side have private setters and are assigned in read via setPropertyByName; Side
        /// stays AUTO, the enum's first member, when no Side attribute is given.
        /// </summary>
        public class Line
        {
            public string Text { get; private set; }
            public enum Sides
            {
                AUTO, LEFT, RIGHT
            }
            public Sides Side { get; private set; }
        }
    }
}
