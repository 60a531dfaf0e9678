/*
 * Holds the settings for one kind of projectile, including graphics, sounds, damage, motion,
 * detonation, rumble, shake and spawned data. ReadXml builds the list through XmlGameDataReader.
 * Each instance starts from the constructor defaults, Type is parsed into m_type, and each Effect
 * child element is read into an EffectData. GetResources gathers what a projectile needs. It adds
 * its own resources, those of its effects, and the data it spawns on detonation.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using FENRELIX.Code.Helpers;
using FENRELIX.Code.Helpers.Serialization;

namespace FENRELIX.Code
{
    /// <summary>
    /// What a weapon fires, read from a Projectile element of Content/Game/Projectiles; Type picks
    /// the projectile class. Effect children are put on the units it hits.
    /// </summary>
    public class ProjectileData : GameData
    {
        /// <summary>
        /// Parsed from the Type attribute without regard to case, so "arc" gives ARC.
        /// </summary>
        public enum ProjectileType
        {
            STRAIGHT,
            ARC,
            BEAM,
            CONE,
            HOMING,
            INSTANT,
            LOB,
            SKY,
        }

        /// <summary>
        /// Stays STRAIGHT, the enum's zero value, when the element has no Type attribute.
        /// </summary>
        public ProjectileType m_type;

        [Package]
        public string Graphic { get; set; }
        [Package]
        public List<string> ChildGraphics { get; set; }
        [Package]
        public string StartFx { get; set; }
        [Package]
        public string StartFx2 { get; set; }
        [Package]
        public List<string> StartFxChildGraphics { get; set; }
        [Package]
        public string DetonateGraphic { get; set; }
        [Package]
        public List<string> DetonateChildGraphics { get; set; }
        [Package]
        public string DescentGraphic { get; set; }
        [Package]
        public string ReticleGraphic { get; set; }
        public SoundCue StartSound { get; set; }
        public SoundCue ImpactSound { get; set; }
        public SoundCue LobFallSound { get; set; }

        public float Damage { get; set; }
        public float DamageLow { get; set; }
        public float DamageHigh { get; set; }
        public float DamageRadius { get; set; }
        public float HealFraction { get; set; }
        public int NumPenetrations { get; set; }
        public float MaxVictimZ { get; set; }
        public bool AffectsSelf { get; set; }
        public bool AffectsEnemies { get; set; }
        public bool IgnoreArmor { get; set; }
        public bool CheckUnitImpact { get; set; }
        public bool CheckObstacleImpact { get; set; }

        public float Range { get; set; }
        public float Speed { get; set; }
        public float SpeedVariance { get; set; }
        public float MaxSpeed { get; set; }
        public float Acceleration { get; set; }
        public float Gravity { get; set; }
        public float LaunchAngle { get; set; }
        public float ArcStart { get; set; }
        public float ArcEnd { get; set; }
        public float ArcSize { get; set; }
        public float SpinRate { get; set; }
        public float Fuse { get; set; }
        public float FadeTime { get; set; }
        public float StartDelay { get; set; }
        public float BounceSpeedMultiplier { get; set; }
        public bool AutoAdjustForTarget { get; set; }
        public bool RequireUniqueTarget { get; set; }
        public bool DrawAsBeam { get; set; }
        public bool SkipAscent { get; set; }
        public float SkyTime { get; set; }
        public float DescentStartZ { get; set; }
        public float GhostInterval { get; set; }
        public float GhostDuration { get; set; }

        public bool Sticky { get; set; }
        public bool CanBeReflected { get; set; }
        public bool ReflectOnUnitImpact { get; set; }
        public bool ReflectOnObstacleImpact { get; set; }
        public bool DetonateOnImpact { get; set; }
        public bool RemoteDetonate { get; set; }

        public float ScreenShakeSpeed { get; set; }
        public float DetonateScreenShakeSpeed { get; set; }
        public float DetonateRumbleIntensity { get; set; }
        public float DetonateRumbleDuration { get; set; }
        public float ImpactRumbleIntensity { get; set; }
        public float ImpactRumbleDuration { get; set; }
        public float CounterRumbleIntensity { get; set; }
        public float CounterRumbleDuration { get; set; }
        public float DeflectRumbleIntensity { get; set; }
        public float DeflectRumbleDuration { get; set; }

        /// <summary>
        /// Data of SpawnType created where the projectile detonates.
        /// </summary>
        public string SpawnOnDetonate { get; set; }
        public GameDataType SpawnType { get; set; }
        [Package(GameDataType.DamageField)]
        public string SpawnDamageField { get; set; }
        [Package(GameDataType.DamageField)]
        public string TrailDamageField { get; set; }

        /// <summary>
        /// Holds the effects read from Effect child elements, in file order.
        /// </summary>
        public List<EffectData> m_effects = new List<EffectData>();

        public ProjectileData()
        {
            // Sets the defaults that an element overrides only for the attributes it gives: one
            // penetration, unit and obstacle impact checks on, and enemies affected.
            NumPenetrations = 1;
            // MaxVictimZ and MaxSpeed start at float.MaxValue. Speed and Range each start at 500.
            MaxVictimZ = float.MaxValue;
            CheckUnitImpact = true;
            CheckObstacleImpact = true;
            AffectsEnemies = true;
            Speed = 500f;
            MaxSpeed = float.MaxValue;
            Range = 500f;
            FadeTime = 1f;
            // Starts as Unit, so a SpawnOnDetonate name is looked up as unit data unless SpawnType
            // is set.
            SpawnType = GameDataType.Unit;
            // The graphic lists start empty and never null, so code that walks them needs no null
            // check.
            ChildGraphics = new List<string>();
            StartFxChildGraphics = new List<string>();
            DetonateChildGraphics = new List<string>();
            // All three cues start as SoundCue.InvalidCue until the element sets them.
            StartSound = ImpactSound = LobFallSound = SoundCue.InvalidCue;
        }

        public static List<ProjectileData> ReadXml(string fileName)
        {
            // The factory sets Organization on each new instance.
            return XmlGameDataReader.ReadXml(fileName, "Projectile", org => new ProjectileData { Organization = org },
                (data, reader) =>
                {
                    // This handler runs for child elements. Only those named Effect are read, and
                    // each becomes one entry in m_effects.
                    if (reader.Name != "Effect") return;
                    EffectData effect = new EffectData();
                    EffectData.read(effect, reader);
                    data.m_effects.Add(effect);
                },
                (data, reader) =>
                {
                    // This handler runs for attributes. It returns true only for Type, which it
                    // consumes. Any other attribute returns false and is left to the default
                    // reader.
                    if (reader.Name != "Type") return false;
                    // An unknown Type value makes Enum.Parse throw, which stops the read.
                    data.m_type = (ProjectileType)Enum.Parse(typeof(ProjectileType), reader.Value, true);
                    return true;
                });
        }

        public override void GetResources(Dictionary<string, ResourceInfo> resources, HashSet<IPackageInfo> visited)
        {
            // Returns at once when this projectile is already in visited.
            if (visited.Contains(this)) return;
            base.GetResources(resources, visited);
            foreach (EffectData effect in m_effects) effect.GetResources(resources, visited);
            // Nothing is gathered for spawned data when SpawnOnDetonate is null.
            if (SpawnOnDetonate != null) GameDataManager.GetResources(SpawnType, SpawnOnDetonate, resources, visited);
        }
    }
}
