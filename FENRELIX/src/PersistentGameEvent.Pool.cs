namespace FENRELIX
{
    public partial class PersistentGameEvent
    {
        /// <summary>
        /// The editor's name for InitPool.
        /// </summary>
        public static void initPool()
        {
            InitPool();
        }
    }
}
