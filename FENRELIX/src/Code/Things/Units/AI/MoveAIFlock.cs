/*
 * Builds a flocking destination from three forces. The first is a unit vector towards the target
 * when it is beyond the desired range. Cohesion adds half a unit vector towards the average offset
 * of nearby friends, and separation adds 1.5 times the push away from friends inside the crowding
 * distance. The result is a point one step along the combined direction, or Vector2.Zero when the
 * forces cancel.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FENRELIX.Code.DataStructures;

namespace FENRELIX.Code.Things.Units.AI
{
    /// <summary>
    /// Moves with its friends towards the target: the target pull plus cohesion towards friends within the neighbourhood distance and separation from those closer than the crowding distance.
    /// </summary>
    public class MoveAIFlock : MoveAITargeted
    {
        public MoveAIFlock(MoveAIData data, Unit owner) : base(data, owner)
        {
        }

        protected override Vector2 CalcDestination(Unit owner, Target target, LivingThing targetThing, float elapsedSeconds)
        {
            Vector2 location = owner.getLocation();
            Vector2 toTarget = target.getLocation() - location;
            float range = DesiredRange(owner);
            Vector2 steer = toTarget.Length() > range ? Vector2.Normalize(toTarget) : Vector2.Zero;
            Vector2 cohesion = Vector2.Zero;
            Vector2 separation = Vector2.Zero;
            int neighbours = 0;
            // Zero or negative data values fall back to defaults: neighbourhood to the desired
            // range, and crowding to 48.
            float neighbourhood = Data.NeighborhoodDistance > 0 ? Data.NeighborhoodDistance : range;
            float crowding = Data.CrowdingDistance > 0 ? Data.CrowdingDistance : 48f;
            foreach (Unit friend in UnitManager.GetFriendlyUnits(owner))
            {
                if (friend == owner) continue;
                Vector2 offset = friend.getLocation() - location;
                float distance = offset.Length();
                // Skips friends out of range and friends almost on top of the owner, which also
                // keeps the division by distance below from being a division by zero.
                if (distance > neighbourhood || distance < 0.001f) continue;
                cohesion += offset;
                neighbours++;
                // The push grows linearly as a friend closes in. With crowding 48 and a friend 12
                // away, the push is the unit vector away from it times 36/48 = 0.75.
                if (distance < crowding) separation -= offset / distance * (crowding - distance) / crowding;
            }
            if (neighbours > 0 && cohesion != Vector2.Zero) steer += Vector2.Normalize(cohesion / neighbours) * 0.5f;
            steer += separation * 1.5f;
            // Near-zero steering, as when the unit is within range and has no neighbours, gives
            // Vector2.Zero.
            if (steer.LengthSquared() < 0.0001f) return Vector2.Zero;
            // The step length is at least MOVE_AMOUNT * 8, even when m_moveDistance is smaller.
            return location + Vector2.Normalize(steer) * Math.Max(m_moveDistance, MOVE_AMOUNT * 8f);
        }
    }
}
