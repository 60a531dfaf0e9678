/*
 * Applies a weapon's effect to its owner. Unless the base fire reports Critical, it heals the
 * owner by the projectile's heal fraction, deals the projectile's damage to the owner, and
 * launches the owner with any flight thrust. canFire refuses a healing weapon while the owner is
 * at full health. Instances come from a dedicated pool and return to it on Dispose.
 */
namespace FENRELIX.Code.Combat
{
    using Microsoft.Xna.Framework;
    using Things;

    /// <summary>
	/// Weapon that acts on the owner's self.
	/// </summary>
	public sealed class SelfWeapon : Weapon
    {
        private static Pool<SelfWeapon> s_pool;
        private Pool<SelfWeapon> m_pool;

        /// <summary>
		/// Could be a terrible way to make this unique.
		/// </summary>
        public static void initPool()
        {
            s_pool = new Pool<SelfWeapon>(48, p => new SelfWeapon(p));
            PoolManager.Add(s_pool);
        }

        public static SelfWeapon create(WeaponData data, Unit owner)
        {
            var selfWeapon = s_pool.Fetch();
            selfWeapon.init(data, owner);

            return selfWeapon;
        }


        public static void logPoolStats()
        {
            s_pool.LogStats(typeof(SelfWeapon).Name);
        }

        private SelfWeapon(Pool<SelfWeapon> pool)
        {
            this.m_pool = pool;
        }

        protected override FireResult fire(Vector2 spawnLocation)
        {
            // Only a Critical base result stops the self effects; any other result carries on and
            // ends as Normal.
            if (base.fire(spawnLocation) == FireResult.Critical)
                return FireResult.Critical;

            if (this.ValidProjectileData)
            {
                if (m_projectileData.HealFraction > 0f)
                {
                    Owner.Life.HealFraction(m_projectileData.HealFraction);
                }

                // Damage comes from the fixed value or the Low/High range; zero or negative skips
                // the hit.
                float damage = Functions.GetValue(m_projectileData.Damage, m_projectileData.DamageLow, m_projectileData.DamageHigh);
                if (damage > 0f)
                {
                    Owner.Life.TakeDamage(damage);
                }
            }

            if (this.Data.FlightThrust > 0f)
            {
                Owner.fly(this.Data.FlightThrust);
            }


            return FireResult.Normal;
        }

        public override bool canFire()
        {
            // A healing weapon cannot fire at full health, whatever the base checks would allow.
            if (this.ValidProjectileData && m_projectileData.HealFraction > 0f &&
                Owner.getHealthFraction() >= 1f)
            {
                return false;
            }

            return base.canFire();
        }

        protected override void Dispose(bool disposing)
        {
            this.m_pool.Release(this);
        }
    }
}
