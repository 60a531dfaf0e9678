/*
 * Moves a lobbed projectile along a ballistic arc. Init picks a target point, and SetupLaunch
 * solves the launch speed or angle from the arc range formula. UpdateSelf then drives each update
 * through a start delay, flight, impact and detonation. Move recomputes height from a closed-form
 * parabola over m_timeSinceLaunch and m_startZ, advances ground position at a constant horizontal
 * speed, and tests for collisions. It signals a landing or a detonating hit by setting m_impact,
 * which UpdateSelf acts on after Move returns. bounce, Reflect and chain jumps each restart the
 * arc by resetting both m_timeSinceLaunch and m_startZ.
 */
using System;
using Microsoft.Xna.Framework;
using FENRELIX.Code.Things;
using FENRELIX.Code.Players;

namespace FENRELIX.Code.Combat
{
    public class LobProjectile : Projectile
    {
        public override void Init(ProjectileData data, Weapon firedBy, Vector2 location, float angle, int fireIndex = 0)
        {
            base.Init(data, firedBy, location, angle, fireIndex);
            m_impact = false;
            m_fallIntoPit = false;
            m_impactLocation = Vector2.Zero;


            Unit owner = firedBy.Owner;
            Vector2 targetLocation = firedBy.getTargetLocation();
            // A zero vector stands for no target here, so the owner's own target is used as a
            // fallback. If that is zero too, SetupLaunch falls back to the weapon's maximum range.
            if (targetLocation == Vector2.Zero)
            {
                targetLocation = owner.GetTargetLocation();
            }

            // The returned range is the horizontal distance the solved arc covers, and it is
            // reused below to place the reticle.
            float range = SetupLaunch(targetLocation);

            DrawLayer = DrawLayer.GROUND;

            if (Data.ReticleGraphic != null)
            {
                // The reticle sits along the firing angle at the solved range, so it matches the
                // target point only when the lob is aimed straight at it.
                Vector2 impactLocation = Functions.shift(location, angle, range);
                AnimationManager.World.Create(Data.ReticleGraphic, impactLocation, angle);
            }
        }


        /// <summary>
        /// Solves speed and launch angle for an arc covering the chosen range, using range = v²
        /// sin(2θ) / g. It is called at launch and again from Move when a chain jump retargets, and
        /// each call resets the arc clock and start height.
        /// </summary>
        private float SetupLaunch(Vector2 targetLocation)
        {
            //---determine range
            float range = 0;
            // Range is the distance to the target only when auto-adjust is on and a target exists.
            // Otherwise the lob aims for the weapon's full range.
            if (Data.AutoAdjustForTarget && targetLocation != Vector2.Zero)
            {
                range = (float)Functions.distance(m_location, targetLocation);
            }
            else
            {
                range = FiredBy.getRange(true); //always max
            }

            //---setup speed, angle, and Zvelocity
            if (Data.Speed > 0 && range > 0)
            {
                m_speed = Data.Speed;
                // With speed fixed, solve for the angle: θ = ½ asin(g·R / v²). Example: g 10, R 5
                // and v 10 give asin(0.5) = 30°, so θ = 15°.
                m_theta = .5 * Math.Asin(Data.Gravity * range / (Functions.sqr(m_speed)));
                //fix invalid angle
                if (Double.IsNaN(m_theta))
                {
                    m_theta = MathHelper.PiOver4;
                }

                // Takes the complementary angle, which covers the same range on a higher arc: the
                // 15° above becomes 75°, and sin(150°) equals sin(30°).
                m_theta = MathHelper.PiOver2 - m_theta;
            }
            else if (range > 0 && Data.LaunchAngle > 0)
            {
                // With the angle fixed, solve for speed: v = sqrt(g·R / sin 2θ), capped at
                // MaxSpeed. Example: 45°, g 10 and R 40 give v = 20.
                m_theta = MathHelper.ToRadians(Data.LaunchAngle);
                float newSpeed = (float)Math.Sqrt(Data.Gravity * range / Math.Sin(2 * m_theta));
                m_speed = Math.Min(Data.MaxSpeed, newSpeed);
            }
            else if (Data.Speed > 0 && Data.LaunchAngle > 0)
            {
                // Neither range nor target drives this case, so the configured speed and angle are
                // used unchanged.
                m_speed = Data.Speed;
                m_theta = MathHelper.ToRadians(Data.LaunchAngle);
            }
            else
            {
                System.Diagnostics.Debug.Assert(false, Data.Name + " has no launch data");
            }

            //---setup variance
            float speedVariance = Deterministic.RandomFloat(-Data.SpeedVariance, Data.SpeedVariance, 251);
            // The speed jitter is applied after solving, so the landing point drifts from the
            // computed range. At a fixed angle, range grows with the square of speed.
            m_speed += speedVariance;

            m_timeSinceLaunch = 0;
            // Move measures height from this start value, so the arc formula depends on it being
            // set together with m_timeSinceLaunch.
            m_startZ = getZLocation();

            return range;
        }

