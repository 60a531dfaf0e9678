/*
 * Holds settings for a full-screen effect of type BLOOM or EQ, read from one XML element's
 * attributes. Instances can also be filled by copying another GlobalEffectData.
 */
using System;
using System.Xml;

using FENRELIX.Code.Helpers.Serialization;
using FENRELIX.Code.Helpers;

namespace FENRELIX
{
    public class GlobalEffectData : GameData, IGlobalEffectData
    {
        public enum GlobalEffectType
        {
            BLOOM,
            EQ
        }

        public GlobalEffectType EffectType { get; protected set; }
        public float Fraction { get; protected set; }
        public float FadeIn { get; protected set; }
        public float FadeOut { get; protected set; }
        public float Duration { get; protected set; }
        public string Setting { get; protected set; }
        public SoundCue Sound { get; protected set; }

        /// <summary>
        /// Fraction defaults to 1, so an element without a Fraction attribute gets the full amount.
        /// The other values start at their type defaults.
        /// </summary>
        public GlobalEffectData()
		{
            Fraction = 1.0f;
		}

        /// <summary>
        /// Copies every effect property from an instance of the same type. Any other GameData type
        /// gives an ArgumentException.
        /// </summary>
        public override void Copy(GameData original)
        {
            GlobalEffectData originalData = original as GlobalEffectData;

            if (originalData == null)
                throw new ArgumentException("original is not of type GlobalEffectData: " + original.GetType(), "original");

            EffectType = originalData.EffectType;
            Fraction = originalData.Fraction;
            FadeIn = originalData.FadeIn;
            FadeOut = originalData.FadeOut;
            Duration = originalData.Duration;
            Setting = originalData.Setting;
            Sound = originalData.Sound;
        }

        /// <summary>
        /// The reader must be positioned on the element whose attributes hold the effect. Name is
        /// taken raw, Type is parsed into the enum, and every other attribute is passed to
        /// SetPropertyByName.
        /// </summary>
        public static void read(GlobalEffectData effectData, XmlTextReader reader)
        {
            while (reader.MoveToNextAttribute())
            {
                if (reader.Name.Equals("Name"))
                {
                    effectData.Name = reader.Value;
                }
                else if (reader.Name.Equals("Type"))
                {
                    effectData.EffectType = getEffectType(reader.ReadContentAsCleanString());
                }
                // Custom Properties
                else
                {
                    reader.SetPropertyByName(effectData);
                }
            }
        }

        public static GlobalEffectType getEffectType(string name)
        {
            // The parse ignores case, so "bloom" gives BLOOM. A name matching no member throws
            // ArgumentException.
            return (GlobalEffectType)Enum.Parse(typeof(GlobalEffectType), name, true);
        }
    }
}
