namespace FENRELIX.Code.Things
{
    /// <summary>
    /// Animations are reached through handles; check IsAlive before Get on a handle that may be
    /// destroyed.
    /// </summary>
    public interface IAnimationPool
    {
        /// <summary>
        /// Destroys all animations in the pool.
        /// </summary>
        void Reset();

        Animation Create();

        bool IsAlive(AnimHandle animHandle);

        void Destroy(AnimHandle animHandle);

        Animation Get(AnimHandle animHandle);

        /// <summary>
        /// Dumps total instance count and max concurrent instances to the console.
        /// </summary>
        void LogStats();
    }
}
