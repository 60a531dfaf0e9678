namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// Base of the components that their owner updates once per frame; the base does nothing.
    /// </summary>
    public class GameComponent
    {
        public virtual void Update(GameTime gameTime)
        {
        }
    }
}
