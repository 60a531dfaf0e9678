using System;
using System.Collections.Generic;
using System.Globalization;

namespace FENRELIX
{
    /// <summary>
    /// Named timers filled by PerfMarker: each keeps its sample count, total and worst time, for
    /// the perf timer screen.
    /// </summary>
    public static class PerfTimerManager
    {
        public const int TerrainDraw = 0;
        public const int DrawTiles = 1;

        private static readonly string[] s_names = { "TerrainDraw", "DrawTiles" };
        private static readonly long[] s_counts = new long[s_names.Length];
        private static readonly double[] s_totalMs = new double[s_names.Length];
        private static readonly double[] s_worstMs = new double[s_names.Length];

        internal static void AddSample(int timer, double milliseconds)
        {
            lock (s_counts)
            {
                s_counts[timer]++;
                s_totalMs[timer] += milliseconds;
                s_worstMs[timer] = Math.Max(s_worstMs[timer], milliseconds);
            }
        }

        public static void resetTimers()
        {
            lock (s_counts)
            {
                Array.Clear(s_counts, 0, s_counts.Length);
                Array.Clear(s_totalMs, 0, s_totalMs.Length);
                Array.Clear(s_worstMs, 0, s_worstMs.Length);
            }
        }

        /// <summary>
        /// Display lines: "Average:", one "name: ms" line per timer, then "Worst:" and the worst
        /// time of each. Timers without samples are left out.
        /// </summary>
        public static List<string> displayTimerAverages()
        {
            var averages = new List<string> { "Average:" };
            var worst = new List<string> { "Worst:" };
            lock (s_counts)
            {
                for (int i = 0; i < s_names.Length; i++)
                {
                    if (s_counts[i] == 0)
                    {
                        continue;
                    }
                    averages.Add(string.Format(CultureInfo.InvariantCulture, "{0}: {1:0.000} ms ({2})", s_names[i], s_totalMs[i] / s_counts[i], s_counts[i]));
                    worst.Add(string.Format(CultureInfo.InvariantCulture, "{0}: {1:0.000} ms", s_names[i], s_worstMs[i]));
                }
            }
            averages.AddRange(worst);
            return averages;
        }
    }
}
