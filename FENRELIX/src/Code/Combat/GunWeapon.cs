/*
 * Provides pooled projectile weapons: a shared static pool builds the instances, create fetches
 * one and runs init with the weapon data, and Dispose returns it to its pool. Each fire call
 * counts consecutive attacks on the owner's current target. It compares that target with the one
 * postFire recorded after the previous shot, lets the base weapon fire, then spawns NumProjectiles
 * projectiles fanned around one base angle. The calc methods turn the charge fraction and
 * perfect-charge window into multipliers for damage, range, speed, blast radius, fluid duration
 * and scale. The rate helpers derive shots or damage per second from cooldown, charge, clip and
 * reload times.
 */
namespace FENRELIX.Code.Combat
{
    using System;
    using Microsoft.Xna.Framework;
    using Things;

    public partial class GunWeapon : Weapon
    {
        /// <summary>
        /// Damage added per consecutive attack on the same target; calcDamageAddition multiplies it
        /// by the attack count.
        /// </summary>
        private int m_damageAcceleration;
        /// <summary>
        /// Shared pool read by create and logPoolStats; it stays null until initPool runs, so
        /// initPool must come first.
        /// </summary>
        private static Pool<GunWeapon> s_pool;
        /// <summary>
        /// Pool that built this instance; Dispose releases the instance back into it.
        /// </summary>
        private Pool<GunWeapon> m_pool;

        /// <summary>
		/// Could be a terrible way to make this unique.
		/// </summary>
        public static void initPool()
        {
            // The factory hands each new instance the pool itself through the private constructor,
            // which is how Dispose later finds where to return it.
            s_pool = new Pool<GunWeapon>(194, p => new GunWeapon(p));
            PoolManager.Add(s_pool);
        }

        public static GunWeapon create(WeaponData data, Unit owner)
        {
            // A fetched instance may be a reused one, so init sets its data, owner and damage
            // acceleration for this use.
            var weapon = s_pool.Fetch();
            weapon.init(data, owner);

            return weapon;
        }

        public static void logPoolStats()
        {
            s_pool.LogStats(typeof(GunWeapon).Name);
        }

        protected GunWeapon() : base()
        {
        }

        private GunWeapon(Pool<GunWeapon> pool)
        {
            this.m_pool = pool;
        }

        protected override void defaults()
        {
            base.defaults();
            this.m_damageAcceleration = 0;
        }

        public override void init(WeaponData data, Unit owner)
        {
            base.init(data, owner);
            this.m_damageAcceleration = data.DamageAcceleration;
        }

        public override bool canFire()
        {
            // The base checks come first; a weapon with RequiresTarget also needs a living target
            // in m_target.
            if (!base.canFire())
            {
                return false;
            }
            else if (Data.RequiresTarget)
            {
                LivingThing target = m_target.getTargetThing();
                if (target == null || !target.isAlive())
                {
                    return false;
                }
            }

            return true;
        }

        public override Vector2 getTargetLocation()
        {
            Vector2 targetLocation = m_target.getLocation();
            // Vector2.Zero is read as no location set, so aiming falls back to the owner's target
            // location; a target exactly at the origin takes the same fallback.
            if (targetLocation == Vector2.Zero)
            {
                targetLocation = Owner.GetTargetLocation();
            }

            return targetLocation;
        }

        public override LivingThing getTargetThing()
        {
            return m_target.getTargetThing();
        }

        protected override Weapon checkAlternateWeapon(Vector2 spawnLocation)
        {
            Weapon alternate = Owner.GetWeapon(this.Data.SecondAttackWeapon);
            // The owner's second-attack weapon takes over only once at least one consecutive
            // attack on the same target has been counted; it copies this weapon's state, including
            // its aim, and fires at once.
            if (alternate != null && m_numAttacksOnTarget > 0)
            {
                alternate.inheritState(this);
                alternate.pullTrigger(spawnLocation, 0f);
                return alternate;
            }
            else
            {
                return base.checkAlternateWeapon(spawnLocation);
            }
        }

