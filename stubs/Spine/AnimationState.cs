// Stand-in for the Spine runtime's AnimationState and AnimationStateData: no skeletal animation,
// so applying a state leaves the skeleton as it is.
namespace Spine
{
    public class AnimationStateData
    {
        public AnimationStateData(SkeletonData skeletonData)
        {
            SkeletonData = skeletonData;
        }

        public SkeletonData SkeletonData { get; private set; }
    }

    public class AnimationState
    {
        public AnimationState(AnimationStateData data)
        {
            Data = data;
        }

        public AnimationStateData Data { get; private set; }

        public void Apply(Skeleton skeleton)
        {
        }
    }
}
