/*
 * Makes the owner leap: fire records the owner's current direction and marks it airborne. Each
 * update then shifts the owner along that direction at JumpSpeed until the cooldown begun by fire
 * runs out. Instances are pooled, and defaults clears the airborne flag so a reused instance does
 * not start mid-leap.
 */
using FENRELIX.Code.Things;
using Microsoft.Xna.Framework;

namespace FENRELIX.Code.Combat
{
    public sealed class JumpWeapon : Weapon
    {
        #region Pooling

        private static Pool<JumpWeapon> s_pool;

        private Pool<JumpWeapon> m_pool;

        public static void initPool()
        {
            s_pool
                = new Pool<JumpWeapon>(1, p => new JumpWeapon(p));

            PoolManager.Add(s_pool);
        }

        public static JumpWeapon create(WeaponData data, Unit owner)
        {
            JumpWeapon result = s_pool.Fetch();
            result.init(data, owner);

            return result;
        }

        public static void logPoolStats()
        {
            s_pool.LogStats(typeof(JumpWeapon).Name);
        }

        #endregion

        private JumpWeapon(Pool<JumpWeapon> pool)
        {
            m_pool = pool;
        }

        private bool InAir { get; set; }
        /// <summary>
        /// Captured at fire, so turning during the leap does not steer it.
        /// </summary>
        private Vector2 StartDirection { get; set; }

        protected override void defaults()
        {
            base.defaults();
            InAir = false;
        }

        public override void update(float elapsedSeconds)
        {
            base.update(elapsedSeconds);

            // The leap lasts as long as the cooldown that fire started.
            if (InAir && !isCoolingDown())
            {
                InAir = false;
            }

            if (InAir)
            {
                // Displacement scales with frame time: with JumpSpeed 300 and a 0.02-second frame,
                // a unit-length direction moves the owner 6 units.
                var shift = this.StartDirection * elapsedSeconds * this.Data.JumpSpeed;
                Owner.shiftLocation(shift);
            }
        }

        protected override Weapon.FireResult fire(Vector2 spawnLocation)
        {
            // Direction and flag are set before the base fire, which starts the cooldown that
            // bounds the leap.
            this.StartDirection = this.Owner.Direction;
            this.InAir = true;
            return base.fire(spawnLocation);
        }

        protected override void Dispose(bool disposing)
        {
            m_pool.Release(this);
        }
    }
}