	    protected override FireResult fire(Vector2 spawnLocation)
        {
            // postFire writes m_lastTarget after each shot, so this compares the owner's current
            // target with the previous shot's. The same target adds one, while a new target or no
            // owner resets the count to 0.
            if (Owner != null && m_lastTarget == Owner.GetTargetThing())
            {
                ++m_numAttacksOnTarget;
            }
            else
            {
                m_numAttacksOnTarget = 0;
            }

            // With ResetAfterAttack 3, shots at one target count 0, 1, 2, 0, 1, 2, because
            // reaching 3 drops back to 0; calcDamageAddition scales with this count.
            if (Data.ResetAfterAttack > 0 && m_numAttacksOnTarget >= Data.ResetAfterAttack)
            {
                m_numAttacksOnTarget = 0;
            }

            var result = base.fire(spawnLocation);
            // A base result other than Normal returns before any projectile is made, but the
            // attack count has already been updated.
            if (result != FireResult.Normal)
            {
                return result;
            }

            // Emit zero projectiles if we're suppressing the projectile and owner has our ball
            if (this.Data.SuppressProjectileWhileOwnerHasAttached && Ball.Get().AttachedTo == this.Owner)
            {
                return FireResult.Normal;
            }

            // Emit Projectiles if we have data for them or have random projectiles to draw from.
            if (this.ValidProjectileData || this.Data.RandomProjectile.Count > 0)
            {
                // One base angle per volley; every projectile angle in the loop is derived from
                // it.
                float baseAngle = this.calcFireAngle(Owner);
                ProjectileData projectileData = m_projectileData;

                for (int i = 0; i < Data.NumProjectiles; ++i)
                {
                    // With a random list, each projectile draws its own entry, replacing the
                    // weapon's own projectile data for that projectile.
                    if (this.Data.RandomProjectile.Count > 0)
                    {
                        int index = Deterministic.RandomInt(this.Data.RandomProjectile.Count, 252);
                        string projname = this.Data.RandomProjectile[index];
                        var dataRandom = GameDataManager.GetProjectileData(projname);

                        // Debug.Assert only checks in builds with DEBUG defined.
                        System.Diagnostics.Debug.Assert(dataRandom != null, "A random projectile made a bad choice, crash imminent!");

                        projectileData = dataRandom;
                    }

                    Vector2 projectileLocation = spawnLocation;

                    int mult = 1;
                    if (i % 2 == 1)
                    {
                        mult = -1;
                    }

                    // Pairs projectiles symmetrically: with mult, the offsets for i = 0..4 step 0,
                    // -1, +1, -2, +2. With ProjectileAngleOffset 0.1 the angles are base,
                    // base-0.1, base+0.1, base-0.2, base+0.2.
                    int doubleI = (i + 1) / 2;
                    float angle = baseAngle;
                    if (Data.ProjectileAngleOffset != 0f)
                    {
                        angle += doubleI * Data.ProjectileAngleOffset * mult;
                        // Also moves the spawn point ProjectileOffset along that angle, the centre
                        // projectile included.
                        projectileLocation = projectileLocation.shift(angle, Data.ProjectileOffset);
                    }

                    if (Data.ProjectileSpacing != 0f)
                    {
                        float projectileSpacing = doubleI * Data.ProjectileSpacing * mult;
                        // Spacing shifts sideways, perpendicular to the projectile's angle, with
                        // the same 0, -1, +1, -2 pattern, so the shots line up across the firing
                        // direction.
                        float normalAngle = Functions.ClampAngle(angle + MathHelper.PiOver2);

                        projectileLocation = projectileLocation.shift(normalAngle, projectileSpacing);
                    }

                    // Prefers the weapon's own set target, else the owner's; the target may still
                    // be null.
                    LivingThing target = m_target.getTargetThing();
                    if (null == target)
                    {
                        target = Owner.GetTargetThing();
                    }

                    Projectile projectile = ProjectileManager.Create(
                        projectileData, 
                        this, 
                        projectileLocation, 
                        angle, 
                        target,
                        Data.Spread,
                        i);

                    // Projectile i waits i × ProjectileInterval, so with 0.1 s and three
                    // projectiles the waits are 0, 0.1 and 0.2 s. A delayed fire sound is
                    // scheduled only for i > 0, one per later release.
                    if (Data.ProjectileInterval > 0)
                    {
                        float pauseTime = i * Data.ProjectileInterval;
                        projectile.PauseForDuration(pauseTime);

                        if (Data.PlayFireSoundForPausedProjectiles && i > 0)
                        {
                            World.AddDelayedGameEvent(pauseTime, playFireSound);
                        }
                    }

                    // When the owner's geometry is shifted in Z, the projectile is lifted to the
                    // owner's Z location too.
                    if (Owner.m_thingData.ZShiftGeometry)
                    {
                        projectile.ShiftZLocation(Owner.getZLocation());
                    }

                    if (target != null)
                    {
                        var TU = target as Unit;

                        // Only non-unit targets, or units on another team, are told they are being
                        // fired at.
                        if (TU == null || TU.HasSameTeam(Owner) == false)
                            target.OnFiredAt(projectile);
                    }

                    if (projectile.Data.StartDelay > 0)
                    {
                        // Only player-owned shooters store the delayed projectile and flash white
                        // for its start delay; with several such projectiles, the last one made
                        // stays in DelayedProjectile.
                        if (Owner.GetPlayer() != null)
                        {
                            this.DelayedProjectile = projectile;
                            Owner.flashForDuration(Color.White, 8, projectile.Data.StartDelay);
                        }
                    }

                    // Charge and perfect-charge bonuses are folded into the projectile's own
                    // modifiers by multiplication.
                    projectile.BlastRadiusModifier *= CalcBlastRadiusMultiplier();
                    projectile.FluidDurationModifier *= CalcFluidDurationMultiplier();

                    // Counts each projectile created, not each volley.
                    ++NumProjectilesFired;
                }
            }

            // Normal is also returned when there is no projectile data and nothing was spawned.
            return FireResult.Normal;
        }

