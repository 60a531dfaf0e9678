#region Using Statements
using Microsoft.Xna.Framework.Input;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
#endregion

namespace FENRELIX
{
    /// <summary>
    /// Static logger over System.Diagnostics.Trace; every listener added here is process-wide, so
    /// Init affects all other Trace users too.
    /// </summary>
    public static class Log
    {
        private static string file;

        public static string File
        {
            get { return file; }
            private set { file = value; }
        }

        public static void Init(string logFile, FileMode fileMode, bool outputWindowLogging)
        {
            // if output window logging (cool VS debug thingy)
            if (outputWindowLogging == true)
            {
                // if no default listener (Visual Studio output window) is attached then add one
                if (Trace.Listeners.OfType<DefaultTraceListener>().Any() == false)
                    Trace.Listeners.Add(new DefaultTraceListener());

                // turn on auto flush
                Debug.AutoFlush = true;

            }
            else
            {
                // turn off the default listener
                Trace.Listeners.Remove("Default");

                // turn off auto flush
                Debug.AutoFlush = false;
            }

            // if a log file was specified then create the file and attach it to the Trace
            if (logFile != null)
            {
                // get file
                File = Code.Platform.PlatformFile.GetFullPath(logFile);

                // remove log listener in case file is already being used, in which case an exception would be thrown
                try
                {
                    // Removing by name first keeps repeated Init calls from stacking two
                    // "DebugLog" listeners on the same output.
                    TraceListener oldListener = Trace.Listeners["DebugLog"];
                    Trace.Listeners.Remove("DebugLog");
                    if (oldListener != null)
                        oldListener.Close();
                }
                catch { }

                // open log file with the given mode
                FileStream fs = new FileStream(File, fileMode);

                // listen to file
                TextWriterTraceListener twtl = new TextWriterTraceListener(fs, "DebugLog");

                // AutoFlush is turned on so each line reaches the file even if ShutdownLog is
                // never called.
                Trace.AutoFlush = true;

                Trace.Listeners.Add(twtl);
            }
        }

        /// <summary>
        /// Conditional("TRACE") strips calls to this method from callers compiled without the TRACE
        /// symbol, including argument evaluation.
        /// </summary>
        [Conditional("TRACE")]
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Info(string message)
        {
            // Info is dropped whenever logging is off in the settings; Error never checks it.
            if (ConfigOptions.Logging == false)
                return;

            Trace.WriteLine(message);
        }

        [Conditional("TRACE")]
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Info(string format, params object[] args)
        {
            if (ConfigOptions.Logging == false)
                return;

            // A null args array logs the format string as is rather than passing it to
            // string.Format.
            Info(args != null ? string.Format(System.Globalization.CultureInfo.InvariantCulture, format, args) : (format));
        }

        [Conditional("TRACE")]
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Error(string message)
        {
            Trace.WriteLine(message);
        }

        [Conditional("TRACE")]
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Error(string format, params object[] args)
        {
            Error(args != null ? string.Format(System.Globalization.CultureInfo.InvariantCulture, format, args) : (format));
        }

        [Conditional("TRACE")]
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ShutdownLog()
        {
            Trace.Flush();
            // Close shuts every Trace listener, including the log file stream, so later writes to
            // a closed file listener are lost until Init runs again.
            Trace.Close();
        }

        [Conditional("TRACE")]
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Flush()
        {
            Trace.Flush();
        }
    }
}
