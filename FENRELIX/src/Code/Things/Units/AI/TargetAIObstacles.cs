/*
 * Chooses an obstacle target from ThingManager.AutoLockable: only living Obstacles that pass the
 * height, range, distance and sight filters are scored by m_heuristic, the highest score wins, and
 * it is stored with setTarget.
 */
using FENRELIX.Code.DataStructures;

namespace FENRELIX.Code.Things.Units.AI
{
    /// <summary>
    /// Targets obstacles instead of units: the best scoring living obstacle in range that can
    /// be hurt (or has a shield to break).
    /// </summary>
    public class TargetAIObstacles : TargetAI
    {
        public TargetAIObstacles(TargetAIData data, Unit owner) : base(data, owner)
        {
        }

        public override Result findTarget(Unit owner)
        {
            m_owner = owner;
            // Starting at zero with a strict > rejects scores of zero or less and keeps the first
            // of equal scores.
            float bestScore = 0f;
            LivingThing best = null;
            foreach (LivingThing thing in ThingManager.AutoLockable)
            {
                Obstacle obstacle = thing as Obstacle;
                if (obstacle == null || !obstacle.isAlive()) continue;
                if (obstacle.IsInvulnerable && !obstacle.HasBreakableShield()) continue;
                // A MaxZ of zero or less turns off the height limit.
                if (obstacle.getZLocation() > Data.MaxZ && Data.MaxZ > 0) continue;
                float distance = Functions.distanceSqrd(owner, obstacle);
                // The check uses squared distances. An unlimited m_searchRange skips it, and
                // otherwise the owner's TargetRangeModifier scales the range.
                if (m_searchRange < float.MaxValue && distance > Functions.sqr(m_searchRange * owner.TargetRangeModifier)) continue;
                // Obstacles closer than MinDistance are ignored.
                if (distance < Functions.sqr(Data.MinDistance)) continue;
                if (Data.RequiresLoS && !owner.hasLineOfSight(obstacle, false, 0f, 12f)) continue;
                float score = m_heuristic.score(owner, obstacle);
                if (score > bestScore)
                {
                    bestScore = score;
                    best = obstacle;
                }
            }
            if (best == null) return Result.NOT_FOUND;
            setTarget(best);
            return Result.FOUND;
        }
    }
}
