// Stand-in for the Steam Cloud save device: Steam is not running and no one is signed in, so
// nothing can be stored remotely; every save fails and every file is missing.
using System;

namespace FENRELIX.Code.Platform
{
    public sealed class SteamSaveDevice : IPlatformSaveDevice
    {
        /// <summary>
        /// maxSize is the cloud quota in bytes; with nothing stored it does not matter.
        /// </summary>
        public SteamSaveDevice(int maxSize)
        {
        }

        public bool Save(SaveParams saveParams, FileAction saveAction)
        {
            return false;
        }

        public LoadResult Load(string containerName, string directory, string fileName, FileAction loadAction)
        {
            return LoadResult.NotFound;
        }

        public bool HasBackup(string containerName, string directory, string fileName)
        {
            return false;
        }

        public RestoreResult Restore(string containerName, string directory, string fileName)
        {
            return RestoreResult.NotFound;
        }

        public bool Delete(string containerName, string directory, string fileName)
        {
            return false;
        }

        public bool FileExists(string containerName, string directory, string fileName)
        {
            return false;
        }

        /// <summary>
        /// Null: remote files have no local path.
        /// </summary>
        public string FilePath(string containerName, string directory, string fileName)
        {
            return null;
        }

        public DateTime FileTimestamp(string containerName, string directory, string fileName)
        {
            return DateTime.MinValue;
        }

        public string[] GetFiles(string containerName, string directory, string pattern)
        {
            return new string[0];
        }

        public void Dispose()
        {
        }
    }
}
