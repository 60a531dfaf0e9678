namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// The four local players, numbered from 0.
    /// </summary>
    public enum PlayerIndex
    {
        One = 0,
        Two = 1,
        Three = 2,
        Four = 3,
    }
}
