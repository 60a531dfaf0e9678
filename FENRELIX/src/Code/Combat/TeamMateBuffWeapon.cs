/*
 * Heals the nearest living friendly unit in range instead of launching anything, and only the
 * owner itself is skipped. canFire refuses when no such unit exists, so the shot is never spent
 * without a target. fire first runs the common shot (ammo, cooldown and the owner's effects), then
 * heals the chosen mate and plays the fire effect on it. Instances come from a static pool that
 * initPool builds and go back to it on Dispose, so initPool must run before create.
 */
using Microsoft.Xna.Framework;
using FENRELIX.Code.Things;

namespace FENRELIX.Code.Combat
{
    /// <summary>
    /// Buffs the nearest living team mate in range instead of firing: heals it by the
    /// projectile's heal fraction and plays the fire effect on it.
    /// </summary>
    public sealed class TeamMateBuffWeapon : Weapon
    {
        private static Pool<TeamMateBuffWeapon> s_pool;
        private Pool<TeamMateBuffWeapon> m_pool;

        public static void initPool()
        {
            s_pool = new Pool<TeamMateBuffWeapon>(8, p => new TeamMateBuffWeapon(p));
            PoolManager.Add(s_pool);
        }

        public static TeamMateBuffWeapon create(WeaponData data, Unit owner)
        {
            TeamMateBuffWeapon weapon = s_pool.Fetch();
            weapon.init(data, owner);
            return weapon;
        }

        private TeamMateBuffWeapon(Pool<TeamMateBuffWeapon> pool)
        {
            m_pool = pool;
        }

        private Unit FindTeamMate()
        {
            Unit best = null;
            float range = getRange();
            // Distances are compared squared, so the range is squared too, and a range of 0 or
            // less puts no limit on the search. Ties keep the first unit found because the test is
            // strict.
            float bestDistance = range > 0 ? range * range : float.MaxValue;
            foreach (Unit unit in UnitManager.GetFriendlyUnits(Owner))
            {
                if (unit == Owner || !unit.isAlive()) continue;
                float distance = Functions.distanceSqrd(Owner, unit);
                if (distance < bestDistance)
                {
                    bestDistance = distance;
                    best = unit;
                }
            }
            return best;
        }

        public override bool canFire()
        {
            return base.canFire() && FindTeamMate() != null;
        }

        protected override FireResult fire(Vector2 spawnLocation)
        {
            // Critical means the owner is gone, either null or destroyed by the shot, so nothing
            // more is done.
            if (base.fire(spawnLocation) == FireResult.Critical) return FireResult.Critical;
            Unit mate = FindTeamMate();
            if (mate == null) return FireResult.Normal;
            if (ValidProjectileData && m_projectileData.HealFraction > 0f) mate.Life.HealFraction(m_projectileData.HealFraction);
            AnimationManager.World.Create(Data.FireFx, mate, mate.getLocation(), m_angle);
            return FireResult.Normal;
        }

        protected override void Dispose(bool disposing)
        {
            m_pool.Release(this);
        }
    }
}
