/*
 * Adds a lower-case static initPool that only forwards to InitPool.
 */
namespace FENRELIX.Code.Things
{
    public partial class ProjectileManager
    {
        public static void initPool()
        {
            InitPool();
        }
    }
}
