namespace FENRELIX.Code.Platform
{
    /// <summary>
    /// A sampler uniform of an effect: the texture unit it reads (EffectIndex) and the texture
    /// assigned to it for the next flush (0 for none).
    /// </summary>
    public sealed class TextureMapping
    {
        public readonly string Name;
        public readonly int EffectIndex;
        public int AssignedTexture;

        public TextureMapping(string name, int effectIndex)
        {
            Name = name;
            EffectIndex = effectIndex;
        }
    }
}
