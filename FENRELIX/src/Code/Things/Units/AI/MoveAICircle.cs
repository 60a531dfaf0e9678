using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FENRELIX.Code.DataStructures;

namespace FENRELIX.Code.Things.Units.AI
{
    /// <summary>
    /// Circles the target at the desired range, stepping round it a little further each time.
    /// </summary>
    public class MoveAICircle : MoveAITargeted
    {
        private float m_direction;

        public MoveAICircle(MoveAIData data, Unit owner) : base(data, owner)
        {
            m_direction = Deterministic.RandomSignFlip();
        }

        public override void onDestinationInvalid()
        {
            // A blocked way round is tried the other way round next time.
            m_direction = -m_direction;
        }

        protected override Vector2 CalcDestination(Unit owner, Target target, LivingThing targetThing, float elapsedSeconds)
        {
            Vector2 center = target.getLocation();
            float radius = DesiredRange(owner);
            float angle = Functions.GetAngle(center, owner.getLocation());
            float step = Math.Max(m_moveDistance, MOVE_AMOUNT * 4f) / Math.Max(radius, 1f);
            return Functions.shift(center, angle + m_direction * step, radius);
        }
    }
}
