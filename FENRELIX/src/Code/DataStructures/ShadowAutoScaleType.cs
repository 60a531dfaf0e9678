namespace FENRELIX.Code.DataStructures
{
    /// <summary>
    /// Six shadow scaling modes; EXTENT is 0 and the default, not NONE.
    /// </summary>
    public enum ShadowAutoScaleType
    {
        EXTENT,
        SPRITE,
        NONE,
        USE_SCALE,
        MATCH_OWNER,
        WIDTH_OF_AREA
    }
}
