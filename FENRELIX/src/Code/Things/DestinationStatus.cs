/*
 * Result of testing a destination: nine blocking reasons with Valid last at 9, and OutOfBounds at
 * 0 as the default.
 */
namespace FENRELIX.Code.Things
{
    public enum DestinationStatus
    {
        OutOfBounds = 0,
        InvalidTerrain,
        BlockedByObstacle,
        BlockedByUnit,
        BlockedByEnemy,
        BlockedByTarget,
        BlockedByFriend,
        BlockedBySlowerFriend,
        BlockedByFasterFriend,
        Valid
    }
}
