namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// What a game component needs from its game: the graphics device.
    /// </summary>
    public interface IGame
    {
        Graphics.GraphicsDevice GraphicsDevice { get; }
    }
}
