/*
 * Sets each entity's fractional frame by interpolating from its start frame to its end frame by
 * its animation fraction, and reverses the fraction when playing backwards.
 */
using Microsoft.Xna.Framework;
using FENRELIX.Code.Things;
using FENRELIX.Code.Helpers;

namespace FENRELIX
{
    public class CustomUpdateSystem : IndependentSystem<AnimFraction, PlayBackwards, AnimFrame>
    {
        public CustomUpdateSystem(EntityManager manager, int workCount = 64) 
            : base(manager, workCount)
        {
            _excluded = new ComponentType[] { ComponentType.Exclude<DataPlaySpeed>(),
                                              ComponentType.Exclude<DistancePerFrame>(),
                                              ComponentType.Exclude<CameraDistancePerFrame>() };
        }

        public override void Execute(ref AnimFraction animFraction, ref PlayBackwards playBackwards, ref AnimFrame animFrame)
        {
            // Example: fraction 0.25 played backwards gives s = 0.75, so start 0 and end 8 yield
            // frame 6.
            float s = (playBackwards.Value) ? (1 - animFraction.Value) : (animFraction.Value);
            animFrame.FractionalFrame = MathHelper.Lerp(animFrame.StartFrame, animFrame.EndFrame, s);
        }
    }
}
