namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// Depth test and depth write. Nearer is smaller depth (see SpriteBatchBase's camera), so the
    /// test passes on less or equal.
    /// </summary>
    public class DepthStencilState
    {
        /// <summary>
        /// Used by the depth pre-pass: tests and writes depth.
        /// </summary>
        private static readonly DepthStencilState s_zPass = new DepthStencilState(true, true, null);

        /// <summary>
        /// No depth test and no depth write.
        /// </summary>
        public static readonly DepthStencilState None = new DepthStencilState(false, false, s_zPass);

        /// <summary>
        /// The state the depth pre-pass draws this state's batches with.
        /// </summary>
        public readonly DepthStencilState ZPassState;

        private DepthStencilState(bool depthBufferEnable, bool depthBufferWriteEnable, DepthStencilState zPassState)
        {
            DepthBufferEnable = depthBufferEnable;
            DepthBufferWriteEnable = depthBufferWriteEnable;
            ZPassState = zPassState ?? this;
        }

        public bool DepthBufferEnable { get; private set; }
        public bool DepthBufferWriteEnable { get; private set; }
    }
}
