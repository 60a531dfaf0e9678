using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FENRELIX.Code.Things;

namespace FENRELIX
{
    /// <summary>
    /// What a collision query hit: units and obstacles in the order found, and the summed push that
    /// moves the query shape out of them.
    /// </summary>
    public sealed class CollisionResult : IDisposable
    {
        private static readonly Stack<CollisionResult> s_free = new Stack<CollisionResult>();

        public readonly List<Unit> UnitCollisions = new List<Unit>();
        public readonly List<Obstacle> ObstacleCollisions = new List<Obstacle>();
        public Vector2 MinimumTranslationVector;

        public static CollisionResult create()
        {
            lock (s_free)
            {
                return s_free.Count > 0 ? s_free.Pop() : new CollisionResult();
            }
        }

        public bool HasCollision
        {
            get { return UnitCollisions.Count > 0 || ObstacleCollisions.Count > 0; }
        }

        /// <summary>
        /// The first unit hit, or else the first obstacle, or null.
        /// </summary>
        public LivingThing FirstLivingThing()
        {
            if (UnitCollisions.Count > 0) return UnitCollisions[0];
            if (ObstacleCollisions.Count > 0) return ObstacleCollisions[0];
            return null;
        }

        public void Dispose()
        {
            UnitCollisions.Clear();
            ObstacleCollisions.Clear();
            MinimumTranslationVector = Vector2.Zero;
            lock (s_free)
            {
                if (!s_free.Contains(this)) s_free.Push(this);
            }
        }
    }
}
