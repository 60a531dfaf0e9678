namespace FENRELIX.Code.Platform
{
    /// <summary>
    /// Load outcomes; NotLoaded is 0, so it is the default.
    /// </summary>
    public enum LoadResult
    {
        NotLoaded,
        NotFound,
        Corrupt,
        Loaded,
    }
}
