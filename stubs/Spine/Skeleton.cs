// Stand-in for the Spine runtime's Skeleton: position, scale, flip and tint of a skeleton with no
// slots (its data holds none), so there is nothing to pose or draw and the data is not kept.
namespace Spine
{
    public class Skeleton
    {
        public Skeleton(SkeletonData data)
        {
        }

        public ExposedList<Slot> DrawOrder { get; } = new ExposedList<Slot>();
        public float X { get; set; }
        public float Y { get; set; }
        public float ScaleX { get; set; } = 1f;
        public float ScaleY { get; set; } = 1f;
        public bool FlipY { get; set; }
        public float R { get; set; } = 1f;
        public float G { get; set; } = 1f;
        public float B { get; set; } = 1f;
        public float A { get; set; } = 1f;

        /// <summary>
        /// No bones, so no world transforms to compute.
        /// </summary>
        public void UpdateWorldTransform()
        {
        }
    }
}
