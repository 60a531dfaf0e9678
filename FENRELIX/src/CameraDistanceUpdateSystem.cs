/*
 * Advances each entity's fractional frame by how far the camera moved, counted in units of the
 * entity's per-frame distance.
 */
using Microsoft.Xna.Framework;
using FENRELIX.Code.Helpers;

namespace FENRELIX
{
    public class CameraDistanceUpdateSystem : IndependentSystem<CameraDistancePerFrame, AnimFrame>
    {
        /// <summary>
        /// Set by the caller; every entity in a pass reads the same pair.
        /// </summary>
        public Vector2 PrevCameraLocation;
        public Vector2 CameraLocation;

        public CameraDistanceUpdateSystem(EntityManager manager, int workCount = 64) 
            : base(manager, workCount)
        {
        }

        public override void Execute(ref CameraDistancePerFrame distancePerFrame, ref AnimFrame fractionalFrame)
        {
            float distance = Functions.distance(CameraLocation, PrevCameraLocation);
            // Example: a 12-unit camera move with Value 4 adds 3 frames.
            float numFrames = distance / distancePerFrame.Value;
            fractionalFrame.FractionalFrame += numFrames;
        }
    }
}
