/*
 * Runs every weapon through a cycle each frame: callers aim it with setAngle or setGoalAngle, call
 * pullTrigger on each frame the control is held, then call update once. A weapon without charge
 * fires inside pullTrigger. A charged one only records the hold, and update fires it on the first
 * frame without a pull if the charge fraction reached MinChargeToFire. A shot passes canFire, then
 * fire (shared effects, ammo, cooldown), then postFire (reload on empty, charge reset). Weapons
 * are pooled per subclass, so init clears all state through defaults before loading data copies,
 * and upgrades are written into those copies by reflection.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Microsoft.Xna.Framework;
using FENRELIX.Code.GUI.Input;
using FENRELIX.Code.Things;
using FENRELIX.Code.Things.Units.AI;

namespace FENRELIX.Code.Combat
{
    /// <summary>
    /// Base of everything a unit fires or uses. A weapon is aimed (angle), pulled (trigger), and
    /// fires when ready: not cooling down, not reloading, with ammo in the clip and, for charged
    /// weapons, on release after enough charge. Firing plays the fire effects and sounds, spends
    /// ammo and starts the cooldown; subclasses add what a shot does. Each weapon works on its own
    /// copy of the data, so upgrades change only it.
    /// </summary>
    public abstract class Weapon : IDisposable
    {
        public enum SlotType
        {
            NONE = -1,
            PRIMARY = 0,
            SECONDARY,
            THIRD,
            FOURTH,
            DEFENSE,
            SPECIAL,
        }

        /// <summary>
        /// Critical tells subclasses that the common part of the shot ended with no owner left, so
        /// they must not go on with their own part.
        /// </summary>
        public enum FireResult
        {
            Normal,
            Critical,
        }

        protected float m_angle;
        protected float m_goalAngle;
        protected Target m_target = new Target();
        protected LivingThing m_lastTarget;
        protected int m_numAttacksOnTarget;
        protected ProjectileData m_projectileData;
        /// <summary>
        /// Cue handle of the last shot's main fire sound, kept so that cancelCharge can stop it; it
        /// is 0 after defaults or a stop.
        /// </summary>
        protected int m_fireSound;
        protected Animation _fireFx;

        /// <summary>
        /// The shared, unupgraded data that Data is copied from; clearUpgrades and HotLoad rebuild
        /// Data from it.
        /// </summary>
        private WeaponData m_baseData;
        private int m_ammo;
        private float m_cooldownRemaining;
        /// <summary>
        /// Length of the last cooldown started, used as the denominator of getCooldownFraction.
        /// </summary>
        private float m_cooldownDuration;
        private float m_reloadRemaining;
        private float m_chargeTime;
        private int m_framesTriggerHeld;
        /// <summary>
        /// Set by pullTrigger and cleared at the end of update, so a frame with no pull before
        /// update counts as a release.
        /// </summary>
        private bool m_triggerPulledThisFrame;
        /// <summary>
        /// True while a charged weapon waits to fire on release; m_releaseLocation then holds the
        /// spawn point of the last held frame.
        /// </summary>
        private bool m_queuedOnRelease;
        private Vector2 m_releaseLocation;
        private int m_lastFireFrame;

        public WeaponData Data { get; private set; }
        public Unit Owner { get; private set; }
        public RemappableControl Control { get; private set; }
        public bool Charging { get; private set; }
        public bool FreshTriggerPull { get; set; }
        public bool BlockFullAuto { get; set; }
        public bool RequireControlRelease { get; set; }
        public float BlastRadiusModifier { get; set; }
        public int NumProjectilesFired { get; set; }
        public float LastFireTime { get; private set; }
        public Projectile DelayedProjectile { get; set; }

        protected Weapon()
        {
        }

        /// <summary>
        /// Makes the weapon of the named data for owner, of the class its type names; null for an
        /// empty or unknown name.
        /// </summary>
        public static Weapon Create(string name, Unit owner)
        {
            if (string.IsNullOrEmpty(name)) return null;
            WeaponData data = GameDataManager.getWeaponData(name);
            if (data == null) return null;
            switch (data.m_type)
            {
                case WeaponData.WeaponType.NOVA: return NovaWeapon.create(data, owner);
                case WeaponData.WeaponType.JETPACK: return JetpackWeapon.create(data, owner);
                case WeaponData.WeaponType.BLINK: return BlinkWeapon.create(data, owner);
                case WeaponData.WeaponType.SPAWN: return SpawnWeapon.create(data, owner);
                case WeaponData.WeaponType.JUMP: return JumpWeapon.create(data, owner);
                case WeaponData.WeaponType.SELF: return SelfWeapon.create(data, owner);
                case WeaponData.WeaponType.TEAM_MATE_BUFF: return TeamMateBuffWeapon.create(data, owner);
                default: return GunWeapon.create(data, owner);
            }
        }

        /// <summary>
        /// Creates the weapon pools; safe to call more than once.
        /// </summary>
        public static void InitPools()
        {
            GunWeapon.initPool();
            BlinkWeapon.initPool();
            JetpackWeapon.initPool();
            JumpWeapon.initPool();
            NovaWeapon.initNovaPool();
            SelfWeapon.initPool();
            SpawnWeapon.initPool();
            TeamMateBuffWeapon.initPool();
        }

        /// <summary>
        /// Resets every field so that a weapon fetched from a pool carries nothing over from its
        /// last use; an override that skips the base leaves these fields stale.
        /// </summary>
        protected virtual void defaults()
        {
            m_angle = 0f;
            m_goalAngle = 0f;
            m_target.clear();
            m_lastTarget = null;
            m_numAttacksOnTarget = 0;
            m_projectileData = null;
            m_fireSound = 0;
            _fireFx = null;
            m_ammo = 0;
            m_cooldownRemaining = 0f;
            m_cooldownDuration = 0f;
            m_reloadRemaining = 0f;
            m_chargeTime = 0f;
            m_framesTriggerHeld = 0;
            m_triggerPulledThisFrame = false;
            m_queuedOnRelease = false;
            m_lastFireFrame = -1;
            Charging = false;
            FreshTriggerPull = false;
            BlockFullAuto = false;
            RequireControlRelease = false;
            BlastRadiusModifier = 1f;
            NumProjectilesFired = 0;
            LastFireTime = float.MinValue;
            DelayedProjectile = null;
        }

        public virtual void init(WeaponData data, Unit owner)
        {
            // defaults runs first because init may be called on a reused pooled instance. The data
            // copy must exist before LoadProjectileData and ControlForSlot read from it.
            defaults();
            m_baseData = data;
            Data = CopyData(data);
            Owner = owner;
            m_projectileData = LoadProjectileData();
            // Starts with a full clip; with ClipSize 0 or less the count is unused, because ammo
            // is then unlimited.
            m_ammo = Data.ClipSize;
            m_angle = owner != null ? owner.getAngle() : 0f;
            m_goalAngle = m_angle;
            Control = ControlForSlot(Data.SlotType);
        }

        private static WeaponData CopyData(WeaponData data)
        {
            WeaponData copy = new WeaponData();
            copy.Copy(data);
            return copy;
        }

        private ProjectileData LoadProjectileData()
        {
            // A projectile name with no data leaves the weapon without projectile data. The range,
            // damage and effect helpers then fall back to barrel length, zero or null.
            ProjectileData data = GameDataManager.GetProjectileData(Data.Projectile);
            if (data == null) return null;
            ProjectileData copy = new ProjectileData();
            copy.Copy(data);
            return copy;
        }

        /// <summary>
        /// The control that fires a weapon in each slot: the four weapon slots as the hand and
        /// weapon screens show them, the defense slot on the fifth attack.
        /// </summary>
        private static RemappableControl ControlForSlot(SlotType slot)
        {
            // SPECIAL and NONE get no control, so CheckTimingBonus never applies to them.
            switch (slot)
            {
                case SlotType.PRIMARY: return Controls.PrimaryAttack;
                case SlotType.SECONDARY: return Controls.SecondaryAttack;
                case SlotType.THIRD: return Controls.ThirdAttack;
                case SlotType.FOURTH: return Controls.FourthAttack;
                case SlotType.DEFENSE: return Controls.FifthAttack;
                default: return null;
            }
        }

        public void SetSlot(SlotType slot)
        {
            // The slot is written into Data, which clearUpgrades replaces, so clearUpgrades has to
            // carry the slot over itself.
            Data.SlotType = slot;
            Control = ControlForSlot(slot);
        }

        public WeaponData getData()
        {
            return Data;
        }

        public string getName()
        {
            return Data.Name;
        }

        public List<string> getBundledWeapons()
        {
            return Data.BundledWeapons;
        }

        #region Projectile data and ranges

        public ProjectileData ProjectileData
        {
            get { return m_projectileData; }
        }

        public bool ValidProjectileData
        {
            get { return m_projectileData != null; }
        }

        public ProjectileData getProjectileData()
        {
            return m_projectileData;
        }

        public ProjectileData GetValidProjectileData()
        {
            return m_projectileData;
        }

        public float getRange()
        {
            return getRange(false);
        }

        /// <summary>
        /// The projectile's reach; with max, its reach at full charge.
        /// </summary>
        public float getRange(bool max)
        {
            // Without projectile data the reach is only the barrel length.
            if (m_projectileData == null) return Data.BarrelLength;
            float range = m_projectileData.Range;
            // The multiplier scales range linearly with charge, from 1x up to the multiplier.
            // Range 100, multiplier 3 and half charge give 100 * (1 + 0.5 * 2) = 200, and full
            // charge gives 300. A multiplier of 0 or less leaves the range unchanged.
            if (Data.ChargeRangeMultiplier > 0f)
            {
                float fraction = max ? 1f : getFractionCharged();
                range *= 1 + fraction * (Data.ChargeRangeMultiplier - 1);
            }
            return range;
        }

        public float getMaxRange()
        {
            return getRange(true);
        }

        public float getMinRange()
        {
            // A weapon with a damage radius treats that radius as its minimum range.
            return m_projectileData != null && m_projectileData.DamageRadius > 0 ? m_projectileData.DamageRadius : 0f;
        }

        public float CalcEffectiveRange()
        {
            return getRange(false) + Data.BarrelLength;
        }

        public float getSpread()
        {
            return Data.Spread;
        }

        public bool DealsDamage()
        {
            return m_projectileData != null && (m_projectileData.Damage > 0 || m_projectileData.DamageHigh > 0);
        }

        public bool HasEffectivePenetration()
        {
            return m_projectileData != null && m_projectileData.NumPenetrations > 1;
        }

        public bool HasObstaclePenetration()
        {
            return m_projectileData != null && !m_projectileData.CheckObstacleImpact;
        }

        public float getAutoLockDuration()
        {
            // Locks for the longer of cooldown and charge time; cooldown 0.5 and charge 1.2 give
            // 1.2. The result is 0 when AutoLock is off.
            return Data.AutoLock ? Math.Max(Data.Cooldown, Data.ChargeTime) : 0f;
        }

        public EffectData GetSelfEffectData(EffectData.EffectType type)
        {
            if (m_projectileData == null) return null;
            foreach (EffectData effect in m_projectileData.m_effects)
            {
                if (effect.m_type == type) return effect;
            }
            return null;
        }

        public virtual float getAverageDPS()
        {
            if (m_projectileData == null) return 0f;
            // The damage figure comes from Functions.GetValue over the fixed, low and high damage
            // values, multiplied by shots per second from getRateOfFire.
            float damage = Functions.GetValue(m_projectileData.Damage, m_projectileData.DamageLow, m_projectileData.DamageHigh);
            return damage * getRateOfFire();
        }

        public virtual float getRateOfFire()
        {
            return getRateOfFire(Data.Cooldown);
        }

        public virtual float getRateOfFire(float cooldown)
        {
            // One firing period is cooldown plus charge time, and each period fires at least one
            // projectile. Cooldown 0.5, charge 0.5 and 3 projectiles give 3 per second. A zero
            // period returns 0 instead of dividing by zero.
            float period = cooldown + Data.ChargeTime;
            return period > 0 ? Math.Max(1, Data.NumProjectiles) / period : 0f;
        }

        /// <summary>
        /// The value of a data attribute: the weapon data's field of that name, else the
        /// projectile data's.
        /// </summary>
        public virtual float getValue(AttributeType attribute)
        {
            float value;
            // The attribute's enum name is looked up as a member name, weapon data first, so a
            // name that both data types share is read from the weapon data.
            if (TryGetNumber(Data, attribute.ToString(), out value)) return value;
            if (m_projectileData != null && TryGetNumber(m_projectileData, attribute.ToString(), out value)) return value;
            return 0f;
        }

        private static bool TryGetNumber(object target, string name, out float value)
        {
            value = 0f;
            // A property is tried first; a missing property, or one returning null, falls back to
            // a public field of that name.
            PropertyInfo property = target.GetType().GetProperty(name);
            object raw = property != null ? property.GetValue(target, null) : null;
            if (raw == null)
            {
                FieldInfo field = target.GetType().GetField(name);
                raw = field != null ? field.GetValue(target) : null;
            }
            // Only float, int and bool count as numbers, and a bool reads as 1 or 0. Any other
            // type, or no member, gives false so the caller moves on.
            if (raw is float) value = (float)raw;
            else if (raw is int) value = (int)raw;
            else if (raw is bool) value = (bool)raw ? 1f : 0f;
            else return false;
            return true;
        }

        #endregion

        #region Upgrades

        public UpgradeData getUpgradeData(string name)
        {
            foreach (UpgradeData upgrade in Data.m_upgrades)
            {
                if (upgrade.Name == name) return upgrade;
            }
            return null;
        }

        public void applyUpgrade(string upgradeName)
        {
            applyUpgrade(upgradeName, null);
        }

        /// <summary>
        /// Applies the first rank of the named upgrade: each change sets, adds to or multiplies
        /// the weapon or projectile data field named by its attribute. valueOverride replaces the
        /// changes' values.
        /// </summary>
        public void applyUpgrade(string upgradeName, string valueOverride)
        {
            UpgradeData upgrade = getUpgradeData(upgradeName);
            // Only the first rank is applied; an unknown upgrade, or one without ranks, does
            // nothing.
            if (upgrade == null || upgrade.Ranks == null || upgrade.Ranks.Count == 0) return;
            foreach (UpgradeData.Rank.Change change in upgrade.Ranks[0].Changes)
            {
                float overrideValue;
                // The override is parsed with the invariant culture, so it must use a decimal
                // point. Text that does not parse leaves each change's own value.
                if (valueOverride != null && float.TryParse(valueOverride, NumberStyles.Float, CultureInfo.InvariantCulture, out overrideValue))
                {
                    change.Value = overrideValue;
                }
                // A change goes to the weapon data when that data has a matching writable
                // property, and only otherwise to the projectile data.
                if (!ApplyChange(Data, change) && m_projectileData != null) ApplyChange(m_projectileData, change);
            }
        }

        private static bool ApplyChange(object target, UpgradeData.Rank.Change change)
        {
            // Only properties are written, not fields, and only of float, int, bool or string
            // type; anything else returns false. Floats and ints go through Change.ApplyUpgrade,
            // bools become true for any nonzero value, and strings take the change's Text.
            PropertyInfo property = target.GetType().GetProperty(change.Attribute.ToString());
            if (property == null || !property.CanWrite) return false;
            if (property.PropertyType == typeof(float))
            {
                property.SetValue(target, UpgradeData.Rank.Change.ApplyUpgrade((float)property.GetValue(target, null), change), null);
                return true;
            }
            if (property.PropertyType == typeof(int))
            {
                property.SetValue(target, UpgradeData.Rank.Change.ApplyUpgrade((int)property.GetValue(target, null), change), null);
                return true;
            }
            if (property.PropertyType == typeof(bool))
            {
                property.SetValue(target, change.Value != 0f, null);
                return true;
            }
            if (property.PropertyType == typeof(string))
            {
                property.SetValue(target, change.Text, null);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Back to the unupgraded data.
        /// </summary>
        public void clearUpgrades()
        {
            // Keeps the slot across the rebuild, since SetSlot may have changed it from what the
            // base data says.
            SlotType slot = Data.SlotType;
            Data = CopyData(m_baseData);
            Data.SlotType = slot;
            // The projectile data is reloaded as well, which drops the upgrades written into it.
            m_projectileData = LoadProjectileData();
        }

        public void PreHotLoad()
        {
            // Stops any charge and fire sound before the data is swapped, so a shot queued under
            // the old data does not fire on release.
            cancelCharge();
        }

        /// <summary>
        /// Takes fresh data of the same name after the data files were reloaded.
        /// </summary>
        public void HotLoad()
        {
            WeaponData fresh = GameDataManager.getWeaponData(Data.Name);
            if (fresh == null) return;
            m_baseData = fresh;
            clearUpgrades();
            // The clip keeps its ammo, but never more than the new clip size: 10 rounds with a new
            // size of 6 leave 6.
            m_ammo = Math.Min(m_ammo, Data.ClipSize);
        }

        #endregion

        #region Aim and target

        public float getAngle()
        {
            return m_angle;
        }

        public void setAngle(float angle)
        {
            // Setting the angle directly also moves the goal, so update does not turn the barrel
            // back.
            m_angle = Functions.ClampAngle(angle);
            m_goalAngle = m_angle;
        }

        public void setGoalAngle(float angle)
        {
            m_goalAngle = Functions.ClampAngle(angle);
        }

        public void onOwnerRotate(float amount)
        {
            // A fixed barrel turns with its owner; a free one keeps both its angle and its goal.
            if (Data.FixedBarrel) setAngle(m_angle + amount);
        }

        public Vector2 getFireOffset()
        {
            return getFireOffset(m_angle);
        }

        public Vector2 getFireOffset(float angle)
        {
            return Functions.CalcUnitVector(angle) * Data.BarrelLength;
        }

        public void setTarget(Target target)
        {
            // A null target clears the existing Target instead of replacing the object.
            if (target == null) m_target.clear();
            else m_target.setTarget(target);
        }

        public void setTarget(Vector2 location)
        {
            m_target.setTargetLocation(location);
        }

        public virtual Vector2 getTargetLocation()
        {
            return m_target.getLocation();
        }

        public virtual LivingThing getTargetThing()
        {
            return m_target.getTargetThing();
        }

        public virtual Vector2 getTeleportTarget(Unit unit, Vector2 fireTarget)
        {
            return fireTarget;
        }

        /// <summary>
        /// Takes over the aim and repeat-attack count of the weapon handing a shot over.
        /// </summary>
        public virtual void inheritState(Weapon weapon)
        {
            // Only the aim and the repeat-attack bookkeeping carry over; ammo, cooldown and charge
            // stay this weapon's own.
            m_angle = weapon.m_angle;
            m_goalAngle = weapon.m_goalAngle;
            m_lastTarget = weapon.m_lastTarget;
            m_numAttacksOnTarget = weapon.m_numAttacksOnTarget;
        }

        #endregion

        #region Ammo, cooldown and charge

        public int getAmmo()
        {
            return m_ammo;
        }

        public bool hasAmmo()
        {
            // A clip size of 0 or less means unlimited ammo: hasAmmo and isClipFull are always
            // true, and spendAmmo changes nothing.
            return Data.ClipSize <= 0 || m_ammo > 0;
        }

        public bool isClipFull()
        {
            return Data.ClipSize <= 0 || m_ammo >= Data.ClipSize;
        }

        protected void spendAmmo(int amount)
        {
            // Ammo never drops below zero, so spending more than is left just empties the clip.
            if (Data.ClipSize > 0) m_ammo = Math.Max(0, m_ammo - amount);
        }

        public bool isReloading()
        {
            return m_reloadRemaining > 0f;
        }

        /// <summary>
        /// Starts a reload taking ReloadTime (or a random time between the min and max); the clip
        /// refills when it ends.
        /// </summary>
        public void reload()
        {
            // Weapons with unlimited ammo never reload, and a reload already in progress is not
            // restarted.
            if (Data.ClipSize <= 0 || isReloading()) return;
            float time = Data.ReloadTime;
            // A positive ReloadTimeMax switches to a random time between the min and the max. A
            // time of 0 or less refills the clip at once.
            if (Data.ReloadTimeMax > 0) time = Deterministic.RandomFloat(Data.ReloadTimeMin, Data.ReloadTimeMax);
            if (time <= 0) reloadInstantly();
            else m_reloadRemaining = time;
        }

        public void reloadInstantly()
        {
            m_reloadRemaining = 0f;
            m_ammo = Data.ClipSize;
        }

        public void forceReload()
        {
            // Emptying the clip stops the weapon firing until the reload ends, and clearing the
            // timer lets reload start over even mid-reload.
            m_ammo = 0;
            m_reloadRemaining = 0f;
            reload();
        }

        public bool isCoolingDown()
        {
            return m_cooldownRemaining > 0f;
        }

        public float CooldownTimeRemaining
        {
            get { return Math.Max(0f, m_cooldownRemaining); }
        }

        /// <summary>
        /// How much of the cooldown is left, 1 just after firing down to 0.
        /// </summary>
        public float getCooldownFraction()
        {
            // forceCooldown(2) followed by 0.5 seconds of updates leaves 1.5 / 2 = 0.75. With no
            // cooldown duration the result is 0, and the negative remaining time that updateTimers
            // can leave clamps to 0.
            return m_cooldownDuration > 0 ? MathHelper.Clamp(m_cooldownRemaining / m_cooldownDuration, 0f, 1f) : 0f;
        }

        public void forceCooldown(float duration)
        {
            m_cooldownRemaining = duration;
            m_cooldownDuration = duration;
        }

        public void forceCooldownAdd(float duration)
        {
            // A negative leftover is dropped before adding, and the duration grows so the fraction
            // stays at most 1: 1 second left of 2, plus 3, gives 4 left of 4.
            m_cooldownRemaining = Math.Max(0f, m_cooldownRemaining) + duration;
            m_cooldownDuration = Math.Max(m_cooldownDuration, m_cooldownRemaining);
        }

        public float getFractionCharged()
        {
            // Weapons without a charge time always read as uncharged.
            if (Data.ChargeTime <= 0f) return 0f;
            return MathHelper.Clamp(m_chargeTime / Data.ChargeTime, 0f, 1f);
        }

        /// <summary>
        /// The short window after full charge in which a release fires a perfect shot.
        /// </summary>
        public bool IsInPerfectChargeWindow()
        {
            if (Data.ChargeTime <= 0f || Data.PerfectChargeFraction <= 0f) return false;
            // With ChargeTime 1 and PerfectChargeFraction 0.2, the window covers charge times from
            // 1.0 to 1.2 seconds; charging past it leaves the window.
            return m_chargeTime >= Data.ChargeTime && m_chargeTime <= Data.ChargeTime * (1f + Data.PerfectChargeFraction);
        }

        /// <summary>
        /// Drops the charge and stops the current shot's fire sound.
        /// </summary>
        public void cancelCharge()
        {
            endCharge();
            stopFireSound();
        }

        /// <summary>
        /// The charge ends with a shot (or a release short of one); the shot's sound plays on.
        /// </summary>
        private void endCharge()
        {
            Charging = false;
            m_chargeTime = 0f;
            m_queuedOnRelease = false;
        }

        /// <summary>
        /// Stops the fire sound of the current (last) shot.
        /// </summary>
        private void stopFireSound()
        {
            AudioManager.StopCue(m_fireSound);
            m_fireSound = 0;
        }

        /// <summary>
        /// A fresh press of the control during the perfect window holds the charge at full, so
        /// the release gets the perfect-charge bonus.
        /// </summary>
        public void CheckTimingBonus(InputHandler input)
        {
            // Setting the charge time back to exactly ChargeTime puts it at the start of the
            // window, so a release that follows soon still lands inside it.
            if (Control != null && input.WasPressed(Control) && IsInPerfectChargeWindow()) m_chargeTime = Data.ChargeTime;
        }

        public bool IsQueuedToFireOnRelease()
        {
            return m_queuedOnRelease;
        }

        public bool IsFullyAutomatic()
        {
            // Single-round clips and charged weapons are never fully automatic, and BlockFullAuto
            // switches it off for the rest.
            return Data.ClipSize != 1 && Data.ChargeTime <= 0f && !BlockFullAuto;
        }

        public int getFramesTriggerHeldFor()
        {
            return m_framesTriggerHeld;
        }

        public int getLastFireFrame()
        {
            return m_lastFireFrame;
        }

        #endregion

        #region Trigger and fire

        public void pullTrigger()
        {
            pullTrigger(0f);
        }

        public void pullTrigger(float elapsedSeconds)
        {
            pullTrigger(Owner != null ? Owner.GetFireLocation(this) : Vector2.Zero, elapsedSeconds);
        }

        /// <summary>
        /// One frame of the trigger held. A charged weapon charges and fires on release (in
        /// update); others fire now if they can.
        /// </summary>
        public void pullTrigger(Vector2 spawnLocation, float elapsedSeconds)
        {
            m_triggerPulledThisFrame = true;
            m_framesTriggerHeld++;
            // Charging needs a positive frame time. A call with 0 elapsed, as from the
            // parameterless overload, fires a charged weapon at once through TryFire.
            if (Data.ChargeTime > 0f && elapsedSeconds > 0f)
            {
                // Only the first held frame checks canFire. Once charging, later frames keep the
                // hold even if the weapon could no longer fire, and TryFire checks again on
                // release.
                if (!Charging && !canFire()) return;
                Charging = true;
                m_queuedOnRelease = true;
                // The spawn point is refreshed on each held frame, so the release fires from where
                // the owner was on the last held frame.
                m_releaseLocation = spawnLocation;
                return;
            }
            TryFire(spawnLocation, elapsedSeconds);
        }

        private bool TryFire(Vector2 spawnLocation, float elapsedSeconds)
        {
            if (!canFire())
            {
                // The empty-clip sound plays only on the first frame of a hold, not on every held
                // frame.
                if (!hasAmmo() && m_framesTriggerHeld == 1) AudioManager.PlayCue3D(Data.NoAmmoSound, Owner);
                return false;
            }
            Weapon alternate = checkAlternateWeapon(spawnLocation);
            // When an alternate weapon takes the shot, this weapon's own fire is skipped. postFire
            // still runs, so an empty clip reloads and the charge resets.
            if (alternate == null) fire(spawnLocation);
            postFire(elapsedSeconds);
            return true;
        }

        public virtual bool canFire()
        {
            if (Owner == null || Owner.IsDisposed) return false;
            if (isCoolingDown() || isReloading() || !hasAmmo()) return false;
            if (Data.MaxFireZ > 0 && Owner.getZLocation() > Data.MaxFireZ) return false;
            // After the basic checks pass, an owner whose attacks are disabled can still fire if
            // either data flag allows it or the owner is not alive.
            return Owner.Status.CanAttack || Data.IgnoreOwnerAttackDisabled || Data.CanFireWhileDisarmed || !Owner.isAlive();
        }

        /// <summary>
        /// Another weapon that takes this shot instead, or null.
        /// </summary>
        protected virtual Weapon checkAlternateWeapon(Vector2 spawnLocation)
        {
            return null;
        }

        /// <summary>
        /// The common part of a shot: self effects, fire graphics and sounds, ammo, cooldown and
        /// the push on the owner. Critical when the shot used up the owner.
        /// </summary>
        protected virtual FireResult fire(Vector2 spawnLocation)
        {
            if (Owner == null) return FireResult.Critical;
            applySelfEffects();
            // Only the first fire effect is kept in _fireFx; the second effect and the second
            // sound are not tracked.
            _fireFx = AnimationManager.World.Create(Data.FireFx, Owner, Owner.getLocation(), m_angle);
            AnimationManager.World.Create(Data.FireFxB, Owner, Owner.getLocation(), m_angle);
            m_fireSound = AudioManager.PlayCue3D(Data.FireSound, Owner);
            AudioManager.PlayCue3D(Data.FireSound2, Owner);
            // This is checked before spendAmmo, so the clip-start effect and sound mark the first
            // shot out of a full clip of more than one round.
            if (isClipFull() && Data.ClipSize > 1)
            {
                AnimationManager.World.Create(Data.ClipStartFx, Owner, Owner.getLocation(), m_angle);
                AudioManager.PlayCue3D(Data.ClipStartSound, Owner);
            }
            spendAmmo(1);
            forceCooldown(Data.Cooldown);
            LastFireTime = World.ElapsedTime;
            m_lastFireFrame = World.getFrame();
            PlayerUnit playerUnit = Owner as PlayerUnit;
            if (playerUnit != null) playerUnit.LastWeaponFired = this;
            // An owner without physics gets no push from SelfVelocity.
            if (Data.SelfVelocity != 0f && Owner.Physics != null)
            {
                Owner.Physics.ApplyForce(m_angle, Data.SelfVelocity, 0f, true, float.MaxValue);
            }
            // DestroyUser ends with Critical after the owner is destroyed, so subclasses stop
            // their own part of the shot.
            if (Data.DestroyUser)
            {
                Owner.destroy();
                return FireResult.Critical;
            }
            return FireResult.Normal;
        }

        /// <summary>
        /// After a shot: empty clips start reloading and the charge resets.
        /// </summary>
        protected virtual void postFire(float elapsedSeconds)
        {
            // The reload starts as soon as the last round is spent, rather than on the next pull.
            if (Data.ClipSize > 0 && m_ammo <= 0) reload();
            endCharge();
        }

        /// <summary>
        /// Applies the projectile's self effects (grip, stun, slow) to the owner.
        /// </summary>
        protected void applySelfEffects()
        {
            // STUN disables the owner for the effect's duration. GRIP raises the owner's physics
            // grip to at least the effect amount. SLOW disables movement for duration times
            // amount. Other effect types are skipped here.
            if (m_projectileData == null || Owner == null) return;
            foreach (EffectData effect in m_projectileData.m_effects)
            {
                switch (effect.m_type)
                {
                    case EffectData.EffectType.STUN:
                        Owner.Status.disableForDuration(effect.Duration);
                        break;
                    case EffectData.EffectType.GRIP:
                        if (Owner.Physics != null) Owner.Physics.Grip = Math.Max(Owner.Physics.Grip, effect.Amount);
                        if (effect.HaltOnEnd) Owner.Status.disableMoveForDuration(effect.Duration);
                        break;
                    case EffectData.EffectType.SLOW:
                        Owner.Status.disableMoveForDuration(effect.Duration * effect.Amount);
                        break;
                }
            }
        }

        #endregion

        #region Life cycle

        /// <summary>
        /// Per frame: cooldown, reload, charge and barrel turning. A charged weapon whose trigger
        /// was let go fires now if charged enough.
        /// </summary>
        public virtual void update(float elapsedSeconds)
        {
            // Timers run first, so a cooldown or reload that ends this frame already counts for a
            // release fired below.
            updateTimers(elapsedSeconds);
            if (m_triggerPulledThisFrame)
            {
                // The charge grows only while the weapon is charging, so a pull that canFire
                // refused adds nothing.
                if (Charging) m_chargeTime += elapsedSeconds;
            }
            else
            {
                if (m_queuedOnRelease)
                {
                    // A release short of MinChargeToFire ends the charge without a shot; endCharge
                    // runs either way.
                    if (getFractionCharged() >= Data.MinChargeToFire) TryFire(m_releaseLocation, elapsedSeconds);
                    endCharge();
                }
                // Any frame without a pull resets the hold count, so the next pull counts as frame
                // 1 again.
                m_framesTriggerHeld = 0;
            }
            m_triggerPulledThisFrame = false;
            // The barrel turns toward the goal by a step of the owner's rotation speed times the
            // elapsed seconds, using Functions.stepToward, and does not turn when there is no
            // owner.
            if (m_goalAngle != m_angle && Owner != null)
            {
                float turn = Functions.arcDistanceInDirection(m_angle, m_goalAngle);
                float step = Owner.GetRotationSpeed() * elapsedSeconds;
                m_angle = Functions.ClampAngle(m_angle + Functions.stepToward(0f, turn, step));
            }
        }

        /// <summary>
        /// While the owner is dead only cooldowns and reloads run.
        /// </summary>
        public void DeathUpdate(float elapsedSeconds)
        {
            updateTimers(elapsedSeconds);
            // Cancelling every frame keeps a dead owner from building up or keeping a charge.
            cancelCharge();
        }

        private void updateTimers(float elapsedSeconds)
        {
            // The cooldown may go negative here; isCoolingDown, CooldownTimeRemaining and
            // forceCooldownAdd all treat that as finished.
            if (m_cooldownRemaining > 0f) m_cooldownRemaining -= elapsedSeconds;
            if (m_reloadRemaining > 0f)
            {
                m_reloadRemaining -= elapsedSeconds;
                // The clip refills on the update where the reload timer runs out.
                if (m_reloadRemaining <= 0f) reloadInstantly();
            }
        }

        public void onEquip()
        {
            if (Owner != null) setAngle(Owner.getAngle());
        }

        public void onUnequip()
        {
            cancelCharge();
        }

        public void onDropped()
        {
            cancelCharge();
        }

        public void OnOwnerDeath()
        {
            cancelCharge();
            m_target.clear();
        }

        public virtual void onWorldStart()
        {
            // Unlike init, this keeps the upgrades, the slot and the angle while it resets the
            // state of the fight.
            m_cooldownRemaining = 0f;
            m_reloadRemaining = 0f;
            m_ammo = Data.ClipSize;
            cancelCharge();
            m_target.clear();
            m_numAttacksOnTarget = 0;
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// TeamMateBuffWeapon overrides this to go back to its pool; the base has nothing to free.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        #endregion

        public override string ToString()
        {
            // Falls back to the type name when Data is not set yet, as before init.
            return Data != null ? Data.Name : GetType().Name;
        }
    }
}