        private void playFireSound()
        {
            AudioManager.PlayCue3D(Data.FireSound, Owner);
        }

        public int calcDamageAddition()
        {
            // Grows linearly with consecutive attacks: 2 counted attacks at acceleration 5 add 10.
            return m_numAttacksOnTarget * m_damageAcceleration;
        }

        public float calcDamageMultiplier()
        {
            float result = Owner.GetDamageOutputMultiplier();

            // Charge scaling is 1 + f × (M − 1), which gives 1 at no charge and M at full charge;
            // M = 3 at f = 0.5 gives 2. A perfect charge multiplies further by its own factor and
            // the owner's bonus.
            if (Data.ChargeDamageMultiplier > 0f)
            {
                result *= 1 + (getFractionCharged() * (Data.ChargeDamageMultiplier - 1));
            }

            if (Data.PerfectChargeDamageMultiplier > 0f && IsInPerfectChargeWindow())
            {
                result *= Data.PerfectChargeDamageMultiplier * Owner.Data.PerfectChargeBonus;
            }

            return result;
        }

        public float calcRangeMultiplier(bool usePerfectChargeBonus = true)
        {
            // With usePerfectChargeBonus false, only the linear charge path can apply.
            float result = 1f;

            // A perfect charge replaces the linear charge scaling and uses the full
            // ChargeRangeMultiplier; if that is 0 it counts as 1.
            if (usePerfectChargeBonus && Data.PerfectChargeRangeMultiplier > 0f && IsInPerfectChargeWindow())
            {
                float chargeRange = Data.ChargeRangeMultiplier > 0f ? Data.ChargeRangeMultiplier : 1f;
                result *= Data.PerfectChargeRangeMultiplier * chargeRange * Owner.Data.PerfectChargeBonus;
            }
            else if (Data.ChargeRangeMultiplier > 0f)
            {
                result *= 1 + getFractionCharged() * (Data.ChargeRangeMultiplier - 1);
            }

            return result;
        }

