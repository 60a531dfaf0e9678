/*
 * Each score adds a closeness bonus 1/(1+distance), which lies in (0,1], to a term for the sort
 * type, so among targets with equal terms the nearer one scores higher; at distance 3 the bonus is
 * 0.25.
 */
using FENRELIX.Code.DataStructures;

namespace FENRELIX.Code.Things.Units.AI
{
    /// <summary>
    /// Scores a candidate target for a sort type; higher is better and every score is above
    /// zero, so any valid candidate can win.
    /// </summary>
    public sealed class TargetHeuristic
    {
        public SortType Type { get; set; }

        public TargetHeuristic(SortType type)
        {
            Type = type;
        }

        public float score(Unit owner, LivingThing target)
        {
            float closeness = 1f / (1f + Functions.distance(owner, target));
            float health = target.getHealthFraction();
            switch (Type)
            {
                case SortType.LOWEST_HEALTH:
                    // A target with 0.25 health at distance 3 scores 2 - 0.25 + 0.25 = 2.0; a
                    // full-health target at the same spot scores 1.25.
                    return 2f - health + closeness;
                case SortType.HIGHEST_HEALTH:
                    return 1f + health + closeness;
                case SortType.SLOWEST:
                    // Slower targets get a larger inverse-speed term; a speed of 0 gives 1.
                    return 1f / (1f + target.GetPreviousSpeed()) + closeness;
                case SortType.FASTEST:
                    return 1f + target.GetPreviousSpeed() + closeness;
                case SortType.HIGHEST_DPS:
                    Unit unit = target as Unit;
                    Combat.Weapon weapon = unit != null ? unit.GetPrimaryWeapon() : null;
                    // Non-units and units with no primary weapon count as zero DPS.
                    return 1f + (weapon != null ? weapon.getAverageDPS() : 0f) + closeness;
                default:
                    // Any other sort type ranks by closeness alone.
                    return closeness;
            }
        }
    }
}
