/*
 * Holds everything a unit adds to an obstacle: the weapon name list and the single weapons fired
 * on particular events, its graphics, its movement and passing tuning, and its AI entries. ReadXml
 * hands XmlGameDataReader a factory that sets the organization, plus ReadChild for child elements.
 * ReadChild writes the obstacle parts in place and merges Upgrade, MoveAI and AttackAI entries by
 * name, so a later entry with the same name replaces the earlier one. Copy copies the obstacle
 * part first and then the unit values. GetResources walks the base, thing, life, upgrades and
 * listed weapons, sharing one visited set.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.Helpers;
using FENRELIX.Code.Helpers.Serialization;

namespace FENRELIX.Code
{
    /// <summary>
    /// A unit: an obstacle that moves, fights and thinks. Read from a Unit element of
    /// Content/Game/Units with the obstacle's children (Thing, Life, Upgrade, PlayerUnitData, ...)
    /// plus MoveAI, AttackAI and TargetAI children; WeaponNames lists its weapons.
    /// </summary>
    public class UnitData : ObstacleData
    {
        /// <summary>
        /// GetResources resolves only these names through GameDataManager. The single event weapons
        /// below are not walked by it.
        /// </summary>
        public List<string> WeaponNames { get; set; }
        [Package(GameDataType.Weapon)] public string OnHitWeapon { get; set; }
        [Package(GameDataType.Weapon)] public string OnCounterWeapon { get; set; }
        [Package(GameDataType.Weapon)] public string OnRangedCounterWeapon { get; set; }
        [Package(GameDataType.Weapon)] public string OnBlockWeapon { get; set; }
        [Package(GameDataType.Weapon)] public string OnRangedBlockWeapon { get; set; }
        [Package(GameDataType.Weapon)] public string OnStunWeapon { get; set; }
        [Package(GameDataType.Weapon)] public string OnSpawnWeapon { get; set; }
        [Package(GameDataType.Weapon)] public string OnHatchWeapon { get; set; }
        [Package(GameDataType.Weapon)] public string OnDeathWeapon { get; set; }
        [Package(GameDataType.Weapon)] public string OnTouchdownWeapon { get; set; }
        [Package(GameDataType.Weapon)] public string OnSpikeWeapon { get; set; }
        [Package(GameDataType.Weapon)] public string OnKillWeapon { get; set; }
        [Package(GameDataType.Weapon)] public string CollisionWeapon { get; set; }
        [Package(GameDataType.Weapon)] public string FacedByTargetWeapon { get; set; }
        [Package(GameDataType.Weapon)] public string ContinuousWeapon { get; set; }
        [Package(GameDataType.Weapon)] public string AirborneWeapon { get; set; }
        [Package(GameDataType.Weapon)] public string AirborneCastWeapon { get; set; }
        [Package(GameDataType.Weapon)] public string ThrowWeapon { get; set; }
        [Package(GameDataType.Weapon)] public string LowHealthWeapon { get; set; }
        [Package(GameDataType.Weapon)] public string MovingWeapon { get; set; }
        [Package(GameDataType.Weapon)] public string LastStandWeapon { get; set; }
        [Package(GameDataType.Weapon)] public string OnFiredAtWeapon { get; set; }

        [Package] public string Portrait { get; set; }
        [Package] public string MoveGraphic { get; set; }
        [Package] public string MaxSpeedAnimation { get; set; }
        [Package] public string StartGraphic { get; set; }
        [Package] public string StopGraphic { get; set; }
        [Package] public string IdleGraphic { get; set; }
        [Package] public string FlyingGraphic { get; set; }
        [Package] public string PassAnimation { get; set; }
        [Package] public string ReceiveAnimation { get; set; }
        public SoundCue NoPassSound { get; set; }

        public int ScoreValue { get; set; }
        public float VisionRange { get; set; }
        public float MaxStamina { get; set; }
        public float PerfectChargeBonus { get; set; }
        public float Acceleration { get; set; }
        public float Deceleration { get; set; }
        public float VerticalAcceleration { get; set; }
        public float VerticalDeceleration { get; set; }
        public bool InstantVerticalAcceleration { get; set; }
        public float MaxImpulseDuration { get; set; }
        public bool ImpulseRotation { get; set; }
        public bool StopOnDime { get; set; }
        public bool ImmuneToStun { get; set; }
        public bool CollideWithUnits { get; set; }
        public bool CollideWithObstacles { get; set; }
        public float UseReach { get; set; }
        public float PassTime { get; set; }
        public float MinPassAngle { get; set; }
        public float RePassFraction { get; set; }
        public float HeightLineScalar { get; set; }
        public float BallPath { get; set; }

        /// <summary>
        /// These stay unique by name because ReadChild removes an entry before adding one with the
        /// same name. GetAttackAI's Find therefore returns at most one match.
        /// </summary>
        public List<MoveAIData> MoveAIs { get; set; }
        public List<AttackAIData> AttackAIs { get; set; }
        /// <summary>
        /// Only one target AI is kept. A later TargetAI child replaces this one outright instead of
        /// being merged by name.
        /// </summary>
        public TargetAIData m_targetAIData;

        /// <summary>
        /// Chains to the organization constructor with an empty organization, so both constructors
        /// set the same defaults.
        /// </summary>
        public UnitData() : this("")
        {
        }

        public UnitData(string organization) : base(organization)
        {
            // The lists are created empty here, so ReadChild, GetAttackAI and GetResources never
            // meet a null list. Vision range, perfect charge bonus and both collision flags are
            // defaults that an element without those attributes keeps.
            WeaponNames = new List<string>();
            MoveAIs = new List<MoveAIData>();
            AttackAIs = new List<AttackAIData>();
            VisionRange = 1000f;
            PerfectChargeBonus = 1f;
            CollideWithUnits = true;
            CollideWithObstacles = true;
        }

        /// <summary>
        /// The unit's ThingData, under the field name thing code reads.
        /// </summary>
        public ThingData m_thingData
        {
            // Returns the inherited ThingData object itself, so changes made through either name
            // affect the same data.
            get { return ThingData; }
        }

        /// <summary>
        /// The obstacle part as ObstacleData.Copy does, then every unit value.
        /// </summary>
        public override void Copy(GameData original)
        {
            // The as-cast gives null for any other type, so the exception message can name the
            // type that was actually passed.
            UnitData data = original as UnitData;
            if (data == null) throw new ArgumentException("original is not of type UnitData: " + original.GetType(), "original");
            // The obstacle part is copied first. Then GameDataReader.CopyFields is given
            // typeof(UnitData) to copy the unit values from data.
            base.Copy(data);
            GameDataReader.CopyFields(this, data, typeof(UnitData));
        }

        public AttackAIData GetAttackAI(string name)
        {
            // List.Find returns null when no AI has that name, so callers must allow for a missing
            // entry.
            return AttackAIs.Find(a => a.Name == name);
        }

        public UpgradeData getUpgradeData(string name)
        {
            // Returns null when no upgrade has that name. Names are unique because ReadChild
            // replaces by name.
            return Upgrades.Find(u => u.Name == name);
        }

        /// <summary>
        /// The new modifier hides the inherited ReadXml. Callers holding the UnitData type get one
        /// UnitData per Unit element in the file.
        /// </summary>
        public static new List<UnitData> ReadXml(string fileName)
        {
            return XmlGameDataReader.ReadXml(fileName, "Unit", org => new UnitData(org), ReadChild);
        }

        /// <summary>
        /// The children of a Unit element. An AI entry replaces the inherited one of its name.
        /// </summary>
        private static void ReadChild(UnitData data, XmlTextReader reader)
        {
            // A child name not listed below matches no case and is skipped without error.
            switch (reader.Name)
            {
                // Life and the Thing-related children are read into the existing LifeData and
                // ThingData objects, not into fresh ones. Values set earlier by those objects
                // survive unless the element overrides them.
                case "Life": LifeData.Read(data.LifeData, reader, data.Name); break;
                case "Thing": ThingData.Read(data.ThingData, reader, data.Name); break;
                case "Interact": ThingData.ReadInteract(data.ThingData, reader); break;
                case "Light3D": ThingData.ReadLight3D(data.ThingData, reader); break;
                case "Metering": ThingData.ReadMetering(data.ThingData, reader); break;
                case "ColorMask": ThingData.ReadColorMask(data.ThingData, reader); break;
                case "Upgrade":
                    // The upgrade takes the unit's organization. Any upgrade with the same name is
                    // removed before the new one is appended. For example, [A, B] followed by a
                    // new B gives [A, B'].
                    UpgradeData upgrade = new UpgradeData { Organization = data.Organization };
                    UpgradeData.Read(upgrade, data.Upgrades, reader);
                    data.Upgrades.RemoveAll(u => u.Name == upgrade.Name);
                    data.Upgrades.Add(upgrade);
                    break;
                case "PlayerUnitData":
                    // Reading goes into a new PlayerUnitData constructed from the previous
                    // instance, which then replaces the old one on data.
                    data.PlayerUnitData = new PlayerUnitData(data.PlayerUnitData);
                    PlayerUnitData.read(data.PlayerUnitData, reader);
                    break;
                case "MoveAI":
                    // ReadAI reads only the element's attributes. The move AI then replaces any
                    // earlier move AI with the same name and goes to the end of the list.
                    MoveAIData move = ReadAI(reader, new MoveAIData());
                    data.MoveAIs.RemoveAll(m => m.Name == move.Name);
                    data.MoveAIs.Add(move);
                    break;
                case "AttackAI":
                    // Replaced by name, like move AIs. GetAttackAI looks entries up by that name.
                    AttackAIData attack = ReadAI(reader, new AttackAIData());
                    data.AttackAIs.RemoveAll(a => a.Name == attack.Name);
                    data.AttackAIs.Add(attack);
                    break;
                case "TargetAI":
                    data.m_targetAIData = ReadAI(reader, new TargetAIData());
                    break;
            }
        }

        /// <summary>
        /// Sets one property on ai for each attribute of the current element through
        /// XmlGameDataReader.SetProperty, then returns the same ai object. Child elements of the AI
        /// element are not read here.
        /// </summary>
        private static T ReadAI<T>(XmlReader reader, T ai)
        {
            while (reader.MoveToNextAttribute())
            {
                XmlGameDataReader.SetProperty(reader, ai, string.Empty);
            }
            // Moves the reader from the last attribute back onto the element, so the caller's
            // reading continues from the element itself.
            reader.MoveToElement();
            return ai;
        }

        public override void GetResources(Dictionary<string, ResourceInfo> resources, HashSet<IPackageInfo> visited)
        {
            // If this unit is already in visited, it returns at once. Units that reach each other
            // through weapons or upgrades are then not walked twice.
            if (visited.Contains(this)) return;
            base.GetResources(resources, visited);
            ThingData.GetResources(resources, visited);
            LifeData.GetResources(resources, visited);
            // Upgrades and listed weapons all share the same resources dictionary and visited set.
            // A weapon named by two units is gathered once.
            foreach (UpgradeData upgrade in Upgrades) upgrade.GetResources(resources, visited);
            foreach (string weapon in WeaponNames) GameDataManager.GetResources(GameDataType.Weapon, weapon, resources, visited);
        }
    }
}
