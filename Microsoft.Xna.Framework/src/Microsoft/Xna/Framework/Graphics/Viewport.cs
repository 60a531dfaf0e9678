namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// The part of the render target drawn to, in pixels from its top-left corner.
    /// </summary>
    public struct Viewport
    {
        public Viewport(int x, int y, int width, int height)
            : this()
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }
}
