using FENRELIX.Code.Combat;
using FENRELIX.Code.DataStructures;

namespace FENRELIX.Code.Things.Units.AI
{
    /// <summary>
    /// Attacks at a steady rhythm: once the first interval has passed, each time the target can
    /// be attacked it fires and waits a new interval between IntervalMin and IntervalMax.
    /// </summary>
    public class AttackAIInterval : AttackAI
    {
        private float m_nextAttackTime;

        public AttackAIInterval(AttackAIData data) : base(data)
        {
            m_nextAttackTime = World.ElapsedTime + NextInterval();
        }

        private float NextInterval()
        {
            return Data.IntervalMax > Data.IntervalMin ? Deterministic.RandomFloat(Data.IntervalMin, Data.IntervalMax) : Data.IntervalMin;
        }

        public override void update(Unit unit)
        {
            TargetAI targetAI = unit.AI.getTargetAI();
            Target target = targetAI != null ? targetAI.getAttackTarget() : null;
            LivingThing targetThing = target != null ? target.getTargetThing() : null;
            if (targetThing == null || !World.isTimePast(m_nextAttackTime))
            {
                m_preparingToAttack = false;
                return;
            }
            if (!CanStartAttack(unit, target) || !unit.CanAttack(targetThing, Unit.CheckMovement.Yes, 1f)) return;
            if (Data.RequiresLoS && !unit.hasLineOfSight(targetThing)) return;
            unit.RotateBarrelInput(Functions.GetAngle(unit.getLocation(), targetThing.getLocation()));
            m_preparingToAttack = true;
            unit.Arsenal.QueueWeaponFire(Weapon.SlotType.PRIMARY);
            m_nextAttackTime = World.ElapsedTime + NextInterval();
        }
    }
}
