using FENRELIX.Code.Combat;
using FENRELIX.Code.DataStructures;

namespace FENRELIX.Code.Things.Units.AI
{
    /// <summary>
    /// Decides when a unit attacks its target: subclasses queue the primary weapon from update.
    /// The base keeps the data and whether an attack is being prepared.
    /// </summary>
    public abstract class AttackAI
    {
        protected bool m_preparingToAttack;

        public AttackAIData Data { get; private set; }

        protected AttackAI(AttackAIData data)
        {
            Data = data;
        }

        public abstract void update(Unit unit);

        public virtual void OnUpgradeApplied()
        {
        }

        /// <summary>
        /// How much of the weapon's range counts as in range while moving.
        /// </summary>
        public virtual float getSuccessDistanceModifier()
        {
            return 1f;
        }

        public bool isPreparingToAttack()
        {
            return m_preparingToAttack;
        }

        public bool canAttackWhileMoving()
        {
            return Data.CanAttackWhileMoving;
        }

        public void stopAttacking()
        {
            m_preparingToAttack = false;
        }

        /// <summary>
        /// Whether a new attack may begin: the unit can attack, has a ready primary weapon and a
        /// live target, and, when the data asks for it, has not given up the chase.
        /// </summary>
        public bool CanStartAttack(Unit unit, Target target)
        {
            if (!unit.CanAttack()) return false;
            Weapon weapon = unit.GetPrimaryWeapon();
            if (weapon == null || !weapon.canFire()) return false;
            if (target == null || !target.isValid()) return false;
            if (Data.HoldFireWhenDisengaged && !unit.AI.ShouldEngageTarget) return false;
            return true;
        }
    }
}
