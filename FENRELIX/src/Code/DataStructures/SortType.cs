namespace FENRELIX.Code.DataStructures
{
    /// <summary>
    /// Ten ordering criteria, implicitly numbered; CLOSEST is 0 and the default, and NAMED is last
    /// at 9.
    /// </summary>
    public enum SortType
    {
        CLOSEST,
        LOWEST_HEALTH,
        HIGHEST_HEALTH,
        SLOWEST,
        FASTEST,
        LOWEST_ARMOR,
        HIGHEST_ARMOR,
        LOWEST_DAMAGE_OUTPUT,
        HIGHEST_DPS,
        NAMED
    }
}
