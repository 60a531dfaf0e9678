/*
 * Keeps a disk cache under a folder in the user's Library/Caches path, where each cached data file
 * sits beside a ".cache" sidecar holding its hash, length and date. Initialize builds the single
 * instance, whose constructor scans that folder recursively and fills a dictionary keyed by path
 * relative to the folder. GetCachedFile opens the data file only when its key is in that
 * dictionary. A worker loop waits on addFileEvent, drains addFileQueue under its own lock and
 * writes each entry through HandleAddFileEntry, which takes the cachedFiles lock only around
 * dictionary changes.
 */
#define EXTRA_LOGGING

using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using FENRELIX.Code.Helpers;
using System.Security.Cryptography;
using System.Threading;


namespace FENRELIX
{   
    public class FileCache
    {
        /// <summary>
        /// Metadata for one cached file, in the same field order as the sidecar layout: 4-byte
        /// hash, 4-byte length and 8-byte ToBinary date, 16 bytes in all.
        /// </summary>
        private struct CacheEntry
        {
            public uint hash;
            public int fileLength;
            public DateTime fileDate;

            public CacheEntry(uint _hash, int _fileLength, DateTime _fileDate)
            {
                hash = _hash;
                fileLength = _fileLength;
                fileDate = _fileDate;
            }
        }

        /// <summary>
        /// One pending write: the relative key, its metadata and the bytes to store, carried
        /// through addFileQueue to the worker.
        /// </summary>
        struct AddFileEntry
        {
            public string filename;
            public CacheEntry cacheEntry;
            public byte[] buffer;

            public AddFileEntry(string _filename, CacheEntry _cacheEntry, byte[] _buffer)
            {
                filename = _filename;
                cacheEntry = _cacheEntry;
                buffer = _buffer;
            }
        }

        private static FileCache instance;
        /// <summary>
        /// Keys are paths relative to BasePath, such as "t/a.pvr"; the dictionary is also the lock
        /// object for every read or change of it.
        /// </summary>
        private Dictionary<string, CacheEntry> cachedFiles = new Dictionary<string, CacheEntry>(512);

        /// <summary>
        /// Path.Combine leaves ".." unresolved, so paths found during the scan start with this
        /// exact string and its length can be cut from them.
        /// </summary>
        private string BasePath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "../Library/Caches", "FileCache");
        /// <summary>
        /// An AutoResetEvent releases one wait per Set and then resets itself, so the worker drains
        /// the whole queue on each wake to pick up entries queued in between.
        /// </summary>
        public AutoResetEvent addFileEvent = new AutoResetEvent(false);
        private Queue<AddFileEntry> addFileQueue = new Queue<AddFileEntry>(16);
        /// <summary>
        /// The worker reads this only at the top of its outer loop, after the event has fired.
        /// </summary>
        private bool shuttingDown;


        private FileCache()
        {
            lock (cachedFiles)
            {
                cachedFiles.Clear();
                try
                {
                    if (!Directory.Exists(BasePath))
                    {
                        Directory.CreateDirectory(BasePath);
                    }
                    // If creating or scanning throws, the error is logged and the entries added
                    // before the exception remain.
                    PopulateCacheRecursive(BasePath);
                }
                catch (Exception e)
                {
                    Console.WriteLine("FileCache error: " + e.Message);
                }
            }
        }

        public static FileCache Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Instance stays null until this runs; each call replaces it with a freshly scanned cache.
        /// </summary>
        public static void Initialize()
        {
            instance = new FileCache();
        }

        public static void Shutdown()
        {
            if (Instance != null)
            {
                Instance.shuttingDown = true;
            }
        }

        private void PopulateCacheRecursive(string path)
        {
            foreach (string cacheFilename in Directory.GetFiles(path, "*.cache"))
            {
                // The data file's name is the sidecar's name without its extension, so
                // "a.pvr.cache" pairs with "a.pvr"; a sidecar whose data file is gone is skipped.
                string filename = Code.Helpers.FileFactory.GetFileNameWithoutExtension(cacheFilename);
                string fullPath = Path.Combine(path, filename);
                if (File.Exists(fullPath))
                {
                    CacheEntry cacheEntry = new CacheEntry();
                    bool succeeded = LoadCacheFile(cacheFilename, ref cacheEntry);
                    if (succeeded)
                    {
                        // remove leading base path
                        string localFilename = fullPath.Substring(BasePath.Length + 1);
                        cachedFiles.Add(localFilename, cacheEntry);
                    }
                }
            }
            foreach (string directory in Directory.GetDirectories(path))
            {
                PopulateCacheRecursive(directory);
            }
        }

