// Stand-in for the Spine runtime's SkeletonData: no skeleton files are loaded, so a skeleton's
// data is only its name and has no bones, slots or animations.
namespace Spine
{
    public class SkeletonData
    {
        public string Name { get; set; }
    }
}
