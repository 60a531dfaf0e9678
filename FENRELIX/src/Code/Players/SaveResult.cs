namespace FENRELIX.Code.Players
{
    /// <summary>
    /// Result of savegame attempt.
    /// </summary>
    public enum SaveResult
    {
        /// <summary>
        /// NOSAVE is value 0, the default result.
        /// </summary>
        NOSAVE,
        ERROR,
        SUCCESS
    }
}
