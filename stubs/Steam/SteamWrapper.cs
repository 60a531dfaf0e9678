// Stand-in for the native Steam wrapper library (SteamWrapper and its SteamWrapper_* calls): Steam
// is not running and no one is signed in, so initialisation fails, there is no overlay, no
// controllers, no stats, achievements or rich presence, and the languages and name are unknown.
using System;

namespace FENRELIX.Code.Platform
{
    public static class SteamWrapper
    {
        /// <summary>
        /// Stays false: the Steam client never answers.
        /// </summary>
        public static bool Initialized { get; private set; }

        public static bool Initialize()
        {
            Initialized = false;
            return false;
        }

        public static void SteamWrapper_Shutdown()
        {
            Initialized = false;
        }

        public static void SteamWrapper_RunCallbacks()
        {
        }

        /// <summary>
        /// Fills handles with the connected Steam controllers and returns their count: none.
        /// </summary>
        public static int SteamWrapper_GetConnectedControllers(ulong[] handles)
        {
            Array.Clear(handles, 0, handles.Length);
            return 0;
        }

        /// <summary>
        /// False: the stats of the game cannot be requested without a signed-in user.
        /// </summary>
        public static bool SteamWrapper_InitStats(int appId, int version)
        {
            return false;
        }

        public static bool SetAchievement(string achievement)
        {
            return false;
        }

        public static bool SteamWrapper_IsOverlayEnabled()
        {
            return false;
        }

        public static void SteamWrapper_ActivateGameOverlayToWebPage(string url)
        {
        }

        public static void SteamWrapper_SetRichPresence(string presence)
        {
        }

        /// <summary>
        /// Empty: no Steam language setting to follow.
        /// </summary>
        public static string GetCurrentGameLanguage()
        {
            return string.Empty;
        }

        public static string GetSteamUILanguage()
        {
            return string.Empty;
        }

        /// <summary>
        /// Empty: no one is signed in.
        /// </summary>
        public static string GetPersonaName()
        {
            return string.Empty;
        }
    }
}
