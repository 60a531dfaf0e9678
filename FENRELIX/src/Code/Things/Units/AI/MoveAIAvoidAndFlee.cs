using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FENRELIX.Code.DataStructures;

namespace FENRELIX.Code.Things.Units.AI
{
    /// <summary>
    /// Keeps away from the target: flees to the retreat distance when it comes within the avoid distance, else holds.
    /// </summary>
    public class MoveAIAvoidAndFlee : MoveAITargeted
    {
        public MoveAIAvoidAndFlee(MoveAIData data, Unit owner) : base(data, owner)
        {
        }

        protected override Vector2 CalcDestination(Unit owner, Target target, LivingThing targetThing, float elapsedSeconds)
        {
            Vector2 threat = target.getLocation();
            float avoid = Data.AvoidLocationDistance > 0 ? Data.AvoidLocationDistance : DesiredRange(owner);
            if (Vector2.Distance(owner.getLocation(), threat) >= avoid) return Vector2.Zero;
            float flee = Data.RetreatToDistance > 0 ? Data.RetreatToDistance : avoid * 1.5f;
            float angle = Functions.GetAngle(threat, owner.getLocation()) + Deterministic.RandomFloat(-0.5f, 0.5f);
            return Functions.shift(owner.getLocation(), angle, flee);
        }
    }
}
