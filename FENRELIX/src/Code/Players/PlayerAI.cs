/*
 * Drives a player's active unit from code. The caller runs CreateInput every frame. It keeps one
 * target until that target dies and then picks the nearest targetable enemy. It sets MoveTarget to
 * a point short of the target, turns the unit toward the target, and queues a primary weapon shot
 * when the target is within range and in sight. A MoveTarget of Vector2.Zero means there is no
 * move goal. Control changes and world resets clear the target, so the next frame chooses a new
 * one.
 */
using Microsoft.Xna.Framework;
using FENRELIX.Code.Combat;
using FENRELIX.Code.GUI.Input;
using FENRELIX.Code.Things;

namespace FENRELIX.Code.Players
{
    /// <summary>
    /// Plays for a player (test and attract modes): picks the nearest enemy, walks to within
    /// most of the primary weapon's range of it (MoveTarget, which the unit's input follows),
    /// aims and fires the primary weapon when in range.
    /// </summary>
    public class PlayerAI
    {
        private readonly Player m_player;
        private LivingThing m_target;

        public Vector2 MoveTarget { get; private set; }

        public PlayerAI(Player player)
        {
            m_player = player;
        }

        public void CreateInput(float elapsedSeconds, InputHandler input)
        {
            PlayerUnit unit = m_player.ActiveUnit;
            if (unit == null || !unit.isAlive())
            {
                MoveTarget = Vector2.Zero;
                return;
            }
            // The current target is kept while it lives, even if a closer enemy appears.
            if (m_target == null || !m_target.isAlive()) m_target = FindTarget(unit);
            if (m_target == null)
            {
                MoveTarget = Vector2.Zero;
                return;
            }
            Weapon weapon = unit.GetPrimaryWeapon();
            // The unit stops at 80% of the weapon's range, or at 64 units when it has no primary
            // weapon. For example, a range of 300 gives a stop distance of 240.
            float range = weapon != null ? weapon.getRange() * 0.8f : 64f;
            Vector2 targetLocation = m_target.getLocation();
            float distance = Vector2.Distance(unit.getLocation(), targetLocation);
            // Outside the stop distance, the goal is the target's location shifted by range along
            // the angle toward the unit. Inside it, MoveTarget is cleared. With range 300 and the
            // unit 400 away, the goal is 240 from the target.
            MoveTarget = distance > range ? Functions.shift(targetLocation, Functions.GetAngle(targetLocation, unit.getLocation()), range) : Vector2.Zero;
            float aim = Functions.GetAngle(unit.getLocation(), targetLocation);
            unit.SetGoalAngle(aim);
            // Fires at up to the full weapon range, not the 80% figure. Between 240 and 300 in the
            // example, the unit both moves and fires.
            if (weapon != null && distance <= weapon.getRange() && unit.hasLineOfSight(m_target))
            {
                unit.Arsenal.QueueWeaponFire(weapon, true, aim);
            }
        }

        private static LivingThing FindTarget(PlayerUnit unit)
        {
            LivingThing best = null;
            float bestDistance = float.MaxValue;
            foreach (Unit enemy in UnitManager.GetUnfriendlyUnits(unit))
            {
                if (!enemy.isTargetable()) continue;
                // Squared distances give the same order as true distances without taking a square
                // root. On a tie, the first enemy found wins.
                float distance = Functions.distanceSqrd(unit, enemy);
                if (distance < bestDistance)
                {
                    bestDistance = distance;
                    best = enemy;
                }
            }
            return best;
        }

        public void OnControlChanged(PlayerUnit unit)
        {
            m_target = null;
            MoveTarget = Vector2.Zero;
        }

        public void OnWorldReset()
        {
            m_target = null;
            MoveTarget = Vector2.Zero;
        }
    }
}
