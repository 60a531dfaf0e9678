/*
 * Runs a pooled projectile's life from Init to death: Init resets all state, then each UpdateSelf
 * waits out the start delay, honours pauses, burns the fuse, moves, tests for hits, checks range
 * and drops out of pits. Ending the flight goes through End, which calls Detonate. If the data has
 * a damage radius, the projectile stays alive while UpdateDetonation grows the blast, and it dies
 * once the blast is full size. Impact is the one place damage is dealt and is guarded by
 * m_thingsHit, so hit tests, blasts, beams and chaining never hurt the same thing twice.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FENRELIX.Code.Helpers;
using FENRELIX.Code.Things;

namespace FENRELIX.Code.Combat
{
    /// <summary>
    /// Something a weapon fires. The base flies straight at its speed (with acceleration) until it
    /// hits something that stops it, runs out of range or its fuse burns down. A hit deals its
    /// damage to the victim; a projectile with a damage radius then detonates, its blast growing
    /// to that radius and hurting everything it reaches once. Subclasses change the flight.
    /// Instances are pooled by ProjectileManager, so Init must set every field.
    /// </summary>
    public abstract class Projectile : Thing
    {
        /// <summary>
        /// A projectile that sinks below this height (into a pit) is removed.
        /// </summary>
        public const float MINIMUM_Z = -200f;

        /// <summary>
        /// How long a blast takes to grow to its full damage radius.
        /// </summary>
        private const float BLAST_GROW_TIME = 0.15f;

        protected float m_angle;
        protected float m_speed;
        protected float m_startDelay;
        /// <summary>
        /// Seconds of fuse left, counted down in UpdateSelf; float.MaxValue when the data has no
        /// fuse.
        /// </summary>
        protected float m_fuseEndTime;
        /// <summary>
        /// Squared distance from SpawnLocation as of the last update, compared against RangeSqrd.
        /// </summary>
        protected float m_currentDistanceSqrd;
        protected float m_rotation;
        protected int m_numBounces;
        protected int m_numJumps;
        /// <summary>
        /// How many more things the projectile may pass through after a hit; see checkForImpact.
        /// </summary>
        protected int m_numPenetrations;
        /// <summary>
        /// The thing last reflected off; hit tests skip it so the projectile is not caught by it
        /// right after bouncing.
        /// </summary>
        protected LivingThing m_lastBounceThing;
        /// <summary>
        /// Every thing Impact was called on, whether or not it took damage; cleared by Init.
        /// </summary>
        protected readonly List<LivingThing> m_thingsHit = new List<LivingThing>();
        protected bool m_waitingForRemoteDetonation;
        protected Color m_color;

        private Unit m_owner;
        private float m_damage;
        private float m_range;
        /// <summary>
        /// Seconds of pause left; counted down in Update, and while positive UpdateSelf only waits.
        /// </summary>
        private float m_pauseRemaining;
        /// <summary>
        /// Seconds until the next ghost copy; 0 after Init, so the first Ghost call spawns one at
        /// once.
        /// </summary>
        private float m_ghostTimer;

        public ProjectileData Data { get; private set; }
        public Weapon FiredBy { get; private set; }
        public int FireIndex { get; private set; }
        public float SpawnTime { get; private set; }
        public Vector2 SpawnLocation { get; private set; }
        public bool HasStarted { get; protected set; }
        public bool Detonated { get; private set; }
        public float BlastRadius { get; private set; }
        public float BlastRadiusModifier { get; set; }
        public float FluidDurationModifier { get; set; }
        public float FadeTime { get; set; }
        public bool UseStartMarker { get; set; }

        protected Projectile() : base(Vector2.Zero)
        {
        }

        public Unit Owner
        {
            // Null once the owning unit is disposed, so damage credit and allegiance tests never
            // use a dead owner.
            get { return m_owner != null && !m_owner.IsDisposed ? m_owner : null; }
        }

        public float Range
        {
            get { return m_range; }
        }

        public float RangeSqrd
        {
            get { return m_range * m_range; }
        }

        public virtual void Init(ProjectileData data, Weapon firedBy, Vector2 location, float angle, int fireIndex = 0)
        {
            Setup(location, null, null);
            Data = data;
            FiredBy = firedBy;
            m_owner = firedBy != null ? firedBy.Owner : null;
            m_name = data.Name;
            FireIndex = fireIndex;
            m_angle = Functions.ClampAngle(angle);
            Body.SetAngle(m_angle);
            m_speed = data.Speed;
            m_range = data.Range;
            // Damage is fixed here from the data's Damage, DamageLow and DamageHigh; the modifiers
            // below adjust it afterwards.
            m_damage = Functions.GetValue(data.Damage, data.DamageLow, data.DamageHigh);
            m_startDelay = data.StartDelay;
            // A Fuse of 0 or less means the fuse effectively never runs out.
            m_fuseEndTime = data.Fuse > 0 ? data.Fuse : float.MaxValue;
            // NumPenetrations counts the things hit, including the one that stops the projectile:
            // 3 stores 2, so checkForImpact passes through two things and stops on the third; 0 or
            // 1 store 0 and stop on the first hit.
            m_numPenetrations = Math.Max(0, data.NumPenetrations - 1);
            m_numBounces = 0;
            m_numJumps = 0;
            m_currentDistanceSqrd = 0f;
            m_rotation = 0f;
            m_lastBounceThing = null;
            m_thingsHit.Clear();
            m_waitingForRemoteDetonation = false;
            m_color = Color.White;
            m_pauseRemaining = 0f;
            m_ghostTimer = 0f;
            SpawnTime = World.ElapsedTime;
            SpawnLocation = location;
            HasStarted = false;
            Detonated = false;
            BlastRadius = 0f;
            BlastRadiusModifier = 1f;
            FluidDurationModifier = 1f;
            FadeTime = 0f;
            UseStartMarker = true;
            DrawLayer = DrawLayer.FLYING;
            if (!string.IsNullOrEmpty(data.Graphic)) setupAnimation(data.Graphic);
            SetupGeometry();
        }

        public override string GetName()
        {
            return Data != null ? Data.Name : base.GetName();
        }

        #region Modifiers

        /// <summary>
        /// Modifiers act on the current value, so their order matters: damage 10 with
        /// AddToDamage(5) then MultiplyDamage(2) gives 30, while the reverse order gives 25.
        /// </summary>
        public void AddToDamage(int amount)
        {
            m_damage += amount;
        }

        public void MultiplyDamage(float multiplier)
        {
            m_damage *= multiplier;
        }

        public void ModifyRange(float multiplier)
        {
            // A range of 0 means unlimited, and scaling keeps it 0.
            m_range *= multiplier;
        }

        public void ModifySpeed(float multiplier)
        {
            m_speed *= multiplier;
        }

        public void PauseForDuration(float duration)
        {
            // Overlapping pauses do not add up: the longer remaining one wins, so 0.3 s left plus
            // PauseForDuration(0.2) stays 0.3 s.
            m_pauseRemaining = Math.Max(m_pauseRemaining, duration);
        }

        public bool IsPaused()
        {
            return m_pauseRemaining > 0f;
        }

        public override void setAngle(float angle)
        {
            // Keeps m_angle in step with the base angle after clamping; flight, impacts,
            // reflection and ghosts all read m_angle.
            m_angle = Functions.ClampAngle(angle);
            base.setAngle(m_angle);
        }

        #endregion

        #region Allegiance

        public bool ShouldAffectFriends()
        {
            return Data.AffectsSelf;
        }

        public bool ShouldAffectEnemies()
        {
            return Data.AffectsEnemies;
        }

        /// <summary>
        /// Whether a hit on this thing counts: not the owner unless the data allows it, and not a
        /// friend of the owner unless friends are affected.
        /// </summary>
        protected bool CanAffect(LivingThing thing)
        {
            Unit unit = thing as Unit;
            Unit owner = Owner;
            // Things that are not units, such as obstacles, and projectiles without a live owner
            // are always affected.
            if (unit == null || owner == null) return true;
            if (unit == owner) return Data.AffectsSelf;
            // Between the owner and another unit, team decides: the same team uses
            // ShouldAffectFriends (Data.AffectsSelf), any other team uses AffectsEnemies.
            return unit.HasSameTeam(owner) ? ShouldAffectFriends() : ShouldAffectEnemies();
        }

        #endregion

        #region Update

        /// <summary>
        /// Projectiles step their own animation from UpdateSelf.
        /// </summary>
        protected override bool UpdatesAnimationItself
        {
            get { return true; }
        }

        public override LifeStatus Update(float elapsedSeconds)
        {
            // Counted down here, outside UpdateSelf, because UpdateSelf returns early while paused
            // and so could never end the pause itself.
            if (m_pauseRemaining > 0f) m_pauseRemaining -= elapsedSeconds;
            return base.Update(elapsedSeconds);
        }

        /// <summary>
        /// Straight flight: start delay, pause, blast growth, fuse, move, hits and range.
        /// </summary>
        public override LifeStatus UpdateSelf(float elapsedSeconds)
        {
            if (TimeModifierFraction < 1)
            {
                // Divides elapsed time by a blend of World.SpeedModifier and 1; e.g. SpeedModifier
                // 0.5 with a fraction of 0 turns 0.02 s into 0.04 s.
                elapsedSeconds /= MathHelper.Lerp(World.SpeedModifier, 1f, TimeModifierFraction);
            }
            if (!HasStarted)
            {
                m_startDelay -= elapsedSeconds;
                if (m_startDelay > 0) return LifeStatus.ALIVE;
                // Reached only once, because both start-delay branches first check HasStarted.
                Start();
            }
            if (IsPaused()) return LifeStatus.ALIVE;
            if (Detonated)
            {
                // Once detonated, the projectile only grows its blast and dies when BlastRadius
                // reaches the scaled damage radius; with a BlastRadiusModifier of 0 that target is
                // 0, so it dies on the next update.
                UpdateDetonation(elapsedSeconds);
                return BlastRadius >= Data.DamageRadius * BlastRadiusModifier ? LifeStatus.DEAD : LifeStatus.ALIVE;
            }
            m_fuseEndTime -= elapsedSeconds;
            if (m_fuseEndTime <= 0f) return End();

            Move(elapsedSeconds);
            UpdateAnimation(elapsedSeconds);
            Ghost(elapsedSeconds, Data.GhostInterval, Data.GhostDuration, m_angle, Vector2.Zero);

            // The hit test runs before the range check, so a hit on the same update the range is
            // crossed still counts.
            if (checkForImpact(elapsedSeconds) == ImpactResult.STOP) return End();

            m_currentDistanceSqrd = Functions.distanceSqrd(m_location, SpawnLocation);
            // Range 300 compares against 90000; a range of 0 skips the check.
            if (m_range > 0 && m_currentDistanceSqrd > RangeSqrd) return End();
            // Sinking below MINIMUM_Z removes the projectile without detonating.
            if (m_zLocation < MINIMUM_Z) return LifeStatus.DEAD;
            return LifeStatus.ALIVE;
        }

        /// <summary>
        /// The flight is over: blast if the projectile has a damage radius, otherwise die.
        /// </summary>
        private LifeStatus End()
        {
            if (!Detonated)
            {
                Detonate();
                // A positive damage radius keeps the projectile alive so later updates can grow
                // the blast; this test uses the data's radius without BlastRadiusModifier.
                if (Data.DamageRadius > 0f) return LifeStatus.ALIVE;
            }
            return LifeStatus.DEAD;
        }

        protected void Start()
        {
            HasStarted = true;
            Animation fx = AnimationManager.World.Create(Data.StartFx, getLocation(), getAngle());
            // The start effect takes this projectile's TimeModifierFraction so it runs at the same
            // adjusted rate.
            if (fx != null) fx.TimeModifierFraction = TimeModifierFraction;
            AudioManager.PlayCue3D(Data.StartSound, this);
        }

        public void UpdateAnimation(float elapsedSeconds)
        {
            if (m_animation != null) m_animation.Update(elapsedSeconds);
        }

        protected virtual void Move(float elapsedSeconds)
        {
            // Speed changes by Acceleration per second and is capped at MaxSpeed when that is
            // positive; speed 400 with acceleration 200 over 0.5 s gives 500, or 450 with a
            // MaxSpeed of 450.
            m_speed += Data.Acceleration * elapsedSeconds;
            if (Data.MaxSpeed > 0) m_speed = Math.Min(m_speed, Data.MaxSpeed);
            SetLocation(Functions.shift(m_location, m_angle, m_speed * elapsedSeconds));
            m_rotation += Data.SpinRate * elapsedSeconds;
        }

        /// <summary>
        /// Default hit test: the projectile's shape against units and obstacles that stop
        /// projectiles. A hit deals damage; reflecting victims bounce it back; penetrations let it
        /// continue through that many things.
        /// </summary>
        protected virtual ImpactResult checkForImpact(float elapsedSeconds)
        {
            // With both checks off nothing ever collides, and only the fuse, range or a fall ends
            // the flight.
            if (!Data.CheckUnitImpact && !Data.CheckObstacleImpact) return ImpactResult.CONTINUE;
            using (CollisionParameters cp = CollisionParameters.create())
            {
                cp.Polygon = Geometry;
                cp.BoundBox = getArea();
                cp.UnitCheck = CollisionCheckType.Polygon;
                cp.ObstacleCheck = CollisionCheckType.Polygon;
                cp.CheckUnits = Data.CheckUnitImpact;
                cp.CheckObstacles = Data.CheckObstacleImpact;
                cp.RequireStopsProjectiles = true;
                cp.IgnoreFriendly = !ShouldAffectFriends();
                cp.IgnoreUnfriendly = !ShouldAffectEnemies();
                cp.FriendTest = Owner;
                if (Data.MaxVictimZ > 0) cp.MaximumZ = Data.MaxVictimZ;
                cp.MinimumZ = m_zLocation;
                if (!Data.AffectsSelf && Owner != null) cp.IgnoreUnits.Add(Owner);
                // Things already hit are ignored, so a projectile passing through them cannot hit
                // them again.
                foreach (LivingThing hit in m_thingsHit) cp.AddIgnore(hit);
                using (CollisionResult result = GridManager.DetectCollisions(cp))
                {
                    foreach (Unit unit in result.UnitCollisions)
                    {
                        // Stealthed and dodging units, and the thing just bounced off, are passed
                        // over without using up a penetration.
                        if (unit.Life.Stealth > 0f || unit.Life.IsDodging || unit == m_lastBounceThing) continue;
                        // A reflecting unit turns the projectile around and ends this test at
                        // once; the remaining collisions are not processed this update.
                        if (Data.CanBeReflected && !Data.IgnoreArmor && unit.shouldReflect(m_angle))
                        {
                            Reflect(unit);
                            return ImpactResult.CONTINUE;
                        }
                        Impact(unit);
                        // With m_numPenetrations at 0 the first hit stops the projectile;
                        // otherwise each hit uses one up.
                        if (m_numPenetrations <= 0) return ImpactResult.STOP;
                        m_numPenetrations--;
                    }
                    foreach (Obstacle obstacle in result.ObstacleCollisions)
                    {
                        // Obstacles lower than the projectile are flown over: Tallness 40 at
                        // height 50 is skipped.
                        if (obstacle.Data.Tallness < m_zLocation || obstacle == m_lastBounceThing) continue;
                        Impact(obstacle);
                        // An obstacle that stops projectiles ends the flight even with
                        // penetrations left.
                        if (m_numPenetrations <= 0 || obstacle.StopsProjectiles()) return ImpactResult.STOP;
                        m_numPenetrations--;
                    }
                }
            }
            return ImpactResult.CONTINUE;
        }

        #endregion

        #region Hits and blasts

        protected virtual Vector2 GetImpactLocation()
        {
            // Centre of blasts and of what detonation spawns; subclasses may move it, as beams do
            // to their end point.
            return m_location;
        }

        public virtual float GetImpactAngle()
        {
            return m_angle;
        }

        public virtual float GetImpactAngle(LivingThing victim)
        {
            return GetImpactAngle();
        }

        /// <summary>
        /// Deals the projectile's damage to victim (once per victim) and plays the impact sound.
        /// </summary>
        public void Impact(LivingThing victim)
        {
            if (victim == null || m_thingsHit.Contains(victim)) return;
            // Recorded before CanAffect, so a thing that cannot be affected is remembered and
            // skipped in later tests.
            m_thingsHit.Add(victim);
            if (!CanAffect(victim)) return;
            victim.TakeHit(m_damage, Owner, GetImpactAngle(victim));
            AudioManager.PlayCue3D(Data.ImpactSound, this);
            // The hit shake applies only to a player-controlled owner, and never on top of a shake
            // already running.
            if (Data.ScreenShakeSpeed > 0f && Owner != null && Owner.IsPlayerControlled() && !Camera.isShaking())
            {
                Camera.shake(Data.ScreenShakeSpeed, 5, 0.1f, MathHelper.PiOver2, 0f);
            }
        }

        /// <summary>
        /// Sets off the blast: detonate graphic, what the data spawns, then a blast that grows to
        /// the damage radius over the next updates.
        /// </summary>
        public void Detonate()
        {
            // Makes detonation one-shot: the graphic, shake, spawns and damage field happen once,
            // even if End and another caller both reach this.
            if (Detonated) return;
            Detonated = true;
            BlastRadius = 0f;
            Vector2 location = GetImpactLocation();
            if (!string.IsNullOrEmpty(Data.DetonateGraphic)) AnimationManager.World.Create(Data.DetonateGraphic, location, m_angle);
            if (Data.DetonateScreenShakeSpeed > 0f && !Camera.isShaking())
            {
                Camera.shake(Data.DetonateScreenShakeSpeed, 5, 0.1f, MathHelper.PiOver2, 0f);
            }
            SpawnOnDetonate(location);
            // UpdateDetonation(0) adds no growth, so it sets a starting radius of 1 (or the whole
            // radius if that is smaller) and hits whatever is at the centre right away.
            if (Data.DamageRadius > 0f) UpdateDetonation(0f);
        }

        private void SpawnOnDetonate(Vector2 location)
        {
            if (!string.IsNullOrEmpty(Data.SpawnOnDetonate))
            {
                switch (Data.SpawnType)
                {
                    case GameDataType.Projectile:
                        ProjectileData spawn = GameDataManager.GetProjectileData(Data.SpawnOnDetonate);
                        // A spawned projectile needs the firing weapon; it starts at the impact
                        // point on the current angle.
                        if (spawn != null && FiredBy != null) ProjectileManager.Create(spawn, FiredBy, location, m_angle);
                        break;
                    case GameDataType.Unit:
                        UnitData unitData = GameDataManager.getUnitData(Data.SpawnOnDetonate);
                        if (unitData != null)
                        {
                            Unit unit = UnitManager.Create(unitData, location, null, getGroupNames());
                            // The spawned unit joins the owner's team only while that owner is
                            // still live.
                            if (unit != null && Owner != null) unit.Team = Owner.Team;
                        }
                        break;
                    case GameDataType.Obstacle:
                        ObstacleData obstacleData = GameDataManager.getObstacleData(Data.SpawnOnDetonate);
                        if (obstacleData != null) ObstacleManager.Create(obstacleData, location, getGroupNames(), null);
                        break;
                }
            }
            // The damage field is spawned regardless of SpawnType or whether SpawnOnDetonate is
            // set.
            if (!string.IsNullOrEmpty(Data.SpawnDamageField)) DamageFieldManager.Create(Data.SpawnDamageField, location, Owner);
        }

        /// <summary>
        /// Grows the blast and hurts every unit and obstacle it reaches that it has not hit yet.
        /// </summary>
        public void UpdateDetonation(float elapsedSeconds)
        {
            float radius = Data.DamageRadius * BlastRadiusModifier;
            if (radius <= 0f) return;
            // Grows by the full radius every BLAST_GROW_TIME: radius 60 and 0.05 s adds 20, so the
            // blast is full after 0.15 s of updates.
            BlastRadius = Math.Min(radius, BlastRadius + radius * elapsedSeconds / BLAST_GROW_TIME);
            if (BlastRadius <= 0f) BlastRadius = Math.Min(radius, 1f);
            Vector2 center = GetImpactLocation();
            float reachSqrd = BlastRadius * BlastRadius;
            foreach (Unit unit in UnitManager.GetAll())
            {
                // Dodging units are skipped for this update but stay eligible while the blast
                // keeps growing, because they are not recorded as hit.
                if (!unit.isAlive() || m_thingsHit.Contains(unit) || unit.Life.IsDodging) continue;
                if (Data.MaxVictimZ > 0 && unit.getZLocation() > Data.MaxVictimZ) continue;
                // Reach is measured to the unit's location, not to its edge.
                if (Functions.distanceSqrd(center, unit.getLocation()) <= reachSqrd) Impact(unit);
            }
            using (PooledList<Handle> obstacles = GridManager.GetObstacles(Functions.getBoundBox(center, BlastRadius)))
            {
                foreach (Handle handle in obstacles)
                {
                    Obstacle obstacle = ObstacleManager.Get(handle);
                    if (obstacle == null || !obstacle.isAlive() || m_thingsHit.Contains(obstacle)) continue;
                    if (Functions.distanceSqrd(center, obstacle.getLocation()) <= reachSqrd) Impact(obstacle);
                }
            }
        }

        /// <summary>
        /// Bounces back off a thing that reflects it.
        /// </summary>
        protected void Reflect(LivingThing thing)
        {
            // The thing's own Reflecting value decides between a counter and a block.
            Reflect(thing, thing.Life.Reflecting);
        }

        protected virtual void Reflect(LivingThing thing, float baseReflectionValue)
        {
            // Adding Pi sends the projectile straight back; setAngle clamps the result.
            setAngle(m_angle + MathHelper.Pi);
            Unit unit = thing as Unit;
            if (unit != null)
            {
                // Above 1 the reflector takes ownership, so later hits credit it and CanAffect
                // judges allegiance from its side.
                if (baseReflectionValue > 1f)
                {
                    unit.OnRangedCounter();
                    m_owner = unit;
                }
                else unit.OnRangedBlock(this, 0f);
            }
            m_numBounces--;
            // Remembered so the next hit test skips the reflector instead of hitting it at once.
            m_lastBounceThing = thing;
        }

        /// <summary>
        /// The nearest living enemy not hit yet within range of the projectile, for chaining;
        /// uses up one jump when found.
        /// </summary>
        protected LivingThing Jump()
        {
            LivingThing best = null;
            // The search radius is the projectile's range, or unlimited when the range is 0; the
            // strict comparison keeps the first of equally near units.
            float bestDistance = m_range > 0 ? RangeSqrd : float.MaxValue;
            foreach (Unit unit in UnitManager.GetAll())
            {
                if (!unit.isAlive() || m_thingsHit.Contains(unit) || !CanAffect(unit)) continue;
                float distance = Functions.distanceSqrd(m_location, unit.getLocation());
                if (distance < bestDistance)
                {
                    bestDistance = distance;
                    best = unit;
                }
            }
            // A jump is counted only when a target was found.
            if (best != null) m_numJumps--;
            return best;
        }

        /// <summary>
        /// Leaves a fading copy of the projectile's look behind it every interval.
        /// </summary>
        protected void Ghost(float elapsedSeconds, float interval, float duration, float angle, Vector2 offset)
        {
            // A ghost needs a positive interval and duration and an animation to copy.
            if (interval <= 0f || duration <= 0f || m_animation == null) return;
            m_ghostTimer -= elapsedSeconds;
            if (m_ghostTimer > 0f) return;
            m_ghostTimer = interval;
            // Copies the current texture at half opacity, at the given angle and offset, with the
            // current scale and flip.
            VisualFx ghost = VisualFxFactory.createGhostFx(getTexture(), Opacity * 0.5f, m_location + offset, angle, duration, Scale, Body.IsFlippedHorizontally());
            if (ghost != null)
            {
                ghost.setZLocation(m_zLocation);
                World.getMap().addVisualFx(ghost);
            }
        }

        /// <summary>
        /// Beam projectiles make their end graphic here; others have none.
        /// </summary>
        public virtual void CreateBeamEnd()
        {
        }

        #endregion

        #region Drawing

        public Rectangle getArea(Vector2 location)
        {
            Rectangle area = getArea();
            // Shifts the current area by the truncated offset: at m_location (100,50), asking for
            // (110.7,50) moves it 10 pixels right.
            return new Rectangle(area.X + (int)(location.X - m_location.X), area.Y + (int)(location.Y - m_location.Y), area.Width, area.Height);
        }

        public Rectangle getTextureArea()
        {
            return GetDrawBoundsWithParallax(false);
        }

        public bool ShouldDraw()
        {
            // Hidden before the start delay ends, while paused, and after detonation, when only
            // the blast remains.
            return Visible && HasStarted && !IsPaused() && !Detonated;
        }

        protected virtual bool ShouldDrawShadow()
        {
            // A shadow is drawn only while the projectile is drawn and above ground.
            return ShouldDraw() && m_zLocation > 0f;
        }

        public override void PrepDraw(Color color, int part = 0)
        {
            // The caller's colour is further tinted by m_color, which Init resets to white.
            base.PrepDraw(Functions.MultiplyColors(color, m_color), part);
        }

        #endregion
    }
}
