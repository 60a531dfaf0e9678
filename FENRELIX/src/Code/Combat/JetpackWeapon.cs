/*
 * Turns a weapon into a rechargeable jetpack: each fire lifts the owner by the flight thrust and
 * spends one unit of thrust. update refills thrust one unit per cooldown once the reload time has
 * passed since the last fire. canFire needs thrust above zero and, to start a new burst, at least
 * a quarter of the clip size. Thrust is zero after defaults and full after init or onWorldStart,
 * and instances come from a shared pool and return to it in Dispose.
 */
using FENRELIX.Code.Helpers;
using FENRELIX.Code.Things;
using Microsoft.Xna.Framework;

namespace FENRELIX.Code.Combat
{
    public sealed class JetpackWeapon : Weapon
    {
        #region Pooling

        private static Pool<JetpackWeapon> s_pool;

        private Pool<JetpackWeapon> m_pool;

        public static void initPool()
        {
            s_pool
                = new Pool<JetpackWeapon>(0, p => new JetpackWeapon(p));

            PoolManager.Add(s_pool);
        }

        public static JetpackWeapon create(WeaponData data, Unit owner)
        {
            JetpackWeapon result = s_pool.Fetch();
            result.init(data, owner);

            return result;
        }

        public static void logPoolStats()
        {
            s_pool.LogStats(typeof(JetpackWeapon).Name);
        }

        #endregion

        /// <summary>
        /// Remaining thrust, clamped by update to between 0 and Data.ClipSize.
        /// </summary>
        private int m_thrust = 0;
        /// <summary>
        /// World time at which the next unit of thrust is added.
        /// </summary>
        private float m_nextThrustRecharge = 0f;

        private JetpackWeapon(Pool<JetpackWeapon> pool)
        {
            m_pool = pool;
        }

        protected override void defaults()
        {
            base.defaults();
            m_thrust = 0;
            m_nextThrustRecharge = 0f;
        }

        public override void init(WeaponData data, Unit owner)
        {
            base.init(data, owner);
            m_thrust = Data.ClipSize;
        }

        public override void update(float elapsedSeconds)
        {
            // Recharging starts only once firing has paused for ReloadTime seconds.
            if (World.isTimePast(this.LastFireTime + Data.ReloadTime))
            {
                if (World.isTimePast(m_nextThrustRecharge))
                {
                    m_thrust++;
                    m_nextThrustRecharge = World.ElapsedTime + Data.Cooldown;
                }

                m_thrust = Functions.clamp(m_thrust, 0, Data.ClipSize);
            }

            base.update(elapsedSeconds);
        }

        protected override Weapon.FireResult fire(Vector2 spawnLocation)
        {
            if (Data.FlightThrust > 0.0f)
            {
                Owner.fly(Data.FlightThrust);
                // Thrust is spent only when the weapon has a positive flight thrust.
                m_thrust--;
            }
            return base.fire(spawnLocation);
        }

        public override bool canFire()
        {
            if (m_thrust <= 0)
            {
                return false;
            }

            //Always fire if we did so last frame.
            if (this.getLastFireFrame() == World.getFrame() - 1)
            {
                return true;
            }

            //Enforce a minimum thrust to fire.
            if (m_thrust < Data.ClipSize * 0.25f)
            {
                return false;
            }

            return true;
        }

        public override void onWorldStart()
        {
            base.onWorldStart();
            // Refills thrust and clears the recharge time so every world starts with a full tank.
            m_thrust = Data.ClipSize;
            m_nextThrustRecharge = 0f;
        }

        protected override void Dispose(bool disposing)
        {
            m_pool.Release(this);
        }
    }
}
