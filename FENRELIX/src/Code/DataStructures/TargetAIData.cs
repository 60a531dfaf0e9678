/*
 * Holds a unit's targeting rules as settable properties filled from data; the constructor gives
 * the defaults for omitted values.
 */
namespace FENRELIX.Code.DataStructures
{
    /// <summary>
    /// What a unit picks as its target, read from the TargetAI element of its data.
    /// </summary>
    public class TargetAIData
    {
        public ThingSet ThingSet { get; set; }
        public Allegiance Allegiance { get; set; }
        public float MinDistance { get; set; }
        public float MaxDistance { get; set; }
        public float MaxZ { get; set; }
        public float OutOfCombatVisionModifier { get; set; }
        public int RequiredNearbyFriends { get; set; }
        public bool RequiresLoS { get; set; }
        public bool RequiresCanAttack { get; set; }
        public bool RequiresCanAttackIfImmobile { get; set; }
        public bool IgnoreFullHealth { get; set; }
        public bool IgnoreSameType { get; set; }
        public bool TargetShields { get; set; }

        public TargetAIData()
        {
            MaxDistance = 1000f;
            // float.MaxValue leaves height unlimited by default, while MaxDistance starts at 1000
            // and MinDistance at 0.
            MaxZ = float.MaxValue;
        }
    }
}
