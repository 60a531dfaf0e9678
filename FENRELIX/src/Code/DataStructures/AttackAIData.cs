/*
 * Holds one attack behaviour's settings as plain properties, with no logic of its own. The
 * constructor gives the starting values, and the data's attributes can then replace them.
 */
namespace FENRELIX.Code.DataStructures
{
    /// <summary>
    /// When a unit fires, read from an AttackAI element of its data.
    /// </summary>
    public class AttackAIData
    {
        public string Name { get; set; }
        public AttackAlgorithm Algorithm { get; set; }
        /// <summary>
        /// The constructor starts this pair at 1 and 2. The setters accept any values, so which of
        /// the two is larger depends on the data.
        /// </summary>
        public float IntervalMin { get; set; }
        public float IntervalMax { get; set; }
        public float RangeBufferMin { get; set; }
        public float RangeBufferMax { get; set; }
        public bool RequiresLoS { get; set; }
        public bool RequiresHeadOnCamera { get; set; }
        public bool LeadTarget { get; set; }
        public bool MustCompleteAttack { get; set; }
        public bool AimWhileCompletingAttack { get; set; }
        public bool UseMinChargeIfHasLoS { get; set; }
        public bool HoldFireWhenDisengaged { get; set; }
        public bool HoldFireWhenDisengagedEvenIfStarted { get; set; }
        public bool HoldFireWhileReloading { get; set; }
        public bool CanAttackWhileMoving { get; set; }
        public bool CanAttackWhileRetreating { get; set; }
        public bool CanAimWhileStopped { get; set; }
        public bool OnlyAimAtDestination { get; set; }
        public bool OnlyAimWhileStrafing { get; set; }

        /// <summary>
        /// Name becomes "Default" and the three Can flags start true. Every other flag starts false
        /// and both range buffers start at 0, so a bare instance needs no line of sight and holds
        /// fire in none of the listed cases.
        /// </summary>
        public AttackAIData()
        {
            Name = "Default";
            IntervalMin = 1f;
            IntervalMax = 2f;
            CanAttackWhileMoving = true;
            CanAttackWhileRetreating = true;
            CanAimWhileStopped = true;
        }
    }
}
