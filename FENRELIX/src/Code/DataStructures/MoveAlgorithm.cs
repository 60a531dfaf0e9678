namespace FENRELIX.Code.DataStructures
{
    /// <summary>
    /// Ten movement algorithm choices numbered by order; PATHFIND, at 0, is the default value.
    /// </summary>
    public enum MoveAlgorithm
    {
        PATHFIND,
        RANDOM,
        AVOID_AND_FLEE,
        FLANK,
        FLOCK,
        CIRCLE,
        LINE,
        FLYING_V,
        WEAPON,
        RECORDED,
    }

}
