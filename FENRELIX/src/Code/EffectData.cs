using System;
using System.Xml;
using FENRELIX.Code.Helpers;
using FENRELIX.Code.Helpers.Serialization;

namespace FENRELIX.Code
{
    /// <summary>
    /// An effect a weapon or damage field puts on the units it hits, read from an Effect element.
    /// </summary>
    public class EffectData : GameData
    {
        public enum EffectType
        {
            UNKNOWN,
            GRIP,
            STUN,
            SLOW,
        }

        public EffectType m_type;

        public bool Active { get; set; }
        public float Duration { get; set; }
        public float Amount { get; set; }
        public bool HaltOnEnd { get; set; }
        [Package]
        public string Graphic { get; set; }

        public EffectData()
        {
            Active = true;
        }

        /// <summary>
        /// Reads the Effect element's attributes; Type names the effect type.
        /// </summary>
        public static void read(EffectData data, XmlReader reader)
        {
            while (reader.MoveToNextAttribute())
            {
                if (reader.Name == "Name") data.Name = reader.ReadContentAsCleanString();
                else if (reader.Name == "Type") data.m_type = (EffectType)Enum.Parse(typeof(EffectType), reader.Value, true);
                else XmlGameDataReader.SetProperty(reader, data, string.Empty);
            }
            reader.MoveToElement();
        }
    }
}
