using System.Collections.Generic;

namespace FENRELIX
{
    /// <summary>
    /// Table of atlas entries that TextureHandle indexes. Slot 0 stays empty for the null handle.
    /// Entries are added under a lock, since loads run on worker threads.
    /// </summary>
    public static class TextureHandleManager
    {
        private static TextureAtlasEntry[] s_entries = new TextureAtlasEntry[1024];
        private static int s_count = 1;
        private static readonly Dictionary<string, TextureHandle> s_byName = new Dictionary<string, TextureHandle>(System.StringComparer.OrdinalIgnoreCase);
        private static readonly object s_lock = new object();

        public static void Init(int capacity)
        {
            lock (s_lock)
            {
                s_entries = new TextureAtlasEntry[System.Math.Max(capacity, 2)];
                s_count = 1;
                s_byName.Clear();
            }
        }

        public static TextureAtlasEntry Get(TextureHandle handle)
        {
            int index = handle.Index;
            var entries = s_entries;
            return index > 0 && index < entries.Length ? entries[index] : null;
        }

        public static bool TryFind(string name, out TextureHandle handle)
        {
            lock (s_lock)
            {
                return s_byName.TryGetValue(name, out handle);
            }
        }

        /// <summary>
        /// Adds the entry under its name, or replaces the entry already held under that name so
        /// existing handles see the new texture.
        /// </summary>
        public static TextureHandle Add(TextureAtlasEntry entry)
        {
            lock (s_lock)
            {
                TextureHandle handle;
                if (s_byName.TryGetValue(entry.Name, out handle))
                {
                    s_entries[handle.Index] = entry;
                    return handle;
                }
                if (s_count == s_entries.Length)
                {
                    System.Array.Resize(ref s_entries, s_entries.Length * 2);
                }
                handle = new TextureHandle(s_count++);
                s_entries[handle.Index] = entry;
                s_byName[entry.Name] = handle;
                return handle;
            }
        }
    }
}
