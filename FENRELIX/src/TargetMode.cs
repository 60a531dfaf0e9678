namespace FENRELIX
{
    /// <summary>
    /// How a script action picks among its targets ("Mode" argument).
    /// </summary>
    public enum TargetMode
    {
        Default,
    }
}
