/*
 * Two life states; ALIVE is 0, so a default value reads as alive.
 */
namespace FENRELIX.Code.Things
{
    public enum LifeStatus
    {
        ALIVE,
        DEAD
    }
}
