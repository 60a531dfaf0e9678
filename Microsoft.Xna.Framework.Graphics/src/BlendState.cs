namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// How a drawn colour is combined with the target: result = source * SourceBlend (function)
    /// destination * DestinationBlend, for colour and alpha separately.
    /// </summary>
    public class BlendState
    {
        /// <summary>
        /// Premultiplied alpha: source + destination * (1 - source alpha).
        /// </summary>
        public static readonly BlendState AlphaBlend = new BlendState(Blend.One, Blend.InverseSourceAlpha);

        /// <summary>
        /// The source replaces the destination.
        /// </summary>
        public static readonly BlendState Opaque = new BlendState(Blend.One, Blend.Zero);

        public BlendState()
            : this(Blend.One, Blend.Zero)
        {
        }

        private BlendState(Blend source, Blend destination)
        {
            ColorSourceBlend = source;
            AlphaSourceBlend = source;
            ColorDestinationBlend = destination;
            AlphaDestinationBlend = destination;
            ColorBlendFunction = BlendFunction.Add;
            AlphaBlendFunction = BlendFunction.Add;
        }

        public Blend ColorSourceBlend { get; set; }
        public Blend ColorDestinationBlend { get; set; }
        public BlendFunction ColorBlendFunction { get; set; }
        public Blend AlphaSourceBlend { get; set; }
        public Blend AlphaDestinationBlend { get; set; }
        public BlendFunction AlphaBlendFunction { get; set; }
    }
}
