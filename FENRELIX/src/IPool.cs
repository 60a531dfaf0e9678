/*
 * Pool contract: initialize, clear, and fetch an instance returned as object.
 */
namespace FENRELIX
{
    public interface IPool
    {
        void Init();
        void Clear();
        object Fetch();
    }
}
