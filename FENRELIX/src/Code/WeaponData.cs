/*
 * Describes a weapon: what it fires and in what pattern, its ammunition, reload and charge tuning,
 * how it moves its user, its sounds, graphics and help text, and when it may aim or fire. The
 * constructor sets the defaults that any attribute missing from the XML keeps. ReadXml gives
 * XmlGameDataReader three things: a factory that sets the organization, a child handler for
 * Upgrade and Effect, and an attribute hook that claims only Type. GetResources adds the resources
 * of the upgrades and effects after the base ones.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using FENRELIX.Code.Combat;
using FENRELIX.Code.Helpers;
using FENRELIX.Code.Helpers.Serialization;

namespace FENRELIX.Code
{
    /// <summary>
    /// A weapon, read from a Weapon element of Content/Game/Weapons: Type picks the weapon class,
    /// Projectile (or RandomProjectile) what it fires. Upgrade and Effect children give its
    /// upgrades and the effects it puts on its user.
    /// </summary>
    public class WeaponData : GameData
    {
        /// <summary>
        /// Parsed from the Type attribute, ignoring case, so "gun" and "Gun" both give GUN.
        /// </summary>
        public enum WeaponType
        {
            GUN,
            NOVA,
            JETPACK,
            BLINK,
            SPAWN,
            JUMP,
            SELF,
            TEAM_MATE_BUFF,
        }

        /// <summary>
        /// A field, not a property, and set only by the Type hook in ReadXml. Without a Type
        /// attribute it keeps GUN, the enum's first value.
        /// </summary>
        public WeaponType m_type;

        /// <summary>
        /// Defaults to PRIMARY in the constructor.
        /// </summary>
        public Weapon.SlotType SlotType { get; set; }

        [Package(GameDataType.Projectile)]
        public string Projectile { get; set; }
        [Package(GameDataType.Projectile)]
        public List<string> RandomProjectile { get; set; }
        /// <summary>Weapons that come with this one into its slot, and leave with it.</summary>
        [Package(GameDataType.Weapon)]
        public List<string> BundledWeapons { get; set; }
        /// <summary>
        /// NumProjectiles and ClipSize both default to 1, so a weapon that sets neither fires a
        /// single projectile from a clip of one.
        /// </summary>
        public int NumProjectiles { get; set; }
        public float ProjectileInterval { get; set; }
        public float ProjectileSpacing { get; set; }
        public float ProjectileAngleOffset { get; set; }
        public float ProjectileOffset { get; set; }
        public float Spread { get; set; }
        public bool RandomFireAngle { get; set; }
        public float BarrelLength { get; set; }
        public bool FixedBarrel { get; set; }
        /// <summary>
        /// Defaults to 360.
        /// </summary>
        public float FiringArc { get; set; }
        public float BarrelArcLimit { get; set; }
        /// <summary>
        /// Defaults to float.MaxValue, so there is no practical upper height unless the XML sets
        /// one.
        /// </summary>
        public float MaxFireZ { get; set; }
        public bool RequiresTarget { get; set; }
        public int ResetAfterAttack { get; set; }
        public int DamageAcceleration { get; set; }

        public float StaminaCost { get; set; }
        public float Cooldown { get; set; }
        public float CooldownContinuousWeapon { get; set; }
        public int ClipSize { get; set; }
        public float ReloadTime { get; set; }
        public float ReloadTimeMin { get; set; }
        public float ReloadTimeMax { get; set; }
        public bool ReloadOnTouchdown { get; set; }
        public bool ReloadOnTouchdownIfNeeded { get; set; }
        public bool ReloadOnCreation { get; set; }
        public bool ReloadInstantlyOnFullStamina { get; set; }
        public bool ReloadInstantlyOnPositiveStamina { get; set; }

        public float ChargeTime { get; set; }
        public float MinChargeToFire { get; set; }
        public bool InterruptableAfterMaxCharge { get; set; }
        /// <summary>
        /// ChargeRangeMultiplier and PerfectChargeRangeMultiplier default to 1. The other charge
        /// and perfect-charge multipliers keep the language default of 0 unless set.
        /// </summary>
        public float ChargeDamageMultiplier { get; set; }
        public float ChargeRangeMultiplier { get; set; }
        public float ChargeSpeedMultiplier { get; set; }
        public float ChargeRadiusMultiplier { get; set; }
        public float ChargeFluidDurationMultiplier { get; set; }
        public float ChargeScaleMultiplier { get; set; }
        public float PerfectChargeFraction { get; set; }
        public float PerfectChargeDamageMultiplier { get; set; }
        public float PerfectChargeRangeMultiplier { get; set; }
        public float PerfectChargeSpeedMultiplier { get; set; }
        public float PerfectChargeRadiusMultiplier { get; set; }
        public float PerfectChargeFluidDurationMultiplier { get; set; }

        public float FlightThrust { get; set; }
        public float JumpSpeed { get; set; }
        public float SelfVelocity { get; set; }
        /// <summary>
        /// Defaults to float.MaxValue, so there is no practical cap unless the XML sets one.
        /// </summary>
        public float SelfVelocityCap { get; set; }
        public bool DestroyUser { get; set; }
        public bool BlinkDetonateAtOrigin { get; set; }
        public float BlinkDetonateOnInterval { get; set; }
        public bool BlinkUseOldestFluidLocation { get; set; }
        public bool SuppressProjectileWhileOwnerHasAttached { get; set; }
        [Package(GameDataType.Weapon)]
        public string SecondAttackWeapon { get; set; }
        [Package(GameDataType.Weapon)]
        public string CollisionWeapon { get; set; }

        public SoundCue FireSound { get; set; }
        public SoundCue FireSound2 { get; set; }
        public SoundCue NoAmmoSound { get; set; }
        public SoundCue ClipStartSound { get; set; }
        public bool PlayFireSoundForPausedProjectiles { get; set; }
        [Package]
        public string FireFx { get; set; }
        [Package]
        public string FireFxB { get; set; }
        [Package]
        public string ClipStartFx { get; set; }
        [Package]
        public string FireGraphic { get; set; }
        [Package]
        public string ChargeGraphic { get; set; }
        [Package]
        public string TriggerReleaseGraphic { get; set; }
        [Package]
        public string FireFxChildGraphic { get; set; }
        [Package]
        public string ChargeFx { get; set; }
        [Package]
        public string ChargeStartFx { get; set; }
        [Package]
        public string IdleGraphic { get; set; }

        [Package]
        public string Icon { get; set; }
        [Package]
        public string Portrait { get; set; }
        [Package]
        public string AimLineAnimation { get; set; }
        [Package]
        public string TargetReticleAnimation { get; set; }
        public bool ShowCooldown { get; set; }
        public bool ShowLockLine { get; set; }
        public string GenericHelpTextId { get; set; }
        public string UpgradeHelpTextId { get; set; }
        public string BioHelpTextId { get; set; }
        public string BioTwoHelpTextId { get; set; }
        public string BioThreeHelpTextId { get; set; }
        public string BioFourHelpTextId { get; set; }

        public bool ManualAiming { get; set; }
        public bool UseTargetAngle { get; set; }
        public float MouseApproachRange { get; set; }
        public bool BlockMoveInput { get; set; }
        public bool BlockOtherSlots { get; set; }
        public bool BlockTriggerIfCastQueuedToRelease { get; set; }
        public bool ForceForwardMoveInput { get; set; }
        public bool ForceIndirectMoveInput { get; set; }
        public bool AutoLock { get; set; }
        public float AutoLockRange { get; set; }
        public float AutoLockArcDistance { get; set; }
        public bool CanAutoLockUnits { get; set; }
        public bool CanAutoLockInteractable { get; set; }
        public bool CanAutoLockFriends { get; set; }
        public bool CanInterrupt { get; set; }
        public bool CanPullTriggerWithAutoLock { get; set; }
        public bool CanPullTriggerWithoutMoving { get; set; }
        /// <summary>
        /// CanFireWithAttached and CanFireWithoutAttached both default to true, so a weapon fires
        /// in either state unless the XML turns one off.
        /// </summary>
        public bool CanFireWithAttached { get; set; }
        public bool CanFireWithoutAttached { get; set; }
        public bool CanFireWhileDisarmed { get; set; }
        public bool CanFireWhilePlanning { get; set; }
        public bool CanFireWhileRecovering { get; set; }
        /// <summary>At most one planned attack with this weapon per planned path.</summary>
        public bool SingleFireInPlanning { get; set; }
        public bool CanTargetSelf { get; set; }
        public bool IgnoreOwnerAttackDisabled { get; set; }

        /// <summary>
        /// Kept unique by name: each Upgrade child replaces an earlier upgrade with the same name.
        /// </summary>
        public List<UpgradeData> m_upgrades = new List<UpgradeData>();
        /// <summary>
        /// Appended in document order with no check by name, so repeated Effect children all stay.
        /// </summary>
        public List<EffectData> m_effects = new List<EffectData>();

        /// <summary>
        /// Organization is not set here. ReadXml's factory sets it through an object initializer
        /// after this constructor has run.
        /// </summary>
        public WeaponData()
        {
            SlotType = Weapon.SlotType.PRIMARY;
            NumProjectiles = 1;
            ClipSize = 1;
            FiringArc = 360f;
            MaxFireZ = float.MaxValue;
            RandomProjectile = new List<string>();
            BundledWeapons = new List<string>();
            CanFireWithAttached = true;
            CanFireWithoutAttached = true;
            CanPullTriggerWithAutoLock = true;
            CanPullTriggerWithoutMoving = true;
            CanInterrupt = true;
            ShowCooldown = true;
            ChargeRangeMultiplier = 1f;
            SelfVelocityCap = float.MaxValue;
            CanFireWhilePlanning = true;
            PerfectChargeRangeMultiplier = 1f;
        }

        public static List<WeaponData> ReadXml(string fileName)
        {
            // The factory creates each weapon with the file's organization, so the upgrades read
            // below can inherit it.
            return XmlGameDataReader.ReadXml(fileName, "Weapon", org => new WeaponData { Organization = org },
                (data, reader) =>
                {
                    if (reader.Name == "Upgrade")
                    {
                        // The same replace-by-name merge as for unit upgrades. The newest upgrade
                        // with a given name goes to the end of m_upgrades.
                        UpgradeData upgrade = new UpgradeData { Organization = data.Organization };
                        UpgradeData.Read(upgrade, data.m_upgrades, reader);
                        data.m_upgrades.RemoveAll(u => u.Name == upgrade.Name);
                        data.m_upgrades.Add(upgrade);
                    }
                    else if (reader.Name == "Effect")
                    {
                        // Each Effect element becomes its own EffectData, even if an effect with
                        // the same content is already in the list.
                        EffectData effect = new EffectData();
                        EffectData.read(effect, reader);
                        data.m_effects.Add(effect);
                    }
                },
                (data, reader) =>
                {
                    // Returns false for every attribute except Type and true once Type has been
                    // set.
                    if (reader.Name != "Type") return false;
                    // Enum.Parse with ignoreCase true accepts any casing. A name that is not a
                    // WeaponType member throws ArgumentException, which stops the read.
                    data.m_type = (WeaponType)Enum.Parse(typeof(WeaponType), reader.Value, true);
                    return true;
                });
        }

        public override void GetResources(Dictionary<string, ResourceInfo> resources, HashSet<IPackageInfo> visited)
        {
            // The visited guard keeps weapons that reach each other through upgrades or effects
            // from being walked again.
            if (visited.Contains(this)) return;
            base.GetResources(resources, visited);
            foreach (UpgradeData upgrade in m_upgrades) upgrade.GetResources(resources, visited);
            foreach (EffectData effect in m_effects) effect.GetResources(resources, visited);
        }
    }
}
