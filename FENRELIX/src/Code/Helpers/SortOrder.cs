namespace FENRELIX.Code.Helpers
{
    /// <summary>
    /// Determines what order objects should be drawn in.
    /// </summary>
    public enum SortOrder
    {
        DontMatter = 0,
        Overlap = 1,
        AInFrontOfB = 2,
        BInFrontOfA = 3,
        AEmbeddedInB = 4,
        BEmbeddedInA = 5,
        /// <summary>
        /// These aliases share values: ABehindB is 3 and BBehindA is 2. A switch cannot list an
        /// alias and its original as separate cases.
        /// </summary>
        ABehindB = BInFrontOfA,
        BBehindA = AInFrontOfB,
    };
}