        /// <summary>
        /// Each phase returns early, in this order: start delay, pause, detonation growth, fuse,
        /// remote wait, pit fall, then normal flight and impact.
        /// </summary>
        public override LifeStatus UpdateSelf(float elapsedSeconds)
        {
            //---double update for slow-mo
            if (TimeModifierFraction < 1)
            {
                float timeModifier = MathHelper.Lerp(World.SpeedModifier, 1f, TimeModifierFraction);
                // Example: with World.SpeedModifier 0.5 and TimeModifierFraction 0, elapsed time
                // is divided by 0.5, which doubles this lob's step. A fraction of 0.5 divides by
                // 0.75 instead.
                elapsedSeconds /= timeModifier;
            }

            //---init beginning of lobs
            if (!HasStarted)
            {
                Unit owner = Owner;
                if (owner == null)
                {
                    return LifeStatus.DEAD;
                }

                // The start delay counts down in the same adjusted seconds. When it reaches zero,
                // the lob launches and continues into flight within this same update.
                m_startDelay -= elapsedSeconds;
                if (m_startDelay > 0)
                {
                    return LifeStatus.ALIVE;
                }
                else
                {
                    HasStarted = true;
                    Animation fx = AnimationManager.World.Create(Data.StartFx, getLocation(), getAngle());
                    if (fx != null)
                    {
                        fx.TimeModifierFraction = TimeModifierFraction;
                    }

                    AudioManager.PlayCue3D(Data.StartSound, this);
                    HasStarted = true;
                    // The lob is placed at the owner's fire point at launch time and the arc clock
                    // is restarted, so the delay does not count as flight time.
                    SetLocation(owner.GetFireLocation(FiredBy));
                    m_timeSinceLaunch = 0;
                }
            }

            if (IsPaused())
            {
                return LifeStatus.ALIVE;
            }

            //---perform updates on detonation
            else if (Detonated)
            {
                // The lob stays alive while its blast expands, and is removed once BlastRadius
                // reaches the configured damage radius.
                if (BlastRadius >= Data.DamageRadius)
                {
                    return LifeStatus.DEAD;
                }

                UpdateDetonation(elapsedSeconds);
                return LifeStatus.ALIVE;
            }

            //---perfom lob-specific updates
            else
            {
                m_timeSinceLaunch += elapsedSeconds;

                // The fuse counts down during flight and, on expiry, detonates the lob wherever it
                // is, even in mid-air.
                m_fuseEndTime -= elapsedSeconds;
                if (m_fuseEndTime <= 0)
                {
                    Detonate();

                    if (BlastRadius >= Data.DamageRadius)
                    {
                        return LifeStatus.DEAD;
                    }
                    return LifeStatus.ALIVE;
                }

                // A lob awaiting remote detonation no longer moves. It only follows its attached
                // thing until something else detonates it.
                if (m_waitingForRemoteDetonation)
                {
                    if (Detonated)
                    {
                        return LifeStatus.DEAD;
                    }
                    else
                    {
                        if (AttachedTo != null)
                        {
                            SetLocation(AttachedTo.getLocation());
                        }
                        return LifeStatus.ALIVE;
                    }
                }

                // Move may set m_impact, which the checks below act on in this same update.
                Move(elapsedSeconds);

                //updating manually since we skip parent call base
                if (m_animation != null)
                {
                    m_animation.Update(elapsedSeconds);
                }

                Ghost(elapsedSeconds, Data.GhostInterval, Data.GhostDuration, m_angle, Vector2.Zero);

                if (m_fallIntoPit)
                {
                    // Speed decays by 8% per update, which slows both the climb term and the
                    // ground motion in Move, until height drops below MINIMUM_Z.
                    m_speed *= .92f;
                    if (getZLocation() < MINIMUM_Z)
                    {
                        return LifeStatus.DEAD;
                    }
                    return LifeStatus.ALIVE;
                }

                //---process landing/impact
                if (m_impact)
                {
                    //sound
                    AudioManager.StopCue(m_fallSoundCue);
                    AudioManager.PlayCue3D(Data.ImpactSound, this);

                    //player rumble
                    PlayerManager.GetPlayer().RequestPersistentRumble(Data.ImpactRumbleIntensity,
                                                                      Data.ImpactRumbleDuration);

                    //---remote det handling
                    if (Data.RemoteDetonate && Owner != null)
                    {
                        // The owner keeps this lob for a later remote trigger.
                        // m_waitingForRemoteDetonation then routes every following update to the
                        // wait branch above.
                        Owner.AddRemoteDetonateProjectile(this);
                        m_waitingForRemoteDetonation = true;

                        //stick to target
                        if (Data.Sticky)
                        {
                            using (CollisionParameters cp = CollisionParameters.create())
                            {
                                cp.ObstacleCheck = CollisionCheckType.Bounding;
                                cp.UnitCheck = CollisionCheckType.Bounding;
                                cp.BoundBox = getArea();

                                using (CollisionResult cr = GridManager.DetectCollisions(cp))
                                {
                                    // The lob attaches to the first living thing overlapping its
                                    // bounding box, and the wait branch then keeps it on that
                                    // thing's location.
                                    LivingThing attachTarget = cr.FirstLivingThing();
                                    AttachTo(attachTarget, Vector2.Zero);
                                }
                            }
                        }
                    }
                    else //---normal detonation
                    {
                        // Returns DEAD at once if the blast already meets the damage radius, as
                        // with a zero radius. Otherwise the blast keeps growing in the detonation
                        // branch.
                        Detonate();
                        if (BlastRadius >= Data.DamageRadius)
                        {
                            return LifeStatus.DEAD;
                        }
                        return LifeStatus.ALIVE;
                    }
                }

                return LifeStatus.ALIVE;
            }
        }

