namespace FENRELIX.Code.DataStructures
{
    /// <summary>
    /// Three on-fail behaviors; GOTO_NEAREST_TO_GOAL is 0 and therefore the default.
    /// </summary>
    public enum OnFailBehavior
    {
        GOTO_NEAREST_TO_GOAL,
        GOTO_LAST_NODE_FILLED,
        RETREATING
    }
}
