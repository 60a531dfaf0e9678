namespace FENRELIX.Code.Players
{
    /// <summary>
    /// A player's standing: experience level and points, and the delay between automatic card
    /// draws.
    /// </summary>
    public class PlayerData
    {
        public int Level;
        public int Experience;
        public float DrawCooldown;
    }
}
