/*
 * Follows the map thing's route whenever it has points. Each update steers towards the current
 * point, offset by the map thing's Location, and moves m_index on once the unit is close enough,
 * wrapping back to the first point. With no route, shouldMove and CalcDestination fall back to the
 * targeted behaviour aimed at the target's location.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FENRELIX.Code.DataStructures;

namespace FENRELIX.Code.Things.Units.AI
{
    /// <summary>
    /// Walks the route drawn on its map thing (its points, relative to where it was placed) in order, looping, whether or not it has a target.
    /// </summary>
    public class MoveAIRecorded : MoveAITargeted
    {
        /// <summary>
        /// Index of the route point being walked to; it is used modulo the route length, because
        /// the route's size can differ from when it was set.
        /// </summary>
        private int m_index;

        public MoveAIRecorded(MoveAIData data, Unit owner) : base(data, owner)
        {
        }

        private List<Vector2> Route()
        {
            MapThing mapThing = m_owner.getMapThing();
            return mapThing != null ? mapThing.Points : null;
        }

        public override bool shouldMove(Unit unit)
        {
            List<Vector2> route = Route();
            // While a route exists, CanMove alone decides whether to move; the base target check
            // is skipped.
            return route != null && route.Count > 0 ? unit.CanMove() : base.shouldMove(unit);
        }

        public override void update(float elapsedSeconds)
        {
            base.update(elapsedSeconds);
            List<Vector2> route = Route();
            if (route == null || route.Count == 0 || !m_owner.CanMove()) return;
            // The modulo keeps m_index valid even if the route has shrunk since it was last
            // advanced.
            Vector2 next = m_owner.getMapThing().Location + route[m_index % route.Count];
            // A NodeSuccessDistance of zero or less falls back to a reach of 8.
            float reach = Data.NodeSuccessDistance > 0 ? Data.NodeSuccessDistance : 8f;
            if (Vector2.Distance(m_owner.getLocation(), next) <= reach)
            {
                // On arrival the unit heads for the following point in the same frame; after the
                // last point it goes back to the first.
                m_index = (m_index + 1) % route.Count;
                next = m_owner.getMapThing().Location + route[m_index];
            }
            // A SpeedFraction of zero or less means full speed.
            m_owner.MoveInput(next, Data.SpeedFraction > 0 ? Data.SpeedFraction : 1f, false);
        }

        protected override Vector2 CalcDestination(Unit owner, Target target, LivingThing targetThing, float elapsedSeconds)
        {
            List<Vector2> route = Route();
            // While a route exists the destination is Vector2.Zero, and update drives the movement
            // instead.
            if (route != null && route.Count > 0) return Vector2.Zero;
            return target.getLocation();
        }
    }
}