        /// <summary>
        /// The parameter receives the elapsed seconds passed in by UpdateSelf. Height comes from z
        /// = startZ + v·sinθ·t − ½·g·t², while ground position advances by v·cosθ·dt. Example: v
        /// 10, θ 75°, g 10 and startZ 0 peak near t 0.97 at about 4.7, and land near t 1.93 after
        /// about 5 units of travel.
        /// </summary>
        protected override void Move(float ticksPerSecond)
        {
            //update height
            float lastZ = m_zLocation;
            m_zLocation = (m_startZ + (float)(m_speed * Math.Sin(m_theta) * m_timeSinceLaunch)) -
                          (.5f * Data.Gravity * Functions.sqr(m_timeSinceLaunch));
            Validate.Value(m_zLocation, "");

            //sound on descent start
            if (Data.LobFallSound.Valid && m_fallSoundCue == 0)
            {
                if (m_zLocation < lastZ)
                {
                    m_fallSoundCue = AudioManager.PlayCue3D(Data.LobFallSound, this);
                }
            }

            //update location
            double range = m_speed * Math.Cos(m_theta) * ticksPerSecond;
            SetLocation(Functions.shift(m_location, m_angle, (float)range));

            //collision checking
            if (m_timeSinceLaunch > 0 && !m_fallIntoPit)
            {
                using (CollisionParameters cp = CollisionParameters.create())
                {
                    cp.ObstacleCheck = CollisionCheckType.Polygon;
                    cp.UnitCheck = CollisionCheckType.Bounding;
                    cp.BoundBox = getArea(getLocation());
                    cp.Polygon = getGeometry().getPolygon();
                    cp.CheckObstacles = Data.CheckObstacleImpact;
                    cp.CheckUnits = Data.CheckUnitImpact;
                    cp.IgnoreFriendly = !ShouldAffectFriends();
                    cp.IgnoreUnfriendly = !ShouldAffectEnemies();
                    cp.FriendTest = Owner;
                    // Only things within the vertical band between the arc's start height and the
                    // current height count as hits.
                    cp.MaximumZ = m_startZ;
                    cp.MinimumZ = m_zLocation;
                    cp.RequireStopsProjectiles = true;

                    if (!Data.AffectsSelf && Owner != null)
                    {
                        cp.IgnoreUnits.Add(Owner);
                    }

                    using (CollisionResult cr = GridManager.DetectCollisions(cp))
                    {
                        //unit collisions
                        foreach (Unit u in cr.UnitCollisions)
                        {
                            // Skipping the last reflected thing stops the lob from reflecting off
                            // the same target again on the next update while it still overlaps.
                            if (u.isDead() || u.Life.IsDodging || u == m_lastBounceThing)
                            {
                                continue;
                            }

                            //--- process a jump
                            if (m_numJumps > 0)
                            {
                                Impact(u);
                                LivingThing jumpTarget = Jump();
                                if (jumpTarget != null)
                                {
                                    m_zLocation = jumpTarget.getZLocation();
                                    SetupLaunch(jumpTarget.getLocation());
                                }
                                else
                                {
                                    m_impact = true;
                                }
                                return;
                            }

                            //---reflect?
                            if (Data.ReflectOnUnitImpact ||
                                (Data.CanBeReflected && u.shouldReflect(m_angle)))
                            {
                                Reflect(u);
                            }

                                //---detonate?
                            else if (Data.DetonateOnImpact)
                            {
                                m_impact = true;
                                // Only a lob without a damage radius hurts the unit directly. With
                                // a radius, the hit is left to the detonation that m_impact
                                // triggers.
                                if (Data.DamageRadius <= 0)
                                {
                                    Impact(u);
                                }
                                // The first detonating unit ends the check, so obstacles are not
                                // tested in this update.
                                return;
                            }

                                //---pass through
                            else
                            {
                            }
                        }

                        //---obstacle collisions
                        foreach (Obstacle obstacle in cr.ObstacleCollisions)
                        {
                            // Obstacles follow the same rules as units, except for chain jumps and
                            // direct damage.
                            if (obstacle.isDead() || obstacle == m_lastBounceThing)
                            {
                                continue;
                            }

                            //---reflect?
                            if (Data.ReflectOnObstacleImpact ||
                                (Data.CanBeReflected && obstacle.shouldReflect(m_angle)))
                            {
                                Reflect(obstacle);
                            }
                                //---detonate?
                            else if (Data.DetonateOnImpact)
                            {
                                m_impact = true;
                                return;
                            }
                                //---pass through
                            else
                            {
                            }
                        }
                    }
                }

                //---end of flight
                if (m_zLocation <= 0)
                {
                    // The landing spot is recorded before any bounce moves the lob on.
                    m_impactLocation = m_location;

                    m_zLocation = Functions.clamp(m_zLocation, 0, m_zLocation);
                    Validate.Value(m_zLocation, "");

                    // Each bounce restarts the arc at the same angle with scaled speed. Because
                    // range grows with v², a multiplier of 0.5 shrinks each hop's distance to a
                    // quarter. The lob lands for good once speed falls below 0.0001.
                    if (Data.BounceSpeedMultiplier > 0)
                    {
                        bounce(Data.BounceSpeedMultiplier);

                        if (m_speed < .0001f)
                        {
                            m_impact = true;
                        }
                        return;
                    }

                    m_impact = true;
                    return;
                }
            }

            //---update rotation
            m_rotation += ticksPerSecond * Data.SpinRate;
        }

