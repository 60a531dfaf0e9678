using Microsoft.Xna.Framework;
using FENRELIX.Code.Combat;
using FENRELIX.Code.DataStructures;

namespace FENRELIX.Code.Things.Units.AI
{
    /// <summary>
    /// Keeps the target inside the primary weapon's reach: closes in when beyond it, backs off
    /// when closer than the weapon's minimum range, holds otherwise.
    /// </summary>
    public class MoveAIWeapon : MoveAITargeted
    {
        public MoveAIWeapon(MoveAIData data, Unit owner) : base(data, owner)
        {
        }

        protected override Vector2 CalcDestination(Unit owner, Target target, LivingThing targetThing, float elapsedSeconds)
        {
            Weapon weapon = owner.GetPrimaryWeapon();
            float max = weapon != null ? weapon.getRange() * 0.9f : DesiredRange(owner);
            float min = weapon != null ? weapon.getMinRange() : 0f;
            Vector2 targetLocation = target.getLocation();
            float distance = Vector2.Distance(owner.getLocation(), targetLocation);
            float angle = Functions.GetAngle(targetLocation, owner.getLocation());
            if (distance > max) return Functions.shift(targetLocation, angle, max);
            if (distance < min) return Functions.shift(targetLocation, angle, min + MOVE_AMOUNT);
            return Vector2.Zero;
        }
    }
}