        /// <summary>
        /// Note:  Caller should hold lock on cachedFiles
        /// </summary>
        /// <param name="cacheFilename"></param>
        /// <param name="cacheEntry"></param>
        /// <returns></returns>
        private bool LoadCacheFile(string cacheFilename, ref CacheEntry cacheEntry)
        {
            try
            {
                using (FileStream fileStream = File.OpenRead(cacheFilename))
                {
                    using (BinaryReader reader = new BinaryReader(fileStream))
                    {
                        cacheEntry.hash = reader.ReadUInt32();
                        // A sidecar shorter than 16 bytes makes a read throw, which is logged and
                        // reported as false, and the caller then ignores the partly filled entry.
                        cacheEntry.fileLength = reader.ReadInt32();
                        long dateBinary = reader.ReadInt64();
                        cacheEntry.fileDate = DateTime.FromBinary(dateBinary);
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(String.Format("Error loading cache file {0}: {1}", cacheFilename, e.Message));
            }
            return false;
        }

        private void SaveCacheFile(string filename, CacheEntry cacheEntry)
        {
            // cache filename = filename + ".cache"
            string cacheFilename = filename + ".cache";

            // serialize the cache entry
            using (FileStream fileStream = File.Create(cacheFilename))
            {
                using (BinaryWriter writer = new BinaryWriter(fileStream))
                {
                    // The write order must match the read order in LoadCacheFile; File.Create
                    // truncates any earlier sidecar.
                    writer.Write(cacheEntry.hash);
                    writer.Write(cacheEntry.fileLength);
                    writer.Write(cacheEntry.fileDate.ToBinary());
                    writer.Close();
                }
            }
        }

        public void Clear()
        {
            lock (cachedFiles)
            {
                cachedFiles.Clear();
                try
                {
                    // The whole folder goes, sidecars included; it is not recreated here, and
                    // HandleAddFileEntry recreates the directories it needs.
                    Directory.Delete(BasePath, true);
                }
                catch (Exception e)
                {
                    Console.WriteLine("FileCache error: " + e.Message);
                }
            }
        }

        public bool GetFileData(string filename, out uint hash, out int fileLength, out DateTime fileDate)
        {
            hash = 0;
            fileLength = 0;
            fileDate = new DateTime();
            return false;
        }

        public Stream GetCachedFile(string filename)
        {
            lock (cachedFiles)
            {
                // A key is only present once both its data file and sidecar exist; the caller owns
                // and must dispose the returned stream, and null means not cached.
                if (cachedFiles.ContainsKey(filename))
                {
                    string path = Path.Combine(BasePath, filename);
                    return File.OpenRead(path);
                }
            }

            return null;
        }

        /// <summary>
        /// Call this when the cached entry is out of date.  Will probably only happen
        /// at the developer's whim (new registered cached building, etc)
        /// </summary>
        public void AddFile(string filename, byte[] buffer, uint hash, DateTime fileDate)
        {

        }

        /// <summary>
        /// Note: Caller should not hold cachedFiles lock as this routine takes it itself
        /// </summary>
        /// <param name="addFileEntry"></param>
        private void HandleAddFileEntry(AddFileEntry addFileEntry)
        {
            // Removing the key first keeps GetCachedFile from opening a file while it is
            // rewritten; Remove on a missing key just returns false.
            lock (cachedFiles)
            {
                // remove the filename from the cache dictionary
                cachedFiles.Remove(addFileEntry.filename);
            }

            try
            {
                // generate full path
                string path = Path.Combine(BasePath, addFileEntry.filename);
                string cacheFilename = path + ".cache";

                // delete any cache file and cached file existing
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
                // Old files are deleted before writing, so if a later step throws the key stays
                // out of the dictionary and the entry counts as not cached.
                if (File.Exists(cacheFilename))
                {
                    File.Delete(cacheFilename);
                }

                // create any intermediary directories
                string directory = Path.GetDirectoryName(path);
                // Keys may contain subfolders, such as "t/a.pvr", which need their directory
                // before File.Create.
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                // write the cached file
                using (FileStream fileStream = File.Create(path))
                {
                    fileStream.Write(addFileEntry.buffer, 0, addFileEntry.buffer.Length);
                    fileStream.Close();
                }

                // write the cache file
                SaveCacheFile(path, addFileEntry.cacheEntry);

                // and finally add back to the dictionary
                lock (cachedFiles)
                {
                    // The key is added back only after both files are written.
                    cachedFiles.Add(addFileEntry.filename, addFileEntry.cacheEntry);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("FileCache error: " + e.Message);
            }
        }

        private void AddFileThreadProc()
        {
            AddFileEntry fileEntry;
            while (!shuttingDown)
            {
                addFileEvent.WaitOne();
                while (true)
                {
                    // The queue lock is held only to dequeue, so the file writes in
                    // HandleAddFileEntry do not block callers queuing new entries.
                    lock (addFileQueue)
                    {
                        if (addFileQueue.Count > 0)
                        {
                            fileEntry = addFileQueue.Dequeue();
                        }
                        else
                        {
                            break;
                        }
                    }
                    HandleAddFileEntry(fileEntry);
                    // Yields the thread briefly between entries while a long queue drains.
                    Thread.Sleep(1);
                }
            }
        }
    }
}