        public float calcSpeedMultiplier()
        {
            float result = 1f;

            // Charge scaling replaces the starting 1. A perfect charge then multiplies on top,
            // unlike the range case where the two paths exclude each other.
            if (Data.ChargeSpeedMultiplier > 0f)
            {
                result = 1 + (getFractionCharged() * (Data.ChargeSpeedMultiplier - 1));
            }

            if (Data.PerfectChargeSpeedMultiplier > 0f && IsInPerfectChargeWindow() )
            {
                result *= Data.PerfectChargeSpeedMultiplier * Owner.Data.PerfectChargeBonus;
            }

            return result;
        }

        public float CalcBlastRadiusMultiplier(bool usePerfectChargeBonus = true)
        {
            // BlastRadiusModifier is the result only when no charge radius multiplier is set;
            // otherwise the charge interpolation replaces it rather than scaling it.
            float result = BlastRadiusModifier;

            if (Data.ChargeRadiusMultiplier > 0f)
            {
                result = 1 + (getFractionCharged() * (Data.ChargeRadiusMultiplier - 1));
            }

            if (usePerfectChargeBonus && Data.PerfectChargeRadiusMultiplier > 0f && IsInPerfectChargeWindow())
            {
                result *= Data.PerfectChargeRadiusMultiplier * Owner.Data.PerfectChargeBonus;
            }

            return result;
        }

        public float CalcFluidDurationMultiplier()
        {
            float result = 1f;

            // Same shape as the speed multiplier: linear charge scaling first, then the
            // perfect-charge factor.
            if (Data.ChargeFluidDurationMultiplier > 0f)
            {
                result = 1 + (getFractionCharged() * (Data.ChargeFluidDurationMultiplier - 1));
            }

            if (Data.PerfectChargeFluidDurationMultiplier > 0f && IsInPerfectChargeWindow())
            {
                result *= Data.PerfectChargeFluidDurationMultiplier * Owner.Data.PerfectChargeBonus;
            }

            return result;
        }

        public float CalcScaleMultiplier()
        {
            float result = 1f;

            // Charge scaling alone; no perfect-charge factor applies to scale.
            if (Data.ChargeScaleMultiplier > 0f)
            {
                result = 1 + (getFractionCharged() * (Data.ChargeScaleMultiplier - 1));
            }

            return result;
        }


        protected override void postFire(float elapsedSeconds)
        {
            base.postFire(elapsedSeconds);
            if (Owner != null)
            {
                // Recorded after the shot so the next fire can tell whether the owner is still on
                // the same target.
                m_lastTarget = Owner.GetTargetThing();
            }

            // Clearing the set target means the next shot needs a new target or falls back to the
            // owner's.
            m_target.clear();
        }

        private float calcFireAngle(Unit unit)
        {
            // RandomFireAngle ignores aim and spread. Otherwise the angle is m_angle plus a random
            // offset within half the spread on each side, so a spread of 0.2 allows up to ±0.1.
            if (Data.RandomFireAngle)
            {
                return Deterministic.RandomAngle(255);
            }
            else
            {
                float spread = getSpread();
                float halfSpread = spread / 2f;
                float angleDelta = Deterministic.RandomFloat(-halfSpread, halfSpread, 251);

                float angle = m_angle + angleDelta;
                angle = Functions.ClampAngle(angle);
                return angle;
            }
        }

