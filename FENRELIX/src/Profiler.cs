/*
 * Wraps the Telemetry profiler in a begin/end zone API and integer plots. ProfileZone is a
 * disposable struct: its constructors open a zone through Telemetry.Begin and its Dispose closes
 * it through Profiler.End, so a using block times exactly its body. The static IntPtr fields hold
 * fixed labels in unmanaged memory for the pointer overloads. Profiler is a static facade that
 * forwards init, shutdown, per-frame update, thread naming, zone begin/end and plots to Telemetry.
 * A Conditional method call is dropped wherever the calling file lacks the PROFILER symbol, and
 * the define here keeps the End call inside Dispose.
 */
#define PROFILER

using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace FENRELIX
{
	/// <summary>
	/// Only create a zone through one of these constructors, as in using (new
	/// ProfileZone(ProfileZone.Update)) { ... }. A default or parameterless value never calls
	/// Begin, yet its Dispose still calls End. A struct in a using statement is disposed without
	/// boxing.
	/// </summary>
	public struct ProfileZone : IDisposable
	{
		/// <summary>
		/// Each label is copied once, during type initialization, into a null-terminated ANSI
		/// buffer on the unmanaged heap. Nothing here frees it, so the pointer stays valid for the
		/// process lifetime and callers can pass it to the profiler instead of marshaling a managed
		/// string for every zone.
		/// </summary>
		public static readonly IntPtr Update = Marshal.StringToHGlobalAnsi("update");
		public static readonly IntPtr Draw = Marshal.StringToHGlobalAnsi("draw");

		public static readonly IntPtr WaitForDraw = Marshal.StringToHGlobalAnsi("wait for draw");
		public static readonly IntPtr WaitForUpdate = Marshal.StringToHGlobalAnsi("wait for update");

		public static readonly IntPtr Render = Marshal.StringToHGlobalAnsi("render");
		public static readonly IntPtr Present = Marshal.StringToHGlobalAnsi("present");

		public static readonly IntPtr WorkerStall = Marshal.StringToHGlobalAnsi("worker stall");
		public static readonly IntPtr ZPass = Marshal.StringToHGlobalAnsi("z-pass");
		public static readonly IntPtr MainPass = Marshal.StringToHGlobalAnsi("main-pass");
		public static readonly IntPtr BinkStall = Marshal.StringToHGlobalAnsi("bink stall");

		public static readonly IntPtr WorldUpdate = Marshal.StringToHGlobalAnsi("world update");
		public static readonly IntPtr ScriptUpdate = Marshal.StringToHGlobalAnsi("script update");
		public static readonly IntPtr ForceToGLThreadStall = Marshal.StringToHGlobalAnsi("gl stall");
		public static readonly IntPtr AssignMeshes = Marshal.StringToHGlobalAnsi("assign meshes");

		public static readonly IntPtr LuaUpdate = Marshal.StringToHGlobalAnsi("lua update");
		public static readonly IntPtr Lua = Marshal.StringToHGlobalAnsi("lua");
		public static readonly IntPtr RunScript = Marshal.StringToHGlobalAnsi("run scripts");
		public static readonly IntPtr TrackVariableChanges = Marshal.StringToHGlobalAnsi("track lua vars");

		public static readonly IntPtr HandleInput = Marshal.StringToHGlobalAnsi("handle input");
		public static readonly IntPtr UpdateAnimations = Marshal.StringToHGlobalAnsi("update anims");
		public static readonly IntPtr PostUpdateAnimations = Marshal.StringToHGlobalAnsi("post anims");
		public static readonly IntPtr TextAnimations = Marshal.StringToHGlobalAnsi("text anims");

		public static readonly IntPtr LightSystemUpdate = Marshal.StringToHGlobalAnsi("light sys up");
		public static readonly IntPtr BlurComponentUpdate = Marshal.StringToHGlobalAnsi("blur up");
		public static readonly IntPtr ColorGradingUpdate = Marshal.StringToHGlobalAnsi("grade up");
		public static readonly IntPtr FluidGridUpdate = Marshal.StringToHGlobalAnsi("fluid up");
		public static readonly IntPtr FullscreenBloomUpdate = Marshal.StringToHGlobalAnsi("bloom up");
		public static readonly IntPtr DofUpdate = Marshal.StringToHGlobalAnsi("dof up");

		public static readonly IntPtr Audio = Marshal.StringToHGlobalAnsi("audio");
		public static readonly IntPtr AudioFmod = Marshal.StringToHGlobalAnsi("fmod");
		public static readonly IntPtr AudioChannels = Marshal.StringToHGlobalAnsi("channels");
		public static readonly IntPtr AudioMetering = Marshal.StringToHGlobalAnsi("metering");
		public static readonly IntPtr AudioValueTarget = Marshal.StringToHGlobalAnsi("value tgts");
		public static readonly IntPtr AudioVolumeTarget = Marshal.StringToHGlobalAnsi("vol tgts");

		public static readonly IntPtr WorkerSetup = Marshal.StringToHGlobalAnsi("worker setup");
		public static readonly IntPtr FindBestMove = Marshal.StringToHGlobalAnsi("find best move");
		public static readonly IntPtr CalcBoardScore = Marshal.StringToHGlobalAnsi("calc board score");
		public static readonly IntPtr GetBestMove = Marshal.StringToHGlobalAnsi("get best move");
		public static readonly IntPtr PathFinding = Marshal.StringToHGlobalAnsi("pathfinding");
		public static readonly IntPtr LineOfMovement = Marshal.StringToHGlobalAnsi("line of movement");
		public static readonly IntPtr CreateInput = Marshal.StringToHGlobalAnsi("PlayerAI.CreateInput");

		public static readonly IntPtr FluidGridAllDamagingCellsMarked = Marshal.StringToHGlobalAnsi("all cells");
		public static readonly IntPtr FluidGridWaitForMark = Marshal.StringToHGlobalAnsi("wait for mark");
		public static readonly IntPtr FluidGridMarkDamagingCells = Marshal.StringToHGlobalAnsi("mark damaging cells");
		public static readonly IntPtr FluidGridUpdateAnims = Marshal.StringToHGlobalAnsi("update cell anims");
		public static readonly IntPtr FluidGridUpdateEdgeTargets = Marshal.StringToHGlobalAnsi("edge tgts");
		public static readonly IntPtr FluidGridUpdateInteriorTargets = Marshal.StringToHGlobalAnsi("int tgts");
		public static readonly IntPtr FluidGridUpdateFreeTargets = Marshal.StringToHGlobalAnsi("free tgts");
		public static readonly IntPtr FluidGridMarkDamagingLos = Marshal.StringToHGlobalAnsi("mark damaging los");
		public static readonly IntPtr FluidGridMarkDamagingLosCache = Marshal.StringToHGlobalAnsi("mark damaging cache");
		public static readonly IntPtr FluidGridUpdateCells = Marshal.StringToHGlobalAnsi("cell update");
		public static readonly IntPtr FluidGridSpawnEdge = Marshal.StringToHGlobalAnsi("edge spwn");
		public static readonly IntPtr FluidGridSpawnInterior = Marshal.StringToHGlobalAnsi("int spwn");
		public static readonly IntPtr FluidGridSpawnFree = Marshal.StringToHGlobalAnsi("free spwn");
		public static readonly IntPtr FluidGridSmoothEdge = Marshal.StringToHGlobalAnsi("smooth cutout");
		public static readonly IntPtr FluidGridSmoothJoint = Marshal.StringToHGlobalAnsi("smooth joint");
		public static readonly IntPtr FluidGridCleanupOrphans = Marshal.StringToHGlobalAnsi("cleanup orphans");
		public static readonly IntPtr FluidGridLinkCache = Marshal.StringToHGlobalAnsi("calc link cache");

		public static readonly IntPtr PhysicsPredictTouchdown = Marshal.StringToHGlobalAnsi("phys pred touchdwn");

		public static readonly IntPtr ClientCreateInput = Marshal.StringToHGlobalAnsi("client create input");
		public static readonly IntPtr ClientSendInput = Marshal.StringToHGlobalAnsi("client send input");
		public static readonly IntPtr ClientReadSnapshots = Marshal.StringToHGlobalAnsi("client read snapshots");
		public static readonly IntPtr ClientApplySnapshot = Marshal.StringToHGlobalAnsi("client apply snapshot");

		public static readonly IntPtr SpriteBatchBegin = Marshal.StringToHGlobalAnsi("sb begin");
		public static readonly IntPtr SpriteBatchEnd = Marshal.StringToHGlobalAnsi("sb end");
		public static readonly IntPtr SpriteBatchApplyLights = Marshal.StringToHGlobalAnsi("sb apply lights");
		public static readonly IntPtr SpriteBatchVertex = Marshal.StringToHGlobalAnsi("sb vert");
		public static readonly IntPtr SpriteBatchIndex = Marshal.StringToHGlobalAnsi("sb ind");
		public static readonly IntPtr SpriteBatchCheckActiveLights = Marshal.StringToHGlobalAnsi("sb check lights");
		public static readonly IntPtr AlphaCheck = Marshal.StringToHGlobalAnsi("alpha check");

		public static readonly IntPtr RenderCommandCount = Marshal.StringToHGlobalAnsi("rc/count");
		public static readonly IntPtr SpriteBatchBatches = Marshal.StringToHGlobalAnsi("sprite batch/draw calls");
		public static readonly IntPtr SpriteBatchItems = Marshal.StringToHGlobalAnsi("sprite batch/items");
		public static readonly IntPtr SpriteBatchVerts = Marshal.StringToHGlobalAnsi("sprite batch/verts");
		public static readonly IntPtr SpriteBatchTextureSwaps = Marshal.StringToHGlobalAnsi("sprite batch/tex swap");
		public static readonly IntPtr SpriteBatchLightSwaps = Marshal.StringToHGlobalAnsi("sprite batch/light swap");

		/// <summary>
		/// Takes the threshold from ConfigOptions.ProfileZoneUsecThreshold and chains with filePath
		/// and lineNumber passed explicitly. The zone therefore records the site that wrote new
		/// ProfileZone(...), not this constructor's own location.
		/// </summary>
		public ProfileZone(IntPtr zone, tm_zone_flags flags = tm_zone_flags.TMZF_NONE, CaptureMask captureMask = CaptureMask.PROFILE_ALL, [CallerFilePath] string filePath = "", [CallerLineNumber] int lineNumber = 0)
			:this(zone, (ulong)ConfigOptions.ProfileZoneUsecThreshold, flags, captureMask, filePath, lineNumber)
		{
		}

		/// <summary>
		/// Hands thresholdMicroSec, flags and captureMask to Telemetry unchanged, along with the
		/// caller location the compiler fills in through the Caller attributes. It calls Telemetry
		/// directly rather than Profiler.Begin, so zone creation does not depend on the PROFILER
		/// symbol at the call site.
		/// </summary>
		public ProfileZone(IntPtr zone, ulong thresholdMicroSec, tm_zone_flags flags = tm_zone_flags.TMZF_NONE, CaptureMask captureMask = CaptureMask.PROFILE_ALL, [CallerFilePath] string filePath = "", [CallerLineNumber] int lineNumber = 0)
		{
			Telemetry.Begin(zone, thresholdMicroSec, filePath, lineNumber, flags, captureMask);
		}

		/// <summary>
		/// Behaves like the pointer overload but names the zone with a managed string, using the
		/// configured default threshold and forwarding the caller's location.
		/// </summary>
		public ProfileZone(string zoneName, tm_zone_flags flags = tm_zone_flags.TMZF_NONE, CaptureMask captureMask = CaptureMask.PROFILE_ALL, [CallerFilePath] string filePath = "", [CallerLineNumber] int lineNumber = 0)
			: this(zoneName, (ulong)ConfigOptions.ProfileZoneUsecThreshold, flags, captureMask, filePath, lineNumber)
		{
		}

		/// <summary>
		/// Passes the string name straight to Telemetry, which must turn it into whatever form the
		/// profiler needs on each call. The shared IntPtr labels avoid that per-call work.
		/// </summary>
		public ProfileZone(string zoneName, ulong thresholdMicroSec, tm_zone_flags flags = tm_zone_flags.TMZF_NONE, CaptureMask captureMask = CaptureMask.PROFILE_ALL, [CallerFilePath] string filePath = "", [CallerLineNumber] int lineNumber = 0)
		{
			Telemetry.Begin(zoneName, thresholdMicroSec, filePath, lineNumber, flags, captureMask);
		}

		/// <summary>
		/// Closes whichever zone is innermost. No zone identity is passed to End, so zones only
		/// pair up correctly when they are disposed in the reverse order of creation, as nested
		/// using blocks guarantee.
		/// </summary>
		public void Dispose()
		{
			// Because End is called from here, its Caller attributes resolve to this file and this
			// line, not to the using site. The end event therefore always carries the same
			// location.
			Profiler.End();
		}
	}

	/// <summary>
	/// Most methods carry [Conditional("PROFILER")], so builds whose calling files lack the symbol
	/// lose both the call and the evaluation of its arguments. The two threshold Begin overloads
	/// have no such attribute and always run.
	/// </summary>
	public static class Profiler
	{
		/// <summary>
		/// Must run before any zone or plot is sent to Telemetry. Shutdown is its counterpart at
		/// exit.
		/// </summary>
		[Conditional("PROFILER")]
		public static void Init()
		{
			Telemetry.Initialize();
		}

		[Conditional("PROFILER")]
		public static void Shutdown()
		{
			Telemetry.Shutdown();
		}

		[Conditional("PROFILER")]
		public static void StartCapture()
		{
		}

		[Conditional("PROFILER")]
		public static void StopCapture()
		{
		}

		/// <summary>
		/// The short form takes only a name and the caller's location and uses Telemetry's overload
		/// without threshold, flags or capture mask. Like every Conditional method it returns void,
		/// which the attribute requires.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[Conditional("PROFILER")]
		public static void Begin(string name, [CallerFilePath] string filePath = "", [CallerLineNumber] int lineNumber = 0)
		{
			Telemetry.Begin(name, filePath, lineNumber);
		}

		/// <summary>
		/// This overload and the string one below are not Conditional, so they stay in every build.
		/// They mirror ProfileZone's full constructor arguments, and the caller must supply the
		/// location because nothing fills it in.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Begin(IntPtr name, ulong threshold, string filePath, int lineNumber, tm_zone_flags flags, CaptureMask captureMask)
		{
			Telemetry.Begin(name, threshold, filePath, lineNumber, flags, captureMask);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Begin(string name, ulong threshold, string filePath, int lineNumber, tm_zone_flags flags, CaptureMask captureMask)
		{
			Telemetry.Begin(name, threshold, filePath, lineNumber, flags, captureMask);
		}

		/// <summary>
		/// Forwards the caller's location so Telemetry can attribute the end event. As with
		/// Dispose, it ends the innermost open zone, not a named one.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[Conditional("PROFILER")]
		public static void End([CallerFilePath] string filePath = "", [CallerLineNumber] int lineNumber = 0)
		{
			Telemetry.End(filePath, lineNumber);
		}

		/// <summary>
		/// Forwards the frame tick to Telemetry and is stripped along with the other Conditional
		/// calls when PROFILER is absent.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[Conditional("PROFILER")]
		public static void Update()
		{
			Telemetry.Update();
		}

		/// <summary>
		/// Gives the calling thread a readable label in Telemetry's thread view. It applies to
		/// whichever thread makes the call.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[Conditional("PROFILER")]
		public static void ThreadName(string name)
		{
			Telemetry.ThreadName(name);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[Conditional("PROFILER")]
		public static void SectionName(string name)
		{
		}

		/// <summary>
		/// Records an integer sample drawn as a line series, with the label passed as a managed
		/// string.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[Conditional("PROFILER")]
		public static void Plot(string name, int value)
		{
			Telemetry.Plot(tm_plot_units.TM_PLOT_UNITS_INTEGER, tm_plot_draw_type.TM_PLOT_DRAW_LINE, value, name);
		}

		/// <summary>
		/// Uses the lower-level TmPlot entry point with a preallocated label pointer, such as
		/// ProfileZone.SpriteBatchItems, and draws the series as columns rather than a line. The
		/// leading 0u is passed as it stands.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[Conditional("PROFILER")]
		public static void Plot(IntPtr name, int value)
		{
			Telemetry.TmPlot(0u, tm_plot_units.TM_PLOT_UNITS_INTEGER, tm_plot_draw_type.TM_PLOT_DRAW_COLUMN, value, name);
		}
	}
}
