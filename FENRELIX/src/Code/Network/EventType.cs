namespace FENRELIX.Code.Network
{
    /// <summary>
    /// Byte-backed event kinds numbered 0 to 3.
    /// </summary>
    public enum EventType : byte
    {
        FluidDamage,
        LandOnDamage,
        UseThing,
        ServerCommand,
    }
}
