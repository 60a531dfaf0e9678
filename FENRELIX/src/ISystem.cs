/*
 * System contract: its EntityManager, a name, and RunJobs, which takes elapsed seconds and a
 * work-handle list.
 */
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.Helpers;

namespace FENRELIX
{
    public interface ISystem
    {
        EntityManager Manager { get; }
        string Name { get; }

        void RunJobs(float elapsedSeconds, WorkList<WorkHandle> workHandles);
    }
}
