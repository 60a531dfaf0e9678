using System;
using System.IO;
using System.Text;
using System.Xml;

namespace FENRELIX.Code.Platform
{
    /// <summary>
    /// Static front end over the platform's file system; the program installs one with
    /// Initialize before any file is read. Game paths may use either slash.
    /// </summary>
    public abstract class PlatformFile
    {
        private static PlatformFile s_service;

        #region Subclass API

        protected abstract void Internal_Initialize();
        protected abstract void Internal_Shutdown();
        protected abstract Stream Internal_CreateStream(string filename, FileType fileType);
        protected abstract bool Internal_DirectoryExists(string filename);
        protected abstract string[] Internal_DirectoryGetFiles(string path, string searchPattern = null);
        protected abstract bool Internal_FileExists(string filename);
        protected abstract long Internal_FileSize(string path);
        protected abstract string Internal_GetFileName(string path);
        protected abstract string Internal_GetFileNameWithoutExtension(string path);
        protected abstract string Internal_GetFullPath(string path);
        protected abstract long Internal_ReadAllBytes(string path, IntPtr buffer, long size);
        protected abstract string[] Internal_ReadAllLines(string path, Encoding encoding = null);
        protected abstract string Internal_ReadAllText(string path);

        #endregion

        #region Public API

        public static void Initialize(PlatformFile service)
        {
            s_service?.Internal_Shutdown();
            s_service = service;
            s_service.Internal_Initialize();
        }

        /// <summary>
        /// Puts the slashes in the platform's form and makes the path absolute, so "Content\a.xml"
        /// and "Content/a.xml" name one file.
        /// </summary>
        public static string CleanPath(string path)
        {
            char wrongSlash = Path.DirectorySeparatorChar == '\\' ? '/' : '\\';
            return Path.GetFullPath(path.Replace(wrongSlash, Path.DirectorySeparatorChar));
        }

        public static Stream CreateStream(string filename, FileType fileType = FileType.Data)
        {
            return s_service.Internal_CreateStream(filename, fileType);
        }

        /// <summary>
        /// An XML reader that never fetches external DTDs or entities; disposing it closes the file.
        /// </summary>
        public static XmlTextReader CreateXmlTextReader(string filename)
        {
            var reader = new XmlTextReader(CreateStream(filename));
            reader.XmlResolver = null;
            return reader;
        }

        public static bool DirectoryExists(string path)
        {
            return s_service.Internal_DirectoryExists(path);
        }

        public static string[] DirectoryGetFiles(string path, string searchPattern = null)
        {
            return s_service.Internal_DirectoryGetFiles(path, searchPattern);
        }

        public static bool FileExists(string filename)
        {
            return s_service.Internal_FileExists(filename);
        }

        public static string GetFileNameWithoutExtension(string path)
        {
            return s_service.Internal_GetFileNameWithoutExtension(path);
        }

        public static string GetFullPath(string path)
        {
            return s_service.Internal_GetFullPath(path);
        }

        #endregion
    }
}
