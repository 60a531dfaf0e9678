/*
 * Applies a cone-shaped hit around the owner. Each check anchors on the owner's current location
 * and takes the distance from there to the projectile's location as the cone radius. It strikes
 * obstacles and units whose direction lies within half of Data.ArcSize of the firing angle. Range
 * is measured from the spawn point; once it is exceeded, the projectile either ends or fades over
 * Data.FadeTime while still hitting. Each check strikes at most one thing, spending a penetration
 * to continue, and only the debug extents are drawn.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;
using MGRectangle = Microsoft.Xna.Framework.Rectangle;
using MGRectangleF = Microsoft.Xna.Framework.RectangleF;
using FENRELIX.Code.Things;
using FENRELIX.Code.Helpers;

namespace FENRELIX.Code.Combat
{
    public class ConeProjectile : Projectile
    {

        /// <summary>
        /// The owner's location as of the latest check; serves as the cone's apex and as the
        /// reported impact location.
        /// </summary>
        private Vector2 m_impactLocation;

        /// <summary>
        /// Anchors the impact location on the owner at once, so GetImpactLocation has a value
        /// before the first check.
        /// </summary>
        public override void Init(ProjectileData data, Weapon firedBy, Vector2 location, float angle, int fireIndex = 0)
        {
            base.Init(data, firedBy, location, angle, fireIndex);

            m_impactLocation = Owner.getLocation();
        }

        protected override ImpactResult checkForImpact(float elapsedSeconds)
        {
            // Putting the owner into m_thingsHit excludes it from both the obstacle and unit
            // loops, unless the data lets it affect itself.
            if (Owner != null)
            {
                if (!Data.AffectsSelf)
                {
                    m_thingsHit.Add(Owner);
                }
                m_impactLocation = Owner.getLocation();
            }

            // During a fade, the range test is skipped and setOpacity receives 1 minus the
            // remaining share of Data.FadeTime. Example: Data.FadeTime 0.5 with 0.2 s left gives
            // 0.6. The cone ends when the timer runs out.
            if (FadeTime > 0.0f)
            {
                FadeTime -= elapsedSeconds;
                float fraction = FadeTime / Data.FadeTime;
                m_color = Functions.setOpacity(m_color, 1.0f - fraction);
                if (FadeTime <= 0.0f)
                {
                    return ImpactResult.STOP;
                }
            }
            else
            {
                // Distance travelled is squared from SpawnLocation and compared with RangeSqrd,
                // avoiding a square root. Past range, a fade starts if the data has one; otherwise
                // the cone ends.
                m_currentDistanceSqrd = Functions.distanceSqrd(m_location, SpawnLocation);
                if (m_currentDistanceSqrd > RangeSqrd)
                {
                    if (Data.FadeTime > 0.0f)
                    {
                        FadeTime = Data.FadeTime;
                    }
                    else
                    {
                        return ImpactResult.STOP;
                    }
                }
            }

            // With both impact checks off, the cone only travels and fades.
            if (!Data.CheckUnitImpact && !Data.CheckObstacleImpact)
            {
                return ImpactResult.CONTINUE;
            }

            Vector2 impactFrom = m_impactLocation;
            // The cone radius is the gap between the owner's current location and the projectile's
            // location. Squaring it lets each candidate be compared without a root.
            float distance = Vector2.Distance(impactFrom, m_location);

            float distanceSqrd = Functions.sqr(distance);
            Rectangle boundBox = Functions.getBoundBox(impactFrom, distance);

            // Obstacles come from the grid cells covering the cone's bounding box. They are then
            // filtered by height, by whether they stop projectiles and by whether they were
            // already hit.
            using (PooledList<Handle> obstacles = GridManager.GetObstacles(boundBox))
            {
                foreach (Handle handle in obstacles)
                {
                    Obstacle obstacle = ObstacleManager.Get(handle);

                    if (obstacle.Data.Tallness < getZLocation())
                    {
                        continue;
                    }
                    if (!obstacle.StopsProjectiles())
                    {
                        continue;
                    }
                    if (m_thingsHit.Contains(obstacle))
                    {
                        continue;
                    }
                    // Like the unit test, this measures from the owner's current location, so
                    // the two agree once the owner moves.
                    if (Functions.distanceSqrd(impactFrom, obstacle.getLocation()) > distanceSqrd)
                    {
                        continue;
                    }
                    float impactAngle = Functions.GetAngle(impactFrom, obstacle.getLocation());
                    // A target is inside the cone when its direction from the apex differs from
                    // m_angle by less than half of ArcSize. With ArcSize 1.0, that is up to 0.5 on
                    // either side.
                    if (Functions.arcDistance(m_angle, impactAngle) < Data.ArcSize / 2.0f)
                    {
                        Impact(obstacle);
                        // One strike per check: a remaining penetration is spent and the check
                        // returns CONTINUE; with none left, the cone stops.
                        if (m_numPenetrations > 0)
                        {
                            m_numPenetrations--;
                            return ImpactResult.CONTINUE;
                        }
                        return ImpactResult.STOP;
                    }
                }
            }

            List<Unit> units = null;

            // Both flags pick all units, and enemies alone pick unfriendly ones. Every other case,
            // including neither flag, uses the owner's friendly units.
            if (ShouldAffectFriends() && ShouldAffectEnemies())
            {
                units = UnitManager.GetAll();
            }
            else if (ShouldAffectEnemies())
            {
                units = UnitManager.GetUnfriendlyUnits(Owner);
            }
            else
            {
                units = UnitManager.GetFriendlyUnits(Owner);
            }

            foreach (Unit unit in units)
            {
                if (m_thingsHit.Contains(unit))
                {
                    continue;
                }
                // Stealthed or dodging units, units above MaxVictimZ and units outside the radius
                // are passed over.
                if (unit.Life.Stealth > 0.0f || unit.Life.IsDodging)
                {
                    continue;
                }
                if (unit.getZLocation() > Data.MaxVictimZ)
                {
                    continue;
                }
                if (Functions.distanceSqrd(impactFrom, unit.getLocation()) > distanceSqrd)
                {
                    continue;
                }
                float impactAngle = Functions.GetAngle(impactFrom, unit.getLocation());
                if (Functions.arcDistance(m_angle, impactAngle) < Data.ArcSize / 2.0f)
                {
                    // A reflecting unit turns the cone back; the cone then ends unless the owner
                    // is immune to stun.
                    if (!Data.IgnoreArmor && unit.shouldReflect(m_angle))
                    {
                        Reflect(unit);

                        if (Owner != null && !Owner.Data.ImmuneToStun)
                        {
                            return ImpactResult.STOP;
                        }
                    }
                    else
                    {
                        Impact(unit);
                    }

                    if (!Camera.isShaking())
                    {
                        Camera.shake(Data.ScreenShakeSpeed, 5, 0.1f, (float)(Math.PI / 2.0d), 0.0f);
                    }

                    // Same rule as for obstacles: a hit or reflected unit uses up this check.
                    if (m_numPenetrations > 0)
                    {
                        m_numPenetrations--;
                        return ImpactResult.CONTINUE;
                    }
                    return ImpactResult.STOP;
                }
            }

            return ImpactResult.CONTINUE;
        }

        /// <summary>
        /// Nothing is prepared, since the cone has no sprite.
        /// </summary>
        public override void PrepDraw(Color color, int part = 0)
        {
        }

        public override void SubmitDraw(SpriteBatch spriteBatch, float w)
        {
            if (!ShouldDraw())
            {
                return;
            }

            DrawExtents(spriteBatch);
        }

        public override void DrawExtents(SpriteBatch spriteBatch)
        {
            if (!ConfigOptions.DrawExtents)
            {
                return;
            }

            MGRectangleF area = Functions.worldToScreenArea(new MGRectangleF(m_location.X - 1, m_location.Y - 1, 3, 3));
            DrawManager.DrawRectangle(spriteBatch, area, Functions.getColor(Color.HotPink, 0.25f));

            // The debug line starts at the spawn point, not at the owner-anchored apex used for
            // hits.
            GUIComponentLine line = new GUIComponentLine(SpawnLocation, m_location);
            line.Color = Color.Green;
            line.Width = 2;
            line.useWorldLocation();
            line.Draw(spriteBatch);
        }

        protected override Vector2 GetImpactLocation()
        {
            return m_impactLocation;
        }

        /// <summary>
        /// Every victim receives the cone's firing angle, wherever it stands.
        /// </summary>
        public override float GetImpactAngle(LivingThing victim)
        {
            return m_angle;
        }
    }
}
