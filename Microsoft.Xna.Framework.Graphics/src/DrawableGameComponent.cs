namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// A game component that also draws. Initialize loads its content; Dispose unloads it.
    /// Enabled gates updating and Visible drawing, both left to the owner to honour.
    /// </summary>
    public abstract class DrawableGameComponent : GameComponent, System.IDisposable
    {
        private bool _contentLoaded;

        protected DrawableGameComponent(IGame game)
        {
            Game = game;
        }

        public IGame Game { get; private set; }

        public Graphics.GraphicsDevice GraphicsDevice => Game.GraphicsDevice;

        public bool Enabled { get; set; } = true;

        public bool Visible { get; set; } = true;

        public virtual void Initialize()
        {
            if (!_contentLoaded)
            {
                _contentLoaded = true;
                LoadContent();
            }
        }

        protected virtual void LoadContent()
        {
        }

        protected virtual void UnloadContent()
        {
        }

        public void Dispose()
        {
            if (_contentLoaded)
            {
                _contentLoaded = false;
                UnloadContent();
            }
        }
    }
}
