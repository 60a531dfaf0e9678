/*
 * Sweeps a projectile's tip around its owner along an arc over a fixed time, instead of flying it
 * forward. Init works out the angle to sweep from the data. UpdateSelf advances a 0-to-1 fraction
 * from elapsed time, Move turns that fraction into a tip position Range away from the anchor, and
 * checkForImpact tests the segment from anchor to tip against obstacles and units. The anchor is
 * copied from the owner's location on each update, so the arc follows the owner. Drawing, impact
 * location and impact angle all read m_arcStart, m_location and m_arcFraction as the latest update
 * left them.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Linq;
using MGRectangle = Microsoft.Xna.Framework.Rectangle;
using MGRectangleF = Microsoft.Xna.Framework.RectangleF;
using FENRELIX.Code.Things;
using FENRELIX.Code.Players;

namespace FENRELIX.Code.Combat
{
    public class ArcProjectile : Projectile
    {
        /// <summary>
        /// Centre of the arc and start of the hit segment and the beam; refreshed from the owner's
        /// location on each update while an owner exists.
        /// </summary>
        private Vector2 m_arcStart;
        /// <summary>
        /// Progress through the sweep: m_arcTime divided by Data.Speed. The projectile dies once
        /// this reaches 1.
        /// </summary>
        private float m_arcFraction = 0.0f;
        /// <summary>
        /// Total angle swept away from Data.ArcStart; its sign sets which way the tip turns.
        /// </summary>
        private float m_arcDistance = 0.0f;
        private float m_arcTime = 0.0f;

        /// <summary>
        /// Latches once the fraction first passes 0.5, so the halfway shake and rumble run at most
        /// once per firing.
        /// </summary>
        private bool m_crossedHalfway = false;

        public ArcProjectile()
        {
        }

        /// <summary>
        /// Sweep state is reset here because pooled instances are reused. The arcDistance result is
        /// negated when ArcStart exceeds ArcEnd, so the sweep can turn either way. A positive
        /// ArcSize then replaces the value outright, sign included, and the sweep always climbs
        /// from ArcStart.
        /// </summary>
        public override void Init(ProjectileData data, Weapon firedBy, Vector2 location, float angle, int fireIndex = 0)
        {
            base.Init(data, firedBy, location, angle, fireIndex);
            m_arcFraction = 0.0f;
            m_arcTime = 0.0f;
            m_crossedHalfway = false;

            m_arcDistance = Functions.arcDistance(Data.ArcStart, Data.ArcEnd);

            if (Data.ArcStart > Data.ArcEnd)
            {
                m_arcDistance *= -1;
            }

            if (Data.ArcSize > 0)
            {
                m_arcDistance = Data.ArcSize;
            }
        }

        public override LifeStatus UpdateSelf(float elapsedSeconds)
        {
            // Under a time modifier, elapsed time is divided by a blend between
            // World.SpeedModifier and 1. Example: SpeedModifier 0.5 and TimeModifierFraction 0
            // give a divisor of 0.5, so 0.1 s counts as 0.2 s. At fraction 1 this block is
            // skipped.
            if (TimeModifierFraction < 1)
            {
                float timeScale = MathHelper.Lerp(World.SpeedModifier, 1, TimeModifierFraction);
                elapsedSeconds /= timeScale;
            }
            // Until the start delay runs out, the projectile stays alive without moving. On the
            // update where the delay runs out, the start effect and sound play once at the current
            // location.
            if (!HasStarted)
            {
                m_startDelay -= elapsedSeconds;
                if (m_startDelay > 0)
                {
                    return LifeStatus.ALIVE;
                }
                HasStarted = true;
                Animation anim = AnimationManager.World.Create(Data.StartFx, getLocation(), getAngle());
                if (anim != null)
                {
                    anim.TimeModifierFraction = TimeModifierFraction;
                }
                AudioManager.PlayCue3D(Data.StartSound, this);
            }
            // While paused, neither the sweep time nor the position advances.
            if (IsPaused())
            {
                return LifeStatus.ALIVE;
            }

            // Data.Speed acts as the sweep's duration in seconds. With Speed 0.4, 0.2 s in gives
            // fraction 0.5; at 0.4 s the projectile dies before moving again.
            m_arcTime += elapsedSeconds;
            m_arcFraction = m_arcTime / Data.Speed;

            if (m_arcFraction >= 1.0f)
            {
                return LifeStatus.DEAD;
            }

            // Re-anchoring on each frame makes the arc travel with the owner. Without an owner,
            // the last anchor is kept.
            if (Owner != null)
            {
                m_arcStart = Owner.getLocation();
            }

            // The halfway shake and rumble need an owner on the crossing frame. The flag is set
            // either way, so a missing owner at that moment skips them for the rest of the sweep.
            if (m_arcFraction > 0.5f)
            {
                if (!m_crossedHalfway && Owner != null)
                {
                    Vector2 location = m_arcStart;
                    float angle = Owner.GetAnimationFrameAngle();

                    if (Data.DetonateScreenShakeSpeed > 0.0f && !Camera.isShaking())
                    {
                        Camera.shake(Data.DetonateScreenShakeSpeed, 5, 0.1f, (float)(Math.PI / 2.0d), 0.0f);
                    }
                    if (Data.DetonateRumbleIntensity > 0)
                    {
                        Player player = PlayerManager.GetPlayer();
                        if (player != null)
                        {
                            player.RequestPersistentRumble(Data.DetonateRumbleIntensity, Data.DetonateRumbleDuration);
                        }
                    }
                }
                m_crossedHalfway = true;
            }

            // The position must be updated before the hit test, which reads m_location as the
            // segment's end.
            Move(elapsedSeconds);

            if (checkForImpact(elapsedSeconds) == ImpactResult.STOP)
            {
                return LifeStatus.DEAD;
            }
            return LifeStatus.ALIVE;
        }

        /// <summary>
        /// The angle is the firing angle plus ArcStart plus the swept share of m_arcDistance.
        /// Example: m_angle 0, ArcStart -0.5, m_arcDistance 1.0 and fraction 0.5 give angle 0,
        /// putting the tip Range units along +X from m_arcStart. Y uses -sin, so positive angles
        /// move the tip toward smaller Y.
        /// </summary>
        protected override void Move(float ticksPerSecond)
        {
            Vector2 offset = default(Vector2);
            float incAngle = Data.ArcStart + m_arcFraction * m_arcDistance;
            float angle = m_angle + incAngle;
            angle = Functions.ClampAngle(angle);

            offset.X = (float)(Math.Cos(angle) * Range);
            offset.Y = -(float)(Math.Sin(angle) * Range);

            m_location = m_arcStart + offset;
        }

        /// <summary>
        /// Hits are tested along the line from the anchor to the tip, not along the path the tip
        /// travelled. The grid query uses that line's bounding box as a coarse filter, and each
        /// candidate is then checked for a segment intersection with its area.
        /// </summary>
        protected override ImpactResult checkForImpact(float elapsedSeconds)
        {
            Vector2 impactFrom = m_arcStart;
            Vector2 impactTo = m_location;

            Rectangle boundBox = Functions.getBoundBox(impactFrom, impactTo);

            using (CollisionParameters collisionParameters = CollisionParameters.create())
            {
                collisionParameters.ObstacleCheck = CollisionCheckType.Bounding;
                collisionParameters.UnitCheck = CollisionCheckType.Bounding;
                collisionParameters.BoundBox = boundBox;

                collisionParameters.CheckObstacles = true;
                collisionParameters.CheckUnits = true;

                collisionParameters.RequireStopsProjectiles = true;

                collisionParameters.IgnoreFriendly = !ShouldAffectFriends();
                collisionParameters.IgnoreUnfriendly = !ShouldAffectEnemies();
                collisionParameters.FriendTest = Owner;
                collisionParameters.MaximumZ = Data.MaxVictimZ;
                // With one or no penetration, only the first collision is gathered. Things already
                // hit are ignored, so each is struck at most once per firing.
                collisionParameters.FirstCollisionOnly = Data.NumPenetrations <= 1;

                if (!Data.AffectsSelf)
                {
                    collisionParameters.IgnoreUnits.Add(Owner);
                }

                foreach (LivingThing livingThing in m_thingsHit)
                {
                    collisionParameters.AddIgnore(livingThing);
                }

                using (CollisionResult collisions = GridManager.DetectCollisions(collisionParameters))
                {
                    foreach (Obstacle obstacle in collisions.ObstacleCollisions)
                    {
                        // Obstacles shorter than the projectile's height are passed over.
                        if (obstacle.Data.Tallness < getZLocation())
                        {
                            continue;
                        }
                        if (!Functions.isIntersecting(impactFrom, impactTo, obstacle.getArea()))
                        {
                            continue;
                        }
                        Impact(obstacle);
                    }

                    foreach (Unit unit in collisions.UnitCollisions)
                    {
                        if (unit.Life.Stealth > 0.0f)
                        {
                            continue;
                        }

                        if (!Functions.isIntersecting(impactFrom, impactTo, unit.getArea()))
                        {
                            continue;
                        }

                        // A reflecting unit blocks the hit. The sweep then ends, unless the owner
                        // is immune to stun.
                        if (!Data.IgnoreArmor && unit.shouldReflect(m_angle))
                        {
                            block(unit);
                            unit.OnRangedBlock(this, 0.0f);

                            if (Owner != null && !Owner.Data.ImmuneToStun)
                            {
                                return ImpactResult.STOP;
                            }
                        }
                        else
                        {
                            Impact(unit);
                        }

                        // Reached for hit units, and for blocked units that did not end the sweep;
                        // shakes only when the camera is idle.
                        if (!Camera.isShaking())
                        {
                            Camera.shake(Data.ScreenShakeSpeed, 5, 0.1f, (float)(Math.PI / 2.0d), 0.0f);
                        }
                    }
                }
            }
            return ImpactResult.CONTINUE;
        }

        /// <summary>
        /// Impacts are reported at the arc's centre, not at the tip.
        /// </summary>
        protected override Vector2 GetImpactLocation()
        {
            return m_arcStart;
        }

        /// <summary>
        /// Adding the blocker to m_thingsHit stops later checks from striking it again. A unit that
        /// is not player-controlled just plays its block. A player-controlled blocker counters when
        /// its Reflecting value is above 1 and the owner can be stunned, and otherwise deflects;
        /// each outcome has its own rumble. Without an owner, the player branch returns before the
        /// bounce count and the last bounce thing are updated.
        /// </summary>
        private void block(Unit blocker)
        {
            m_thingsHit.Add(blocker);

            if (!blocker.IsPlayerControlled())
            {
                blocker.OnBlock();
            }
            else
            {
                Unit owner = Owner;
                if (owner == null)
                {
                    return;
                }

                float myAngle = getAngle();
                // The counter direction is half a turn from the projectile's angle, pointing
                // straight back.
                float counterAngle = myAngle + (float)Math.PI;

                Player blockerPlayer = blocker.GetPlayer();

                if (blocker.Life.Reflecting > 1.0f && !owner.Data.ImmuneToStun)
                {
                    blocker.OnCounter(counterAngle);

                    Camera.showImpactTextureLowPriority(Color.White, 0.25f);

                    if (blockerPlayer != null)
                    {
                        blockerPlayer.RequestPersistentRumble(Data.CounterRumbleIntensity, Data.CounterRumbleDuration);
                    }
                }
                else
                {
                    blocker.OnBlock();

                    if (blockerPlayer != null)
                    {
                        blockerPlayer.RequestPersistentRumble(Data.DeflectRumbleIntensity, Data.DeflectRumbleDuration);
                    }
                }

                m_numBounces--;
                m_lastBounceThing = blocker;
            }
        }

        /// <summary>
        /// Only beam-drawn arcs prepare their animation: it is centred between anchor and tip,
        /// turned to face the tip and stretched along X. Example: an anchor-to-tip distance of 100
        /// with ScaleRadius 25 gives an X scale of 2.
        /// </summary>
        public override void PrepDraw(Color color, int part = 0)
        {
            if (m_animation == null)
            {
                return;
            }

            if (Data.DrawAsBeam)
            {
                Vector2 end = m_location;
                float distance = (float)Functions.distance(m_arcStart, end);
                m_animation.SetLocation((m_arcStart + end) / 2.0f, true);
                m_animation.ScaleVector.X = distance / (m_animation.Data.ScaleRadius * 2);
                float angle = Functions.GetAngle(m_arcStart, end);
                m_animation.SetAngle(angle);
                m_animation.PrepDraw();
            }
        }

        public override void SubmitDraw(SpriteBatch spriteBatch, float w)
        {
            if (m_animation != null && Data.DrawAsBeam)
            {
                m_animation.SubmitDraw(spriteBatch, w);
            }
            // Extents are requested even when no beam is drawn; DrawExtents checks the config flag
            // itself.
            DrawExtents(spriteBatch);
        }

        /// <summary>
        /// Debug view: a 3x3 square at the tip and a green line from anchor to tip.
        /// </summary>
        public override void DrawExtents(SpriteBatch spriteBatch)
        {
            if (!ConfigOptions.DrawExtents)
            {
                return;
            }
            MGRectangleF area = Functions.worldToScreenArea(new MGRectangleF(m_location.X - 1, m_location.Y - 1, 3, 3));
            DrawManager.DrawRectangle(spriteBatch, area, Functions.getColor(Color.HotPink, 0.5f));

            Vector2 from = m_arcStart;
            Vector2 to = m_location;
            GUIComponentLine line = new GUIComponentLine(from, to);
            line.Color = Color.Green;
            line.Width = 2;
            line.useWorldLocation();
            line.Draw(spriteBatch);
        }

        /// <summary>
        /// Uses the same angle formula as Move, so the result points from the anchor toward the tip
        /// as of the last update.
        /// </summary>
        public override float GetImpactAngle()
        {
            float incAngle = Data.ArcStart + m_arcFraction * m_arcDistance;
            return Functions.ClampAngle(m_angle + incAngle);
        }

        /// <summary>
        /// The victim is not used; every victim gets the same angle.
        /// </summary>
        public override float GetImpactAngle(LivingThing victim)
        {
            return GetImpactAngle();
        }
    }
}
