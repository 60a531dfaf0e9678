/*
 * Drives a projectile that rises out of view, waits unseen, then drops onto a target point. init
 * launches it from the owner, offsets the target randomly and sets the ASCENDING state. UpdateSelf
 * then steps through ASCENDING, IN_SKY and DESCENDING. finishAscent links the phases: it moves the
 * projectile above the target at DescentStartZ, hides it and schedules the descent on
 * World.ElapsedTime. The drop then continues at whatever speed the ascent reached.
 */
using System;
using Microsoft.Xna.Framework;
using FENRELIX.Code.Things;

namespace FENRELIX.Code.Combat
{
    public class SkyProjectile : Projectile
    {
        public void init(ProjectileData data, Weapon firedBy, float spread, Vector2 targetLoc)
        {
            Unit owner = firedBy.Owner;
            Init(data, firedBy, owner.getLocation(), (float)Math.PI * .5f, 0);
            m_targetLocation = targetLoc;
            m_spread = spread;
            m_inPit = false;
            m_travelState = TravelState.ASCENDING;
            m_startDescentTime = 0;

            //randomize spread
            float degrees = MathHelper.ToDegrees(m_spread);
            // The spread is converted to degrees and then used as an offset distance, so a spread
            // of 0.5 radians allows up to about 28.6 units in a random direction.
            float spreadMagnitude = Deterministic.RandomFloat(0f, degrees, 251);
            float spreadAngle = Deterministic.RandomAngle(255);
            Vector2 spreadVector = Functions.shift(Vector2.Zero, spreadAngle, spreadMagnitude);
            m_targetLocation = Vector2.Add(m_targetLocation, spreadVector);

            //bypass ascent
            if (data.SkipAscent)
            {
                // Skipping the ascent jumps straight to the hidden sky phase above the target.
                finishAscent();
            }

            DrawLayer = DrawLayer.FLYING;
        }

        public override LifeStatus UpdateSelf(float ticksPerSecond)
        {
            if (IsPaused())
            {
                return LifeStatus.ALIVE;
            }
            else
            {
                //---update graphic
                if (m_animation != null)
                {
                    m_animation.SetAngle(getAngle());
                    UpdateAnimation(ticksPerSecond);
                }

                //---handle state
                //ascending
                if (m_travelState == TravelState.ASCENDING)
                {
                    ascend(ticksPerSecond);

                    //check for full ascent
                    Rectangle projectileScreenBounds = getTextureArea();
                    // The ascent ends once the projectile's texture bounds leave the camera's draw
                    // area, not at a fixed height.
                    if (!Camera.intersectsDrawArea(projectileScreenBounds))
                    {
                        finishAscent();
                    }
                }

                    //in sky
                else if (m_travelState == TravelState.IN_SKY)
                {
                    //check for end of sky period
                    if (World.isTimePast(m_startDescentTime))
                    {
                        Visible = true;
                        m_travelState = TravelState.DESCENDING;
                        // Turns to 1.5π, the angle opposite the π/2 launch angle.
                        setAngle((float)(Math.PI * 1.5));
                    }
                }

                    //descending
                else
                {
                    // The descent runs at the constant speed left over from the ascent;
                    // Acceleration is not applied on the way down.
                    descend(ticksPerSecond);

                    //check for end of falling
                    if (m_inPit)
                    {
                        if (getZLocation() < MINIMUM_Z)
                        {
                            return LifeStatus.DEAD;
                        }
                        return LifeStatus.ALIVE;
                    }

                    //land on ground
                    if (m_zLocation <= 0)
                    {
                        // Unlike the lob, this projectile is removed in the same update that it
                        // detonates.
                        Detonate();
                        return LifeStatus.DEAD;
                    }
                }

                return LifeStatus.ALIVE;
            }
        }

        private void finishAscent()
        {
            m_travelState = TravelState.IN_SKY;
            m_zLocation = Data.DescentStartZ;
            SetLocation(m_targetLocation);
            // The sky wait is measured against World.ElapsedTime, so it runs on world time rather
            // than counting this projectile's updates.
            m_startDescentTime = World.ElapsedTime + Data.SkyTime;
            Visible = false;
            SetAnimation(Data.DescentGraphic, false, true);
        }

        private void ascend(float ticksPerSecond)
        {
            // Height uses the speed from before this step's acceleration. Example: speed 100,
            // Acceleration 50 and a step of 0.1 raise height by 10 and speed to 105.
            float zVelocity = ticksPerSecond * m_speed;
            m_speed += Data.Acceleration * ticksPerSecond;
            m_zLocation += zVelocity;
        }

        private void descend(float ticksPerSecond)
        {
            float zVelocity = ticksPerSecond * m_speed;
            m_zLocation -= zVelocity;
        }

        protected override bool ShouldDrawShadow()
        {
            // No shadow is drawn while the projectile is rising or hidden in the sky.
            if (m_travelState != TravelState.DESCENDING)
            {
                return false;
            }

            return base.ShouldDrawShadow();
        }


        #region members

        /// <summary>
        /// Spread in radians, converted to degrees when the target offset is rolled.
        /// </summary>
        private float m_spread = 0;
        private Vector2 m_targetLocation = Vector2.Zero;
        private bool m_inPit = false;
        private TravelState m_travelState = TravelState.ASCENDING;
        private float m_startDescentTime = 0;

        private enum TravelState
        {
            ASCENDING,
            IN_SKY,
            DESCENDING
        }

        #endregion
    }
}
