/*
 * Declares a unit of work that callers carry out through its single Run method.
 */
namespace FENRELIX.Code.Helpers
{
    public interface IWork
    {
        void Run();
    }
}
