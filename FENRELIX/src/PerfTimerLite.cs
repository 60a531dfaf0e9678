using System;
using System.Diagnostics;

namespace FENRELIX
{
    /// <summary>
    /// Quick load-time stopwatch, one per thread so parallel loading tasks can each time their
    /// own steps: Start, then Mark after each step (time since the previous mark), then End (the
    /// whole time). Results go to the log.
    /// </summary>
    public static class PerfTimerLite
    {
        [ThreadStatic]
        private static Stopwatch t_watch;
        [ThreadStatic]
        private static TimeSpan t_lastMark;

        public static void Start()
        {
            if (t_watch == null)
            {
                t_watch = new Stopwatch();
            }
            t_watch.Restart();
            t_lastMark = TimeSpan.Zero;
        }

        public static void Mark(string label)
        {
            if (t_watch == null)
            {
                return;
            }
            TimeSpan now = t_watch.Elapsed;
            Log.Info("{0}: {1:0.0} ms", label, (now - t_lastMark).TotalMilliseconds);
            t_lastMark = now;
        }

        public static void End(string label)
        {
            if (t_watch == null)
            {
                return;
            }
            t_watch.Stop();
            Log.Info("{0}: {1:0.0} ms total", label, t_watch.Elapsed.TotalMilliseconds);
        }
    }
}
