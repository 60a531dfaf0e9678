namespace FENRELIX.Code.Helpers
{
    /// <summary>
    /// A boolean that does not default to true or false, but which can be assigned them explicitly.
    /// </summary>
    public enum TriBool : byte
    {
        /// <summary>
        /// Undefined is 0, so default(TriBool) and fresh fields start out Undefined.
        /// </summary>
        Undefined,
        False,
        True,
    }
}
