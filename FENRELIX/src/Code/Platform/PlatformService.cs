using System;
using System.Diagnostics;
using Microsoft.Xna.Framework.Input;

namespace FENRELIX.Code.Platform
{
	/// <summary>
	/// Static front end over the host platform's service (window, clock, user data, store); the App
	/// installs it as Service. The save devices and the RAM size are set by the program at start.
	/// </summary>
	public abstract class PlatformService
	{
		public enum SVNLockResult
		{
			Success,
			Failure,
			/// <summary>
			/// Someone else holds the lock; asking again with stealLock may take it.
			/// </summary>
			FailureWithRetryPrompt,
		}

		public static PlatformService Service = null;

		/// <summary>
		/// Bytes of physical memory.
		/// </summary>
		public static ulong TotalRam;

		public static IPlatformSaveDevice LocalSaveDevice;
		public static IPlatformSaveDevice RemoteSaveDevice;
		public static IPlatformSaveDevice DevSaveDevice;

		/// <summary>
		/// Used by the clipboard when the platform has none of its own.
		/// </summary>
		private static string s_clipboard = string.Empty;

		/// <summary>
		/// Counts from construction when no service is installed.
		/// </summary>
		private static readonly Stopwatch s_clock = Stopwatch.StartNew();

		#region Subclass API

		protected abstract float Internal_GetWallClockTime();
		protected abstract void Internal_SetCursorPosition(int x, int y);
		protected abstract void Internal_BringToFront();
		protected abstract void Internal_HideStartupImage();
		protected abstract string Internal_GetUserDataPath();
		protected abstract void Internal_OpenUrl(string url);
		protected abstract void Internal_SetPresence(string presence);
		protected abstract bool Internal_SetAchievement(string achievement);
		protected abstract string Internal_GetUserLanguageCode();
		protected abstract string Internal_GetPlatformLanguage();
		protected abstract string Internal_GetUsername();
		protected abstract void Internal_ThreadSetAffinityAndPriority(ThreadAffinity affinity, ThreadPriority priority);
		protected abstract void Internal_Cleanup(CleanupContext context);
		protected abstract string Internal_GetPlatformName();
		protected abstract IntPtr Internal_AllocateUnmanaged(uint size);
		protected abstract void Internal_FreeUnmanaged(IntPtr ptr);

		protected virtual string Internal_GetClipboardText()
		{
			return s_clipboard;
		}

		protected virtual void Internal_CopyToClipboard(string text)
		{
			s_clipboard = text ?? string.Empty;
		}

		#endregion

		#region Public API

		/// <summary>
		/// Seconds since the service started.
		/// </summary>
		public static float GetWallClockTime()
		{
			return Service != null ? Service.Internal_GetWallClockTime() : (float)s_clock.Elapsed.TotalSeconds;
		}

		public static void HideStartupImage()
		{
			Service?.Internal_HideStartupImage();
		}

		public static void Cleanup(CleanupContext context)
		{
			Service?.Internal_Cleanup(context);
		}

		public static void ThreadSetAffinityAndPriority(ThreadAffinity affinity, ThreadPriority priority)
		{
			Service?.Internal_ThreadSetAffinityAndPriority(affinity, priority);
		}

		/// <summary>
		/// The folder for saves, logs and captures; the working folder without a service.
		/// </summary>
		public static string GetUserDataPath()
		{
			return Service != null ? Service.Internal_GetUserDataPath() : ".";
		}

		/// <summary>
		/// Whether the named key (a Keys name, e.g. "Space") is held on the keyboard right now.
		/// </summary>
		public static bool IsKeyDown(string key)
		{
			Keys k;
			return Enum.TryParse(key, true, out k) && Keyboard.Keys.Contains(k);
		}

		public static string GetClipboardText()
		{
			return Service != null ? Service.Internal_GetClipboardText() : s_clipboard;
		}

		public static void CopyToClipboard(string text)
		{
			if (Service != null)
				Service.Internal_CopyToClipboard(text);
			else
				s_clipboard = text ?? string.Empty;
		}

		/// <summary>
		/// Runs "svn lock" (with --force when stealLock) on the file; message holds svn's output.
		/// </summary>
		public static SVNLockResult TryGetSVNLock(string path, out string message, bool stealLock)
		{
			var info = new ProcessStartInfo("svn", string.Format("lock {0}-m \"Live editor save\" \"{1}\"", stealLock ? "--force " : "", path))
			{
				UseShellExecute = false,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
				CreateNoWindow = true,
			};
			try
			{
				using (Process svn = Process.Start(info))
				{
					string output = svn.StandardOutput.ReadToEnd();
					string error = svn.StandardError.ReadToEnd();
					svn.WaitForExit();
					message = (output + error).Trim();
					if (svn.ExitCode == 0 && error.Length == 0)
						return SVNLockResult.Success;
					// svn warns "is already locked by user" when another working copy holds it.
					return message.IndexOf("locked", StringComparison.OrdinalIgnoreCase) >= 0 && !stealLock
						? SVNLockResult.FailureWithRetryPrompt
						: SVNLockResult.Failure;
				}
			}
			catch (Exception e)
			{
				message = e.Message;
				return SVNLockResult.Failure;
			}
		}

		#endregion
	}
}
