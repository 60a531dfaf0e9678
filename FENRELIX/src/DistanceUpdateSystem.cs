/*
 * Advances each entity's fractional frame by the distance its animation moved since the previous
 * pass, divided by its per-frame distance, and then stores the current location for the next pass.
 */
using Microsoft.Xna.Framework;
using FENRELIX.Code.Helpers;

namespace FENRELIX
{
    public class DistanceUpdateSystem : IndependentSystem<DistancePerFrame, AnimFrame>
    {
        public DistanceUpdateSystem(EntityManager manager, int workCount = 64) 
            : base(manager, workCount)
        {
        }

        public override void Execute(ref DistancePerFrame distancePerFrame, ref AnimFrame fractionalFrame)
        {
            var animRef = distancePerFrame.Anim;
            Vector2 currentLocation = animRef.GetLocation();
            // A stored location of exactly zero always counts as unset, so a move that starts at
            // the origin adds no frames.
            if (distancePerFrame.PrevLocation == Vector2.Zero) // Initialize to prevent big jump on first pass.
                distancePerFrame.PrevLocation = currentLocation;

            float distance = Vector2.Distance(currentLocation , distancePerFrame.PrevLocation);
            float numFrames = distance / distancePerFrame.Value;
            fractionalFrame.FractionalFrame += numFrames;
            distancePerFrame.PrevLocation = currentLocation;
        }
    }
}
