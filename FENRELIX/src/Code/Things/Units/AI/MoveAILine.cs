using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FENRELIX.Code.DataStructures;

namespace FENRELIX.Code.Things.Units.AI
{
    /// <summary>
    /// Lines up with the target along the nearer screen axis at the desired range, for straight shots.
    /// </summary>
    public class MoveAILine : MoveAITargeted
    {
        public MoveAILine(MoveAIData data, Unit owner) : base(data, owner)
        {
        }

        protected override Vector2 CalcDestination(Unit owner, Target target, LivingThing targetThing, float elapsedSeconds)
        {
            Vector2 targetLocation = target.getLocation();
            Vector2 offset = owner.getLocation() - targetLocation;
            float range = DesiredRange(owner);
            if (Math.Abs(offset.X) >= Math.Abs(offset.Y)) return targetLocation + new Vector2(Math.Sign(offset.X == 0 ? 1 : offset.X) * range, 0f);
            return targetLocation + new Vector2(0f, Math.Sign(offset.Y) * range);
        }
    }
}
