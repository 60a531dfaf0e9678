/*
 * Teleports the owning unit and detonates projectiles at its starting point, its landing point, or
 * at even steps along the path between them. fire asks getTeleportTarget for a destination. That
 * destination lies along the owner's facing or toward an auto-aimed target, and is pushed out of
 * walled map areas. fire then teleports, records the real angle and distance travelled for
 * postFire's effect, and eases a tethered camera to the new spot. Instances are pooled: create
 * fetches and initialises one, and Dispose hands it back to its pool.
 */
using FENRELIX.Code.Helpers;
using FENRELIX.Code.Things;
using Microsoft.Xna.Framework;
using System;
using System.Linq;

namespace FENRELIX.Code.Combat
{
    public sealed class BlinkWeapon : Weapon
    {
        #region Pooling

        /// <summary>
        /// Shared pool that create draws from; initPool must run before any create or logPoolStats
        /// call.
        /// </summary>
        private static Pool<BlinkWeapon> s_pool;

        /// <summary>
        /// Pool this instance returns itself to in Dispose.
        /// </summary>
        private Pool<BlinkWeapon> m_pool;

        public static void initPool()
        {
            s_pool
                = new Pool<BlinkWeapon>(0, p => new BlinkWeapon(p));

            PoolManager.Add(s_pool);
        }

        public static BlinkWeapon create(WeaponData data, Unit owner)
        {
            BlinkWeapon result = s_pool.Fetch();
            result.init(data, owner);

            return result;
        }

        public static void logPoolStats()
        {
            s_pool.LogStats(typeof(BlinkWeapon).Name);
        }

        #endregion

        private BlinkWeapon(Pool<BlinkWeapon> pool)
        {
            m_pool = pool;
        }

        /// <summary>
        /// Angle and distance of the most recent successful blink, read by postFire; they keep
        /// their old values when a teleport fails.
        /// </summary>
        float LastActualAngle { get; set; }
        float LastActualDistance { get; set; }

        protected override Weapon.FireResult fire(Vector2 spawnLocation)
        {
            var angle = Owner.getAngle();

            // In origin mode the projectile is spawned before the owner moves, so it detonates
            // where the blink started; otherwise one is spawned at the destination further down.
            if (Data.BlinkDetonateAtOrigin)
            {
                var blinkLoc = Owner.getLocation();
                var blink_proj = ProjectileManager.Create(
                    m_projectileData, this, blinkLoc, angle
                );

                if (blink_proj != null) 
                {
                    blink_proj.UseStartMarker = false;
                }
            }

            var og_loc = Owner.getLocation();
            // A zero fireTarget makes getTeleportTarget use the owner's facing; a zero result is
            // treated as no destination, and nothing inside the block runs.
            var target_loc = getTeleportTarget(Owner, Vector2.Zero);
            if (target_loc != Vector2.Zero && Owner.TeleportTo(target_loc))
            {
                // Angle and distance are measured from the owner's actual location after the
                // teleport, not from target_loc, and the owner is turned to face the way it
                // travelled.
                var blink_angle = Functions.GetAngle(og_loc, Owner.getLocation());
                var blink_dist = Vector2.Distance(og_loc, Owner.getLocation());
                LastActualAngle = blink_angle;
                LastActualDistance = blink_dist;
                Owner.setAngle(blink_angle);

                if (Data.BlinkDetonateOnInterval > 0.0f)
                {
                    // Drops one projectile per interval from the start point, excluding the end: a
                    // 100-unit blink with interval 30 gives shifts 0, 30, 60 and 90. These face
                    // the pre-blink angle, and the positive check keeps the loop from running
                    // forever.
                    for (var shift = 0f; shift < blink_dist; shift += Data.BlinkDetonateOnInterval) 
                    { 
                        var interval_loc = Functions.shift(
                            og_loc, blink_angle, shift
                        );
                        ProjectileManager.Create(
                            m_projectileData, this, interval_loc, angle
                        );
                    }
                }

                if (!Data.BlinkDetonateAtOrigin)
                {
                    var blinkLoc = Owner.getLocation();
                    ProjectileManager.Create(m_projectileData, this, blinkLoc, angle);
                }

                var pu = Owner as PlayerUnit;
                if (pu != null)
                {
                    // A camera tethered to the player glides to the new position over 0.3 seconds
                    // instead of lagging behind.
                    if (Camera.IsTetheredTo(pu))
                    {
                        var d = 0.3f;
                        Camera.MoveToCurrentOverDuration(d);
                        Camera.UseLazyTether = false;
                    }
                }
            }

            // The base fire gets the owner's current location, which is the landing point after a
            // successful teleport, rather than spawnLocation.
            return base.fire(Owner.Location);
        }

