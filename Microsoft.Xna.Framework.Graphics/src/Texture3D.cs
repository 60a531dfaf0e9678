namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// A volume texture. The platform renderer creates the GL texture, stores its name in Id and
    /// deletes it (its subclass overrides Dispose); this class makes no GL call.
    /// </summary>
    public class Texture3D : GraphicsResource
    {
        public Texture3D(int width, int height, int depth, SurfaceFormat format)
        {
            Width = width;
            Height = height;
            Depth = depth;
            Format = format;
        }

        public int Width { get; private set; }
        public int Height { get; private set; }
        public int Depth { get; private set; }
        public SurfaceFormat Format { get; private set; }

        /// <summary>
        /// The GL texture name; 0 when none exists.
        /// </summary>
        public int Id { get; set; }
    }
}
