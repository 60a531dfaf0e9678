namespace FENRELIX
{
    /// <summary>
    /// Draw-order key of a render component: lower values draw first, underneath.
    /// </summary>
    public struct SortScore
    {
        public ulong Value;

        public static implicit operator SortScore(ulong value) => new SortScore { Value = value };
    }
}
