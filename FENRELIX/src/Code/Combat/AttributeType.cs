/*
 * Names every tunable combat, movement, graphics and weapon-slot attribute in one int-backed enum.
 * Values come only from declaration order, running from Enabled = 0 to Unknown = 266. Fifty
 * members carry a PackageEnum attribute that lists one or two data types, and four of those also
 * set FieldName; the other members have no attribute. Since no member after Enabled has an
 * explicit value, inserting, removing or moving a line renumbers every member after it. Any
 * integer form of a member then points at a different member.
 */
using System;
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.Helpers;
using FENRELIX.Code.Things;

namespace FENRELIX.Code.Combat
{
    public enum AttributeType
    {
        /// <summary>
        /// The explicit zero anchors the sequence, and each later member is the previous one plus
        /// one: Damage = 1, DamageLow = 2, DamageHigh = 3.
        /// </summary>
        Enabled = 0,
        Damage,
        DamageLow,
        DamageHigh,
        DamageFalloff,
        Heal,
        LifeSteal,
        Cooldown,
        ArsenalCooldown,
        CooldownContinuousWeapon,
        ClipSize,
        ClipRegenInterval,
        ClipRegenIntervalReleased,
        ReloadTime,
        ReloadTimeMin,
        ReloadTimeMax,
        ReloadOnTouchdown,
        ChargeTime,
        MinChargeToFire,
        OnlyChargeOnce,
        ChargeStealth,
        BlastModifierIncrement,
        BlastModifierDecrement,
        BlastModifierAttachedDecrement,
        MaxFireZ,
        /// <summary>
        /// This member has value 25. In the attributes below, Type inside new Type[] and typeof
        /// sits in a type position, so it binds to System.Type from the using directive and not to
        /// this member.
        /// </summary>
        Type,
        /// <summary>
        /// PackageEnum takes an array of data types for the member. Projectile (26) lists only
        /// WeaponData, and later members list ProjectileData, ObstacleData, UnitData, ThingData,
        /// LifeData or DamageFieldData.
        /// </summary>
        [PackageEnum(new Type[] { typeof(WeaponData) })]
        Projectile,
        DamageRadius,
        DamageRadiusScaleY,
        DamageRadiusFalloff,
        DamageRadiusEstimateHelper,
        FriendLinkBlastRadiusMultiplier,
        CriticalHitChance,
        CriticalHitMultiplier,
        CriticalFireChance,
        Range,
        WeaponRange,
        Fuse,
        FadeTime,
        Speed,
        SpeedVariance,
        MinMovingSpeed,
        MomentumRecoverRate,
        MomentumSpeedLoss,
        CarryingSpeedModifier,
        TopSpeedBonus,
        MaxSpeed,
        Acceleration,
        Deceleration,
        MaxAdjustRate,
        ArcSize,
        NumBounces,
        NumJumps,
        JumpRange,
        JumpDamageMultiplier,
        NumPenetrations,
        ProximityTrigger,
        SpawnOnKill,
        SpawnOnKillDamageThreshold,
        SpawnOnKillChance,
        SpawnOnDetonate,
        SpawnOnDetonate2,
        SpawnOnDetonate3,
        SpawnOnDetonate4,
        SpawnOnImpact,
        SpawnsKeepAngle,
        MultiDetonate,
        DetonateAtTarget,
        DetonateAtVictimLocation,
        BlinkDetonateAtOrigin,
        BlinkDetonateOnInterval,
        CharmDuration,
        AffectsFriends,
        AffectsEnemies,
        CheckUnitImpact,
        CheckObstacleImpact,
        SuppressDeathWeaponChance,
        ImpactFx,
        FireFx,
        MaxVictimZ,
        [PackageEnum(new Type[] { typeof(ProjectileData) })]
        TrailDamageField,
        TrailDamageFieldInterval,
        [PackageEnum(new Type[] { typeof(ObstacleData) })]
        AttachedObstacle,
        [PackageEnum(new Type[] { typeof(ProjectileData) })]
        SpawnDamageField,
        SpawnCount,
        SpawnCap,
        SpawnVelocity,
        SpawnType,
        IgnoreArmor,
        IgnoreShields,
        DamageMultiplier,
        VulnerabilityMultiplier,
        Tag,
        Spread,
        DamageAcceleration,
        NumProjectiles,
        ProjectileInterval,
        ProjectileOffset,
        ProjectileAngleOffset,
        ReloadOnCreation,
        Scale,
        GeometryScale,
        Cost,
        StartDelay,
        Duration,
        RotationSpeed,
        CosmeticRotationSpeed,
        DisableOwnerForDuration,
        RootOwnerWhileFiring,
        RootOwnerWhileFiringDuration,
        SelfVelocity,
        SelfVelocityCap,
        SelfUpwardVelocity,
        SelfUpwardVelocityCap,
        ChargeSlow,
        ImpactVelocity,
        ImpactVelocityCap,
        ImpactUpwardVelocity,
        ImpactVelocityFalloff,
        ImpactPauseFrames,
        VacuumStrength,
        FluidMaxCells,
        FluidArcStart,
        FluidArcEnd,
        FluidDuration,
        SelectionWidth,
        SelectionHeight,
        SelectionShiftY,
        /// <summary>
        /// Graphic (128) is one of only two members whose attribute lists two types, here
        /// ProjectileData and UnitData; IdleGraphic (140) is the other, with UnitData and
        /// WeaponData.
        /// </summary>
        [PackageEnum(new Type[] { typeof(ProjectileData), typeof(UnitData) })]
        Graphic,
        [PackageEnum(new Type[] { typeof(UnitData) })]
        Portrait,
        [PackageEnum(new Type[] { typeof(ThingData) })]
        ActivateGraphic,
        [PackageEnum(new Type[] { typeof(ThingData) })]
        FidgetGraphic,
        FidgetIntervalMin,
        FidgetIntervalMax,
        [PackageEnum(new Type[] { typeof(ThingData) })]
        TouchdownGraphic,
        [PackageEnum(new Type[] { typeof(ThingData) })]
        ImpulsedAnimation,
        [PackageEnum(new Type[] { typeof(UnitData) })]
        MoveGraphic,
        [PackageEnum(new Type[] { typeof(UnitData) })]
        MaxSpeedAnimation,
        [PackageEnum(new Type[] { typeof(UnitData) })]
        StartGraphic,
        [PackageEnum(new Type[] { typeof(UnitData) })]
        StopGraphic,
        [PackageEnum(new Type[] { typeof(UnitData), typeof(WeaponData) })]
        IdleGraphic,
        [PackageEnum(new Type[] { typeof(UnitData) })]
        PassAnimation,
        [PackageEnum(new Type[] { typeof(UnitData) })]
        ReceiveAnimation,
        [PackageEnum(new Type[] { typeof(LifeData) })]
        HitGraphic,
        [PackageEnum(new Type[] { typeof(LifeData) })]
        DeathGraphic,
        [PackageEnum(new Type[] { typeof(LifeData) })]
        PreReviveAnimation,
        [PackageEnum(new Type[] { typeof(LifeData) })]
        Decal,
        [PackageEnum(new Type[] { typeof(WeaponData) })]
        FireGraphic,
        [PackageEnum(new Type[] { typeof(WeaponData) })]
        ChargeGraphic,
        [PackageEnum(new Type[] { typeof(WeaponData) })]
        TriggerReleaseGraphic,
        /// <summary>
        /// FieldName supplies a name different from the member's own. ChildGraphic gives the plural
        /// ChildGraphics, the next two members do the same, and ProjectileGraphic gives Graphic;
        /// these four are the only members that set it.
        /// </summary>
        [PackageEnum(new Type[] { typeof(ProjectileData) }, FieldName = "ChildGraphics")]
        ChildGraphic,
        [PackageEnum(new Type[] { typeof(ProjectileData) }, FieldName = "DetonateChildGraphics")]
        DetonateChildGraphic,
        [PackageEnum(new Type[] { typeof(ProjectileData) }, FieldName = "StartFxChildGraphics")]
        StartFxChildGraphic,
        [PackageEnum(new Type[] { typeof(WeaponData) })]
        FireFxChildGraphic,
        [PackageEnum(new Type[] { typeof(WeaponData) })]
        ChargeFx,
        [PackageEnum(new Type[] { typeof(WeaponData) })]
        ChargeStartFx,
        DetachVelocity,
        DetachUpwardVelocity,
        ChargeDamageMultiplier,
        ChargeRadiusMultiplier,
        ChargeDetachVelocityMultiplier,
        PerfectChargeFluidDurationMultiplier,
        PerfectChargeRadiusMultiplier,
        PerfectChargeRangeMultiplier,
        PerfectChargeVelocityMultiplier,
        PerfectChargeFraction,
        [PackageEnum(new Type[] { typeof(ProjectileData) })]
        DetonateGraphic,
        /// <summary>
        /// ProjectileGraphic (167) gives the FieldName Graphic, the same text as the member Graphic
        /// (128), yet the two remain distinct enum values.
        /// </summary>
        [PackageEnum(new Type[] { typeof(ProjectileData) }, FieldName = "Graphic")]
        ProjectileGraphic,
        [PackageEnum(new Type[] { typeof(ProjectileData) })]
        StartFx,
        [PackageEnum(new Type[] { typeof(ProjectileData) })]
        StartFx2,
        StartFxShift,
        SelfDamageMultiplier,
        /// <summary>
        /// OnDeathWeapon through OnSpikeWeapon are fourteen consecutive UnitData-tagged members,
        /// with values 172 to 185.
        /// </summary>
        [PackageEnum(new Type[] { typeof(UnitData) })]
        OnDeathWeapon,
        [PackageEnum(new Type[] { typeof(UnitData) })]
        CollisionWeapon,
        [PackageEnum(new Type[] { typeof(UnitData) })]
        OnHitWeapon,
        [PackageEnum(new Type[] { typeof(UnitData) })]
        OnKillWeapon,
        [PackageEnum(new Type[] { typeof(UnitData) })]
        LastStandWeapon,
        [PackageEnum(new Type[] { typeof(UnitData) })]
        FacedByTargetWeapon,
        [PackageEnum(new Type[] { typeof(UnitData) })]
        ContinuousWeapon,
        [PackageEnum(new Type[] { typeof(UnitData) })]
        AirborneWeapon,
        [PackageEnum(new Type[] { typeof(UnitData) })]
        ThrowWeapon,
        [PackageEnum(new Type[] { typeof(UnitData) })]
        MovingWeapon,
        [PackageEnum(new Type[] { typeof(UnitData) })]
        OnFiredAtWeapon,
        [PackageEnum(new Type[] { typeof(UnitData) })]
        OnSpawnWeapon,
        [PackageEnum(new Type[] { typeof(UnitData) })]
        OnTouchdownWeapon,
        [PackageEnum(new Type[] { typeof(UnitData) })]
        OnSpikeWeapon,
        /// <summary>
        /// From here the numbering resumes at one per line, with no attributes:
        /// AnimToFireTouchdownWeapon is 186 and ImpulseRotation is 238.
        /// </summary>
        AnimToFireTouchdownWeapon,
        AutoLock,
        AutoLockRange,
        ForceMaxChargeRelease,
        MaxAmmo,
        MaxStamina,
        StaminaRegen,
        StaminaRegenDelay,
        StaminaCost,
        FluidMomentum,
        FluidGrip,
        FluidDrag,
        AttachmentAirborneBounceHeight,
        AttachmentAirborneBounceSpeed,
        ImmuneToStun,
        ImmuneToForce,
        StunBreakModifier,
        CanBeReflected,
        Active,
        Modifier,
        Amount,
        Health,
        HealthRegen,
        HealthRegenInterval,
        MaxLives,
        Reflection,
        ReflectionChance,
        Armor,
        ArmorCoverage,
        Invulnerable,
        InvulnerableIfLinked,
        ReviveFxScale,
        DamageOutputMultiplier,
        Magnetism,
        MagnetismRequireHit,
        StaminaMeterScale,
        InteractRequireHit,
        LastStandHealth,
        LastStandEnabled,
        ScoreValue,
        CritAddition,
        FullHealthCritAddition,
        GuranteeCritHealthFraction,
        ObstacleDamageMultiplier,
        MoneyDropMultiplier,
        ScoreValueMultiplier,
        AmmoDropMultiplier,
        VisionRange,
        BallPath,
        FocusStandInChance,
        MinPassAngle,
        PassTime,
        ImpulseRotation,
        [PackageEnum(new Type[] { typeof(DamageFieldData) })]
        DamageField,
        MaxChasers,
        RangeBufferMin,
        RangeBufferMax,
        Grip,
        Drag,
        Gravity,
        FallDamageFraction,
        PlayerNearFxDistance,
        SpawnAttached,
        AutoLockable,
        HatchTime,
        HatchOnCollision,
        HatchFriendDistance,
        HatchFriendCount,
        [PackageEnum(new Type[] { typeof(UnitData) })]
        FlyingGraphic,
        /// <summary>
        /// TouchdownRumbleIntensity lands on 255, and every member after it is above the byte
        /// range. So this enum needs its default int base, and a byte base as used by EventType
        /// would not compile.
        /// </summary>
        TouchdownRumbleIntensity,
        TouchdownRumbleDuration,
        OverheadOffset,
        HelpTextId,
        PickupWeapon,
        Effect,
        AllEffectsDuration,
        UnlockWeapon,
        ApplyToWeapon,
        ApplyToAllWeapons,
        ApplyGlobally,
        /// <summary>
        /// Unknown is last at 266, not zero. A zeroed or defaulted AttributeType therefore reads as
        /// Enabled, and adding members before Unknown raises its value.
        /// </summary>
        Unknown,
    }
}
