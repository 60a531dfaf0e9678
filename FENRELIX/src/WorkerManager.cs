using System;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Threading;
using FENRELIX.Code.Helpers;
using FENRELIX.Code.Platform;
using ThreadPriority = FENRELIX.Code.Platform.ThreadPriority;

namespace FENRELIX
{
    /// <summary>
    /// Runs work items on background worker threads (one fewer than the processor count, at
    /// least one), started on first use. Items are taken in the order they were added; a thread
    /// waiting on handles runs queued items itself until its handles are done.
    /// </summary>
    public static class WorkerManager
    {
        /// <summary>
        /// TryAddWorkerCmd refuses new items while this many are waiting.
        /// </summary>
        public const int MaxQueuedWork = 1024;

        private static readonly ConcurrentQueue<WorkHandle> s_queue = new ConcurrentQueue<WorkHandle>();
        private static readonly SemaphoreSlim s_signal = new SemaphoreSlim(0);
        private static readonly Thread[] s_workers;

        static WorkerManager()
        {
            s_workers = new Thread[Math.Max(1, Environment.ProcessorCount - 1)];
            for (int i = 0; i < s_workers.Length; ++i)
            {
                s_workers[i] = new Thread(WorkerLoop) { IsBackground = true, Name = "Worker " + i };
                s_workers[i].Start();
            }
        }

        public static WorkHandle AddWorkerCmd(IWork work)
        {
            var handle = new WorkHandle(work);
            s_queue.Enqueue(handle);
            s_signal.Release();
            return handle;
        }

        public static bool TryAddWorkerCmd(IWork work, out WorkHandle handle)
        {
            if (s_queue.Count >= MaxQueuedWork)
            {
                handle = null;
                return false;
            }
            handle = AddWorkerCmd(work);
            return true;
        }

        /// <summary>
        /// Returns when the first count handles are done, running queued work on this thread
        /// meanwhile. The first exception thrown by one of those items is rethrown here.
        /// </summary>
        public static void TryToHelpWhileWaiting(WorkHandle[] handles, int count)
        {
            for (int i = 0; i < count; ++i)
            {
                var spin = new SpinWait();
                while (!handles[i].IsDone)
                {
                    if (s_queue.TryDequeue(out var other))
                        other.Execute();
                    else
                        spin.SpinOnce();
                }
            }
            for (int i = 0; i < count; ++i)
            {
                if (handles[i].Error != null)
                    ExceptionDispatchInfo.Capture(handles[i].Error).Throw();
            }
        }

        /// <summary>
        /// Gives a task or thread the platform priority and affinity of its kind.
        /// </summary>
        public static void TaskSetup(ThreadPriority priority, ThreadAffinity affinity)
        {
            PlatformService.ThreadSetAffinityAndPriority(affinity, priority);
        }

        private static void WorkerLoop()
        {
            while (true)
            {
                s_signal.Wait();
                if (s_queue.TryDequeue(out var handle))
                    handle.Execute();
            }
        }
    }
}
