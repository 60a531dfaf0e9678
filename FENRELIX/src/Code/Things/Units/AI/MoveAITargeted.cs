using Microsoft.Xna.Framework;
using FENRELIX.Code.Combat;
using FENRELIX.Code.DataStructures;

namespace FENRELIX.Code.Things.Units.AI
{
    /// <summary>
    /// Shared steering for the move AIs that pick a spot relative to the move target each time
    /// a path is asked for: the spot is kept on camera when required, checked for a clear line of
    /// movement, and the unit is sent there.
    /// </summary>
    public abstract class MoveAITargeted : MoveAI
    {
        protected MoveAITargeted(MoveAIData data, Unit owner) : base(data, owner)
        {
        }

        /// <summary>
        /// Where to go for this target; Vector2.Zero to stay put.
        /// </summary>
        protected abstract Vector2 CalcDestination(Unit owner, Target target, LivingThing targetThing, float elapsedSeconds);

        /// <summary>
        /// The distance to keep from the target: the data's success distance, else most of the
        /// primary weapon's range.
        /// </summary>
        protected float DesiredRange(Unit owner)
        {
            if (Data.SuccessDistance > 0) return Data.SuccessDistance;
            Weapon weapon = owner.GetPrimaryWeapon();
            return weapon != null ? weapon.getRange() * 0.8f : 64f;
        }

        public override Result findPath(Unit owner, float elapsedSeconds)
        {
            Target target = owner.AI.getMoveTarget();
            if (target == null || !target.isValid()) return Result.DID_NOT_TRY;
            Vector2 destination = CalcDestination(owner, target, target.getTargetThing(), elapsedSeconds);
            if (destination == Vector2.Zero)
            {
                if (owner.Data.StopOnDime) owner.StopMoving();
                return Result.NOT_FOUND;
            }
            if (Data.StayOnCamera && !Camera.contains(destination))
            {
                Rectangle view = Camera.GetArea();
                destination = new Vector2(MathHelper.Clamp(destination.X, view.Left, view.Right), MathHelper.Clamp(destination.Y, view.Top, view.Bottom));
            }
            foreach (Vector2 illegal in m_illegalLocations)
            {
                if (Vector2.DistanceSquared(illegal, destination) < Functions.sqr(Data.AvoidLocationDistance > 0 ? Data.AvoidLocationDistance : 16f))
                {
                    owner.AI.onPathfindFail();
                    return Result.NOT_FOUND;
                }
            }
            if (!Data.MoveWithoutPath && !owner.hasLineOfMovement(destination))
            {
                markIllegalLocation(destination);
                owner.AI.onDestinationInvalid();
                return Result.NOT_FOUND;
            }
            owner.MoveInput(destination, Data.SpeedFraction > 0 ? Data.SpeedFraction : 1f, true);
            owner.AI.onPathfindSuccess();
            return Result.FOUND;
        }
    }
}
