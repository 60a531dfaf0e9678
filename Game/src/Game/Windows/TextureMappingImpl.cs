namespace Game.Windows
{
    /// <summary>
    /// A sampler uniform of one compiled shader variant: its GL uniform location and the texture
    /// unit (ResourceIndex) of the parent effect's mapping it takes its texture from.
    /// </summary>
    internal sealed class TextureMappingImpl
    {
        public readonly string Name;
        public readonly int UniformLocation;
        public readonly int ResourceIndex;

        public TextureMappingImpl(string name, int uniformLocation, int resourceIndex)
        {
            Name = name;
            UniformLocation = uniformLocation;
            ResourceIndex = resourceIndex;
        }
    }
}
