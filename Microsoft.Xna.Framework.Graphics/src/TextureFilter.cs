namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// How texels are sampled: Linear blends neighbours, Point takes the nearest one.
    /// </summary>
    public enum TextureFilter
    {
        Linear,
        Point,
    }
}
