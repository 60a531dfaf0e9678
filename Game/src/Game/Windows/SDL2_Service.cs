/*
 * Implements the platform service on SDL2, drawing on SteamWrapper for overlay, presence,
 * achievements, language and user name when that layer is available. Timing comes from SDL's
 * high-resolution counter, measured from the moment the service is constructed. Window actions use
 * the window handle passed to the constructor. The user data path is built per platform, with a
 * static override checked first. Unmanaged memory is allocated and freed in pairs through
 * Marshal's HGlobal calls.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.IO;
using FENRELIX;
using FENRELIX.Code.Platform;
using SDL2;

namespace Game.Windows
{
	public class SDL2_Service : PlatformService
	{
		public static string UserDataPathOverride = null;
		
		private nint _window;
		/// <summary>
		/// Counter ticks per second, read once when the type is initialized and shared by every
		/// instance.
		/// </summary>
		private static readonly ulong CounterFrequency = SDL.SDL_GetPerformanceFrequency();
		private ulong _startCounter;

		public SDL2_Service(nint window)
		{
			_window = window;
			_startCounter = SDL.SDL_GetPerformanceCounter();
		}

        protected override float Internal_GetWallClockTime()
        {
			ulong end = SDL.SDL_GetPerformanceCounter();
			// Elapsed seconds since construction; for example, a frequency of 1,000,000 and a
			// difference of 2,500,000 ticks gives 2.5.
			return (float) (end - _startCounter) / (float) CounterFrequency;
		}

        protected override void Internal_SetCursorPosition(int x, int y)
        {
            SDL.SDL_WarpMouseInWindow(_window, x, y);
        }

        protected override void Internal_BringToFront()
        {
			SDL.SDL_RestoreWindow(_window);
			SDL.SDL_RaiseWindow(_window);
		}

        protected override void Internal_HideStartupImage()
        {

        }

		public static string UserDataPath()
        {
			// If the override directory cannot be created, the error is logged and the platform
			// default below is used instead.
			if (UserDataPathOverride is not null)
            {
				try
                {
					return Directory.CreateDirectory(UserDataPathOverride).FullName;
                }
				catch (Exception e)
                {
					Log.Error(e.ToString());
                }
            }

    		string path = null;
			string platform = SDL.SDL_GetPlatform();
			// Linux prefers XDG_DATA_HOME, then HOME plus .local/share, and falls back to the
			// working directory when both are empty.
			if (platform.Equals("Linux"))
			{
				path = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
				if (String.IsNullOrEmpty(path))
				{
					path = Environment.GetEnvironmentVariable("HOME");
					if (String.IsNullOrEmpty(path))
					{
						return ".";
					}
					path = Path.Combine(path, ".local/share");
				}
				path = Path.Combine(path, "Pyre");
			}
			else if (platform.Equals("Mac OS X"))
			{
				path = Environment.GetEnvironmentVariable("HOME");
				if (String.IsNullOrEmpty(path))
				{
					return ".";
				}
				path = Path.Combine(
					path,
					"Library/Application Support",
					"Pyre"
				);
			}
			else if (platform.Equals("Windows"))
			{
				path = Path.Combine(
					Environment.GetFolderPath(Environment.SpecialFolder.Personal),
					"Saved Games",
					"Pyre"
				);
			}
			else
			{
				// Platforms other than Linux, Mac OS X and Windows have no data path and fail
				// here.
				throw new NotSupportedException("Unhandled SDL2 platform!");
			}

			return path;
		}

		protected override string Internal_GetUserDataPath()
        {
			return SDL2_Service.UserDataPath();
		}

		// Extracts the path from a registry command string
		// Example: `\"C:\\somepath.exe\" \"%1\"` -> `C:\\somepath.exe`
		private static string StringToPath(string str)
		{
			// A leading quote makes the closing quote the separator and skips the opening one;
			// otherwise the first space ends the path. If no separator is found, the whole string
			// is returned unchanged. The string must not be empty, because index 0 is read first.
			char sep = ' ';
			int start = 0;
			if (str[0] == '"')
			{
				sep = '"';
				start = 1;
			}
			for (int i = 1; i < str.Length; i += 1)
			{
				if (str[i] == sep)
				{
					return str.Substring(start, i - start);
				}
			}
			return str;
		}

		private static string GetDefaultBrowserPath()
        {
			const string keyName = "http\\shell\\open\\command";
			Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(keyName, false);
			// Reads the key's default (unnamed) value, which holds the command used to open http
			// links.
			return StringToPath((string)key.GetValue(null, null));
        }

		protected override void Internal_OpenUrl(string url)
		{
			// The overlay is preferred, so the external browser is only used when the overlay is
			// unavailable.
			if (SteamWrapper.SteamWrapper_IsOverlayEnabled())
            {
				SteamWrapper.SteamWrapper_ActivateGameOverlayToWebPage(url);
            }
			else
			{
                try
                {
					// Browser lookup and launch failures are swallowed, so the link is simply not
					// opened.
					string browserPath = GetDefaultBrowserPath();
					Process.Start(browserPath, url);
				}
				catch (Exception)
                {
                }
			}
		}
		
		protected override void Internal_SetPresence(string presence)
        {
			// Presence updates are dropped silently until SteamWrapper is initialized.
			if (!SteamWrapper.Initialized)
            {
				return;
            }

			SteamWrapper.SteamWrapper_SetRichPresence(presence);
		}

		protected override bool Internal_SetAchievement(string achievement)
        {
			return SteamWrapper.SetAchievement(achievement);
		}
		
		protected override string Internal_GetUserLanguageCode()
        {
			string langCode = System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
			string steamLang = SteamWrapper.GetCurrentGameLanguage();
			Log.Info(steamLang);
			string[] knownLanguages =
            {
				"english",
				"french",
				"italian",
				"german",
				"spanish",
				"russian",
				"polish",
				"brazilian",
			};
			
			// The index of a matching name selects the entry at the same position in
			// SupportedLanguageCodes. For example, "german" at index 3 picks
			// SupportedLanguageCodes[3]. An unmatched name, or an index past that array, keeps the
			// culture's two-letter code.
			for (int i = 0; i < knownLanguages.Length; ++i)
            {
				if (knownLanguages[i] != steamLang)
                {
					continue;
                }
				
				if (i < Localization.SupportedLanguageCodes.Length)
                {
					langCode = Localization.SupportedLanguageCodes[i];
				}
				break;
            }

			return langCode;
		}
		
		protected override string Internal_GetPlatformLanguage()
        {
			return SteamWrapper.GetSteamUILanguage();
		}

		protected override string Internal_GetUsername()
        {
			// Falls back to the configured user name when SteamWrapper is not initialized.
			return SteamWrapper.Initialized ? SteamWrapper.GetPersonaName() : ConfigOptions.UserName;
        }

		protected override void Internal_ThreadSetAffinityAndPriority(ThreadAffinity affinity, ThreadPriority priority)
        {

		}

		protected override void Internal_Cleanup(CleanupContext context)
        {
			GC.Collect();
		}

		protected override string Internal_GetPlatformName()
        {
			return SDL.SDL_GetPlatform();
		}

		protected override nint Internal_AllocateUnmanaged(uint size)
        {
			// Each block returned here must be released through Internal_FreeUnmanaged, which uses
			// the matching FreeHGlobal call.
			return Marshal.AllocHGlobal((int) size);
        }

		protected override void Internal_FreeUnmanaged(nint ptr)
        {
			Marshal.FreeHGlobal(ptr);
		}
	}
}
