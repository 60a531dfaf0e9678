using FENRELIX.Code.Helpers;
using FENRELIX.Code.Things;

namespace FENRELIX
{
    public class HeadingChangeSystem : TimeDependentSystem<AnimHandle, HeadingChange>
    {
        public HeadingChangeSystem(EntityManager manager, int workCount = 64) 
            : base(manager, workCount)
        {
        }

        /// <remarks>
        /// Turns the animation's body by its angular speed and then applies the angular acceleration to that speed,
        /// on each tick.
        /// </remarks>
        public override void Execute(ref AnimHandle animHandle, ref HeadingChange headingChange, float elapsedSeconds)
        {
            var anim = AnimationManager.Get(animHandle);
            // The turn uses the speed from before this tick's acceleration, an explicit Euler
            // step.
            anim.OwnBody.AddAngle(headingChange.Speed * elapsedSeconds);
            // E.g. speed 2, acceleration 1, 0.5 s: turns by 1, speed becomes 2.5.
            headingChange.Speed += headingChange.Acceleration * elapsedSeconds;
        }
    }
}
