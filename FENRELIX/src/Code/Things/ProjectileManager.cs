/*
 * Keeps every live projectile, with one object pool per projectile type, a live list and a list of
 * projectiles waiting to join it. Create fetches an instance from the pool matching the data's
 * type, initialises it and queues it. Update moves queued projectiles into the live list, builds
 * beam ends and updates each one. It then returns dead projectiles to their pools, compacting the
 * list in place. InitPool registers the pools with PoolManager, and Reset disposes everything and
 * logs pool statistics.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FENRELIX.Code.Combat;
using FENRELIX.Rendering;

namespace FENRELIX.Code.Things
{
    public partial class ProjectileManager : ThingManager
    {
        /// <summary>
        /// Starting pool sizes: MediumPpolSize serves homing, lob and arc; SmallPoolSize serves
        /// beam, sky, cone and instant.
        /// </summary>
        private const int StraightPoolSize = 128;
        private const int SmallPoolSize = 16;
        private const int MediumPpolSize = 32;
        /// <summary>
        /// Initial capacity of both lists: 64.
        /// </summary>
        private const int DefaultSize = StraightPoolSize / 2;

        private static Pool<StraightProjectile> m_straightPool = new Pool<StraightProjectile>(StraightPoolSize, (Pool<StraightProjectile> p) => new StraightProjectile());
        private static Pool<HomingProjectile> m_homingPool = new Pool<HomingProjectile>(MediumPpolSize, (Pool<HomingProjectile> p) => new HomingProjectile());
        private static Pool<BeamProjectile> m_beamPool = new Pool<BeamProjectile>(SmallPoolSize, (Pool<BeamProjectile> p) => new BeamProjectile());
        private static Pool<LobProjectile> m_lobPool = new Pool<LobProjectile>(MediumPpolSize, (Pool<LobProjectile> p) => new LobProjectile());
        private static Pool<SkyProjectile> m_skyPool = new Pool<SkyProjectile>(SmallPoolSize, (Pool<SkyProjectile> p) => new SkyProjectile());
        private static Pool<ArcProjectile> m_arcPool = new Pool<ArcProjectile>(MediumPpolSize, (Pool<ArcProjectile> p) => new ArcProjectile());
        private static Pool<ConeProjectile> m_conePool = new Pool<ConeProjectile>(SmallPoolSize, (Pool<ConeProjectile> p) => new ConeProjectile());
        private static Pool<InstantProjectile> m_instantPool = new Pool<InstantProjectile>(SmallPoolSize, (Pool<InstantProjectile> p) => new InstantProjectile());

        /// <summary>
        /// Projectiles that are updated and drawn.
        /// </summary>
        private static List<Projectile> m_projectiles = new List<Projectile>(DefaultSize);
        /// <summary>
        /// Newly created projectiles. They join m_projectiles only at the start of Update, so
        /// projectiles created while the live list is being walked do not change it mid-loop.
        /// </summary>
        private static List<Projectile> m_projectilesToAdd = new List<Projectile>(DefaultSize);

        /// <summary>
        /// Registers all eight pools with PoolManager.
        /// </summary>
        public static void InitPool()
        {
            PoolManager.Add(m_straightPool);
            PoolManager.Add(m_homingPool);
            PoolManager.Add(m_beamPool);
            PoolManager.Add(m_lobPool);
            PoolManager.Add(m_skyPool);
            PoolManager.Add(m_arcPool);
            PoolManager.Add(m_conePool);
            PoolManager.Add(m_instantPool);
        }

        public override void Update(float elapsedSeconds)
        {
            // Pending projectiles are merged first, so they update in this same frame.
            foreach (Projectile projectile in m_projectilesToAdd)
            {
                m_projectiles.Add(projectile);
            }
            m_projectilesToAdd.Clear();

            // Beam ends are built for every projectile before any of them updates.
            for (int i = 0; i < m_projectiles.Count; i++)
            {
                Projectile projectile = m_projectiles[i];
                projectile.CreateBeamEnd();
            }

            // projectileIndex is where the next survivor is written, so the list is compacted in
            // one pass. Example: [A dead, B alive, C alive] releases A, moves B to 0 and C to 1,
            // then RemoveRange drops the one leftover slot at index 2.
            int projectileIndex = 0;
            for (int i = 0; i < m_projectiles.Count; i++)
            {
                Projectile projectile = m_projectiles[i];
                LifeStatus lifeStatus = projectile.Update(elapsedSeconds);
                if (lifeStatus == LifeStatus.DEAD)
                {
                    // Dispose runs before the instance goes back to its pool for reuse.
                    projectile.Dispose();
                    Release(projectile);
                }
                else
                {
                    m_projectiles[projectileIndex] = projectile;
                    projectileIndex++;
                }
            }
            m_projectiles.RemoveRange(projectileIndex, m_projectiles.Count - projectileIndex);

            // Requested once per frame, after all projectiles have moved.
            App.getFluidGridComponent().AllDamagingCellsMarkRequested();
        }

        /// <summary>
        /// With DrawExtents on, projectiles are drawn even when they would otherwise be hidden.
        /// Pending projectiles are not drawn.
        /// </summary>
        public override void GatherThingsToDraw(Dictionary<string, List<IRenderComponent>> drawLists)
        {
            foreach (Projectile projectile in m_projectiles)
            {
                if (ConfigOptions.DrawExtents || projectile.ShouldDraw())
                {
                    World.AddToDrawList(projectile, drawLists);
                }
            }
        }

        /// <summary>
        /// Queues rather than adds, so Create can be called during Update.
        /// </summary>
        private static void Add(Projectile projectile)
        {
            m_projectilesToAdd.Add(projectile);
        }

        /// <summary>
        /// The pool is chosen by Data.m_type, so the data's type must match the class the
        /// projectile was fetched as. A type with no case here is not returned to any pool.
        /// </summary>
        private static void Release(Projectile projectile)
        {
            switch (projectile.Data.m_type)
            {
                case ProjectileData.ProjectileType.ARC:
                    m_arcPool.Release(projectile as ArcProjectile);
                    break;
                case ProjectileData.ProjectileType.BEAM:
                    m_beamPool.Release(projectile as BeamProjectile);
                    break;
                case ProjectileData.ProjectileType.CONE:
                    m_conePool.Release(projectile as ConeProjectile);
                    break;
                case ProjectileData.ProjectileType.HOMING:
                    m_homingPool.Release(projectile as HomingProjectile);
                    break;
                case ProjectileData.ProjectileType.INSTANT:
                    m_instantPool.Release(projectile as InstantProjectile);
                    break;
                case ProjectileData.ProjectileType.LOB:
                    m_lobPool.Release(projectile as LobProjectile);
                    break;
                case ProjectileData.ProjectileType.SKY:
                    m_skyPool.Release(projectile as SkyProjectile);
                    break;
                case ProjectileData.ProjectileType.STRAIGHT:
                    m_straightPool.Release(projectile as StraightProjectile);
                    break;
            }
        }

        /// <summary>
        /// Disposes the projectile, takes it out of the live list and returns it to its pool at
        /// once, outside Update's compaction.
        /// </summary>
        public static void Remove(Projectile projectile)
        {
            projectile.Dispose();
            m_projectiles.Remove(projectile);
            Release(projectile);
        }

        /// <summary>
        /// Every live and pending projectile is disposed and pooled before both lists are cleared.
        /// Each pool's statistics are then logged under a readable label.
        /// </summary>
        public override void Reset()
        {
            foreach (Projectile projectile in m_projectiles)
            {
                projectile.Dispose();
                Release(projectile);
            }
            foreach (Projectile projectile in m_projectilesToAdd)
            {
                projectile.Dispose();
                Release(projectile);
            }
            m_projectiles.Clear();
            m_projectilesToAdd.Clear();

            m_straightPool.LogStats("straight projectiles");
            m_homingPool.LogStats("homing projectiles");
            m_beamPool.LogStats("beam projectiles");
            m_lobPool.LogStats("lob projectiles");
            m_skyPool.LogStats("sky projectiles");
            m_arcPool.LogStats("arc projectiles");
            m_conePool.LogStats("cone projectiles");
            m_instantPool.LogStats("instant projectiles");
        }

        /// <summary>
        /// Returns the live list itself, so changes made by the caller affect the manager. Pending
        /// projectiles are absent.
        /// </summary>
        public static List<Projectile> GetAll()
        {
            return m_projectiles;
        }

        /// <summary>
        /// True when any homing projectile, live or pending, is locked on targetId; -1 means no
        /// lock and is skipped. Create uses this to honour RequireUniqueTarget.
        /// </summary>
        public static bool IsHomingTarget(int targetId)
        {
            foreach (Projectile projectile in m_projectiles)
            {
                HomingProjectile homingProjectile = projectile as HomingProjectile;
                if (homingProjectile == null)
                {
                    continue;
                }
                if (homingProjectile.CurrentTargetId == -1)
                {
                    continue;
                }
                if (homingProjectile.CurrentTargetId == targetId)
                {
                    return true;
                }
            }
            foreach (Projectile projectile in m_projectilesToAdd)
            {
                HomingProjectile homingProjectile = projectile as HomingProjectile;
                if (homingProjectile == null)
                {
                    continue;
                }
                if (homingProjectile.CurrentTargetId == -1)
                {
                    continue;
                }
                if (homingProjectile.CurrentTargetId == targetId)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the initialised projectile, already queued and tagged with the owner's group
        /// names. Returns null when the instant case creates nothing for lack of a target.
        /// </summary>
        public static Projectile Create(ProjectileData data, Weapon firedBy, Vector2 location, float angle, LivingThing target = null, float spread = 0, int fireIndex = 0)
        {
            Projectile projectile = null;
            switch (data.m_type)
            {
                case ProjectileData.ProjectileType.STRAIGHT:
                    {
                        StraightProjectile straightProjectile = m_straightPool.Fetch();
                        straightProjectile.Init(data, firedBy, location, angle, fireIndex);
                        projectile = straightProjectile;
                    }
                    break;

                case ProjectileData.ProjectileType.HOMING:
                    {
                        HomingProjectile homingProjectile = m_homingPool.Fetch();
                        homingProjectile.Init(data, firedBy, location, angle, fireIndex);
                        // A unit target is locked by id, unless unique targets are required and
                        // another homing projectile already holds it; then no id is set here. Any
                        // other target, null included, goes to AlternateTarget.
                        Unit targetUnit = target as Unit;
                        if (targetUnit != null)
                        {
                            int targetId = targetUnit.Id;
                            if (!data.RequireUniqueTarget || !ProjectileManager.IsHomingTarget(targetId))
                            {
                                homingProjectile.CurrentTargetId = targetId;
                            }
                        }
                        else
                        {
                            homingProjectile.AlternateTarget = target;
                        }
                        projectile = homingProjectile;
                    }
                    break;

                case ProjectileData.ProjectileType.BEAM:
                    {
                        BeamProjectile beamProjectile = m_beamPool.Fetch();
                        beamProjectile.init(data, firedBy, location, angle, target);
                        projectile = beamProjectile;
                    }
                    break;

                case ProjectileData.ProjectileType.LOB:
                    {
                        LobProjectile lobProjectile = m_lobPool.Fetch();
                        lobProjectile.Init(data, firedBy, location, angle, fireIndex);
                        projectile = lobProjectile;
                    }
                    break;

                case ProjectileData.ProjectileType.SKY:
                    {
                        // The sky impact point is chosen in order: the owner's target thing, then
                        // the weapon's target location when it is not Vector2.Zero, then a point
                        // Range away from the owner along the firing angle. Zero serves as the
                        // absence of a target location.
                        Vector2 impact;
                        Unit owner = firedBy.Owner;
                        if (owner.GetTargetThing() != null)
                        {
                            impact = owner.GetTargetThing().getLocation();
                        }
                        else if (firedBy.getTargetLocation() != Vector2.Zero)
                        {
                            impact = firedBy.getTargetLocation();
                        }
                        else
                        {
                            impact = owner.getLocation();
                            impact = Functions.shift(impact, angle, data.Range);
                        }

                        SkyProjectile skyProjectile = m_skyPool.Fetch();
                        skyProjectile.init(data, firedBy, spread, impact);
                        projectile = skyProjectile;
                    }
                    break;
                case ProjectileData.ProjectileType.ARC:
                    {
                        ArcProjectile arcProjectile = m_arcPool.Fetch();
                        // Arc and cone projectiles get the default fire index of 0.
                        arcProjectile.Init(data, firedBy, location, angle);
                        projectile = arcProjectile;
                    }
                    break;
                case ProjectileData.ProjectileType.CONE:
                    {
                        ConeProjectile coneProjectile = m_conePool.Fetch();
                        coneProjectile.Init(data, firedBy, location, angle);
                        projectile = coneProjectile;
                    }
                    break;
                case ProjectileData.ProjectileType.INSTANT:
                    {
                        Vector2 impact = location;

                        // Without a target, a player-controlled owner falls back to its last
                        // mouse-over target.
                        if (target == null)
                        {
                            PlayerUnit player = firedBy.Owner as PlayerUnit;
                            if (player != null)
                            {
                                target = player.GetLastMouseOverTarget();
                            }
                        }
                        
                        // endFromRange is an offset of length Range along angle. The impact is the
                        // weapon's target location when one is set, and otherwise location plus
                        // that offset.
                        Vector2 endFromRange = Functions.shift(Vector2.Zero, angle, data.Range);
                        Vector2 endTarget = firedBy.getTargetLocation();

                        if (endTarget != Vector2.Zero)
                        {
                            impact = endTarget;
                        }
                        else
                        {
                            impact += endFromRange;
                        }

                        // Untargeted shots aimed past Range are pulled back to full range along
                        // angle. Example: Range 100 from the origin and a target location 300 away
                        // give squared distances of 90000 > 10000, so the impact becomes the point
                        // 100 along angle. A target beyond a positive Range is dropped, and the
                        // shot is placed at full range the same way.
                        if (target == null)
                        {
                            float locDistance = Functions.distanceSqrd(location, impact);
                            float totalRange = Functions.sqr(data.Range);
                            if (locDistance > totalRange)
                            {
                                impact = location + endFromRange;
                            }
                        }
                        else if (data.Range > 0)
                        {
                            float locDistance = Functions.distanceSqrd(location, target.getLocation());
                            float totalRange = Functions.sqr(data.Range);
                            if (locDistance > totalRange)
                            {
                                impact = location + endFromRange;
                                target = null;
                            }
                        }

                        // A shot that needs a target but has none after the range checks creates
                        // nothing, and Create returns null.
                        if (target != null || !firedBy.Data.RequiresTarget)
                        {
                            InstantProjectile instantProjectile = m_instantPool.Fetch();
                            instantProjectile.init(data, firedBy, impact, target);
                            projectile = instantProjectile;
                        }
                    }
                    break;
            }
            // Only created projectiles are queued and tagged.
            if (projectile != null)
            {
                Add(projectile);
                projectile.AddToGroup(firedBy.Owner.getGroupNames());
            }
            return projectile;
        }

        /// <summary>
        /// True when any live or pending projectile that detonates into a non-projectile spawn
        /// belongs to the group, through its owner's group names or its own.
        /// </summary>
        public static bool CarryingSpawnWithGroup(string groupName)
        {
            foreach (Projectile projectile in m_projectiles)
            {
                if (projectile.Data.SpawnOnDetonate != null && projectile.Data.SpawnType != GameDataType.Projectile)
                {
                    Unit owner = projectile.Owner;
                    if (owner != null)
                    {
                        if (owner.hasGroupName(groupName))
                        {
                            return true;
                        }
                    }
                    if (projectile.hasGroupName(groupName))
                    {
                        return true;
                    }
                }
            }
            foreach (Projectile projectile in m_projectilesToAdd)
            {
                if (projectile.Data.SpawnOnDetonate != null && projectile.Data.SpawnType != GameDataType.Projectile)
                {
                    Unit owner = projectile.Owner;
                    if (owner != null)
                    {
                        if (owner.hasGroupName(groupName))
                        {
                            return true;
                        }
                    }
                    if (projectile.hasGroupName(groupName))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the first live projectile fired by the weapon. Returns null for a null weapon or
        /// when nothing matches; pending projectiles are not searched.
        /// </summary>
        public static Projectile GetProjectileFromWeapon(Weapon weapon)
        {
            if (weapon == null)
            {
                return null;
            }
            foreach (Projectile projectile in m_projectiles)
            {
                if (projectile.FiredBy == weapon)
                {
                    return projectile;
                }
            }
            return null;
        }

        /// <summary>
        /// Picks the live projectile from this weapon and fire index with the smallest SpawnTime.
        /// On equal times, the first in list order is kept; null means none matched.
        /// </summary>
        public static Projectile GetOldestForWeapon(Weapon weapon, int fireIndex)
        {
            Projectile result = null;
            foreach (Projectile projectile in m_projectiles)
            {
                if (projectile.FiredBy != weapon)
                {
                    continue;
                }
                if (projectile.FireIndex != fireIndex)
                {
                    continue;
                }
                if (result == null || projectile.SpawnTime < result.SpawnTime)
                {
                    result = projectile;
                }
            }
            return result;
        }
    }
}
