namespace FENRELIX.Code.Platform
{
    /// <summary>
    /// Descibes which threads may be used for a particular kind of workload. When the platform
    /// doesn't let us restrict some workloads to a single thread (e.g. we want fluid to be single
    /// threaded but PS4 doesn't provide that option) they will use a thread pool for their platform
    /// and the affinity afinity says which pool is appropriate for this kind of work.
    /// </summary>
    public enum ThreadAffinity
    {
        /// <summary>
        /// Main is value 0 and so the default affinity.
        /// </summary>
        Main,
        Audio,
        Worker,
        PreDraw,
        Render,
        RenderWorker,
        Load,
        Bink,
        AI,
        Fluid,
    }
}
