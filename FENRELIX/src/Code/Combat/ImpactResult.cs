namespace FENRELIX.Code.Combat
{
    /// <summary>
    /// What a projectile's hit test decided: keep flying or stop here.
    /// </summary>
    public enum ImpactResult
    {
        CONTINUE,
        STOP,
    }
}
