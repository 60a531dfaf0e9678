// Stand-in for the Spine runtime's AnimationState and AnimationStateData: no skeletal animation,
// so applying a state leaves the skeleton as it is and the data they are made from is not kept.
namespace Spine
{
    public class AnimationStateData
    {
        public AnimationStateData(SkeletonData skeletonData)
        {
        }
    }

    public class AnimationState
    {
        public AnimationState(AnimationStateData data)
        {
        }

        public void Apply(Skeleton skeleton)
        {
        }
    }
}
