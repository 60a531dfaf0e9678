namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// The render state shared by the sprite batches. Building one makes no GL call; setting
    /// BlendState or DepthStencilState applies it to GL at once (through GLStateManager, which
    /// skips repeats), while RasterizerState is only stored and applied by
    /// GLStateManager.SetRasterizerStates when a batch is drawn.
    /// </summary>
    public class GraphicsDevice
    {
        private BlendState _blendState = BlendState.Opaque;
        private DepthStencilState _depthStencilState = DepthStencilState.None;

        /// <summary>
        /// The viewport and scissor rectangle start as the whole back buffer.
        /// </summary>
        public GraphicsDevice(PresentationParameters presentationParameters)
        {
            PresentationParameters = presentationParameters;
            Viewport = new Viewport(0, 0, presentationParameters.BackBufferWidth, presentationParameters.BackBufferHeight);
            ScissorRectangle = new Rectangle(0, 0, presentationParameters.BackBufferWidth, presentationParameters.BackBufferHeight);
            RasterizerState = RasterizerState.CullCounterClockwise;
        }

        public PresentationParameters PresentationParameters { get; private set; }

        public Viewport Viewport { get; set; }

        /// <summary>
        /// Used while RasterizerState.ScissorTestEnable is set, in world units (SpriteBatch.End
        /// scales it by the resolution matrix).
        /// </summary>
        public Rectangle ScissorRectangle { get; set; }

        public RasterizerState RasterizerState { get; set; }

        public BlendState BlendState
        {
            get { return _blendState; }
            set
            {
                _blendState = value;
                GLStateManager.SetBlendState(value);
            }
        }

        public DepthStencilState DepthStencilState
        {
            get { return _depthStencilState; }
            set
            {
                _depthStencilState = value;
                GLStateManager.SetDepthStencilState(value);
            }
        }
    }
}
