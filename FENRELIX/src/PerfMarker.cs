using System;
using System.Diagnostics;

namespace FENRELIX
{
    /// <summary>
    /// Times the block of a using statement into a PerfTimerManager timer.
    /// </summary>
    public struct PerfMarker : IDisposable
    {
        private readonly int _timer;
        private readonly long _start;

        public PerfMarker(int timer)
        {
            _timer = timer;
            _start = Stopwatch.GetTimestamp();
        }

        public void Dispose()
        {
            PerfTimerManager.AddSample(_timer, (Stopwatch.GetTimestamp() - _start) * 1000.0 / Stopwatch.Frequency);
        }
    }
}
