/*
 * Fires a ring of projectiles evenly spaced around the owner, from a pool of its own separate from
 * the gun pool. Its fire skips the gun volley logic. baseFire plays effects and sounds, spends
 * ammo at the start of a clip and may destroy the user. Then NumProjectiles untargeted,
 * spread-free projectiles spawn BarrelLength out from the owner. Each one takes the gun's damage
 * addition, damage multiplier and range multiplier, plus linear charge speed scaling.
 */
namespace FENRELIX.Code.Combat
{
    using Microsoft.Xna.Framework;
    using Things;

    public class NovaWeapon : GunWeapon
    {

        private static Pool<NovaWeapon> s_pool;
        private Pool<NovaWeapon> m_pool;

        /// <summary>
		/// Could be a terrible way to make this unique.
		/// </summary>
        public static void initNovaPool()
        {
            s_pool = new Pool<NovaWeapon>(16, p => new NovaWeapon(p));
            PoolManager.Add(s_pool);
        }

        public static NovaWeapon create(WeaponData data, Unit owner)
        {
            var nova = s_pool.Fetch();
            nova.init(data, owner);

            return nova;
        }

        public static void logPoolStats()
        {
            s_pool.LogStats(typeof(NovaWeapon).Name);
        }

        private NovaWeapon(Pool<NovaWeapon> pool)
        {
            this.m_pool = pool;
        }

        protected override FireResult fire(Vector2 spawnLocation)
        {
            baseFire(Owner, spawnLocation);

            Vector2 origin = Owner.getLocation();

            // Even spacing over a full turn: 4 projectiles step by π/2, landing at 0, 90, 180 and
            // 270 degrees.
            float increment = MathHelper.TwoPi / Data.NumProjectiles;
            float angle = 0f;
            for (int i = 0; i < Data.NumProjectiles; ++i)
            {
                Vector2 projectileLocation = new Vector2(origin.X, origin.Y);
                projectileLocation = projectileLocation.shift(angle, Data.BarrelLength);

                Projectile projectile = ProjectileManager.Create(
                    m_projectileData, 
                    this, 
                    projectileLocation, 
                    angle, 
                    null,
                    0f,
                    0);

                if (Data.ProjectileInterval > 0)
                {
                    // Projectile i waits i × ProjectileInterval before moving.
                    projectile.PauseForDuration(i * Data.ProjectileInterval);
                }

                projectile.AddToDamage(this.calcDamageAddition());
                projectile.MultiplyDamage(this.calcDamageMultiplier());
                projectile.ModifyRange(this.calcRangeMultiplier());

                if (Data.ChargeSpeedMultiplier > 0f)
                {
                    // Linear charge scaling only; no perfect-charge speed factor is applied here.
                    float remainingPercent = 1 + (this.getFractionCharged() * (Data.ChargeSpeedMultiplier - 1));
                    projectile.ModifySpeed(remainingPercent);
                }

                angle += increment;
            }

            return FireResult.Normal;
        }

        private void baseFire(Unit unit, Vector2 spawnLocation)
        {
            applySelfEffects();
            AnimationManager.World.Create(Data.FireFx, Owner, Owner.getLocation(), m_angle);
            AnimationManager.World.Create(Data.FireFxB, Owner, Owner.getLocation(), m_angle);

            // Ammo is spent only while the clip is full, so once per clip rather than once per
            // shot, together with the clip-start effect and sound.
            if (this.isClipFull() == true)
            {
                spendAmmo(1);

                Animation startAnim = AnimationManager.World.Create(Data.ClipStartFx, Owner, Owner.getLocation(), m_angle);
                if (null != startAnim && Owner.IsPlayerControlled())
                {
                    startAnim.TimeModifierFraction = 0f;
                }

                AudioManager.PlayCue3D(Data.ClipStartSound, Owner);
            }

            m_fireSound = AudioManager.PlayCue3D(Data.FireSound, Owner);
            AudioManager.PlayCue3D(Data.FireSound2, Owner);

            if (Data.DestroyUser)
            {
                // The user is destroyed after its effects and sounds have been started.
                unit.destroy();
            }
        }

        protected override void Dispose(bool disposing)
        {
            this.m_pool.Release(this);
        }
    }
}
