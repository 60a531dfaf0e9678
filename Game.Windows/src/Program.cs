/*
 * Maps command-line option values, passed as strings, onto static settings in FENRELIX.App,
 * FENRELIX.Localization and FENRELIX.ConfigOptions, and holds a time-trial expiry check.
 */
using System;
using Microsoft.Xna.Framework;
using Game.Theme;
using FENRELIX.IO;

namespace Game.Windows
{
    /// <summary>
    /// The main class.
    /// </summary>
    public static class Program
    {
        #region Time Trial
        private static bool Expired()
        {
            // Returns false unconditionally, so the trial never counts as expired.
            return false;
        }
        #endregion

        #region Actions
        private static Action<string> setLanguage = (string x) => { FENRELIX.Localization.setLang(x); };
        /// <summary>
        /// int.Parse throws on null or non-numeric text, so a position option needs a value such as
        /// "120".
        /// </summary>
        private static Action<string> setX = (string x) => { FENRELIX.App.CommandLineX = int.Parse(x); };
        private static Action<string> setY = (string y) => { FENRELIX.App.CommandLineY = int.Parse(y); };
        /// <summary>
        /// Switch handlers treat any non-null string as on; null sets the setting to false.
        /// </summary>
        private static Action<string> setWindowed = (string w) => { FENRELIX.App.CommandLineWindowed = w != null; };
        private static Action<string> setNoBorder = (string b) => { FENRELIX.App.CommandLineNoBorder = b != null; };
        private static Action<string> setNoFixedTimeStep = (string v) => { FENRELIX.App.CommandLineNoFixedTimeStep = v != null; };
        /// <summary>
        /// float.Parse follows the current culture, so the decimal separator expected depends on
        /// system locale.
        /// </summary>
        private static Action<string> setDeadZone = (string d) => { FENRELIX.App.CommandLineDeadZone = float.Parse(d); };
        private static Action<string> setIsometric = (string i) => { FENRELIX.ConfigOptions.IsometricMovement = i != null; };
        /// <summary>
        /// Inverse of setIsometric: a non-null value turns isometric movement off, null turns it
        /// on.
        /// </summary>
        private static Action<string> setNonIsometric = (string i) => { FENRELIX.ConfigOptions.IsometricMovement = i == null; };
        private static Action<string> setKioskMode = (string k) => { FENRELIX.App.CommandLineKioskMode = k != null; };
        /// <summary>
        /// Log, config file and time-trial config strings are stored as given, null included,
        /// without checking.
        /// </summary>
        private static Action<string> setLog = (string l) => { FENRELIX.App.CommandLineLog = l; };
        private static Action<string> setConfigFile = (string c) => { FENRELIX.App.ConfigFileName = c; };
        private static Action<string> setTimeTrialConfig = (string c) => { FENRELIX.App.TimeTrialConfig = c; };
        private static Action<string> setReset = (string r) => { FENRELIX.App.CommandLineReset = r != null; };
        #endregion
    }
}
