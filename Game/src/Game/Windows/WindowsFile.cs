/*
 * Provides the Windows version of the engine's platform file layer, where each Internal_ override
 * forwards a path, mostly after passing it through CleanPath, to System.IO. Streams open existing
 * files read-only, so a missing file throws rather than being created. ReadAllBytes fills a
 * caller-supplied unmanaged buffer through the C runtime's fopen, fread and fclose. Initialize and
 * Shutdown keep no state.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Runtime.InteropServices;
using FENRELIX;
using FENRELIX.Code.Platform;

namespace Game.Windows
{
    /// <summary>
    /// Platform file implementation for use on a Windows platform
    /// </summary>
    public sealed class WindowsFile : PlatformFile
    {
        /// <summary>
        /// Returns a null pointer when the file cannot be opened, which ReadAllBytes checks; the
        /// path is marshalled as an ANSI string.
        /// </summary>
        [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "fopen")]
        private static extern IntPtr fopen(string filename, string mode);

        [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "fclose")]
        private static extern int fclose(IntPtr file);

        /// <summary>
        /// Element size and count are size_t in C, so they are passed as IntPtr to match pointer
        /// width; the result is the number of elements read.
        /// </summary>
        [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "fread")]
        private static extern int fread(IntPtr ptr, IntPtr size, IntPtr count, IntPtr file);

        /// <summary>
        /// Log extra messages about file access (conditionalized to try to minimize the interruptions)
        /// </summary>
        /// <param name="format">Log format</param>
        /// <param name="args">Log arguments</param>
        [Conditional("EXTRA_LOGGING")]
        private static void Log(string format, params object[] args)
        {
            // Calls to this wrapper, argument evaluation included, are removed at compile time
            // unless EXTRA_LOGGING is defined; the engine logger is reached by its full name
            // because this method's name hides it here.
            FENRELIX.Log.Info(format, args);
        }

        protected override void Internal_Initialize()
        {
            // nothing to do
        }

        protected override Stream Internal_CreateStream(string filename, FileType fileType)
        {
            string cleanedPath = CleanPath(filename);
            Stream stream = null;

            // Although the duplication is ugly, this keeps the streams as separate types, for potentially having different implementations between the two.
            if (stream == null)
            {
                // Data files get the default FileStream, which lets other readers share the file;
                // every other type is opened with FileShare.None, a 4096-byte buffer and
                // asynchronous I/O enabled.
                if (fileType == FileType.Data)
                    stream = new FileStream(
                        cleanedPath,
                        FileMode.Open,
                        FileAccess.Read);
                else
                    stream = new FileStream(
                        cleanedPath,
                        FileMode.Open,
                        FileAccess.Read,
                        FileShare.None,
                        4096,
                        true);
            }

            // The caller owns the stream and must dispose it; until then a non-data file cannot be
            // opened by anyone else.
            return stream;
        }

        protected override bool Internal_DirectoryExists(string filename)
        {
            string cleanedPath = CleanPath(filename);
            bool exists = false;

            exists = Directory.Exists(cleanedPath);
            return exists;
        }


        protected override string[] Internal_DirectoryGetFiles(string path, string searchPattern = null)
        {
            string cleanedPath = CleanPath(path);
            // Logs on every call, unlike the EXTRA_LOGGING wrapper above.
            FENRELIX.Log.Info("WindowsFile::DirectoryGetFiles( {0}, {1} ) ", cleanedPath, searchPattern);
            string[] files = null;

            // A null pattern uses the overload that returns every file in the directory.
            if (searchPattern == null)
            {
                files = Directory.GetFiles(cleanedPath);
            }
            else
            {
                files = Directory.GetFiles(cleanedPath, searchPattern);
            }

            return files;
        }

        protected override bool Internal_FileExists(string filename)
        {
            string cleanedPath = CleanPath(filename);
            bool exists = File.Exists(cleanedPath);

            return exists;
        }

        protected override long Internal_FileSize(string path)
        {
            string cleanedPath = CleanPath(path);
            // FileInfo.Length throws FileNotFoundException if the file does not exist.
            var fileInfo = new FileInfo(cleanedPath);
            return fileInfo.Length;
        }

        protected override string Internal_GetFileName(string path)
        {
            // The path is used as given, without CleanPath.
            return Path.GetFileName(path);
        }

        protected override string Internal_GetFileNameWithoutExtension(string path)
        {
            return Path.GetFileNameWithoutExtension(CleanPath(path));
        }

        protected override string Internal_GetFullPath(string path)
        {
            // Relative paths resolve against the process's current directory.
            return Path.GetFullPath(path);
        }

        protected override long Internal_ReadAllBytes(string path, IntPtr buffer, long size)
        {
            string cleanedPath = CleanPath(path);
            IntPtr file = fopen(cleanedPath, "rb");
            if (file == IntPtr.Zero)
                throw new IOException(string.Format("WindowsFile::ReadAllBytes( {0} ) - unable to open", cleanedPath));

            // With element size 1 the count read equals bytes read, which can be less than size. A
            // 10-byte file read with size 4096 returns 10, so buffer must hold at least size
            // bytes.
            long read = fread(buffer, (IntPtr)1, (IntPtr)(size), file);

            // The file is closed before the error check so the handle is released on the throwing
            // path too.
            fclose(file);

            if (read < 0)
                throw new IOException(string.Format("WindowsFile::ReadAllBytes( {0} ) - error {1:X} ({1})", cleanedPath, read));

            return read;
        }

        protected override string[] Internal_ReadAllLines(string path, System.Text.Encoding encoding = null)
        {
            // Uses File.ReadAllLines' own encoding detection, UTF-8 unless a byte-order mark says
            // otherwise, on the uncleaned path.
            return System.IO.File.ReadAllLines(path);
        }

        protected override string Internal_ReadAllText(string path)
        {
            return System.IO.File.ReadAllText(path);
        }

        protected override void Internal_Shutdown()
        {
            // nothing to do
        }
    }
}
