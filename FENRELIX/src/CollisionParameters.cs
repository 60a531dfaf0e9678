/*
 * Carries the settings of one collision query and lets query objects be reused instead of
 * reallocated. create pops a pooled instance or builds a new one. The caller fills in the fields
 * and runs the query, and Dispose puts the instance back. Reset runs both in the constructor and
 * in Dispose, so every instance that create hands out starts from the same defaults.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FENRELIX.Code.Things;

namespace FENRELIX
{
    /// <summary>
    /// One collision query for GridManager.DetectCollisions. Taken from a pool with create() and
    /// returned by Dispose; the ignore sets also record candidates already tested.
    /// </summary>
    public sealed class CollisionParameters : IDisposable
    {
        /// <summary>
        /// One pool shared by all callers. create and Dispose both lock on it.
        /// </summary>
        private static readonly Stack<CollisionParameters> s_free = new Stack<CollisionParameters>();

        public Rectangle BoundBox;
        public Polygon Polygon;
        public Vector2 Motion;
        public bool CheckUnits;
        public bool CheckObstacles;
        public CollisionCheckType UnitCheck;
        public CollisionCheckType ObstacleCheck;
        public bool FirstCollisionOnly;
        public Unit FriendTest;
        public bool IgnoreFriendly;
        public bool IgnoreUnfriendly;
        public bool IgnoreNoCollideUnits;
        public bool IgnoreMapAreaWalls;
        public bool RequireStopsProjectiles;
        public bool RequireStopsUnits;
        public bool RequireCollidesWithUnits;
        /// <summary>
        /// The Z range defaults to the whole float range, so no height limit applies until a caller
        /// narrows it.
        /// </summary>
        public float MinimumZ;
        public float MaximumZ;
        /// <summary>
        /// The sets are readonly and are emptied by Reset instead of being replaced, so their
        /// storage is reused along with the instance.
        /// </summary>
        public readonly HashSet<Unit> IgnoreUnits = new HashSet<Unit>();
        public readonly HashSet<Obstacle> IgnoreObstacles = new HashSet<Obstacle>();

        private CollisionParameters()
        {
            Reset();
        }

        public static CollisionParameters create()
        {
            lock (s_free)
            {
                // With an empty pool, a new instance is made. Its constructor has already run
                // Reset.
                return s_free.Count > 0 ? s_free.Pop() : new CollisionParameters();
            }
        }

        private void Reset()
        {
            BoundBox = Rectangle.Empty;
            Polygon = null;
            Motion = Vector2.Zero;
            CheckUnits = true;
            CheckObstacles = true;
            UnitCheck = CollisionCheckType.Polygon;
            ObstacleCheck = CollisionCheckType.Polygon;
            FirstCollisionOnly = false;
            FriendTest = null;
            IgnoreFriendly = false;
            IgnoreUnfriendly = false;
            IgnoreNoCollideUnits = false;
            IgnoreMapAreaWalls = false;
            RequireStopsProjectiles = false;
            RequireStopsUnits = false;
            RequireCollidesWithUnits = false;
            MinimumZ = float.MinValue;
            MaximumZ = float.MaxValue;
            IgnoreUnits.Clear();
            IgnoreObstacles.Clear();
        }

        /// <summary>
        /// Ignores the thing in both unit and obstacle tests.
        /// </summary>
        public void AddIgnore(LivingThing thing)
        {
            // Each cast is tested separately, so a thing that is both a Unit and an Obstacle goes
            // into both sets. A thing that is neither adds nothing.
            Unit unit = thing as Unit;
            if (unit != null) IgnoreUnits.Add(unit);
            Obstacle obstacle = thing as Obstacle;
            if (obstacle != null) IgnoreObstacles.Add(obstacle);
        }

        public void Dispose()
        {
            // Reset runs before the push, so a pooled instance never carries the last query's sets
            // or flags. The Contains check means a second Dispose does not put the same instance
            // in the pool twice.
            Reset();
            lock (s_free)
            {
                if (!s_free.Contains(this)) s_free.Push(this);
            }
        }
    }
}
