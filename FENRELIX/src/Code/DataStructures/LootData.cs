/*
 * Describes one kind of drop: its LootType, value fields, prerequisites, frequency and cap,
 * packaged graphics and effects, sounds, rumble and pickup motion. Instances are filled from loot
 * XML attributes: Name and Type are set directly and every other attribute is set by property
 * name.
 */
using System;
using FENRELIX.Code.Helpers;
using FENRELIX.Code.DataStructures;

namespace FENRELIX.Code.DataStructures
{
    public class LootData : GameData
    {
        /// <summary>
        /// Values run from 0 in declaration order, and UNKNOWN is the value a new instance holds.
        /// </summary>
        public enum LootType : int
        {
            CASH = 0,
            MATERIALS,
            HEALTH,    
            EXTRA_LIFE,
            WEAPON,
            AMMO,
            UPGRADE,
            BLANK,
            UNKNOWN,
        };

        public LootType TypeOfLoot { get; set; }
        public GameData.Type ThingType { get; set; }

        public float Value { get; protected set; }
        public float ValueTwo { get; protected set; }
        public string UnitPrereq { get; protected set; }
        public string WeaponPrereq { get; protected set; }
        public int NumLevelsCompletePrereq { get; protected set; }

        public int Frequency { get; protected set; }
        public int DynamicFrequencyMin { get; protected set; }
        public int DynamicFrequencyMax { get; protected set; }
        public int Cap { get; protected set; }
   
        [Package]
        public string Graphic { get; protected set; }
        [Package]
        public string Decal { get; protected set; }
        [Package]
        public string UseFx { get; protected set; }
        [Package]
        public string UserFx { get; protected set; }

        public SoundCue UseSound { get; protected set; }

        public float UseRumbleIntensity { get; protected set; }
        public float UseRumbleDuration{ get; protected set; }

        public bool AutoPickup { get; protected set; }
        public float Magnetism { get; protected set; }
        public float Velocity { get; protected set; }
        public float UpwardVelocity { get; protected set; }

        public SoundCue TouchdownSound { get; protected set; }

        public bool PickupSequence { get; protected set; }       
      
        /// <summary>
        /// Frequency defaults to 1, magnetism to 0 and the cap to int.MaxValue; every other member
        /// keeps its type default until the XML sets it.
        /// </summary>
        public LootData()
            : base()
        {
            ThingType = GameData.Type.UNKNOWN;
            TypeOfLoot = LootType.UNKNOWN;
            Frequency = 1;
            Magnetism = 0.0f;
            Cap = int.MaxValue;
        }

        public override string getGraphicName()
        {
            return Graphic;
        }
        /// <summary>
        /// Parses without regard to case, so "cash" gives CASH; a name that is not in LootType
        /// makes Enum.Parse throw ArgumentException.
        /// </summary>
        public static LootData.LootType getType(string name)
        {
            return (LootData.LootType)System.Enum.Parse(typeof(LootData.LootType), name, true);
        }

    }
}
