// Stand-in for the RAD-style Telemetry profiler binding that Profiler.cs calls (Telemetry, its zone
// flags, capture masks and plot kinds). No profiler is attached: zones, plots and thread names are
// accepted and nothing is recorded.
using System;

namespace FENRELIX
{
	[Flags]
	public enum tm_zone_flags
	{
		TMZF_NONE = 0,
	}

	[Flags]
	public enum CaptureMask : uint
	{
		PROFILE_ALL = 0xFFFFFFFF,
	}

	public enum tm_plot_units
	{
		TM_PLOT_UNITS_INTEGER,
	}

	public enum tm_plot_draw_type
	{
		TM_PLOT_DRAW_LINE,
		TM_PLOT_DRAW_COLUMN,
	}

	public static class Telemetry
	{
		public static void Initialize()
		{
		}

		public static void Shutdown()
		{
		}

		/// <summary>
		/// Ends the frame; nothing was captured.
		/// </summary>
		public static void Update()
		{
		}

		public static void ThreadName(string name)
		{
		}

		public static void Begin(string name, string filePath, int lineNumber)
		{
		}

		public static void Begin(IntPtr name, ulong thresholdMicroSec, string filePath, int lineNumber, tm_zone_flags flags, CaptureMask captureMask)
		{
		}

		public static void Begin(string name, ulong thresholdMicroSec, string filePath, int lineNumber, tm_zone_flags flags, CaptureMask captureMask)
		{
		}

		public static void End(string filePath, int lineNumber)
		{
		}

		public static void Plot(tm_plot_units units, tm_plot_draw_type drawType, double value, string name)
		{
		}

		public static void TmPlot(uint captureMask, tm_plot_units units, tm_plot_draw_type drawType, double value, IntPtr name)
		{
		}
	}
}
