namespace FENRELIX.Code.DataStructures
{
    /// <summary>
    /// Two kinds of thing collection: UNITS at 0 and OBSTACLES at 1.
    /// </summary>
    public enum ThingSet
    {
        UNITS,
        OBSTACLES
    }
}
