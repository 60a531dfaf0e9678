/*
 * Runs one fighting unit each frame and answers questions about it. Its status, AI, weapon arsenal
 * and team decide whether it may act. Move and turn orders only set fields. UpdateSelf then ticks
 * status and AI, advances speed and position, turns the unit and finally updates the arsenal, so
 * these orders take effect in that fixed order. Movement resolves collisions by pushing back out
 * of obstacles and units and clamping to the map. The validity checks build collision queries on
 * GridManager to test spots, paths and lines of sight.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FENRELIX.Code.Combat;
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.Players;
using FENRELIX.Code.Things.Units;
using FENRELIX.Code.Things.Units.AI;

namespace FENRELIX.Code.Things
{
    /// <summary>
    /// A living thing that moves, turns and fights: it carries a weapon arsenal, a status (stun,
    /// root, disarm), an AI (for units no player controls) and a team. Movement goes to a
    /// destination or along an angle at up to its top speed, turning at its rotation speed and
    /// sliding along obstacles and other units.
    /// </summary>
    public class Unit : LivingThing
    {
        /// <summary>
        /// Passed to CanAttack to say whether the current movement should also count against
        /// attacking.
        /// </summary>
        public enum CheckMovement
        {
            No,
            Yes,
        }

        /// <summary>
        /// Team is a plain int, so other values can be stored; HasSameTeam only compares the
        /// numbers.
        /// </summary>
        public const int PLAYER_TEAM = 0;
        public const int ENEMY_TEAM = 1;

        /// <summary>
        /// Used until unit data carries its own speeds: units per second and radians per second.
        /// </summary>
        public const float DEFAULT_MAX_SPEED = 240f;
        public const float DEFAULT_ROTATION_SPEED = MathHelper.TwoPi;

        /// <summary>
        /// A destination within this many units of the unit's location counts as reached.
        /// </summary>
        private const float ARRIVE_DISTANCE = 2f;

        /// <summary>
        /// Projectiles are added at most once. The list is emptied on Dispose.
        /// </summary>
        private readonly List<Projectile> m_remoteDetonateProjectiles = new List<Projectile>();
        private Vector2 m_destination;
        private bool m_hasDestination;
        private bool m_stopAtDestination;
        private float m_moveAngle;
        private bool m_hasMoveAngle;
        /// <summary>
        /// Clamped to 0..1 where it is used, so values above 1 never raise speed beyond
        /// GetMaxSpeed.
        /// </summary>
        private float m_speedFraction = 1f;
        /// <summary>
        /// Changes by at most acceleration or deceleration times elapsed time per frame, and is
        /// reset to zero by StopMoving.
        /// </summary>
        private float m_currentSpeed;
        private float m_goalAngle;
        private float m_barrelAngle;
        /// <summary>
        /// Set by RotateBarrelInput and cleared at the end of every UpdateSelf, so a barrel aim
        /// holds only for the frame it was given in.
        /// </summary>
        private bool m_barrelAimed;
        /// <summary>
        /// Null until the first update. The takeover check compares against false, so a unit
        /// controlled from its first frame is not stopped.
        /// </summary>
        private bool? m_wasPlayerControlled;
        /// <summary>
        /// Keeps upgrades in the order they were applied; RemoveUpgrade replays them in this order.
        /// </summary>
        private readonly List<string> m_appliedUpgrades = new List<string>();

        public UnitData Data { get; private set; }
        public UnitAI AI { get; private set; }
        public WeaponArsenal Arsenal { get; private set; }
        public StatusComponent Status { get; private set; }
        public int Team { get; set; }
        public float MaxSpeed { get; set; }
        public float RotationSpeed { get; set; }
        public float SpeedModifier { get; set; }
        public float DamageOutputMultiplier { get; set; }
        public float TargetRangeModifier { get; set; }
        public bool IsMoving { get; private set; }
        public bool IsRotating { get; private set; }
        public bool IsStrafing { get; protected set; }
        public int LastRotationFrame { get; private set; }
        public int LastTakeOffFrame { get; set; }
        public Vector2 TetherLocation { get; set; }
        public Weapon TriggerLockedWeapon { get; set; }

        public Unit(UnitData data, Vector2 location, MapThing mapThing)
            : base(location, data.ThingData, data.LifeData, mapThing)
        {
            // Status is created and added before Init, while Arsenal and AI come after Init. Until
            // the constructor ends, the null checks on Arsenal and AI elsewhere cover that gap.
            Data = data;
            m_name = data.Name;
            Status = new StatusComponent(this);
            AddComponent(Status);
            Team = ENEMY_TEAM;
            MaxSpeed = DEFAULT_MAX_SPEED;
            RotationSpeed = DEFAULT_ROTATION_SPEED;
            SpeedModifier = 1f;
            DamageOutputMultiplier = 1f;
            TargetRangeModifier = 1f;
            TetherLocation = location;
            MaskHueRGB = Color.White;
            Init();
            // The goal angle starts at the facing set up by Init, so a new unit does not turn on
            // its first update.
            m_goalAngle = getAngle();
            Arsenal = new WeaponArsenal(this, data);
            AI = new UnitAI(data, this);
        }

        public UnitData getData()
        {
            return Data;
        }

        public override bool IsUnit()
        {
            return true;
        }

        public override string GetName()
        {
            return Data.Name;
        }

        #region Team and control

        public virtual Player GetPlayer()
        {
            return null;
        }

        /// <summary>
        /// Only the player's active unit counts. Since GetPlayer returns null here, a plain Unit is
        /// never player controlled unless a subclass overrides it.
        /// </summary>
        public bool IsPlayerControlled()
        {
            Player player = GetPlayer();
            return player != null && player.ActiveUnit == this;
        }

        public bool HasSameTeam(Unit other)
        {
            return other != null && other.Team == Team;
        }

        public bool IsInWalledArea()
        {
            // Returns on the first walled area whose polygon contains the location; unwalled areas
            // are skipped.
            foreach (MapArea area in MapAreaManager.getAll())
            {
                if (area.IsWalled && PolygonHelpers.PointInPolygon(area.Points, getLocation())) return true;
            }
            return false;
        }

        #endregion

        #region Targets and weapons

        public Target GetTarget()
        {
            return AI != null ? AI.getTarget() : null;
        }

        public virtual LivingThing GetTargetThing()
        {
            Target target = GetTarget();
            return target != null ? target.getTargetThing() : null;
        }

        public virtual Vector2 GetTargetLocation()
        {
            Target target = GetTarget();
            return target != null ? target.getLocation() : Vector2.Zero;
        }

        public Weapon GetPrimaryWeapon()
        {
            return Arsenal != null ? Arsenal.getEquippedWeapon(Weapon.SlotType.PRIMARY) : null;
        }

        public Weapon getWeapon(string name)
        {
            return Arsenal != null ? Arsenal.getWeapon(name) : null;
        }

        public Weapon GetWeapon(string name)
        {
            return getWeapon(name);
        }

        public Color MaskHueRGB { get; protected set; }

        public bool IsBallAttached
        {
            get { return GetAttachedBall() != null; }
        }

        public Thing GetAttachedBall()
        {
            foreach (Thing thing in GetAttachedThings())
            {
                if (Ball.IsBall(thing)) return thing;
            }
            return null;
        }

        /// <summary>
        /// Applies the named upgrade to every weapon of the unit, and to its AI when it changes
        /// AI values.
        /// </summary>
        public void applyUpgrade(string upgradeName, int rank)
        {
            // A name already applied is ignored, so applying it twice at different ranks keeps the
            // first.
            if (m_appliedUpgrades.Contains(upgradeName)) return;
            m_appliedUpgrades.Add(upgradeName);
            // Weapons are upgraded before the upgrade data is looked up, so they take the upgrade
            // even when there is no rank data or no AI.
            Arsenal.upgradeWeapons(upgradeName);
            UpgradeData upgrade = Data.getUpgradeData(upgradeName);
            if (upgrade == null || upgrade.Ranks == null || upgrade.Ranks.Count == 0 || AI == null) return;
            // Ranks are 1-based and clamped. With 3 ranks, rank 2 picks index 1, rank 5 picks
            // index 2 and rank 0 picks index 0.
            UpgradeData.Rank ranked = upgrade.Ranks[Math.Max(0, Math.Min(rank, upgrade.Ranks.Count) - 1)];
            foreach (UpgradeData.Rank.Change change in ranked.Changes)
            {
                // Only these three attributes are passed to the AI; the weapon upgrade already
                // handled the rest.
                if (change.Attribute == AttributeType.MaxChasers || change.Attribute == AttributeType.RangeBufferMin || change.Attribute == AttributeType.RangeBufferMax)
                {
                    AI.ApplyUpgrade(change);
                }
            }
        }

        /// <summary>
        /// Takes the named upgrade, if applied, off the weapons again: each weapon that has it
        /// goes back to its base data with the unit's other applied upgrades; other weapons keep
        /// theirs.
        /// </summary>
        public void RemoveUpgrade(string upgradeName)
        {
            // Remove returns false when the name was never applied, so removing it does nothing
            // then.
            if (!m_appliedUpgrades.Remove(upgradeName)) return;
            foreach (Weapon weapon in Arsenal.getWeapons())
            {
                if (weapon.getUpgradeData(upgradeName) == null) continue;
                // Clearing and replaying the remaining names rebuilds the weapon from base data,
                // since one upgrade cannot be undone on its own.
                weapon.clearUpgrades();
                foreach (string name in m_appliedUpgrades) weapon.applyUpgrade(name);
            }
        }

        public float GetDamageOutputMultiplier()
        {
            return DamageOutputMultiplier;
        }

        /// <summary>
        /// Where a weapon's shots start: the barrel length out along the weapon's aim.
        /// </summary>
        public Vector2 GetFireLocation(Weapon weapon)
        {
            if (weapon == null) return getLocation();
            // With a weapon angle of 0 and a barrel length of 20, the point lies 20 units along
            // angle 0 from the unit.
            return Functions.shift(getLocation(), weapon.getAngle(), weapon.Data.BarrelLength);
        }

        /// <summary>
        /// No animation data names markers, so every marker is the point above the unit's head.
        /// </summary>
        public Vector2 GetMarkerLocation(string marker)
        {
            return CalcOverheadLocation(0.5f);
        }

        /// <summary>
        /// The point above the unit's head: its height plus the overhead offset times multiplier,
        /// as a screen-up shift.
        /// </summary>
        public Vector2 CalcOverheadLocation(float multiplier)
        {
            // Without thing data the offset is 0, so the point sits at the unit's own height.
            float overhead = m_thingData != null ? m_thingData.OverheadOffset : 0f;
            // calcZShift turns height into a screen offset. Subtracting it from Y moves the point
            // up on screen.
            return new Vector2(getLocation().X, getLocation().Y - Functions.calcZShift(getZLocation() + overhead * multiplier));
        }

        public float GetAnimationFrameAngle()
        {
            return getAngle();
        }

        public bool IsInRange(LivingThing target, float rangeModifier)
        {
            Weapon weapon = GetPrimaryWeapon();
            if (weapon == null || target == null) return false;
            Rectangle area = target.getArea();
            // Half the larger side of the target's area is added so the check reaches the target's
            // edge. Range 100, modifier 1 and a 40 by 20 area give a reach of 120.
            float reach = weapon.getRange() * rangeModifier + Math.Max(area.Width, area.Height) * 0.5f;
            // Comparing squared values avoids a square root: a distance of 110 squared is 12100,
            // which is within 120 squared, or 14400.
            return Functions.distanceSqrd(this, target) <= reach * reach;
        }

        public bool IsAllowedToAttack()
        {
            return isAlive() && Status.CanAttack;
        }

        public bool CanAttack()
        {
            // This adds the full-disable check on top of IsAllowedToAttack, which looks only at
            // life and the status's attack flag.
            return IsAllowedToAttack() && !Status.IsCompletelyDisabled();
        }

        public bool CanAttack(LivingThing target)
        {
            return CanAttack(target, CheckMovement.No, 1f);
        }

        /// <summary>
        /// Whether the unit could hit target now: able to attack, target alive and in reach and
        /// below the weapon's height limit; with CheckMovement.Yes also not moving unless the
        /// attack AI allows attacking on the move.
        /// </summary>
        public bool CanAttack(LivingThing target, CheckMovement checkMovement, float rangeModifier = 1f)
        {
            if (!CanAttack() || target == null || !target.isAlive()) return false;
            Weapon weapon = GetPrimaryWeapon();
            // A unit higher than the weapon's MaxFireZ cannot fire it, even at a target in reach.
            if (weapon == null || getZLocation() > weapon.Data.MaxFireZ) return false;
            // Movement blocks the attack only when asked for, and only when the AI says it cannot
            // attack on the move. Without an AI, moving never blocks.
            if (checkMovement == CheckMovement.Yes && IsMoving && AI != null && !AI.canAttackWhileMoving()) return false;
            return IsInRange(target, rangeModifier);
        }

        public void AddRemoteDetonateProjectile(Projectile projectile)
        {
            if (!m_remoteDetonateProjectiles.Contains(projectile)) m_remoteDetonateProjectiles.Add(projectile);
        }

        public void OnBlock()
        {
            Arsenal.fireOnBlockWeapon();
        }

        public void OnCounter(float angle)
        {
            Arsenal.fireOnCounterWeapon(angle);
        }

        public void OnRangedBlock(Projectile projectile, float amount)
        {
            Arsenal.fireOnRangedBlockWeapon();
        }

        public void OnRangedCounter()
        {
            Arsenal.fireOnRangedCounterWeapon();
        }

        public override void OnFiredAt(Projectile projectile)
        {
            // The angle points from this unit toward the incoming projectile. Without a
            // projectile, the unit's own facing is used.
            float angle = projectile != null ? Functions.GetAngle(getLocation(), projectile.getLocation()) : getAngle();
            Arsenal.FireOnFiredAtWeapon(angle);
        }

        public override float TakeHit(float damage, Unit source, float angle)
        {
            // A network client's units lose health only by the server's snapshots.
            if (Network.Client.State == Network.ClientState.Active) damage = 0f;
            // Base TakeHit still runs with zero damage, so the code after it runs for every hit.
            float lost = base.TakeHit(damage, source, angle);
            if (source != null && AI != null)
            {
                // The AI learns of every hit with a source, even one that took no health.
                // onDamaged follows only when health was lost.
                AI.OnHit(source);
                if (lost > 0f) AI.onDamaged(source);
            }
            // On-hit weapons fire only for a survivor that lost health, and are given the
            // attacker's primary weapon when there is one.
            if (lost > 0f && isAlive()) Arsenal.CheckOnHitWeapon(lost, source != null ? source.GetPrimaryWeapon() : null);
            return lost;
        }

        public override void OnLifeDepleted(Unit source)
        {
            if (AI != null) AI.onDeath();
            Arsenal.OnOwnerDeath();
            // The killer's on-kill weapon fires along the angle from killer to victim. A unit that
            // kills itself, or a death without a source, fires nothing.
            if (source != null && source != this) source.Arsenal.fireOnKillWeapon(Functions.GetAngle(source.getLocation(), getLocation()));
            base.OnLifeDepleted(source);
        }

        public override void destroy(bool suppressDeathWeapon = false, bool clearSource = false)
        {
            // The death weapon fires only while m_dead is false and it is not suppressed, before
            // base.destroy runs.
            if (!m_dead && !suppressDeathWeapon && Arsenal != null) Arsenal.fireOnDeathWeapon();
            base.destroy(suppressDeathWeapon, clearSource);
        }

        /// <summary>
        /// Lifts the unit with an upward push of thrust.
        /// </summary>
        public void fly(float thrust)
        {
            if (Physics != null) Physics.ApplyUpwardForce(thrust, false, float.MaxValue);
        }

        #endregion

        #region Movement and rotation

        public virtual bool CanMove()
        {
            // A weapon that blocks move input stops movement just as a status does, while rotation
            // stays allowed.
            return isAlive() && Status.CanMove && (Arsenal == null || !Arsenal.ShouldBlockMoveInput());
        }

        public bool CanRotate()
        {
            return isAlive() && !Status.IsCompletelyDisabled();
        }

        public float GetMaxSpeed()
        {
            // The debug god mode's speed multiplier applies to the players' units.
            return MaxSpeed * SpeedModifier * (this is PlayerUnit ? ConfigOptions.SpeedMultiplier : 1f);
        }

        public float GetSpeed()
        {
            return m_currentSpeed;
        }

        public float GetRotationSpeed()
        {
            return RotationSpeed;
        }

        public bool IsAirborne()
        {
            float restingZ = Physics != null ? Physics.RestingZ : 0f;
            // The 1-unit margin keeps a unit resting at its resting Z from counting as airborne.
            return getZLocation() > restingZ + 1f;
        }

        public bool IsAirborneAny()
        {
            // This also counts a unit still on the ground whose upward velocity has begun lifting
            // it.
            return IsAirborne() || (Physics != null && Physics.UpwardVelocity > 0f);
        }

        public float GetTotalZ()
        {
            return getZLocation() + (m_thingData != null ? m_thingData.OffsetZ : 0f);
        }

        public bool IsAtDestination()
        {
            // A unit with no destination always counts as arrived.
            return !m_hasDestination || Vector2.Distance(getLocation(), m_destination) <= ARRIVE_DISTANCE;
        }

        public void MoveInput(Vector2 destination, bool includeStopped)
        {
            MoveInput(destination, 1f, includeStopped);
        }

        /// <summary>
        /// Heads for destination at speedFraction of top speed. With includeStopped the unit comes
        /// to rest there; otherwise it keeps going the same way once it arrives.
        /// </summary>
        public void MoveInput(Vector2 destination, float speedFraction = 1f, bool includeStopped = false)
        {
            m_destination = destination;
            m_hasDestination = true;
            // The move angle is cleared so a destination always overrides earlier angle input.
            m_hasMoveAngle = false;
            m_stopAtDestination = includeStopped;
            m_speedFraction = speedFraction;
        }

        /// <summary>
        /// Moves along angle this frame at speedFraction of top speed; strafing keeps the unit
        /// facing its goal angle rather than the way it moves.
        /// </summary>
        public void MoveInput(float angle, float speedFraction, bool strafing)
        {
            m_moveAngle = angle;
            // A fraction of 0 or less sets no angle, which lets the unit slow to a stop on the
            // next update.
            m_hasMoveAngle = speedFraction > 0f;
            m_hasDestination = false;
            m_speedFraction = speedFraction;
            IsStrafing = strafing;
        }

        /// <summary>
        /// Halts the unit; with clearOrders its AI also forgets its target.
        /// </summary>
        public void Stop(bool clearOrders)
        {
            StopMoving();
            if (clearOrders && AI != null) AI.clearTarget();
        }

        public virtual void StopMoving()
        {
            m_hasDestination = false;
            m_hasMoveAngle = false;
            m_currentSpeed = 0f;
            IsMoving = false;
            // Unlike Stop, this also halts physics motion, and the AI target is left alone.
            if (Physics != null) Physics.Halt();
        }

        public void RotateInput(float angle)
        {
            SetGoalAngle(angle);
        }

        /// <summary>
        /// Aims the weapons without turning the unit.
        /// </summary>
        public void RotateBarrelInput(float angle)
        {
            m_barrelAngle = Functions.ClampAngle(angle);
            m_barrelAimed = true;
            // Only the weapons get the goal angle. The unit's own goal angle is unchanged.
            Arsenal.setGoalAngle(m_barrelAngle);
        }

        public void SetGoalAngle(float angle)
        {
            m_goalAngle = Functions.ClampAngle(angle);
        }

        public float GetGoalAngle()
        {
            return m_goalAngle;
        }

        public void SetCompleteAngle(float angle)
        {
            SetGoalAngle(angle);
            // The clamped goal angle is set at once on the unit and the weapons, with no gradual
            // turn.
            setAngle(m_goalAngle);
            Arsenal.setAngle(m_goalAngle);
        }

        public bool TeleportTo(Vector2 location)
        {
            return TeleportTo(location, true);
        }

        /// <summary>
        /// Puts the unit at location at once. With validate the move is refused when the spot is
        /// blocked or off the map.
        /// </summary>
        public bool TeleportTo(Vector2 location, bool validate)
        {
            if (validate && IsDestinationValid(location) != DestinationStatus.Valid) return false;
            SetLocation(location);
            // The destination is dropped but the current speed and any move angle are kept.
            m_hasDestination = false;
            return true;
        }

        private void UpdateRotation(float elapsedSeconds)
        {
            float target = m_goalAngle;
            // While moving without strafing, the unit faces its travel direction; otherwise it
            // turns toward the goal angle.
            if (IsMoving && !IsStrafing) target = m_hasMoveAngle ? m_moveAngle : Functions.GetAngle(getLocation(), m_destination);
            float diff = Functions.arcDistanceInDirection(getAngle(), target);
            // Differences below 0.001 radians count as facing the target already. A unit that
            // cannot rotate stops reporting rotation.
            IsRotating = Math.Abs(diff) > 0.001f && CanRotate();
            if (!IsRotating) return;
            float step = RotationSpeed * elapsedSeconds;
            // The turn is capped per frame. At 2π radians per second and 1/60 s, the cap is about
            // 0.105 radians, and a difference of 0.05 is covered in one step.
            float turn = Math.Abs(diff) <= step ? diff : Math.Sign(diff) * step;
            setAngle(getAngle() + turn);
            // The arsenal is told the signed turn actually applied this frame.
            Arsenal.onOwnerRotate(turn);
            // The weapons follow the facing unless they were aimed this frame: by a barrel aim, or
            // by a queued shot's own angle.
            if (!m_barrelAimed && Arsenal.GetFirstWeaponQueued() == null) Arsenal.setAngle(getAngle());
            LastRotationFrame = World.getFrame();
        }

        private void UpdateMovement(float elapsedSeconds)
        {
            Vector2 direction = Vector2.Zero;
            // This stays float.MaxValue for angle movement, so the step below is not capped by
            // distance.
            float distanceLeft = float.MaxValue;
            if (m_hasDestination)
            {
                Vector2 toGo = m_destination - getLocation();
                distanceLeft = toGo.Length();
                if (distanceLeft <= ARRIVE_DISTANCE)
                {
                    // Stopping orders end here. Non-stopping ones switch to angle movement along
                    // the current Direction, or along the remaining offset when Direction is zero,
                    // so the unit carries on.
                    if (m_stopAtDestination) m_hasDestination = false;
                    else
                    {
                        m_hasMoveAngle = true;
                        m_moveAngle = Functions.GetAngle(Vector2.Zero, Direction == Vector2.Zero ? toGo : Direction);
                        m_hasDestination = false;
                    }
                }
                else direction = toGo / distanceLeft;
            }
            // When set, the move angle replaces any destination direction worked out above.
            if (m_hasMoveAngle) direction = Functions.CalcUnitVector(m_moveAngle);

            bool wantsToMove = direction != Vector2.Zero && CanMove();
            float targetSpeed = wantsToMove ? GetMaxSpeed() * MathHelper.Clamp(m_speedFraction, 0f, 1f) : 0f;
            // A value of 0 or less for acceleration or deceleration means an instant change of
            // speed.
            float acceleration = Data.Acceleration > 0 ? Data.Acceleration : float.MaxValue;
            float deceleration = Data.Deceleration > 0 ? Data.Deceleration : float.MaxValue;
            float rate = targetSpeed > m_currentSpeed ? acceleration : deceleration;
            // stepToward moves toward the target speed by at most rate times elapsed time. With
            // acceleration 600 over 0.1 s, speed goes from 0 to 60. StopOnDime zeros the speed as
            // soon as the unit no longer wants to move.
            m_currentSpeed = (Data.StopOnDime && !wantsToMove) ? 0f : Functions.stepToward(m_currentSpeed, targetSpeed, rate * elapsedSeconds);
            if (m_currentSpeed <= 0f || direction == Vector2.Zero)
            {
                IsMoving = false;
                return;
            }
            // Capping the step at the remaining distance keeps the unit from overshooting its
            // destination.
            float step = Math.Min(m_currentSpeed * elapsedSeconds, distanceLeft);
            Vector2 before = getLocation();
            MoveWithCollision(direction * step);
            // A unit pushed straight back by collision does not count as moving.
            IsMoving = getLocation() != before;
            // Angle input lasts one moving frame, so it has to be given every frame to keep the
            // unit going.
            if (m_hasMoveAngle && !m_hasDestination) m_hasMoveAngle = false;
        }

        /// <summary>
        /// Physics-driven moves go through the same collision and map clamping as walking.
        /// </summary>
        protected override void ApplyPhysicsMove(Vector2 shift)
        {
            MoveWithCollision(shift);
        }

        /// <summary>
        /// Moves by shift, then pushes back out of obstacles that stop units and, if the unit
        /// collides with units, out of other units; stays inside the map.
        /// </summary>
        public void MoveWithCollision(Vector2 shift)
        {
            SetLocation(getLocation() + shift);
            // Without geometry, or for a player unit with SkipCollisionCheck, the shift is kept as
            // is and map clamping is skipped too.
            if (Geometry == null || (this is PlayerUnit && ConfigOptions.SkipCollisionCheck)) return;
            // A unit that does not collide with units is always checked against obstacles.
            bool collideWithObstacles = Data.CollideWithObstacles || !Data.CollideWithUnits;
            if (collideWithObstacles)
            {
                using (CollisionParameters cp = CreateMoveParameters(false))
                using (CollisionResult result = GridManager.DetectCollisions(cp))
                {
                    // The minimum translation vector is the smallest push that separates the unit
                    // from what it overlaps.
                    if (result.MinimumTranslationVector != Vector2.Zero) SetLocation(getLocation() + result.MinimumTranslationVector);
                }
            }
            // The unit pass needs a non-zero shift because the shift is passed as the motion.
            if (Data.CollideWithUnits && shift != Vector2.Zero)
            {
                using (CollisionParameters cp = CreateMoveParameters(true))
                {
                    cp.Motion = shift;
                    using (CollisionResult result = GridManager.DetectCollisions(cp))
                    {
                        if (result.MinimumTranslationVector != Vector2.Zero) SetLocation(getLocation() + result.MinimumTranslationVector);
                    }
                }
            }
            Map map = World.getMap();
            if (map != null && map.Data != null)
            {
                Rectangle bounds = map.getArea();
                Vector2 location = getLocation();
                // Each axis is clamped on its own to the map area, so a unit at X -5 on a map
                // starting at 0 goes to X 0 and keeps its Y.
                Vector2 clamped = new Vector2(MathHelper.Clamp(location.X, bounds.Left, bounds.Right), MathHelper.Clamp(location.Y, bounds.Top, bounds.Bottom));
                if (clamped != location) SetLocation(clamped);
            }
        }

        /// <summary>
        /// Builds a query for one pass only, units or obstacles. It ignores the unit itself and
        /// things below its height. The caller owns the result and disposes it.
        /// </summary>
        private CollisionParameters CreateMoveParameters(bool units)
        {
            CollisionParameters cp = CollisionParameters.create();
            cp.Polygon = Geometry;
            cp.BoundBox = getArea();
            cp.CheckUnits = units;
            cp.CheckObstacles = !units;
            // Units are tested as circles and obstacles as polygons.
            cp.UnitCheck = CollisionCheckType.CircleCircle;
            cp.ObstacleCheck = CollisionCheckType.Polygon;
            cp.RequireStopsUnits = true;
            cp.IgnoreNoCollideUnits = true;
            cp.MinimumZ = getZLocation();
            cp.IgnoreUnits.Add(this);
            return cp;
        }

        /// <summary>
        /// Whether the unit could stand at location: inside the map and clear of obstacles that
        /// stop units and of colliding units.
        /// </summary>
        public DestinationStatus IsDestinationValid(Vector2 location)
        {
            Map map = World.getMap();
            if (map == null || !map.isInBounds(location)) return DestinationStatus.OutOfBounds;
            if (Geometry == null) return DestinationStatus.Valid;
            // The clone is moved by the offset from the current location, so the live geometry is
            // left untouched.
            using (Polygon polygon = Geometry.Clone())
            {
                polygon.Offset(location - getLocation());
                using (CollisionParameters cp = CollisionParameters.create())
                {
                    cp.Polygon = polygon;
                    cp.BoundBox = polygon.GetBoundingBox();
                    cp.ObstacleCheck = CollisionCheckType.Polygon;
                    cp.UnitCheck = CollisionCheckType.Polygon;
                    cp.CheckUnits = Data.CollideWithUnits;
                    cp.RequireStopsUnits = true;
                    cp.IgnoreNoCollideUnits = true;
                    cp.FirstCollisionOnly = true;
                    cp.MinimumZ = getZLocation();
                    cp.IgnoreUnits.Add(this);
                    using (CollisionResult result = GridManager.DetectCollisions(cp))
                    {
                        // Obstacles are checked first, so a spot blocked by both reports the
                        // obstacle.
                        if (result.ObstacleCollisions.Count > 0) return DestinationStatus.BlockedByObstacle;
                        if (result.UnitCollisions.Count > 0)
                        {
                            Unit blocker = result.UnitCollisions[0];
                            // The first colliding unit decides between friend and enemy, by team
                            // number.
                            return HasSameTeam(blocker) ? DestinationStatus.BlockedByFriend : DestinationStatus.BlockedByEnemy;
                        }
                    }
                }
            }
            return DestinationStatus.Valid;
        }

        public bool isLocationValid()
        {
            return IsDestinationValid(getLocation()) == DestinationStatus.Valid;
        }

        /// <summary>
        /// A point test: location is valid when it lies on the map and inside no obstacle that
        /// stops units.
        /// </summary>
        public bool isLocationValid(Vector2 location, CollisionCheckType checkType)
        {
            Map map = World.getMap();
            if (map == null || !map.isInBounds(location)) return false;
            using (CollisionParameters cp = CollisionParameters.create())
            {
                // The point is a 1 by 1 rectangle at the truncated coordinates. Units are never
                // checked, only obstacles that stop units.
                cp.BoundBox = new Rectangle((int)location.X, (int)location.Y, 1, 1);
                cp.ObstacleCheck = checkType;
                cp.UnitCheck = checkType;
                cp.CheckUnits = false;
                cp.RequireStopsUnits = true;
                cp.FirstCollisionOnly = true;
                using (Polygon point = Polygon.Create(new Rectangle((int)location.X, (int)location.Y, 1, 1)))
                {
                    cp.Polygon = point;
                    using (CollisionResult result = GridManager.DetectCollisions(cp))
                    {
                        return !result.HasCollision;
                    }
                }
            }
        }

        /// <summary>
        /// The valid point nearest to to along the line from from, checked in steps pieces;
        /// from itself when nothing further is valid.
        /// </summary>
        public Vector2 ForceToValidLocation(Vector2 from, Vector2 to, int steps)
        {
            steps = Math.Max(1, steps);
            // Candidates are tried from the far end back toward from. With 4 steps the fractions
            // are 1, 0.75, 0.5 and 0.25, so from itself is never tested and is only the fallback.
            for (int i = steps; i > 0; i--)
            {
                Vector2 candidate = Vector2.Lerp(from, to, i / (float)steps);
                if (IsDestinationValid(candidate) == DestinationStatus.Valid) return candidate;
            }
            return from;
        }

        /// <summary>
        /// If the unit stands somewhere invalid, searches outward in rings for a free spot and
        /// moves there. Returns whether the unit ends up somewhere valid.
        /// </summary>
        public bool attemptForceToValidLocation()
        {
            if (isLocationValid()) return true;
            Vector2 origin = getLocation();
            // Up to 32 rings of 16 directions, or 512 spots, are tried. The nearest ring comes
            // first, starting at angle 0. If none is valid the unit stays put.
            for (float radius = 8f; radius <= 256f; radius += 8f)
            {
                for (int i = 0; i < 16; i++)
                {
                    Vector2 candidate = Functions.shift(origin, i * MathHelper.TwoPi / 16f, radius);
                    if (IsDestinationValid(candidate) == DestinationStatus.Valid)
                    {
                        SetLocation(candidate);
                        return true;
                    }
                }
            }
            return false;
        }

        public CollisionParameters CreatePathCollisionParameters()
        {
            CollisionParameters cp = CollisionParameters.create();
            // The geometry is cloned because IsDestinationValidPath moves this polygon. The caller
            // owns and disposes the parameters.
            cp.Polygon = Geometry != null ? Geometry.Clone() : null;
            cp.UnitCheck = CollisionCheckType.Bounding;
            cp.ObstacleCheck = CollisionCheckType.Polygon;
            cp.CheckUnits = Data.CollideWithUnits;
            cp.CheckObstacles = true;
            cp.RequireCollidesWithUnits = true;
            cp.RequireStopsUnits = true;
            cp.FirstCollisionOnly = true;
            cp.MinimumZ = getZLocation();
            cp.IgnoreUnits.Add(this);
            return cp;
        }

        /// <summary>
        /// Tests the path shape placed at location with path parameters from
        /// CreatePathCollisionParameters; the target itself does not block.
        /// </summary>
        public DestinationStatus IsDestinationValidPath(CollisionParameters parameters, Vector2 location, LivingThing target)
        {
            Map map = World.getMap();
            if (map == null || !map.isInBounds(location)) return DestinationStatus.OutOfBounds;
            if (parameters.Polygon == null) return DestinationStatus.Valid;
            // The shift is relative to the polygon's own center, so the same parameters can be
            // reused for many locations without the offsets adding up.
            parameters.Polygon.Offset(location - parameters.Polygon.Center);
            parameters.BoundBox = parameters.Polygon.GetBoundingBox();
            // The ignore lists are rebuilt on every call, so entries from an earlier target do not
            // carry over.
            parameters.IgnoreUnits.Clear();
            parameters.IgnoreObstacles.Clear();
            parameters.IgnoreUnits.Add(this);
            Unit targetUnit = target as Unit;
            if (targetUnit != null) parameters.IgnoreUnits.Add(targetUnit);
            using (CollisionResult result = GridManager.DetectCollisionsPath(parameters))
            {
                // The target can appear among the obstacles. Hitting it reports BlockedByTarget
                // instead of a plain obstacle.
                if (result.ObstacleCollisions.Count > 0) return target != null && result.ObstacleCollisions[0] == target ? DestinationStatus.BlockedByTarget : DestinationStatus.BlockedByObstacle;
                if (result.UnitCollisions.Count > 0) return HasSameTeam(result.UnitCollisions[0]) ? DestinationStatus.BlockedByFriend : DestinationStatus.BlockedByEnemy;
            }
            return DestinationStatus.Valid;
        }

        public bool hasLineOfSight(LivingThing target)
        {
            return hasLineOfSight(target, false, 0f, 0f);
        }

        public bool hasLineOfSight(LivingThing target, bool ignoreObstacles, float minZ)
        {
            return hasLineOfSight(target, ignoreObstacles, minZ, 0f);
        }

        /// <summary>
        /// Whether nothing that stops projectiles lies between the unit and target. Obstacles
        /// shorter than minZ are looked over; the target itself never blocks.
        /// </summary>
        public bool hasLineOfSight(LivingThing target, bool ignoreObstacles, float minZ, float tileSize)
        {
            if (target == null) return false;
            // With ignoreObstacles nothing is queried, and any non-null target is reported as
            // visible.
            if (ignoreObstacles) return true;
            return GridManager.HasLineOfSight(getLocation(), target.getLocation(), minZ, target);
        }

        public bool hasLineOfSight(Vector2 location)
        {
            return GridManager.HasLineOfSight(getLocation(), location, 0f, null);
        }

        public bool hasLineOfSight(Vector2 from, Vector2 to)
        {
            return GridManager.HasLineOfSight(from, to, 0f, null);
        }

        public bool hasLineOfMovement(Vector2 destination)
        {
            // The unit itself is passed as the mover.
            return GridManager.HasLineOfMovement(getLocation(), destination, this, false);
        }

        public bool Intersects(Rectangle area)
        {
            return getArea().Intersects(area);
        }

        public bool DoesAnimationRemoveCollision()
        {
            return m_animation != null && m_animation.Data != null && m_animation.Data.OwnerHasNoCollision;
        }

        public bool HasAttached(string name)
        {
            // A null or empty name always counts as attached.
            if (string.IsNullOrEmpty(name)) return true;
            foreach (Thing thing in GetAttachedThings())
            {
                if (thing.GetName() == name) return true;
            }
            return false;
        }

        public void PlayIdleAnimation()
        {
            // Without an idle graphic the default animation is used.
            if (!string.IsNullOrEmpty(Data.IdleGraphic)) SetAnimation(Data.IdleGraphic, false, false);
            else setDefaultAnimation();
        }

        #endregion

        #region Update

        /// <summary>
        /// One frame: status timers, AI (unless a player controls the unit), movement and turning,
        /// then the weapons. Dead units only run death weapons.
        /// </summary>
        public override LifeStatus UpdateSelf(float elapsedSeconds)
        {
            if (!isAlive())
            {
                // Dead units only update death weapons. Status, AI, movement and rotation stop.
                Arsenal.DeathUpdate(elapsedSeconds);
                return LifeStatus.DEAD;
            }
            Status.Update(elapsedSeconds);
            bool controlled = IsPlayerControlled();
            // A unit the player takes over drops the move order its AI gave it.
            if (controlled && m_wasPlayerControlled == false) StopMoving();
            m_wasPlayerControlled = controlled;
            // The AI runs only while the world is running, so the unit does not think while the
            // world is not running, yet movement below still runs.
            if (AI != null && !controlled && World.isRunning()) AI.update(this, elapsedSeconds);
            // Movement comes before rotation so that rotation sees this frame's IsMoving and move
            // angle.
            UpdateMovement(elapsedSeconds);
            UpdateRotation(elapsedSeconds);
            Arsenal.update(elapsedSeconds);
            // Cleared after the arsenal update so barrel aim given before this update counts for
            // exactly one frame.
            m_barrelAimed = false;
            return LifeStatus.ALIVE;
        }

        public override void OnTouchdown(float prevUpwardVelocity, float upwardVelocity)
        {
            base.OnTouchdown(prevUpwardVelocity, upwardVelocity);
            // The arsenal handles touchdown before the touchdown weapon fires.
            Arsenal.OnTouchdown();
            Arsenal.fireOnTouchdownWeapon();
        }

        protected override void OnMoved()
        {
            base.OnMoved();
            // UnitManager is told after the base has handled the move.
            UnitManager.OnUnitMoved(this);
        }

        protected override void Dispose(bool disposing)
        {
            // The arsenal is disposed and the projectile list emptied before the base releases its
            // own resources.
            if (Arsenal != null) Arsenal.Dispose();
            m_remoteDetonateProjectiles.Clear();
            base.Dispose(disposing);
        }

        #endregion

        public override string ToString()
        {
            // This gives, for example, "Name #12 (dead)" for a dead unit with Id 12.
            return GetName() + " #" + Id + (isAlive() ? "" : " (dead)");
        }
    }
}