        /// <summary>
        /// Restarts the arc from the current height with reduced speed, keeping the launch angle
        /// and heading.
        /// </summary>
        private void bounce(float speedMultiplier)
        {
            m_timeSinceLaunch = 0;
            m_startZ = m_zLocation;
            m_speed *= speedMultiplier;
            AudioManager.PlayCue3D(m_thingData.TouchdownSound, this);
        }

        /// <summary>
        /// Turns the lob onto the opposite heading and restarts its arc from one unit above the
        /// thing. A unit whose Life.Reflecting exceeds 1 counters it: speed doubles and the heading
        /// reverses exactly. Any other block scatters the reversed heading by up to ±45°, so a
        /// heading of 0 ends up between about 2.36 and 3.93 radians.
        /// </summary>
        protected override void Reflect(LivingThing thing, float baseReflectionValue)
        {
            m_timeSinceLaunch = 0;
            m_zLocation = thing.getZLocation() + 1;
            m_startZ = m_zLocation;

            float angle = getAngle();
            float angle2 = Functions.ClampAngle(angle + (float)Math.PI);
            Unit asUnit = thing as Unit;
            if (asUnit != null)
            {
                if (thing.Life.Reflecting > 1)
                {
                    asUnit.OnRangedCounter();

                    m_speed *= 2f;
                    //also modify target location? no need now since we sort of track the target at launch
                    setAngle(angle2);

                    //impact flash?
                    Camera.showImpactTexture(Color.White, .25f);
                }
                else
                {
                    asUnit.OnRangedBlock(this, 0);
                    float reflectionVariance = Deterministic.RandomFloat(-.25f * (float)Math.PI, .25f * (float)Math.PI,
                                                                         251);
                    float finalAngle = Functions.ClampAngle(angle2 + reflectionVariance);
                    setAngle(finalAngle);
                }
            }
            else
            {
                float reflectionVariance = Deterministic.RandomFloat(-.25f * (float)Math.PI, .25f * (float)Math.PI,
                                                                     251);
                float finalAngle = Functions.ClampAngle(angle2 + reflectionVariance);
                setAngle(finalAngle);
            }

            m_numBounces--;
            // Recorded so the collision loops in Move skip this thing on later updates.
            m_lastBounceThing = thing;
        }


        #region members

        private double m_theta = 0; //launch angle in radians
        /// <summary>
        /// Seconds since the current arc began. It is reset at launch, bounce, reflection and
        /// chain-jump relaunch.
        /// </summary>
        private float m_timeSinceLaunch = 0;
        private float m_startZ = 0;
        /// <summary>
        /// Set by Move on landing or on a detonating hit; UpdateSelf acts on it after Move returns.
        /// </summary>
        private bool m_impact = false;
        private bool m_fallIntoPit = false;
        /// <summary>
        /// Ground position where the flight last reached height zero.
        /// </summary>
        private Vector2 m_impactLocation = Vector2.Zero;
        /// <summary>
        /// Audio cue id of the descent sound, zero until that sound starts. The impact branch stops
        /// this cue.
        /// </summary>
        private int m_fallSoundCue = 0;

        #endregion
    }
}
