/*
 * Manages every weapon a unit owns, using four stores: a flat list of all owned weapons, a
 * ten-entry array of equipped weapons indexed by the integer value of the slot type, a parallel
 * array of default weapons that onWorldStart restores, and a queue of weapons asked to fire. init
 * builds the list from the unit's data, picks defaults from the named weapons, then adds the
 * event-triggered weapons and caches a few of them in properties. Each update fires and empties
 * the queue, updates every weapon, then pulls the continuous and airborne weapons. Event methods
 * look up a weapon by the name stored in the owner's data and pull its trigger, usually at the
 * owner's location with zero elapsed time. Adding, dropping and removing keep the list and both
 * slot arrays consistent, and bundled weapons follow their parent in and out.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Newtonsoft.Json;

using FENRELIX.Code.Combat;


namespace FENRELIX.Code.Things.Units {
    public partial class WeaponArsenal: IDisposable {
        /// <summary>
        /// Creates the named weapon and, recursively, every weapon it bundles, all for the same
        /// owner, and returns only the top-level weapon. The weapons made by the recursive calls
        /// are neither stored here nor returned. Returns null when Weapon.Create yields null, and
        /// in that case no bundled weapons are created.
        /// </summary>
        static public Weapon CreateWeapons(string name, Unit owner) {
            Weapon weapon = Weapon.Create(name, owner);

            if (weapon != null) {
                foreach (string bundledWeapon in weapon.getBundledWeapons()) {
                    CreateWeapons(bundledWeapon, owner);
                }

                return weapon;
            }

            return null;
        }

        /// <summary>
        /// Size of both slot arrays. A slot type is stored only when its integer value is 0 to 9,
        /// and every slot access below checks that range.
        /// </summary>
        private const int NUM_SLOTS = 10;


        //////////////////////////////////////////////////////////////
        //////////////////////// Variables ///////////////////////////
        //////////////////////////////////////////////////////////////
        private List<Weapon> m_weapons;
        /// <summary>
        /// Weapons requested through QueueWeaponFire. The queue is drained and cleared once per
        /// update or DeathUpdate, so a request that cannot fire on that pass is dropped rather than
        /// carried over.
        /// </summary>
        private List<Weapon> m_weaponsToFire;
        /// <summary>
        /// These are set in init: cast, jump and sprint come from whatever is equipped in the
        /// SECONDARY, THIRD and FOURTH slots at that moment, and the others come from name lookups.
        /// Nothing else in this class reassigns them, so later equips or drops do not change them.
        /// </summary>
        public Weapon CastWeapon { get; set; }
        public Weapon JumpWeapon { get; set; }
        public Weapon SprintWeapon { get; set; }
        public Weapon ThrowWeapon { get; set; }
        public Weapon ContinuousWeapon { get; set; }
        public Weapon AirborneWeapon { get; set; }


        //////////////////////////////////////////////////////////////
        //////////////////////// m_ Variables ////////////////////////
        //////////////////////////////////////////////////////////////        
        private Unit m_owner = null;
        /// <summary>
        /// The weapon currently equipped for each slot index; null means the slot is empty.
        /// </summary>
        private Weapon[] m_weaponSlots = new Weapon[NUM_SLOTS];
        /// <summary>
        /// The weapon each slot returns to in equipDefaultWeapons. It is written only when
        /// equipWeapon is called with setAsDefault true, and cleared when that weapon is removed.
        /// </summary>
        private Weapon[] m_defaultWeaponSlots = new Weapon[NUM_SLOTS];


        //////////////////////////////////////////////////////////////
        ////////////////////// Command Methods ///////////////////////
        //////////////////////////////////////////////////////////////
        public WeaponArsenal() {
            m_weapons = new List<Weapon>();
            m_weaponsToFire = new List<Weapon>();
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so both lists exist before init clears
        /// and fills them.
        /// </summary>
        public WeaponArsenal(Unit owner, UnitData data) : this() {
            init(owner, data);
        }

        /// <summary>
        /// Can be called again to rebuild the arsenal, because the weapon list and both slot arrays
        /// are emptied before anything is added.
        /// </summary>
        public void init(Unit owner, UnitData data) {
            m_owner = owner;
            m_weapons.Clear();

            Array.Clear(m_weaponSlots, 0, NUM_SLOTS);
            Array.Clear(m_defaultWeaponSlots, 0, NUM_SLOTS);

            // Weapon data initialization
            Weapon weapon = null;
            // Named weapons go in first, each followed by its bundled weapons, so list order
            // decides which weapon becomes the default for a slot type. A null result from
            // Weapon.Create is skipped by addWeapon.
            foreach (string name in data.WeaponNames) {
                weapon = Weapon.Create(name, m_owner);
                addWeapon(weapon);
            }
            
            // Runs before the event weapons below are added, so only the named weapons and their
            // bundles can become defaults. Example: with names A and B, both PRIMARY and A first,
            // A is equipped and made default while B stays in the list unequipped.
            setDefaultWeapons();

            // Each event weapon is created from its name in the data and added under its own slot
            // type; a null result adds nothing. Later lookups by these names find them through
            // getWeapon.
            addWeapon(Weapon.Create(data.OnHitWeapon,              m_owner));
            addWeapon(Weapon.Create(data.OnCounterWeapon,          m_owner));
            addWeapon(Weapon.Create(data.OnRangedCounterWeapon,    m_owner));
            addWeapon(Weapon.Create(data.OnBlockWeapon,            m_owner));
            addWeapon(Weapon.Create(data.OnRangedBlockWeapon,      m_owner));
            addWeapon(Weapon.Create(data.OnStunWeapon,             m_owner));
            addWeapon(Weapon.Create(data.OnSpawnWeapon,            m_owner));
			addWeapon(Weapon.Create(data.OnHatchWeapon,            m_owner));
            addWeapon(Weapon.Create(data.OnDeathWeapon,            m_owner));
            addWeapon(Weapon.Create(data.OnTouchdownWeapon,        m_owner));
            addWeapon(Weapon.Create(data.OnSpikeWeapon,        m_owner));
            addWeapon(Weapon.Create(data.OnKillWeapon,             m_owner));
            addWeapon(Weapon.Create(data.CollisionWeapon,          m_owner));
            addWeapon(Weapon.Create(data.FacedByTargetWeapon,      m_owner));
            addWeapon(Weapon.Create(data.ContinuousWeapon,         m_owner));
            addWeapon(Weapon.Create(data.AirborneWeapon,           m_owner));
            addWeapon(Weapon.Create(data.AirborneCastWeapon,       m_owner));
            addWeapon(Weapon.Create(data.ThrowWeapon,              m_owner));
            addWeapon(Weapon.Create(data.LowHealthWeapon,          m_owner));
            addWeapon(Weapon.Create(data.MovingWeapon,             m_owner));
            addWeapon(Weapon.Create(data.LastStandWeapon,          m_owner));
            addWeapon(Weapon.Create(data.OnFiredAtWeapon,          m_owner));
            
            // Only units with PlayerUnitData get the level-up weapon; for others it is never
            // created.
            if (data.PlayerUnitData != null) {
                addWeapon(Weapon.Create(data.PlayerUnitData.OnLevelUpWeapon, m_owner));
            }
            

            // Set local references to types of weapons
            CastWeapon = getEquippedWeapon(Weapon.SlotType.SECONDARY);
            // Read after setDefaultWeapons so the slots are already filled; a slot left empty
            // yields null.
            JumpWeapon = getEquippedWeapon(Weapon.SlotType.THIRD);
            SprintWeapon = getEquippedWeapon(Weapon.SlotType.FOURTH);
            // Found by name among the weapons just added. getWeapon returns the first match, and
            // null for a null name.
            ThrowWeapon = getWeapon(data.ThrowWeapon);
            ContinuousWeapon = getWeapon(data.ContinuousWeapon);
            AirborneWeapon = getWeapon(data.AirborneWeapon);

            // Clears any requests queued earlier, then tells the fluid grid component that the
            // owner's weapons changed.
            m_weaponsToFire.Clear();
            App.getFluidGridComponent().OnWeaponsChanged(owner);
        }

        /// <summary>
        /// Walks the list in order and, for each weapon whose slot type is still empty, equips it
        /// as both current and default. Slots already holding a weapon are left alone.
        /// </summary>
        private void setDefaultWeapons() {
            foreach (Weapon weapon in m_weapons) {
                if (this.getEquippedWeapon(weapon.Data.SlotType) == null) {
                    equipWeapon(weapon, true);
                }
            }
        }

        /// <summary>
        /// Order matters: queued requests fire before each weapon's own update runs, and the
        /// continuous and airborne weapons are pulled after that.
        /// </summary>
        public void update(float elapsedSeconds) {
            UpdateAttack(elapsedSeconds);
            UpdateWeapons(elapsedSeconds);
            CheckContinuousWeapon(elapsedSeconds);
            CheckAirborneWeapon(elapsedSeconds);
        }

        /// <summary>
        /// While the owner is dead, each weapon gets DeathUpdate instead of update. Only queued
        /// weapons flagged IgnoreOwnerAttackDisabled fire, and the queue is then emptied,
        /// discarding every other request.
        /// </summary>
        public void DeathUpdate(float elapsedSeconds) {
            foreach (Weapon weapon in m_weapons) {
                weapon.DeathUpdate(elapsedSeconds);
            }

            // Update queued weapons
            Weapon currentWeapon;
            for (int i = 0; i < m_weaponsToFire.Count; ++i) {
                currentWeapon = m_weaponsToFire[i];
                if (currentWeapon != null) {
                    if (currentWeapon.Data.IgnoreOwnerAttackDisabled) {
                        currentWeapon.pullTrigger(m_owner.GetFireLocation(currentWeapon), elapsedSeconds);
                    }
                }
            }

            m_weaponsToFire.Clear();
        }

        /// <summary>
        /// True when any weapon has held its trigger for at least one frame and its data sets
        /// BlockMoveInput; false for an empty arsenal.
        /// </summary>
        public bool ShouldBlockMoveInput() {
            foreach (Weapon weapon in m_weapons) {
                if (weapon.getFramesTriggerHeldFor() > 0) {
                    if (weapon.Data.BlockMoveInput) {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the oldest pending request, or null when the queue is empty.
        /// </summary>
        public Weapon GetFirstWeaponQueued() {
            foreach(Weapon weapon in m_weaponsToFire) {
                return weapon;
            }
            return null;
        }
        
        /// <summary>
        /// Scans the full weapon list, not the queue, for the first weapon reporting it is waiting
        /// to fire on trigger release.
        /// </summary>
        public Weapon GetFirstWeaponQueuedOnRelease() {
            foreach(Weapon weapon in m_weapons) {
                if (weapon.IsQueuedToFireOnRelease()) {
                    return weapon;
                }
            }

            return null;
        }

        public void RemoveQueuedWeapon(Weapon weapon) {
            m_weaponsToFire.Remove(weapon);
        }
        
        /// <summary>
        /// Fires when the arc distance between the target's own angle and
        /// Functions.GetAngle(target, owner) is below the weapon's FiringArc. Example: if
        /// arcDistance gives 0.2 against an arc of 0.5, the trigger is pulled; at 0.6 it is not.
        /// With no target, nothing fires.
        /// </summary>
        private void CheckFacedByTargetWeapon(float elapsedSeconds) {
            if (m_owner.Status.CanAttack == false) return;

            Weapon weapon = getWeapon(m_owner.Data.FacedByTargetWeapon);
            if (weapon != null) {
                LivingThing target = m_owner.GetTargetThing();
                if (target != null) {
                    float targetAngle = target.getAngle();
                    float angleBetween = Functions.arcDistance(targetAngle, Functions.GetAngle(target, m_owner));
                    if (angleBetween < weapon.Data.FiringArc) {
                        weapon.pullTrigger(elapsedSeconds);
                    }
                }
            }
        }

        /// <summary>
        /// Pulled on every update while the owner can attack, aimed at the owner's fire location
        /// for that weapon.
        /// </summary>
        private void CheckContinuousWeapon(float elapsedSeconds) {
            if (m_owner.Status.CanAttack == false) return;

            Weapon weapon = ContinuousWeapon;
            if (weapon != null) {
                weapon.pullTrigger(m_owner.GetFireLocation(weapon), elapsedSeconds);
            }
        }

        /// <summary>
        /// Pulled on every update while the owner is airborne, without checking CanAttack. It
        /// yields when another weapon holds the owner's trigger lock, unless that weapon is a BLINK
        /// type.
        /// </summary>
        private void CheckAirborneWeapon(float elapsedSeconds) {
            if (m_owner.IsAirborneAny() == false) return;
            
            Weapon weapon = AirborneWeapon;
            if (weapon != null) {
                if (m_owner.TriggerLockedWeapon != null && m_owner.TriggerLockedWeapon != weapon) {
                    if (m_owner.TriggerLockedWeapon.Data.m_type != WeaponData.WeaponType.BLINK) {
                        return;
                    }
                }

                weapon.pullTrigger( m_owner.GetFireLocation(weapon), elapsedSeconds );
            }
        }

        /// <summary>
        /// Pulled on each call while the owner can attack and its life reports low health.
        /// </summary>
        private void CheckLowHealthWeapon(float elapsedSeconds) {
            if (m_owner.Status.CanAttack == false) return;

            Weapon weapon = getWeapon(m_owner.Data.LowHealthWeapon);
            if (weapon != null) {
                if (m_owner.Life.HasLowHealth) {
                    weapon.pullTrigger(elapsedSeconds);
                }
            }
        }

        /// <summary>
        /// Pulled on each call while the owner can attack and is moving.
        /// </summary>
        private void CheckMovingWeapon(float elapsedSeconds) {
            if (m_owner.Status.CanAttack == false) return;

            Weapon weapon = getWeapon(m_owner.Data.MovingWeapon);
            if (weapon != null) {
                if (m_owner.IsMoving) {
                    weapon.pullTrigger(elapsedSeconds);
                }
            }
        }

        // Update the queued weapons
        private void UpdateAttack(float elapsedSeconds) {
            // Sampled once before the loop, so every queued weapon sees the same permission.
            // Weapons flagged IgnoreOwnerAttackDisabled fire even when it is false.
            bool shouldFireQueuedWeapons = m_owner.CanAttack();
            
            Weapon currentWeapon;
            // Count is re-read on each pass, so a weapon appended to the queue during a pull is
            // also visited before the queue is cleared.
            for (int i = 0; i < m_weaponsToFire.Count; ++i) {
                currentWeapon = m_weaponsToFire[i];
                if (currentWeapon != null) {
                    if (shouldFireQueuedWeapons || currentWeapon.Data.IgnoreOwnerAttackDisabled) {
                        currentWeapon.pullTrigger(m_owner.GetFireLocation(currentWeapon), elapsedSeconds);
                    }
                }
            }

            // Requests that were not fired are discarded along with the rest, so callers must
            // queue them again on a later frame.
            m_weaponsToFire.Clear();
        }

        /// <summary>
        /// Adds the weapon and its bundles, drops the current default for the weapon's slot type
        /// together with that default's bundles, refills empty slots, then equips the new weapon as
        /// both current and default. In between, setDefaultWeapons may briefly put another listed
        /// weapon in the freed slot; equipWeapon then replaces it with the new one.
        /// </summary>
        public void pickupWeapon(Weapon newWeapon, Weapon.SlotType slot) {
            // Defense weapons always go to the DEFENSE slot, whatever slot the caller passed.
            if (newWeapon.Data.SlotType == Weapon.SlotType.DEFENSE) {
                slot = Weapon.SlotType.DEFENSE;
            }
            addWeapon(newWeapon, slot);
            
            if (canEquipWeapon(newWeapon) == false) {
                dropWeapon(newWeapon);
                return;
            }

            Weapon defaultWeapon = getDefaultWeapon(newWeapon.Data.SlotType);
            if (defaultWeapon != null) {
                dropWeapon(defaultWeapon);
            }

            setDefaultWeapons();
            equipWeapon(newWeapon);

            validateWeapons();
        }

        /// <summary>
        /// Ignores null so callers can pass Weapon.Create results straight in; otherwise the weapon
        /// is added under its own slot type.
        /// </summary>
        private Weapon addWeapon(Weapon weapon) {
            if (weapon == null) return null;
            
            return addWeapon(weapon, weapon.Data.SlotType);
        }

        /// <summary>
        /// There is no duplicate check, so adding the same instance twice lists it twice. Each
        /// bundled weapon is created fresh and added under the parent's slot, recursively, so
        /// bundles of bundles are included.
        /// </summary>
        private Weapon addWeapon(Weapon weapon, Weapon.SlotType slot) {
            weapon.SetSlot(slot);
            m_weapons.Add(weapon);

            foreach (string bundledName in weapon.getBundledWeapons()) {
                Weapon bundledWeapon = Weapon.Create(bundledName, m_owner);
                if (bundledWeapon != null) {
                    addWeapon(bundledWeapon, slot);
                }
            }

            return weapon;
        }

        /// <summary>
        /// Drops each equipped weapon that canEquipWeapon rejects. Since that check rejects only
        /// null, every non-null equipped weapon stays.
        /// </summary>
        private void validateWeapons() {
            for (int i = 0; i < m_weaponSlots.Length; ++i) {
                Weapon weapon = m_weaponSlots[i];
                if (weapon != null && canEquipWeapon(weapon) == false) {
                    dropWeapon(weapon);
                }
            }
        }

        /// <summary>
        /// Returns the internal array itself, so writes by the caller change the defaults directly.
        /// </summary>
        public Weapon[] getDefaultWeapons() {
            return m_defaultWeaponSlots;
        }

        /// <summary>
        /// Re-equips every non-null default without rewriting the defaults, then fills any slot
        /// still empty from the list in order. A slot whose default is null keeps whatever is
        /// currently equipped.
        /// </summary>
        private void equipDefaultWeapons() {
            for (int i = 0; i < m_defaultWeaponSlots.Length; ++i) {
                Weapon weapon = m_defaultWeaponSlots[i];
                equipWeapon(weapon, false);
            }

            foreach (Weapon weapon in m_weapons) {
                if (this.getEquippedWeapon(weapon.Data.SlotType) == null) {
                    equipWeapon(weapon, false);
                }
            }
        }

        /// <summary>
        /// The enum value of the slot type is used as the array index. Callers bounds-check it, so
        /// a type outside 0 to 9 is ignored.
        /// </summary>
        private int getSlotIndex(Weapon.SlotType type) {
            return (int) type;
        }

        /// <summary>
        /// A weapon whose slot index is out of range is silently not equipped. The previous
        /// occupant gets onUnequip only when it is a different weapon, so re-equipping the same
        /// weapon calls onEquip again without onUnequip.
        /// </summary>
        public void equipWeapon(Weapon weapon, bool setAsDefault = true) {
            if (weapon == null) return;

            int index = getSlotIndex(weapon.Data.SlotType);
            if (index >= 0 && index < m_weaponSlots.Length) {
                Weapon prevWeapon = m_weaponSlots[index];
                if (prevWeapon != null && prevWeapon != weapon) {
                    prevWeapon.onUnequip();
                }

                m_weaponSlots[index] = weapon;
                if (setAsDefault) {
                    m_defaultWeaponSlots[index] = weapon;
                }
                weapon.onEquip();
            }
        }

        /// <summary>
        /// exception may be null, in which case every weapon is checked.
        /// </summary>
        public bool IsAnyWeaponCharging(Weapon exception) {
            foreach (Weapon weapon in m_weapons) {
                if (weapon == exception) continue;
                
                if (weapon.Charging) return true;
            }

            return false;
        }
                
        public Weapon getEquippedWeapon(Weapon.SlotType type) {
            int index = getSlotIndex(type);
            return getEquippedWeapon(index);
        }

        /// <summary>
        /// An index outside 0 to 9 returns null rather than throwing.
        /// </summary>
        public Weapon getEquippedWeapon(int index) {
            if (index >= 0 && index < m_weaponSlots.Length) {
                return m_weaponSlots[index];
            }
            return null;
        }

        /// <summary>
        /// Converts the first empty index back to a slot type, and returns NONE when all ten slots
        /// are occupied.
        /// </summary>
        public Weapon.SlotType getFirstOpenSlot() {
            for (int i = 0; i < m_weaponSlots.Length; ++i) {
                if (m_weaponSlots[i] == null) {
                    return (Weapon.SlotType)i;
                }
            }

            return Weapon.SlotType.NONE;
        }

        public Weapon getDefaultWeapon(Weapon.SlotType type) {
            int index = getSlotIndex(type);
            if (index >= 0 && index < m_defaultWeaponSlots.Length) {
                return m_defaultWeaponSlots[index];
            }

            return null;
        }

        /// <summary>
        /// Only null is refused.
        /// </summary>
        public bool canEquipWeapon(Weapon weapon) {
            if (weapon == null) return false;

            return true;
        }

        /// <summary>
        /// Linear search by exact, case-sensitive name. The first match in list order wins, so
        /// later weapons with the same name are never returned.
        /// </summary>
        public Weapon getWeapon(string name) {
            if (name == null) return null;

            foreach (Weapon weapon in m_weapons) {
                if (weapon.getName().Equals(name)) {
                    return weapon;
                }
            }

            return null;
        }
                        
        public bool hasWeapon(string name) {
            foreach (Weapon weapon in m_weapons) {
                if (weapon.getName().Equals(name)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Matches on the projectile data's name and skips weapons without valid projectile data.
        /// </summary>
        public Weapon GetWeaponWithData(ProjectileData projectileData) {
            if (projectileData == null) return null;

            foreach (Weapon weapon in m_weapons) {
                if (weapon.ValidProjectileData) {
                    if (weapon.ProjectileData.Name == projectileData.Name) {
                        return weapon;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// The original weapon receives onUnequip even when no weapon with the new name exists; in
        /// that case null is returned and the slot arrays are unchanged. The swap is not made
        /// default, so onWorldStart puts the default weapon back.
        /// </summary>
        public Weapon swapWeapon(Weapon originalWeapon, string newWeaponName) {
            if (newWeaponName == null) return null;

            originalWeapon.onUnequip();

            Weapon newWeapon = this.getWeapon(newWeaponName);
            if (newWeapon != null) {
                newWeapon.SetSlot(originalWeapon.Data.SlotType);
                equipWeapon(newWeapon, false);
                return newWeapon;
            }

            return null;
        }

        /// <summary>
        /// Applies to every owned weapon, equipped or not.
        /// </summary>
        public void forceCooldown(float duration) {
            foreach (Weapon weapon in m_weapons) {
                weapon.forceCooldown(duration);
            }
        }

        /// <summary>
        /// Matches on each weapon's data slot type, so unequipped weapons of that type are cooled
        /// down too.
        /// </summary>
        public void forceCooldown(float duration, Weapon.SlotType slot) {
            foreach (Weapon weapon in m_weapons) {
                if (weapon.Data.SlotType == slot) {
                    weapon.forceCooldown(duration);
                }
            }
        }

        /// <summary>
        /// Every weapon with this exact name is affected, not only the first.
        /// </summary>
        public void ForceCooldown(float duration, String weaponName) {
            foreach (Weapon weapon in m_weapons) {
                if(weapon.getName() == weaponName) {
                    weapon.forceCooldown(duration);
                }
            }
        }

        public void forceCooldownAdd(float duration) {
            foreach (Weapon weapon in m_weapons) {
                weapon.forceCooldownAdd(duration);
            }
        }

        /// <summary>
        /// Looks up the weapon equipped in the slot, then fires the weapon named by its
        /// CollisionWeapon data at the owner's location. Nothing fires if that name is not in the
        /// arsenal. Also writes a line with the frame number to the debug overlay.
        /// </summary>
        public void fireCollisionWeapon(Weapon.SlotType slot, float elapsedSeconds) {
            if (m_owner.Status.CanAttack == false) return;

            Weapon weapon = getEquippedWeapon(slot);
            if (weapon != null && weapon.Data.CollisionWeapon != null) {
                Weapon boopWeapon = getWeapon(weapon.Data.CollisionWeapon);
                if (boopWeapon == null) return;
                DebugOverlay.AddText("Fired " + boopWeapon.getName() + " on frame " + World.getFrame());
                boopWeapon.pullTrigger(m_owner.getLocation(), elapsedSeconds);
            }
        }

        /// <summary>
        /// Returns null when the slot is empty; otherwise defers to the overload below.
        /// </summary>
        public Weapon QueueWeaponFire(Weapon.SlotType slot, bool useAngle = false, float angle = 0) {
            Weapon weapon = getEquippedWeapon(slot);
            if (weapon == null) return null;
            return QueueWeaponFire(weapon, useAngle, angle);
        }

        /// <summary>
        /// Returns null without queuing when the owner's height exceeds the weapon's MaxFireZ. The
        /// angle is set immediately, even though the shot happens when the queue is next drained. A
        /// weapon already queued is not added twice, so it fires at most once per drain, but its
        /// angle is still overwritten.
        /// </summary>
        public Weapon QueueWeaponFire(Weapon weapon, bool useAngle, float angle) {
            if (m_owner.getZLocation() > weapon.Data.MaxFireZ) {
                return null;
            }

            if (useAngle) {
                weapon.setAngle(angle);
            }

            if (m_weaponsToFire.Contains(weapon) == false) {
                m_weaponsToFire.Add(weapon);
            }

            return weapon;
        }

        /// <summary>
        /// The index points into the owner data's WeaponNames, not into the slot array, and
        /// out-of-range indexes are ignored. The weapon found becomes both equipped and default,
        /// and is aimed along the owner's current angle.
        /// </summary>
        public void equipWeaponIndexSlot(int index) {
            if (index < 0 || index >= m_owner.Data.WeaponNames.Count) {
                return;
            }
            
            Weapon weapon = this.getWeapon(m_owner.Data.WeaponNames[index]);
            this.equipWeapon(weapon);
            weapon.setAngle(m_owner.getAngle());
        }
              
        private void UpdateWeapons(float elapsedSeconds) {
            foreach (Weapon weapon in m_weapons) {
                weapon.update(elapsedSeconds);
            }
        }

        /// <summary>
        /// The range and arc queries read only the PRIMARY slot and return 0 when it is empty.
        /// </summary>
        public float getMaxRange() {
            Weapon weapon = getEquippedWeapon(Weapon.SlotType.PRIMARY);
            if (weapon != null) { return weapon.getRange(); };
            return 0f;
        }

        public float getMinRange() {
            Weapon weapon = getEquippedWeapon(Weapon.SlotType.PRIMARY);
            if (weapon != null) { return weapon.getMinRange(); }
            return 0f;
        }

        public float getFiringArc() {
            Weapon weapon = getEquippedWeapon(Weapon.SlotType.PRIMARY);
            if (weapon != null) { return weapon.Data.FiringArc; }
            return 0f;
        }

        /// <summary>
        /// Only weapons actually in the list are processed. After onDropped, each bundled weapon is
        /// dropped by name, so the first listed weapon with that name is removed, which need not be
        /// the instance added with this one.
        /// </summary>
        public void dropWeapon(Weapon weapon) {
            if (weapon == null) return;
        
            if (removeWeapon(weapon)) {
                weapon.onDropped();
                foreach (string bundledWeapon in weapon.getBundledWeapons()) {
                    dropWeapon(bundledWeapon);
                }
                
            }
        }

        /// <summary>
        /// A non-negative slot indexes the equipped array directly and the name is ignored; a
        /// negative slot looks the name up instead.
        /// </summary>
        public void dropWeapon(string name, int slot = -1) {
            Weapon weapon = null;
            if (slot < 0) {
                weapon = getWeapon(name);
            } else {
                weapon = m_weaponSlots[slot];
            }
            
            dropWeapon(weapon);
        }

        /// <summary>
        /// Removes by name without calling onDropped and without removing bundled weapons.
        /// </summary>
        public bool removeWeapon(string weaponName) {
            Weapon weapon = getWeapon(weaponName);
            return removeWeapon(weapon);
        }

        /// <summary>
        /// Clears the slot and default entries only when they hold this exact weapon, and does not
        /// call onUnequip. Returns false when the weapon is not owned, including when it is null.
        /// </summary>
        private bool removeWeapon(Weapon weaponToRemove) {
            if (m_weapons.Contains(weaponToRemove) == false) {
                return false;
            }

            m_weapons.Remove(weaponToRemove);

            int index = getSlotIndex(weaponToRemove.Data.SlotType);
            if (index >= 0 && index < m_weaponSlots.Length) {
                if (m_weaponSlots[index] == weaponToRemove) {
                    m_weaponSlots[index] = null;
                }
                if (m_defaultWeaponSlots[index] == weaponToRemove) {
                    m_defaultWeaponSlots[index] = null;
                }
            }

            return true;
        }

        public void cancelAllWeaponCharges() {
            foreach (Weapon weapon in m_weapons) {
                weapon.cancelCharge();
            }
        }

        public void OnOwnerDeath() {
            foreach (Weapon weapon in m_weapons) {
                weapon.OnOwnerDeath();
            }
        }

        /// <summary>
        /// Empties the queue so that no pending request fires on the next drain.
        /// </summary>
        public void cancelAllFireRequests() {
            m_weaponsToFire.Clear();
        }

        public void clearUpgrades() {
            foreach (Weapon weapon in m_weapons) {
                weapon.clearUpgrades();
            }
        }

        /// <summary>
        /// Clears upgrades on every weapon with this exact name, not only the first.
        /// </summary>
        public void ClearUpgrades(String weaponName) {
            foreach (Weapon weapon in m_weapons) {
                if(weapon.getName() == weaponName) {
                    weapon.clearUpgrades();
                }
            }
        }

        /// <summary>
        /// valueOverride, when given, is passed through to each weapon's applyUpgrade.
        /// </summary>
        public void upgradeWeapons(string upgradeName, string valueOverride = null) {
            foreach (Weapon weapon in m_weapons) {
                weapon.applyUpgrade(upgradeName, valueOverride);
            }
        }

        public void onOwnerRotate(float amount) {
            foreach (Weapon weapon in m_weapons) {
                weapon.onOwnerRotate(amount);
            }
        }

        /// <summary>
        /// Weapons flagged ReloadOnCreation are reloaded, and any charge they hold is cancelled.
        /// </summary>
        public void OnOwnerAdded() {
            foreach (Weapon weapon in m_weapons) {
                if (weapon.Data.ReloadOnCreation) {
                    weapon.reload();
                    weapon.cancelCharge();
                }
            }
        }

        public int getNumWeapons() {
            return m_weapons.Count;
        }

        /// <summary>
        /// Fires the on-hit weapon even when the owner cannot attack, provided its data sets
        /// CanFireWhileDisarmed. The trigger is pulled with zero elapsed time and no location.
        /// </summary>
        public void CheckOnHitWeapon(float damageAmount, Weapon source) {
            Weapon weapon = getWeapon(m_owner.Data.OnHitWeapon);
            if (weapon == null) return;
            if (m_owner.Status.CanAttack == false && !weapon.Data.CanFireWhileDisarmed) return;

            weapon.pullTrigger(0);
        }

        /// <summary>
        /// The block, ranged-block, ranged-counter and stun responses aim along the owner's facing
        /// and fire from the owner's location with zero elapsed time. They do nothing while the
        /// owner cannot attack.
        /// </summary>
        public void fireOnBlockWeapon() {
            if (m_owner.Status.CanAttack == false) return;

            Weapon weapon = getWeapon(m_owner.Data.OnBlockWeapon);
            if (weapon != null) {
                weapon.setAngle(m_owner.getAngle());
                weapon.pullTrigger(m_owner.getLocation(), 0);
            }
        }

        public void fireOnRangedBlockWeapon() {
            if (m_owner.Status.CanAttack == false) return;

            Weapon weapon = getWeapon(m_owner.Data.OnRangedBlockWeapon);
            if (weapon != null) {
                weapon.setAngle(m_owner.getAngle());
                weapon.pullTrigger(m_owner.getLocation(), 0);
            }
        }
                
        /// <summary>
        /// Unlike the other responses, the counter angle comes from the caller.
        /// </summary>
        public void fireOnCounterWeapon(float angle) {
            if (m_owner.Status.CanAttack == false) return;

            Weapon weapon = getWeapon(m_owner.Data.OnCounterWeapon);
            if (weapon != null) {
                weapon.setAngle(angle);
                weapon.pullTrigger(m_owner.getLocation(), 0);
            }
        }

        public void fireOnRangedCounterWeapon() {
            if (m_owner.Status.CanAttack == false) return;

            Weapon weapon = getWeapon(m_owner.Data.OnRangedCounterWeapon);
            if (weapon != null) {
                weapon.setAngle(m_owner.getAngle());
                weapon.pullTrigger(m_owner.getLocation(), 0);
            }
        }

        public void fireOnStunWeapon() {
            if (m_owner.Status.CanAttack == false) return;

            Weapon weapon = getWeapon(m_owner.Data.OnStunWeapon);
            if (weapon != null) {
                weapon.setAngle(m_owner.getAngle());
                weapon.pullTrigger(m_owner.getLocation(), 0);
            }
        }

        /// <summary>
        /// The spawn, hatch and death weapons skip the CanAttack check and fire in a direction
        /// chosen by Deterministic.RandomAngle.
        /// </summary>
        public void fireOnSpawnWeapon() {
            Weapon weapon = getWeapon(m_owner.Data.OnSpawnWeapon);
            if (weapon != null) {
                weapon.setAngle(Deterministic.RandomAngle());
                weapon.pullTrigger(m_owner.getLocation(), 0);
            }
        }

        
		public void FireOnHatchWeapon() {
			Weapon weapon = getWeapon(m_owner.Data.OnHatchWeapon);
			if (weapon != null) {
				weapon.setAngle(Deterministic.RandomAngle());
				weapon.pullTrigger(m_owner.getLocation(), 0);
			}
		}

        public void fireOnDeathWeapon() {
            Weapon weapon = getWeapon(m_owner.Data.OnDeathWeapon);
            if (weapon != null) {
                weapon.setAngle(Deterministic.RandomAngle());
                weapon.pullTrigger(m_owner.getLocation(), 0);
            }
        }

        /// <summary>
        /// Fires the owner data's collision weapon at the caller's angle with no CanAttack check.
        /// This differs from the slot-based overload, which fires the equipped weapon's collision
        /// weapon.
        /// </summary>
        public void fireCollisionWeapon(float angle) {
            Weapon weapon = getWeapon(m_owner.Data.CollisionWeapon);
            if (weapon != null) {
                weapon.setAngle(angle);
                weapon.pullTrigger(m_owner.getLocation(), 0);
            }
        }
        
        public void fireOnKillWeapon(float angle) {
            Weapon weapon = getWeapon(m_owner.Data.OnKillWeapon);
            if (weapon != null) {
                weapon.setAngle(angle);
                weapon.pullTrigger(m_owner.getLocation(), 0);
            }
        }

        /// <summary>
        /// Calls pullTrigger with no arguments and no CanAttack check.
        /// </summary>
        public void FireWeapon(string name) {
            Weapon weapon = getWeapon(name);
            if(weapon != null) {
                weapon.pullTrigger();
            }
        }
              
        public void fireLastStandWeapon(float angle) {
            Weapon weapon = getWeapon(m_owner.Data.LastStandWeapon);
            if (weapon != null) {
                weapon.setAngle(angle);
                weapon.pullTrigger(m_owner.getLocation(), 0);
            }
        }

        /// <summary>
        /// ReloadOnTouchdown always reloads, while ReloadOnTouchdownIfNeeded reloads only when the
        /// clip is not full. A weapon with both flags takes the first branch.
        /// </summary>
        public void OnTouchdown() {
            foreach (Weapon weapon in m_weapons) {
                if (weapon.Data.ReloadOnTouchdown) {
                    weapon.reload();
                }
                else if (weapon.Data.ReloadOnTouchdownIfNeeded && weapon.isClipFull() == false) {
                    weapon.reload();
                }
            }
        }

        /// <summary>
        /// Weapons with this flag are refilled through reloadInstantly rather than reload.
        /// </summary>
        public void OnPositiveStamina() {
			foreach (Weapon weapon in m_weapons) {
				if (weapon.Data.ReloadInstantlyOnPositiveStamina) {
					weapon.reloadInstantly();
				}
			}
        }

        public void OnFullStamina() {
			foreach (Weapon weapon in m_weapons) {
				if (weapon.Data.ReloadInstantlyOnFullStamina) {
					weapon.reloadInstantly();
				}
			}
        }
        
        public void fireOnTouchdownWeapon() {
            if (m_owner.Status.CanAttack == false) return;

            Weapon weapon = getWeapon(m_owner.Data.OnTouchdownWeapon);
            if (weapon != null) {
                Vector2 location = m_owner.getLocation();
                weapon.pullTrigger(location, 0);
            }
        }

        /// <summary>
        /// Fires at the spiked thing's location rather than the owner's, with no CanAttack check.
        /// </summary>
        public void FireOnSpikeWeapon(Thing thingSpiked) {
            if (thingSpiked == null) return;
            
            Weapon weapon = getWeapon(m_owner.Data.OnSpikeWeapon);
            if (weapon != null) {
                Vector2 location = thingSpiked.getLocation();
                weapon.pullTrigger(location, 0);
            }
        }

        /// <summary>
        /// Units without PlayerUnitData have no level-up weapon, so nothing fires for them.
        /// </summary>
        public void fireLevelUpWeapon(float angle) {
            if (m_owner.Status.CanAttack == false) return;

            PlayerUnitData playerData = m_owner.Data.PlayerUnitData;
            if (playerData != null) {
                Weapon weapon = getWeapon(playerData.OnLevelUpWeapon);
                if (weapon != null) {
                    weapon.setAngle(angle);
                    weapon.pullTrigger(m_owner.getLocation(), 0);
                }
            }
        }

        /// <summary>
        /// A null or empty name returns before the lookup. The weapon's angle is set first, then
        /// its trigger is pulled with no arguments.
        /// </summary>
        public void FireOnFiredAtWeapon(float angle) {
            if (m_owner.Status.CanAttack == false) return;

            string name = m_owner.Data.OnFiredAtWeapon;
            if (String.IsNullOrEmpty(name)) {
                return;
            }

            Weapon weapon = getWeapon(name);
            if (weapon != null) {
                weapon.setAngle(angle);
                weapon.pullTrigger();
            }
        }

        /// <summary>
        /// Clears pending requests and puts the default weapons back in their slots, which undoes
        /// non-default equips such as swapWeapon. Each weapon is then notified.
        /// </summary>
        public void onWorldStart() {
            m_weaponsToFire.Clear();
            equipDefaultWeapons();
            foreach (Weapon weapon in m_weapons) {
                weapon.onWorldStart();
            }
        }

        /// <summary>
        /// Returns the live list, not a copy, so adding or removing through it bypasses the slot
        /// bookkeeping.
        /// </summary>
        public List<Weapon> getWeapons() {
            return m_weapons;
        }

        /// <summary>
        /// Sets the angle on every owned weapon, equipped or not.
        /// </summary>
        public void setAngle(float angle) {
            foreach (Weapon weapon in m_weapons) {
                weapon.setAngle(angle);
            }
        }

        public void setGoalAngle(float angle) {
            foreach (Weapon weapon in m_weapons) {
                weapon.setGoalAngle(angle);
            }
        }

        public void PreHotLoad() {
            foreach (Weapon w in m_weapons) {
                w.PreHotLoad();
            }
        }

        public void HotLoad() {
            foreach (Weapon w in m_weapons) {
                w.HotLoad();
            }
        }

        /// <summary>
        /// Disposes each weapon but leaves it in the list and the slot arrays.
        /// </summary>
        public void Dispose() {
            foreach(Weapon weapon in m_weapons) {
                weapon.Dispose();
            }
        }
    }
}
