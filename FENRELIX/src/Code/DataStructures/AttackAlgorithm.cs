namespace FENRELIX.Code.DataStructures
{
    /// <summary>
    /// Three attack algorithm choices; ON_SIGHT, at 0, is the default value.
    /// </summary>
    public enum AttackAlgorithm
    {
        ON_SIGHT,
        INTERVAL,
        RANDOM,
    }
}
