namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// One draw call of SpriteBatcher, as recorded into SpriteBatchStats.
    /// </summary>
    public struct BatchInfo
    {
        public int VertCount;
    }
}
