namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// Whether a render target keeps its contents when it is set again.
    /// </summary>
    public enum RenderTargetUsage
    {
        DiscardContents,
        PreserveContents,
    }
}
