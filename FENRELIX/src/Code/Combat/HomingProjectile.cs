using Microsoft.Xna.Framework;
using FENRELIX.Code.Things;

namespace FENRELIX.Code.Combat
{
    /// <summary>
    /// A straight projectile that turns towards its target as it flies: a unit by id (so it can
    /// be shared out uniquely) or any other living thing. Without a live target it flies straight.
    /// </summary>
    public class HomingProjectile : Projectile
    {
        /// <summary>
        /// Turning speed in radians per second.
        /// </summary>
        private const float TURN_RATE = MathHelper.Pi;

        public int CurrentTargetId { get; set; }
        public LivingThing AlternateTarget { get; set; }

        public HomingProjectile()
        {
        }

        public override void Init(ProjectileData data, Weapon firedBy, Vector2 location, float angle, int fireIndex = 0)
        {
            base.Init(data, firedBy, location, angle, fireIndex);
            CurrentTargetId = -1;
            AlternateTarget = null;
        }

        private LivingThing GetTarget()
        {
            if (CurrentTargetId != -1)
            {
                Unit unit = UnitManager.Get(CurrentTargetId);
                if (unit != null && unit.isAlive()) return unit;
                CurrentTargetId = -1;
            }
            return AlternateTarget != null && AlternateTarget.isAlive() ? AlternateTarget : null;
        }

        protected override void Move(float elapsedSeconds)
        {
            LivingThing target = HasStarted && !IsPaused() ? GetTarget() : null;
            if (target != null)
            {
                float wanted = Functions.GetAngle(m_location, target.getLocation());
                float turn = Functions.arcDistanceInDirection(m_angle, wanted);
                float step = TURN_RATE * elapsedSeconds;
                setAngle(m_angle + Functions.stepToward(0f, turn, step));
            }
            base.Move(elapsedSeconds);
        }
    }
}
