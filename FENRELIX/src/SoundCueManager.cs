using System.Collections.Generic;

namespace FENRELIX
{
    /// <summary>
    /// Hands out one shared SoundCue per cue name, so data read from many files refers to the same
    /// cue objects. Names compare case-insensitively.
    /// </summary>
    public static class SoundCueManager
    {
        private static readonly Dictionary<string, SoundCue> s_cues = new Dictionary<string, SoundCue>(System.StringComparer.OrdinalIgnoreCase);

        public static SoundCue InvalidCue { get { return SoundCue.InvalidCue; } }

        public static SoundCue GetSoundCue(string name)
        {
            if (string.IsNullOrEmpty(name))
                return SoundCue.InvalidCue;

            lock (s_cues)
            {
                SoundCue cue;
                if (!s_cues.TryGetValue(name, out cue))
                {
                    cue = new SoundCue(name);
                    s_cues.Add(name, cue);
                }
                return cue;
            }
        }

        /// <summary>
        /// Names of every cue handed out so far, sorted.
        /// </summary>
        public static List<string> GetCueNames()
        {
            lock (s_cues)
            {
                var names = new List<string>(s_cues.Keys);
                names.Sort(System.StringComparer.OrdinalIgnoreCase);
                return names;
            }
        }
    }
}
