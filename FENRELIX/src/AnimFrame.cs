namespace FENRELIX
{
    /// <summary>
    /// Component with an animation's frame position: FractionalFrame moves between StartFrame
    /// and EndFrame (the whole part is the frame shown).
    /// </summary>
    public struct AnimFrame : IComponentValue
    {
        public float FractionalFrame;
        public float StartFrame;
        public float EndFrame;
    }
}
