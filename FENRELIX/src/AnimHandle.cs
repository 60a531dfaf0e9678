namespace FENRELIX
{
    /// <summary>
    /// Component naming an entity's Animation in AnimationManager: a slot index and the slot's
    /// generation when the handle was made, so a handle to a released animation is detectably
    /// stale. The default value is the null handle.
    /// </summary>
    public struct AnimHandle : IComponentValue
    {
        public int Index;
        public int Generation;

        public AnimHandle(int index, int generation)
        {
            Index = index;
            Generation = generation;
        }

        public bool IsNull => Generation == 0;
    }
}