        public override float getAverageDPS()
        {
            // Per-projectile damage is the larger of the fixed Damage and the average of DamageLow
            // and DamageHigh.
            float result = (m_projectileData.DamageLow + m_projectileData.DamageHigh) / 2f;
            result = MathHelper.Max(m_projectileData.Damage, result);
            
            float cooldownTotal = 0;
            // Without a clip: damage 10, cooldown 0.5 s, no charge and 2 projectiles give 10 / 0.5
            // × 2 = 40 per second.
            if (Data.ClipSize <= 1)//No Clip
            {
                cooldownTotal = result / (Data.Cooldown + Data.ChargeTime) * Data.NumProjectiles;
            }
            else
            {
                // The reload is the larger of ReloadTime and the Min/Max average, and a cycle is
                // ClipSize cooldowns plus charge plus reload. Damage 10, clip 4, cooldown 0.5 and
                // reload 2 give 40 / 4 = 10 per second.
                float cooldown = (Data.ReloadTimeMin + Data.ReloadTimeMax) / 2f;
                cooldown = MathHelper.Max(Data.ReloadTime, cooldown);

                float clipHiStretch = Data.ClipSize * Data.Cooldown + Data.ChargeTime + cooldown;
                float damageStretch = result * Data.ClipSize;
                cooldownTotal = damageStretch / clipHiStretch;
            }
           
            return cooldownTotal;
        }

        public override float getRateOfFire()
        {
            return getRateOfFire(Data.Cooldown);
        }

        public override float getRateOfFire(float cooldown)
        {
            // A clip cycle holds ClipSize − 1 cooldowns plus charge and reload. Clip 4, cooldown
            // 0.5, no charge, reload 2 and one projectile give 1 / 3.5 ≈ 0.29.
            if (Data.ClipSize <= 0)
            {
                return (1f / (cooldown + Data.ChargeTime)) * Data.NumProjectiles;
            }
            else
            {
                float effectiveCooldown = cooldown * (Data.ClipSize - 1) + Data.ChargeTime + Data.ReloadTime;
                return (1f / effectiveCooldown) * Data.NumProjectiles;
            }
        }

        public static float getRateOfFire(WeaponData data)
        {
            // Same formula as the instance overload, reading the cooldown from data.
            if (data.ClipSize <= 0)
            {
                return  (1f / (data.Cooldown + data.ChargeTime)) * data.NumProjectiles;
            }
            else
            {
                float effectiveCooldown = data.Cooldown * (data.ClipSize - 1) + data.ChargeTime + data.ReloadTime;
                return (1f / effectiveCooldown) * data.NumProjectiles;
            }
        }

        public static float getRoundsPerSecond(WeaponData data)
        {
	        if (data.ClipSize <= 0)
            {
		        float rateofFire = data.Cooldown + data.ChargeTime;
	            float damageOverCost = data.NumProjectiles;
		        return damageOverCost / rateofFire;
            }

            // Unlike getRateOfFire, this counts every round in the clip: clip 4, cooldown 0.5, no
            // charge, reload 2 and one projectile give 4 / 3.5 ≈ 1.14.
            float effectiveCooldown = data.ChargeTime + data.Cooldown * (data.ClipSize - 1) + data.ReloadTime;
            float damage = data.ClipSize * data.NumProjectiles;
            return damage / effectiveCooldown;
        }

        public override float getValue(AttributeType attribute)
        {
            // In GunWeapon only, convert spread back to degrees for readable spread.
            switch (attribute)
            {
                case AttributeType.Spread:
                    return MathHelper.ToDegrees(Data.Spread);
            }

            return base.getValue(attribute);
        }

        protected override void Dispose(bool disposing)
        {
            // Returns the instance to the pool that built it.
            this.m_pool.Release(this);
        }

        public override void inheritState(Weapon weapon)
        {
            base.inheritState(weapon);
            // Aims at the other weapon's target location, which may itself have fallen back to
            // that weapon's owner's target.
            this.setTarget(weapon.getTargetLocation());
        }
    }
}
