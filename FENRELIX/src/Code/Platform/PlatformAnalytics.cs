/*
 * A static front end for an analytics backend. Initialize stores a subclass instance in Service,
 * and each public call forwards to the matching protected Internal_ method, doing nothing while
 * Service is null. Language and logging calls are skipped unless ConfigOptions.UseAnalytics is on
 * and Disable is off. SendSaveFile checks ConfigOptions.DisableAnalyticsInDebug in place of
 * Disable, and Initialize and Shutdown are not gated.
 */
using System.Runtime.CompilerServices;

namespace FENRELIX.Code.Platform
{
	public abstract class PlatformAnalytics
	{
		public static PlatformAnalytics Service = null;

		/// <summary>
		/// The logging and language calls check this switch, but SendSaveFile, Initialize and
		/// Shutdown do not.
		/// </summary>
		public static bool Disable = false;

		#region Subclass API

		protected abstract void Internal_Initialize(string userId);
		protected abstract void Internal_Shutdown();
		protected abstract void Internal_SetLanguage(string lang);
		protected abstract void Internal_SetLauncher(PlatformLauncher launcher);

		protected abstract void Internal_Error(string message);
		protected abstract void Internal_Info(string message);
		protected abstract void Internal_Warning(string message);
		protected abstract void Internal_Crash(string message);

		protected abstract void Internal_SendSaveFile(string file);

		#endregion

		#region Public API

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Initialize(PlatformAnalytics service, string userId, PlatformLauncher launcher)
		{
			// The user id is passed before the launcher is set; a null service clears Service and
			// turns later calls into no-ops.
			Service = service;
			Service?.Internal_Initialize(userId);
			Service?.Internal_SetLauncher(launcher);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Shutdown()
		{
			Service?.Internal_Shutdown();
		}
		
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void SetLanguage(string lang)
		{
			if (!ConfigOptions.UseAnalytics || Disable) { return; }
			Service?.Internal_SetLanguage(lang);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Crash(string message)
		{
			if (!ConfigOptions.UseAnalytics || Disable) { return; }
			Service?.Internal_Crash(message);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Error(string message)
		{
			if (!ConfigOptions.UseAnalytics || Disable) { return; }
			Service?.Internal_Error(message);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Info(string message)
		{
			if (!ConfigOptions.UseAnalytics || Disable) { return; }
			Service?.Internal_Info(message);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Warning(string message)
		{
			if (!ConfigOptions.UseAnalytics || Disable) { return; }
			Service?.Internal_Warning(message);
		}
		
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void SendSaveFile(string file)
		{
			if (!ConfigOptions.UseAnalytics || ConfigOptions.DisableAnalyticsInDebug) { return; }
			Service?.Internal_SendSaveFile(file);
		}
		
		#endregion
	}
}
