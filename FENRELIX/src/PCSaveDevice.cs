using System;
using System.IO;
using System.Linq;
using FENRELIX.Code.Platform;

namespace FENRELIX
{
    /// <summary>
    /// Save files in one folder on disk (RootDirectory). The container argument only names the
    /// save on other devices; here every file of a device sits in that folder, under the directory
    /// argument when one is given. A save is written to a temporary file and then moved into
    /// place; with KeepBackUps the file it replaces is kept beside it as "name.v.ext" (e.g.
    /// Profile1.v.sav), and Restore copies that backup back.
    /// </summary>
    public class PCSaveDevice : IPlatformSaveDevice
    {
        public const string BackupInfix = ".v";

        public string GameName { get; private set; }

        private string _rootDirectory;

        /// <summary>
        /// Defaults to "Saved Games/GameName" in the user's documents folder.
        /// </summary>
        public string RootDirectory
        {
            get { return _rootDirectory ?? Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Saved Games"), GameName); }
            set { _rootDirectory = value; }
        }

        public bool KeepBackUps { get; set; }

        public PCSaveDevice(string gameName)
        {
            GameName = gameName;
        }

        public string FilePath(string containerName, string directory, string fileName)
        {
            return Path.Combine(string.IsNullOrEmpty(directory) ? RootDirectory : Path.Combine(RootDirectory, directory), fileName);
        }

        public static string BackupPath(string path)
        {
            return Path.Combine(Path.GetDirectoryName(path), Path.GetFileNameWithoutExtension(path) + BackupInfix + Path.GetExtension(path));
        }

        public bool Save(SaveParams saveParams, FileAction saveAction)
        {
            string path = FilePath(saveParams.Container, saveParams.Directory, saveParams.FileName);
            string temp = path + ".tmp";
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                using (var stream = new FileStream(temp, FileMode.Create, FileAccess.Write))
                {
                    saveAction(stream);
                }
                if (File.Exists(path))
                {
                    if (KeepBackUps)
                        File.Copy(path, BackupPath(path), true);
                    File.Delete(path);
                }
                File.Move(temp, path);
                return true;
            }
            catch (Exception e)
            {
                Log.Error("Saving {0} failed: {1}", path, e.Message);
                return false;
            }
        }

        /// <summary>
        /// NotFound when there is no file; Corrupt when reading it throws.
        /// </summary>
        public LoadResult Load(string containerName, string directory, string fileName, FileAction loadAction)
        {
            string path = FilePath(containerName, directory, fileName);
            if (!File.Exists(path))
                return LoadResult.NotFound;
            try
            {
                using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    loadAction(stream);
                }
                return LoadResult.Loaded;
            }
            catch (Exception e)
            {
                Log.Error("Loading {0} failed: {1}", path, e.Message);
                return LoadResult.Corrupt;
            }
        }

        public bool HasBackup(string containerName, string directory, string fileName)
        {
            return File.Exists(BackupPath(FilePath(containerName, directory, fileName)));
        }

        /// <summary>
        /// Puts the backup in place of the file. An empty backup counts as Corrupt.
        /// </summary>
        public RestoreResult Restore(string containerName, string directory, string fileName)
        {
            string path = FilePath(containerName, directory, fileName);
            string backup = BackupPath(path);
            if (!File.Exists(backup))
                return RestoreResult.NotFound;
            try
            {
                if (new FileInfo(backup).Length == 0)
                    return RestoreResult.Corrupt;
                File.Copy(backup, path, true);
                return RestoreResult.Restored;
            }
            catch (Exception e)
            {
                Log.Error("Restoring {0} failed: {1}", path, e.Message);
                return RestoreResult.InternalError;
            }
        }

        /// <summary>
        /// True when the file is gone afterwards, including when it never existed.
        /// </summary>
        public bool Delete(string containerName, string directory, string fileName)
        {
            string path = FilePath(containerName, directory, fileName);
            try
            {
                if (File.Exists(path))
                    File.Delete(path);
                return true;
            }
            catch (Exception e)
            {
                Log.Error("Deleting {0} failed: {1}", path, e.Message);
                return false;
            }
        }

        public bool FileExists(string containerName, string directory, string fileName)
        {
            return File.Exists(FilePath(containerName, directory, fileName));
        }

        /// <summary>
        /// Last write time in UTC, or DateTime.MinValue for a missing file.
        /// </summary>
        public DateTime FileTimestamp(string containerName, string directory, string fileName)
        {
            string path = FilePath(containerName, directory, fileName);
            return File.Exists(path) ? File.GetLastWriteTimeUtc(path) : DateTime.MinValue;
        }

        /// <summary>
        /// Names (not paths) of the files matching the pattern, backups left out.
        /// </summary>
        public string[] GetFiles(string containerName, string directory, string pattern)
        {
            string folder = string.IsNullOrEmpty(directory) ? RootDirectory : Path.Combine(RootDirectory, directory);
            if (!Directory.Exists(folder))
                return new string[0];
            return Directory.GetFiles(folder, pattern)
                .Select(Path.GetFileName)
                .Where(name => !Path.GetFileNameWithoutExtension(name).EndsWith(BackupInfix, StringComparison.Ordinal))
                .ToArray();
        }

        public void Dispose()
        {
            // Nothing to release: every call opens and closes its own files.
        }
    }
}
