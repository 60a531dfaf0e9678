namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// Depth buffer attached to a render target; None attaches no depth buffer.
    /// </summary>
    public enum DepthFormat
    {
        None,
        Depth16,
        Depth24,
        Depth24Stencil8,
    }
}
