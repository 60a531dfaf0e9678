/*
 * Moves each animation straight along its current heading by speed times elapsed seconds, running
 * in the dependent stage after the independent systems have finished.
 */
using FENRELIX.Code.Things;
using Microsoft.Xna.Framework;

namespace FENRELIX
{
    public class TranslationSystem : TimeDependentSystem<AnimHandle, Speed> 
    {
		public TranslationSystem(EntityManager manager, int workCount = SystemsManager.DefaultWorkCount) : base(manager, workCount)
        {
        }

        public override void Execute(ref AnimHandle animHandle, ref Speed speed, float elapsedSeconds)
        {
            var anim = AnimationManager.Get(animHandle);
            // Example: a speed of 100 over 0.5 seconds shifts the location by 50 units along the
            // heading's unit vector.
            float distance = speed.Value * elapsedSeconds;
            var velocity = Functions.CalcUnitVector(anim.GetAngle()) * distance;
            anim.ShiftLocation(velocity);
        }
    }
}
