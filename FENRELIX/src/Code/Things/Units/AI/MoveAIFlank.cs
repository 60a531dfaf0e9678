using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FENRELIX.Code.DataStructures;

namespace FENRELIX.Code.Things.Units.AI
{
    /// <summary>
    /// Comes at the target from its side: the spot at the desired range square to the way the target faces.
    /// </summary>
    public class MoveAIFlank : MoveAITargeted
    {
        private float m_side;

        public MoveAIFlank(MoveAIData data, Unit owner) : base(data, owner)
        {
            m_side = Deterministic.RandomSignFlip();
        }

        public override void onDestinationInvalid()
        {
            m_side = -m_side;
        }

        protected override Vector2 CalcDestination(Unit owner, Target target, LivingThing targetThing, float elapsedSeconds)
        {
            float facing = targetThing != null ? targetThing.getAngle() : Functions.GetAngle(target.getLocation(), owner.getLocation());
            float distance = !owner.AI.ShouldEngageTarget && Data.FlankDistanceWhenDisengaged > 0 ? Data.FlankDistanceWhenDisengaged : DesiredRange(owner);
            return Functions.shift(target.getLocation(), facing + m_side * MathHelper.PiOver2, distance);
        }
    }
}
