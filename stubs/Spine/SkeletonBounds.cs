// Stand-in for the Spine runtime's SkeletonBounds: the box around a skeleton's bounding-box
// attachments. Stand-in skeletons have none, so the box is empty at the origin.
namespace Spine
{
    public class SkeletonBounds
    {
        public float MinX { get; private set; }
        public float MinY { get; private set; }
        public float MaxX { get; private set; }
        public float MaxY { get; private set; }
        public float Width => MaxX - MinX;
        public float Height => MaxY - MinY;

        public void Update(Skeleton skeleton, bool updateAabb)
        {
            MinX = MinY = MaxX = MaxY = 0f;
        }
    }
}
