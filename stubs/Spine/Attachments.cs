// Stand-in for the Spine runtime's slots, bones and region/mesh attachments, with the members the
// engine reads. Stand-in skeletons have no slots, so none of these are ever made by it.
namespace Spine
{
    public class Bone
    {
    }

    public class Attachment
    {
    }

    public class Slot
    {
        public Bone Bone { get; set; }
        public Attachment Attachment { get; set; }
        public float R { get; set; } = 1f;
        public float G { get; set; } = 1f;
        public float B { get; set; } = 1f;
        public float A { get; set; } = 1f;
    }

    public class AtlasPage
    {
        public object rendererObject;
    }

    public class AtlasRegion
    {
        public AtlasPage page;
    }

    public class RegionAttachment : Attachment
    {
        public float R { get; set; } = 1f;
        public float G { get; set; } = 1f;
        public float B { get; set; } = 1f;
        public float A { get; set; } = 1f;
        public float[] UVs { get; set; } = new float[8];
        public object RendererObject { get; set; }

        /// <summary>
        /// Four corners (x, y pairs) in world space; without bone transforms they stay at zero.
        /// </summary>
        public void ComputeWorldVertices(Bone bone, float[] worldVertices)
        {
            System.Array.Clear(worldVertices, 0, 8);
        }
    }

    public class MeshAttachment : Attachment
    {
        public float R { get; set; } = 1f;
        public float G { get; set; } = 1f;
        public float B { get; set; } = 1f;
        public float A { get; set; } = 1f;
        public float[] UVs { get; set; } = new float[0];
        public int[] Triangles { get; set; } = new int[0];
        public int WorldVerticesLength { get; set; }
        public object RendererObject { get; set; }

        public void ComputeWorldVertices(Slot slot, float[] worldVertices)
        {
            System.Array.Clear(worldVertices, 0, System.Math.Min(WorldVerticesLength, worldVertices.Length));
        }
    }
}
