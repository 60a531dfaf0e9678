/*
 * Four directions plus NotMoving; Up is 0 and the default.
 */
namespace FENRELIX.Code.Things
{
    public enum Direction
    {
        Up,
        Right,
        Down,
        Left,
        NotMoving
    }
}
