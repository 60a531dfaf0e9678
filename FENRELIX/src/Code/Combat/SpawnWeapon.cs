/*
 * Pooled weapon whose fire defers to the base weapon, reporting Critical when the base does and
 * Normal otherwise. Instances come from a small dedicated pool, and Dispose releases them back
 * into it. validateLocation moves a unit step by step until its position is valid.
 */
namespace FENRELIX.Code.Combat
{
    using System;
    using Microsoft.Xna.Framework;
    using Things;

    public sealed class SpawnWeapon : Weapon
    {
        private static Pool<SpawnWeapon> s_pool;
        private Pool<SpawnWeapon> m_pool;

        /// <summary>
		/// Could be a terrible way to make this unique.
		/// </summary>
        public static void initPool()
        {
            s_pool = new Pool<SpawnWeapon>(4, p => new SpawnWeapon(p));
            PoolManager.Add(s_pool);
        }

        public static SpawnWeapon create(WeaponData data, Unit owner)
        {
            var spawnWeapon = s_pool.Fetch();
            spawnWeapon.init(data, owner);

            return spawnWeapon;
        }

        public static void logPoolStats()
        {
            s_pool.LogStats(typeof(SpawnWeapon).Name);
        }

        private SpawnWeapon(Pool<SpawnWeapon> pool)
        {
            this.m_pool = pool;
        }

        protected override FireResult fire(Vector2 spawnLocation)
        {
            if (base.fire(spawnLocation) == FireResult.Critical)
                return FireResult.Critical;

            return FireResult.Normal;
        }

        private void validateLocation(Unit unit)
        {
	        // Each step teleports the unit 15 units out along the next of eight 45-degree
	        // headings, measured from where it now stands, so the moves add up. After a full turn
	        // the step grows by 5. The loop ends only once the location is valid.
	        float angle = 0f;
	        float distance = 15f;
	        while (unit.IsDestinationValid(unit.getLocation()) != DestinationStatus.Valid)
	        {
		        Vector2 location = new Vector2();
		        location.X = unit.getLocation().X + (float)Math.Cos(angle) * distance;
		        location.Y = unit.getLocation().Y + (float)Math.Sin(angle) * distance;
		        unit.TeleportTo(location);
		        angle += MathHelper.PiOver4;
		        if (angle >= MathHelper.TwoPi)
		        {
			        distance += 5;
			        angle = 0f;
		        }
	        }
        }


        protected override void Dispose(bool disposing)
        {
            this.m_pool.Release(this);
        }
    }
}
