/*
 * Allegiance categories; ENEMIES is pinned at 0, so it is the default value.
 */
namespace FENRELIX.Code.DataStructures
{
    public enum Allegiance
    {
        ENEMIES = 0,
        FRIENDS,
        NEUTRAL,
        PLAYER,
        ANY,
    }
}
