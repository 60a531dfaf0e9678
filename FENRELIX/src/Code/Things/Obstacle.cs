/*
 * Builds a world obstacle from ObstacleData. It takes its name from the data and wraps a light
 * animation when ThingData.Light names one. It keeps a parent handle and a list of child handles,
 * and resolves both through ObstacleManager. Whether it stops units or projectiles depends on data
 * flags and on being alive; for units, the map thing's Collision flag also counts. Moves are
 * reported to ObstacleManager so the grid stays current. Each update ticks the light before the
 * base update, and disposal detaches the obstacle from its parent and releases the light's
 * animation.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FENRELIX.Code.DataStructures;

namespace FENRELIX.Code.Things
{
    /// <summary>
    /// A static (or pushable) living thing from obstacle data: walls, crates, props. It may stop
    /// units and projectiles, carry a light, and be linked to parent and child obstacles that the
    /// editor moves together. ObstacleManager refers to it by Handle.
    /// </summary>
    public class Obstacle : LivingThing
    {
        public ObstacleData Data { get; private set; }
        /// <summary>
        /// ObstacleManager sets this when it registers the obstacle, which happens after the
        /// constructor has run.
        /// </summary>
        public Handle Handle { get; internal set; }
        public Handle Parent { get; private set; }
        public List<Handle> Children { get; private set; }
        public bool IsMapAreaWall { get; set; }
        public float CachedTallness { get; private set; }
        public Light Light { get; private set; }

        public Obstacle(ObstacleData data, Vector2 location, MapThing mapThing)
            : base(location, data.ThingData, data.LifeData, mapThing)
        {
            Data = data;
            m_name = data.Name;
            Children = new List<Handle>();
            // Handle.Null marks a root obstacle, and ObstacleManager.GetRoot stops climbing at it.
            Parent = Handle.Null;
            Init();
            CachedTallness = data.Tallness;
            if (data.ThingData != null && !string.IsNullOrEmpty(data.ThingData.Light))
            {
                Animation lightAnim = AnimationManager.CreateCustom(data.ThingData.Light, location, getAngle(), AnimationManager.World);
                // The light is created only when the animation could be made. Otherwise Light
                // stays null, and UpdateSelf, Dispose and the draw gathering skip it.
                if (lightAnim != null) Light = new Light().Init(lightAnim, this, Id);
            }
        }

        public override bool isObstacle()
        {
            return true;
        }

        public override string GetName()
        {
            return Data.Name;
        }

        public bool StopsProjectiles()
        {
            return Data.StopsProjectiles && isAlive();
        }

        public bool StopsUnits()
        {
            // A map thing with Collision off lets units through even when the data says the
            // obstacle stops them. Obstacles made at run time have no map thing and follow the
            // data alone.
            return Data.StopsUnits && isAlive() && (m_mapThing == null || m_mapThing.Collision);
        }

        public bool CollidesWithUnits()
        {
            // Unlike StopsUnits, this also counts obstacles that only deal collision damage, and
            // it ignores whether the obstacle is alive.
            return Data.StopsUnits || Data.CollisionDamage > 0f;
        }

        public override bool isTargetable()
        {
            // Invulnerability set in the data hides the obstacle from targeting, while temporary
            // invulnerability on the life component does not.
            return base.isTargetable() && !Data.LifeData.Invulnerable;
        }

        public override bool shouldReflect(float angle)
        {
            // A positive Data.Reflection reflects hits from every direction. Otherwise the base
            // check needs the obstacle to be reflecting and facing the hit.
            return Data.Reflection > 0f || base.shouldReflect(angle);
        }

        public void AddChild(Handle child)
        {
            // A duplicate handle is not added again, but the child's Parent is still set to this
            // obstacle. A handle with no live obstacle stays in Children.
            if (!Children.Contains(child)) Children.Add(child);
            Obstacle obstacle = ObstacleManager.Get(child);
            if (obstacle != null) obstacle.Parent = Handle;
        }

        public void OnParentAdded()
        {
            MarkSortScoreChanged();
        }

        public void RemoveFromParent()
        {
            Obstacle parent = ObstacleManager.Get(Parent);
            // Only the parent's list changes; this obstacle's own children still name it as their
            // Parent.
            if (parent != null) parent.Children.Remove(Handle);
            Parent = Handle.Null;
        }

        /// <summary>
        /// Readies an obstacle the editor places by hand: visible and sorted at once.
        /// </summary>
        public void editorSetup()
        {
            Visible = true;
            InitTallness();
            UpdateSortScore();
        }

        public override LifeStatus UpdateSelf(float elapsedSeconds)
        {
            if (Light != null) Light.Update(elapsedSeconds);
            return base.UpdateSelf(elapsedSeconds);
        }

        protected override void OnMoved()
        {
            base.OnMoved();
            // Keeps the obstacle's grid filing in step with its new location. ObstacleManager
            // ignores obstacles it no longer holds.
            ObstacleManager.OnObstacleMoved(this);
        }

        protected override void Dispose(bool disposing)
        {
            // Detaching first means the parent no longer lists the handle of an obstacle that is
            // being disposed.
            RemoveFromParent();
            if (Light != null)
            {
                Light.ReleaseAnim();
                Light = null;
            }
            base.Dispose(disposing);
        }
    }
}
