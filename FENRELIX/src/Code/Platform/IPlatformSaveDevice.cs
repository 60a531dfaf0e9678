/*
 * Disposable save storage addressed by container, directory and file name. Save and Load each run
 * a FileAction on a stream, with Load returning a LoadResult. Backup restore, delete, existence,
 * path, timestamp and pattern listing complete it.
 */
using System;

namespace FENRELIX.Code.Platform
{
    public interface IPlatformSaveDevice : IDisposable
    {
        bool Save(SaveParams saveParams, FileAction saveAction);
        LoadResult Load(string containerName, string directory, string fileName, FileAction loadAction);

        bool HasBackup(string containerName, string directory, string fileName);
        RestoreResult Restore(string containerName, string directory, string fileName);

        bool Delete(string containerName, string directory, string fileName);
        bool FileExists(string containerName, string directory, string fileName);
        string FilePath(string containerName, string directory, string fileName);
        DateTime FileTimestamp(string containerName, string directory, string fileName);
        string[] GetFiles(string containerName, string directory, string pattern);
    }
}
