namespace FENRELIX
{
    /// <summary>
    /// Identifies what a drawable draws across frames: the owner's id and which of its draws
    /// (part) this is. IsStatic marks a drawable whose look does not change between frames;
    /// IsDirty that it did change this frame.
    /// </summary>
    public struct DrawableHandle
    {
        public uint Id;
        public int Part;
        public bool IsDirty;
        public bool IsStatic;

        public DrawableHandle(int id, int part)
        {
            Id = (uint)id;
            Part = part;
            IsDirty = false;
            IsStatic = false;
        }
    }
}
