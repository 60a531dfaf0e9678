/*
 * Holds everything registered in one cell of the world grid (units, obstacle handles, damage
 * fields, inactive map things, visual effects, map areas and 3D lights) and answers collision
 * queries against that cell's contents. Callers add and remove entries as things enter and leave
 * the cell. addObstacle also sorts each obstacle into projectile-stopping, unit-colliding and
 * map-area-wall sets, so a query can scan a narrower list. detectCollisions and
 * detectCollisionsPath read a CollisionParameters object and append hits to a CollisionResult.
 * Both record every unit and obstacle they test in the parameters' ignore sets, so the same
 * parameters can be passed to several neighbouring cells without testing one object twice.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using Microsoft.Xna.Framework;

using FENRELIX.Code.Helpers;

namespace FENRELIX
{
    public class GridSquare
    {
        /// <summary>
        /// START_BIG_CAPACITY is the starting capacity of the obstacle lists, the inactive map
        /// things and the visual effects; START_CAPACITY is used for the other lists.
        /// </summary>
        private const int START_CAPACITY        = 16;
        private const int START_BIG_CAPACITY    = 128;

        private List<Code.Things.Unit>  m_units                         = new List<Code.Things.Unit>( START_CAPACITY);
        /// <summary>
        /// Every obstacle handle in this cell. The two lists below and m_mapAreaWalls are subsets
        /// of it, kept in step by addObstacle and removeObstacle.
        /// </summary>
        public List<Handle>             Obstacles                       = new List<Handle>( START_BIG_CAPACITY);
        /// <summary>
        /// Subset of Obstacles whose obstacle reported StopsProjectiles when it was added.
        /// detectCollisions scans only this list when RequireStopsProjectiles is set.
        /// </summary>
        public List<Handle>             m_stopsProjectileObstacles      = new List<Handle>( START_BIG_CAPACITY);
        /// <summary>
        /// Subset whose obstacle reported CollidesWithUnits when it was added. detectCollisionsPath
        /// always scans this list, and detectCollisions scans it under RequireCollidesWithUnits.
        /// </summary>
        private List<Handle>            m_collideWithUnitObstacles      = new List<Handle>( START_BIG_CAPACITY);
        /// <summary>
        /// Queried only through Contains, which a hash set answers without a scan, to skip map-area
        /// walls when IgnoreMapAreaWalls is set.
        /// </summary>
        private HashSet<Handle>         m_mapAreaWalls                  = new HashSet<Handle>();
        private List<Code.Things.DamageField> m_damageFields            = new List<Code.Things.DamageField>( START_CAPACITY);
        private List<Code.DataStructures.MapThing> m_inactiveMapThings  = new List<Code.DataStructures.MapThing>( START_BIG_CAPACITY);
        public List<Code.Things.VisualFx>       m_visualFx              = new List<Code.Things.VisualFx>( START_BIG_CAPACITY);
        private List<Code.Things.MapArea>       m_mapAreas              = new List<Code.Things.MapArea>( START_CAPACITY);
        private List<Handle>                    m_light3Ds              = new List<Handle>( START_CAPACITY);

        public GridSquare()
        {

        }

        public void addLight3D(Handle light3D)
        {
            m_light3Ds.Add(light3D);
        }

        public void removeLight3D(Handle light3D)
        {
            m_light3Ds.Remove(light3D);
        }

        /// <summary>
        /// Returns the live list rather than a copy, so a caller that changes it changes this
        /// cell's contents.
        /// </summary>
        public List<Handle> getLight3Ds()
        {
            return m_light3Ds;
        }

        public void addDamageField(Code.Things.DamageField damageField)
        {
            m_damageFields.Add(damageField);
        }

        public void removeDamageField(Code.Things.DamageField damageField)
        {
            m_damageFields.Remove(damageField);
        }

        public List<Code.Things.DamageField> getDamageFields()
        {
            return m_damageFields;
        }

        public void addInactiveMapThing(Code.DataStructures.MapThing mapThing)
        {
            m_inactiveMapThings.Add(mapThing);
        }

        public void removeInactiveMapThing(Code.DataStructures.MapThing mapThing)
        {
            m_inactiveMapThings.Remove(mapThing);
        }

        public List<Code.DataStructures.MapThing> getInactiveMapThings()
        {
            return m_inactiveMapThings;
        }

        public void addVisualFx(Code.Things.VisualFx fx)
        {
            m_visualFx.Add(fx);
        }
        public void removeVisualFx(Code.Things.VisualFx fx)
        {
            m_visualFx.Remove(fx);
        }

        public void addUnit(Code.Things.Unit unit)
        {
            m_units.Add(unit);
        }
        public void removeUnit(Code.Things.Unit unit)
        {
            m_units.FastRemove(unit);
        }

        /// <summary>
        /// Looks the obstacle up once through ObstacleManager and files its handle into each subset
        /// whose flag is set at this moment. A flag that changes later does not move the handle
        /// between subsets until it is removed and added again.
        /// </summary>
        public void addObstacle(Handle handle)
        {
            Obstacles.Add(handle);
            Code.Things.Obstacle obstacle = Code.Things.ObstacleManager.Get(handle);
            if (obstacle.StopsProjectiles())
            {
                m_stopsProjectileObstacles.Add(handle);
            }
            if (obstacle.CollidesWithUnits())
            {
                m_collideWithUnitObstacles.Add(handle);
            }
            if (obstacle.IsMapAreaWall)
            {
                m_mapAreaWalls.Add(handle);
            }
        }
        /// <summary>
        /// Removes the handle from all four collections unconditionally, so removal works even if
        /// the obstacle's flags changed after it was added.
        /// </summary>
        public void removeObstacle(Handle handle)
        {
            Obstacles.FastRemove(handle);
            m_stopsProjectileObstacles.FastRemove(handle);
            m_collideWithUnitObstacles.FastRemove(handle);
            m_mapAreaWalls.Remove(handle);
        }

        /// <summary>
        /// Returns the live unit list; the collision methods iterate this same list with foreach.
        /// </summary>
        public List<Code.Things.Unit> getUnits()
        {
            return m_units;
        }

        public void addMapArea(Code.Things.MapArea mapArea)
        {
            m_mapAreas.Add(mapArea);
        }
        public void removeMapArea(Code.Things.MapArea mapArea)
        {
            m_mapAreas.Remove(mapArea);
        }
        public List<Code.Things.MapArea> getMapAreas()
        {
            return m_mapAreas;
        }

        /// <summary>
        /// Empties the unit, obstacle, inactive thing, effect, damage field and map area
        /// collections, including the three obstacle subsets.
        /// </summary>
        public void clear()
        {
            m_units.Clear();
            Obstacles.Clear();
            m_inactiveMapThings.Clear();
            m_visualFx.Clear();
            m_damageFields.Clear();
            m_mapAreas.Clear();
            m_stopsProjectileObstacles.Clear();
            m_collideWithUnitObstacles.Clear();
            m_mapAreaWalls.Clear();

        }

        /// <summary>
        /// Runs the unit pass and then the obstacle pass, each gated by CheckUnits or
        /// CheckObstacles. Hits are appended to result.UnitCollisions or result.ObstacleCollisions.
        /// Push-out vectors are added to result.MinimumTranslationVector rather than assigned, so a
        /// caller querying several cells gets the sum over all of them and must start the result
        /// from zero.
        /// </summary>
        public void detectCollisions(CollisionParameters parameters, CollisionResult result)
        {
            if (parameters.CheckUnits)
            {
                foreach (Code.Things.Unit unit in m_units)
                {
                    // The cheap rejections come before any geometry: units that do not collide
                    // with units (when asked), dead units, units whose map thing has collision
                    // switched off, units outside the Z band, units whose current animation
                    // removes collision, and units already tested.
                    if (parameters.IgnoreNoCollideUnits && !unit.Data.CollideWithUnits)
                    {
                        continue;
                    }

                    if (unit.isDead())
                    {
                        continue;
                    }

                    //let's not revive colliders just to test collisions with them :)
                    Code.DataStructures.MapThing mapThing = unit.getMapThing();
                    if (mapThing != null && !mapThing.Collision)
                    {
                        continue;
                    }

                    // The Z band is inclusive at both ends. With MinimumZ 0 and MaximumZ 50, a
                    // unit at Z 50 is kept and a unit at 50.5 is skipped.
                    if (unit.getZLocation() > parameters.MaximumZ)
                    {
                        continue;
                    }

                    if (unit.getZLocation() < parameters.MinimumZ)
                    {
                        continue;
                    }

                    if (unit.DoesAnimationRemoveCollision())
                    {
                        continue;
                    }
                    
                    if (parameters.IgnoreUnits.Contains(unit))
                    {
                        continue;
                    }

                    // Team filtering applies only when FriendTest is given. If both IgnoreFriendly
                    // and IgnoreUnfriendly are set, every unit is skipped here.
                    if (parameters.FriendTest != null)
                    {
                        bool friendly = unit.HasSameTeam(parameters.FriendTest);
                        bool unfriendly = !friendly;
                        if (parameters.IgnoreFriendly && friendly)
                        {
                            continue;
                        }

                        if (parameters.IgnoreUnfriendly && unfriendly)
                        {
                            continue;
                        }
                    }

                    // The unit is marked as tested before the shape test, so a unit that misses
                    // here is still skipped by later cells that use the same parameters.
                    parameters.IgnoreUnits.Add(unit);

                    //check unit against polygon
                    if (parameters.UnitCheck == CollisionCheckType.CircleCircle)
                    {
                        // CircleCircle compares squared distances to avoid a square root, and it
                        // skips the bounding-box prefilter that the other modes use. Example: unit
                        // radius 10, query radius 5 and centres 12 apart give 144 < 225, which is
                        // a hit.
                        float squaredDistance = Vector2.DistanceSquared(unit.getLocation(), parameters.Polygon.Center);
                        float radius = unit.getGeometry().getPolygon().Radius + parameters.Polygon.Radius;
                        float squaredRadius = Functions.sqr(radius);
                        
                        if (squaredDistance < squaredRadius)
                        {
                            // The push-out vector is computed only when a motion is supplied.
                            // Continuing the example, overlap is 15 - 12 = 3, and the axis from
                            // the unit toward the query centre is scaled to length 3, which moves
                            // the query shape out of the unit.
                            if (parameters.Motion != Vector2.Zero)
                            {
                                float distance = (float)System.Math.Sqrt(squaredDistance);
                                float overlap = radius - distance;

                                Vector2 axis = Vector2.Subtract(parameters.Polygon.Center, unit.getLocation());
                                axis.Normalize();
                                axis *= overlap;

                                result.MinimumTranslationVector += axis;
                            }

                            result.UnitCollisions.Add(unit);

                            if (parameters.FirstCollisionOnly)
                            {
                                // Returning here also skips the obstacle pass, so with
                                // FirstCollisionOnly a unit hit hides any obstacle hit in this
                                // cell.
                                return;
                            }
                        }
                    }
                    else if (unit.getArea().Intersects(parameters.BoundBox))
                    {
                        // The remaining modes first require the unit's area to overlap the query
                        // BoundBox. CirclePolygon replaces the query polygon with a circle of the
                        // same centre and radius and tests that circle against the unit's polygon.
                        if (parameters.UnitCheck == CollisionCheckType.CirclePolygon)
                        {
                            Polygon polygon = parameters.Polygon;
                            Circle circle = new Circle(polygon.Center, polygon.Radius);

                            PolygonHelpers.PolygonCollisionResult collisionResult = PolygonHelpers.PolygonCollision(unit.getGeometry().getPolygon(), circle, parameters.Motion);
                            if (collisionResult.Intersect)
                            {
                                result.MinimumTranslationVector += collisionResult.MinimumTranslationVector;
                                result.UnitCollisions.Add(unit);

                                if (parameters.FirstCollisionOnly)
                                {
                                    return;
                                }
                            }
                        }
                        else if (parameters.UnitCheck == CollisionCheckType.PointInPolygon)
                        {
                            // PointInPolygon here asks whether the unit's location lies inside the
                            // query polygon; the obstacle pass uses the opposite roles.
                            Polygon polygon = parameters.Polygon;
                            if (PolygonHelpers.PointInPolygon(polygon, unit.getLocation()))
                            {
                                result.UnitCollisions.Add(unit);

                                if (parameters.FirstCollisionOnly)
                                {
                                    return;
                                }
                            }
                        }
                        else if (parameters.UnitCheck == CollisionCheckType.Polygon)
                        {
                            // Polygon mode runs a polygon-polygon test with the query polygon
                            // first and counts a hit by the Intersect flag.
                            PolygonHelpers.PolygonCollisionResult collisionResult = PolygonHelpers.PolygonCollision(parameters.Polygon, unit.getGeometry().getPolygon(), parameters.Motion);
                            if (collisionResult.Intersect)
                            {
                                result.MinimumTranslationVector += collisionResult.MinimumTranslationVector;
                                result.UnitCollisions.Add(unit);

                                if (parameters.FirstCollisionOnly)
                                {
                                    return;
                                }
                            }
                        }
                        else
                        {
                            // Any other check type, Bounding for example, treats the bounding-box
                            // overlap alone as a hit.
                            result.UnitCollisions.Add(unit);

                            if (parameters.FirstCollisionOnly)
                            {
                                return;
                            }
                        }

                    }

                }
            }


            if (parameters.CheckObstacles)
            {
                // The two Require flags select different obstacle subsets and must not both be
                // set. Debug.Assert checks this only in debug builds.
                System.Diagnostics.Debug.Assert(!parameters.RequireStopsProjectiles || !parameters.RequireCollidesWithUnits);
                List<Handle> obstacles;
                // Choosing a subset up front avoids fetching obstacles that could never pass the
                // filters. With neither flag set, the full Obstacles list is scanned.
                if (parameters.RequireStopsProjectiles)
                {
                    obstacles = m_stopsProjectileObstacles;
                }
                else if (parameters.RequireCollidesWithUnits)
                {
                    obstacles = m_collideWithUnitObstacles;
                }
                else
                {
                    obstacles = this.Obstacles;
                }
                for (int i = 0; i < obstacles.Count; i++)
                {
                    Handle obstacleHandle = obstacles[i];
                    Code.Things.Obstacle obstacle = Code.Things.ObstacleManager.Get(obstacleHandle);
                    ObstacleData data = obstacle.Data;

                    // An obstacle whose Tallness is below MinimumZ lies entirely under the query
                    // and is skipped. Unlike units, obstacles have no MaximumZ check.
                    if (data.Tallness < parameters.MinimumZ)
                    {
                        continue;
                    }
                    // This reads the obstacle's current StopsProjectiles, whereas the subset
                    // reflects the value it had when it was added.
                    if (parameters.RequireStopsProjectiles && !obstacle.StopsProjectiles())
                    {
                        continue;
                    }
                    // Under RequireStopsUnits, an obstacle that does not stop units is still
                    // tested if its life data says it dies on collision.
                    if (parameters.RequireStopsUnits && !obstacle.StopsUnits() && !obstacle.Life.Data.DieOnCollision)
                    {
                        continue;
                    }
                    if (parameters.IgnoreMapAreaWalls && m_mapAreaWalls.Contains(obstacleHandle))
                    {
                        continue;
                    }
                    // This logic would make the player invulnerable when they want to hop down from a crate.
                    if (data.MaxUpwardVelocityToCollide > 0 && obstacle.Physics != null && obstacle.Physics.UpwardVelocity > obstacle.Data.MaxUpwardVelocityToCollide)
                    {
                        // Reached only when the limit is positive, the obstacle has physics, and
                        // its upward velocity exceeds the limit. A limit of zero or less turns the
                        // check off.
                        continue;
                    }

                    if (parameters.IgnoreObstacles.Contains(obstacle))
                    {
                        continue;
                    }
                    // As with units, the obstacle is marked as tested before its shape test, so a
                    // miss here is not retried by other cells.
                    parameters.IgnoreObstacles.Add(obstacle);

                    if (obstacle.getArea().Intersects(parameters.BoundBox))
                    {
                        // CirclePolygon mirrors the unit case: the query polygon becomes a circle
                        // with the same centre and radius, tested against the obstacle's polygon.
                        if (parameters.ObstacleCheck == CollisionCheckType.CirclePolygon)
                        {
                            Polygon polygon = parameters.Polygon;
                            Circle circle = new Circle(polygon.Center, polygon.Radius);

                            PolygonHelpers.PolygonCollisionResult collisionResult = PolygonHelpers.PolygonCollision(obstacle.getGeometry().getPolygon(), circle, parameters.Motion);
                            if (collisionResult.Intersect)
                            {
                                result.MinimumTranslationVector += collisionResult.MinimumTranslationVector;
                                result.ObstacleCollisions.Add(obstacle);

                                if (parameters.FirstCollisionOnly)
                                {
                                    // break ends the obstacle loop, and nothing follows the loop,
                                    // so this has the same effect as returning.
                                    break;
                                }
                            }

                        }
                        else if (parameters.ObstacleCheck == CollisionCheckType.Polygon)
                        {
                            // Polygon mode passes the obstacle's short string along to
                            // PolygonCollision. It counts a hit when the returned translation
                            // vector is non-zero, not by the Intersect flag used for units.
                            PolygonHelpers.PolygonCollisionResult collisionResult = PolygonHelpers.PolygonCollision(parameters.Polygon, obstacle.getGeometry().getPolygon(), parameters.Motion, obstacle.ToShortString());
                            if (collisionResult.MinimumTranslationVector != Vector2.Zero)
                            {
                                result.MinimumTranslationVector += collisionResult.MinimumTranslationVector;
                                result.ObstacleCollisions.Add(obstacle);

                                if (parameters.FirstCollisionOnly)
                                {
                                    break;
                                }
                            }
                        }
                        else if (parameters.ObstacleCheck == CollisionCheckType.PointInPolygon)
                        {
                            // PointInPolygon here tests the centre of BoundBox, converted to a
                            // Vector2, against the obstacle's polygon.
                            Vector2 point = Functions.getVector2(parameters.BoundBox.Center);
                            if (PolygonHelpers.PointInPolygon(obstacle.getGeometry().getPolygon(), point))
                            {
                                result.ObstacleCollisions.Add(obstacle);

                                if (parameters.FirstCollisionOnly)
                                {
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // Other check types count the bounding-box overlap alone as a hit.
                            result.ObstacleCollisions.Add(obstacle);

                            if (parameters.FirstCollisionOnly)
                            {
                                break;
                            }
                        }

                    }
                }
            }

        }

        /// <summary>
        /// A narrowed form of detectCollisions for movement checks. The assertions pin the
        /// parameters to bounding-box unit checks, polygon obstacle checks with zero motion,
        /// RequireCollidesWithUnits and RequireStopsUnits set, and FirstCollisionOnly. It only
        /// reports the first unit or obstacle hit and never adds to
        /// result.MinimumTranslationVector.
        /// </summary>
        public void detectCollisionsPath(CollisionParameters parameters, CollisionResult result)
        {
            // This is tightly coupled behavior, and would need to be changed later once the implementation needs to change. 

            // Generic functionality should always be supported.
            System.Diagnostics.Debug.Assert(parameters.MaximumZ == float.MaxValue);
            System.Diagnostics.Debug.Assert(parameters.UnitCheck == CollisionCheckType.Bounding);

            // Bad inputs.
            System.Diagnostics.Debug.Assert(!parameters.RequireStopsProjectiles || !parameters.RequireCollidesWithUnits);

            // In case this changes.
            System.Diagnostics.Debug.Assert(parameters.RequireCollidesWithUnits && !parameters.RequireStopsProjectiles);

            // Path isn't stopped by projectiles.
            System.Diagnostics.Debug.Assert(!parameters.RequireStopsProjectiles);

            // We should care about hitting obstacles. If we're not, then we shouldn't call this
            // function.
            System.Diagnostics.Debug.Assert(parameters.RequireStopsUnits);

            // This is risky. IF we put a TMV on the parameters, then we would have to zero it
            // out every subsequent step in the iteration.  That's fine, except it's the same
            // object that gets passed on to the world.
            System.Diagnostics.Debug.Assert(parameters.ObstacleCheck == CollisionCheckType.Polygon);
            // Because Motion is asserted to be zero, PolygonCollision below tests the shapes where
            // they stand.
            System.Diagnostics.Debug.Assert(parameters.Motion == Vector2.Zero);

            // Obstacles would be stopping the unit. We don't test anything else.
            System.Diagnostics.Debug.Assert(parameters.FirstCollisionOnly);
            
            // Unit filtering matches detectCollisions except for two points: there is no MaximumZ
            // test, which the assertion above makes unnecessary, and the cheap checks run in a
            // different order.
            if (parameters.CheckUnits)
            {
                foreach (Code.Things.Unit unit in m_units)
                {
                    if (parameters.IgnoreNoCollideUnits && !unit.Data.CollideWithUnits)
                    {
                        continue;
                    }
                    if (unit.getZLocation() < parameters.MinimumZ)
                    {
                        continue;
                    }
                    if (unit.isDead())
                    {
                        continue;
                    }
                    if (unit.DoesAnimationRemoveCollision())
                    {
                        continue;
                    }

                    //let's not revive colliders just to test collisions with them :)
                    Code.DataStructures.MapThing mapThing = unit.getMapThing();
                    if (mapThing != null && !mapThing.Collision)
                    {
                        continue;
                    }

                    //**Code borrowed from above.**

                    if (parameters.IgnoreUnits.Contains(unit))
                    {
                        continue;
                    }

                    if (parameters.FriendTest != null)
                    {
                        bool friendly = unit.HasSameTeam(parameters.FriendTest);
                        bool unfriendly = !friendly;
                        if (parameters.IgnoreFriendly && friendly)
                        {
                            continue;
                        }

                        if (parameters.IgnoreUnfriendly && unfriendly)
                        {
                            continue;
                        }
                    }

                    //End code borrowed from above.

                    parameters.IgnoreUnits.Add(unit);

                    // AABB collision detection is all we need. In the case of this world
                    // function, we will only do AABB collisions. This is a boundary-based
                    // movement detection script, and those are always AABB-based.
                    if (unit.getArea().Intersects(parameters.BoundBox))
                    {
                        // The first unit whose area overlaps BoundBox ends the whole call, and the
                        // obstacle pass is skipped.
                        result.UnitCollisions.Add(unit);
                        return;
                    }
                }
            }


            if (parameters.CheckObstacles)
            {
                // Always scans the unit-colliding subset, matching the RequireCollidesWithUnits
                // assertion.
                List<Handle> obstacles = m_collideWithUnitObstacles;
                for (int i = 0; i < obstacles.Count; i++)
                {
                    Handle obstacleHandle = obstacles[i];
                    Code.Things.Obstacle obstacle = Code.Things.ObstacleManager.Get(obstacleHandle);

                    // The last test covers doors. Doors collide with units, and if they're not open, then they
                    // are walls we can collide with. Likewise, a "sliding floor" style door, which has colliders perpendicular to the floor
                    // when it is not opened, won't be stopped by an open floor.
                    if (!obstacle.StopsUnits())
                        continue;

                    // Uses CachedTallness where detectCollisions reads Data.Tallness. Obstacles
                    // that do not stop units are dropped above with no DieOnCollision exception,
                    // and there is no upward-velocity check.
                    if (obstacle.CachedTallness < parameters.MinimumZ)
                    {
                        continue;
                    }

                    //**Code borrowed from above.**
                    if (parameters.IgnoreObstacles.Contains(obstacle))
                    {
                        continue;
                    }
                    if (parameters.IgnoreMapAreaWalls && m_mapAreaWalls.Contains(obstacleHandle))
                    {
                        continue;
                    }

                    parameters.IgnoreObstacles.Add(obstacle);

                    // Only need AABB, explained above.
                    if (obstacle.getArea().Intersects(parameters.BoundBox))
                    {
                        // After the bounding-box prefilter, a hit still needs a non-zero
                        // translation vector from the polygon test. Only the obstacle is recorded,
                        // and the vector is discarded.
                        PolygonHelpers.PolygonCollisionResult collisionResult = PolygonHelpers.PolygonCollision(parameters.Polygon, obstacle.getGeometry().getPolygon(), parameters.Motion);
                        if (collisionResult.MinimumTranslationVector != Vector2.Zero)
                        {
                            result.ObstacleCollisions.Add(obstacle);
                            break;
                        }
                        //**End code borrowed from above.**
                    }
                }
            }

        }
    }
}
