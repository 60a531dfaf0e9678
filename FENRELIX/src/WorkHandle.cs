using System;
using FENRELIX.Code.Helpers;

namespace FENRELIX
{
    /// <summary>
    /// One work item handed to WorkerManager. IsDone turns true once Run has returned or thrown;
    /// an exception is kept and rethrown by WorkerManager.TryToHelpWhileWaiting.
    /// </summary>
    public sealed class WorkHandle
    {
        private volatile bool _done;

        internal WorkHandle(IWork work)
        {
            Work = work;
        }

        public IWork Work { get; }

        public bool IsDone => _done;

        public Exception Error { get; private set; }

        internal void Execute()
        {
            try
            {
                Work.Run();
            }
            catch (Exception e)
            {
                Error = e;
            }
            finally
            {
                _done = true;
            }
        }
    }
}
