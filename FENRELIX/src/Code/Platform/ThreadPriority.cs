namespace FENRELIX.Code.Platform
{
    /// <summary>
    /// Workload priorities 0 to 8, then Highest, Default and Lowest at 9 to 11;
    /// default(ThreadPriority) is Main.
    /// </summary>
    public enum ThreadPriority
    {
        Main,
        Render,
        Worker,
        Fluid,
        Bink,
        RenderWorker,
        Load,
        Network,
        AI,

        Highest,
        Default,
        Lowest,
    }
}   // namespace FENRELIX.Code.Platform
