/*
 * Raises or lowers each animation's height by its upward velocity, carries the same change down
 * its chain of child animations, and can cancel an animation when it lands.
 */
using FENRELIX.Code.Things;

namespace FENRELIX 
{
    public class UpwardVelocitySystem : TimeDependentSystem<AnimHandle, ZLocation, UpwardVelocity> 
    {
		public UpwardVelocitySystem(EntityManager manager, int workCount = SystemsManager.DefaultWorkCount) : base(manager, workCount)
        {

        }

        public override void Execute(ref AnimHandle animHandle, ref ZLocation zLocation, ref UpwardVelocity upwardVelocity, float elapsedSeconds)
        {
            var anim = AnimationManager.Get(animHandle);
            float oldZ = zLocation.Value;
            float dist = upwardVelocity.Value * elapsedSeconds;
            zLocation.Value += dist;
            for (var attached = anim.ChildAnimation; attached != null; attached = attached.ChildAnimation)
            {
                // Children are updated through the command buffer, which SystemsManager applies
                // later, instead of being written in place.
                var attachedZ = Manager.GetComponentData<ZLocation>(attached.Entity);
                attachedZ.Value += dist;
                Manager.CmdBuffer.SetValue(attached.Entity, ZLocation.ComponentType, attachedZ);
            }

            // Example: an oldZ of 2 with a velocity of -10 over 0.3 seconds gives a Z of -1,
            // crossing zero, so the animation is cancelled, while one that starts at 0 is not.
            if (anim.Data.DieOnTouchdown && oldZ > 0 && zLocation.Value <= 0)
            {
                anim.Cancel();
            }
        }
    }
}
