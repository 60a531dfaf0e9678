namespace FENRELIX
{
    /// <summary>
    /// Which set a loaded asset package belongs to, so a whole set can be dropped at once: Base
    /// stays for the whole run, Level goes with the map, Weapons with the deck's cards.
    /// </summary>
    public enum PackageGroup
    {
        Base,
        Level,
        Weapons,
    }
}