        public override Vector2 getTeleportTarget(Unit unit, Vector2 fireTarget)
        {
            // This mode returns the fluid grid's oldest source location for the unit with no wall
            // adjustment.
            if (Data.BlinkUseOldestFluidLocation)
            {
                var loc = App.getFluidGridComponent().GetOldestSourceLocation(unit.Id);
                return loc;
            }

            var angle = unit.getAngle();
            var loc0 = unit.getLocation();
            if (fireTarget != Vector2.Zero)
            {
                angle = Functions.GetAngle(loc0, fireTarget);
            }

            var range = m_projectileData.Range;
            var target = Vector2.Zero; 
            Vector2 project;
            Rectangle unit_area; 
            float unit_dim; 
            if (m_projectileData.AutoAdjustForTarget)
            {
                target = getTargetLocation();
                project = target - loc0; 
                // The offset is checked before normalising, since a zero-length vector has no
                // direction.
                Validate.IsValid(project);
                project.Normalize();
            } 
            else
            {
                unit_area = unit.getArea(); 
                // Reach is the projectile range plus half the larger side of the unit's area:
                // range 200 with a 40 by 60 area gives a target 230 units along the facing.
                unit_dim = Math.Max(unit_area.Width, unit_area.Height) / 2.0f;
                project = Functions.CalcUnitVector(angle) ;
                target = loc0 + (range + unit_dim) * project;
            }
            
            // Only map areas overlapping the box between start and target are checked. Each walled
            // one may move the target, and later areas test against the already moved target.
            using (var nearby = GridManager.GetMapAreas(loc0.getBoundBox(target)))
            {
                foreach (var area in nearby)
                {
                    if (!area.IsWalled)
                    {
                        continue; 
                    }
                    // A blink from outside a walled area to a point inside it is left unchanged.
                    if (!PolygonHelpers.PointInPolygon(area.Points, loc0) && PolygonHelpers.PointInPolygon(area.Points, target))
                    { 
                        continue; 
                    }
                    // The segment end is extended half the border width along the blink direction
                    // so the test covers the wall's border, and any hit moves the target by the
                    // minimum translation vector.
                    float collideShift = area.Data.BorderWidth / 2.0f; 
                    Vector2 borderTarget = target + collideShift * project; 
                    var collide = PolygonHelpers.PolygonCollision(area.Points, loc0, borderTarget);
                    if (collide.Intersect)
                    {
                        target += collide.MinimumTranslationVector;
                    }
                }
            }

            return target;
        }

        protected override void postFire(float elapsedSeconds)
        {
            base.postFire(elapsedSeconds);
            // The fire effect is oriented and sized from the recorded blink, and tinted with the
            // owner's mask hue.
            if (_fireFx != null)
            {
                _fireFx.SetAngle(LastActualAngle);
                _fireFx.SetRadius(LastActualDistance);
                _fireFx.SetColor(Owner.MaskHueRGB);
            }
        }

        public override bool canFire()
        {
            if (!base.canFire())
            {
                return false;
            }

            if (Owner == null || Owner.isDead())
            {
                return false;
            }

            // Blinking is refused while the owner cannot move, on top of the base checks and
            // requiring a live owner.
            if (!Owner.Status.CanMove)
            {
                return false;
            }

            return true;
        }

        protected override void Dispose(bool disposing)
        {
            m_pool.Release(this); 
        }
    }
}
