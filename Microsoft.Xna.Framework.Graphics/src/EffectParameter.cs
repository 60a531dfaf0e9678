namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// One uniform of an Effect, with the setters SpriteBatcher uses. Each setter stores the value
    /// for the next Flush of its effect.
    /// </summary>
    public abstract class EffectParameter
    {
        public abstract void SetValue(Vector2 value);

        public abstract void SetValue(Vector3 value);

        public abstract void SetValue(Vector4 value);

        public abstract void SetValue(Matrix value);

        /// <summary>
        /// values points at vec4Count groups of four floats.
        /// </summary>
        public abstract unsafe void SetValue4(float* values, int vec4Count);
    }
}
