/*
 * Maps font names to stable handles and builds each SpriteFont only when it is first drawn with.
 * GetFont turns a name and size into a key such as "Debug/16", gives it the next slot in s_fonts
 * and s_keys, and returns a handle holding that index. GetSpriteFont later reads the key back from
 * s_keys to recover the name and size, then rasterises the font into that same slot. Both lists
 * start with a null entry, so index 0 never names a real font. Every access to the lists and the
 * handle map is made under a lock on s_fonts.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

namespace FENRELIX
{
    /// <summary>
    /// The game's fonts by name, rasterised from the system's fonts (DejaVu on Linux) when first
    /// asked for: sans-serif for the text fonts, monospace for the debug and typewriter ones. A
    /// name with a size makes (and caches) that size.
    /// </summary>
    public static class Fonts
    {
        public const string Conversation = "Conversation";
        public const string Debug = "Debug";
        public const string DebugSmall = "DebugSmall";
        public const string SmallLetters = "SmallLetters";
        public const string ThoughtBubble = "ThoughtBubble";
        public const string UiText = "UiText";

        private const string Sans = "DejaVu Sans";
        private const string Mono = "DejaVu Sans Mono";

        private struct FontDef
        {
            public string Family;
            public int Size;
            public bool Bold;
        }

        /// <summary>
        /// Names missing from this table still work: GetFont(name) falls back to 24 px and
        /// GetSpriteFont to non-bold sans-serif.
        /// </summary>
        private static readonly Dictionary<string, FontDef> s_defs = new Dictionary<string, FontDef>
        {
            { Conversation, new FontDef { Family = Sans, Size = 28 } },
            { Debug, new FontDef { Family = Mono, Size = 16 } },
            { DebugSmall, new FontDef { Family = Mono, Size = 12 } },
            { SmallLetters, new FontDef { Family = Sans, Size = 18 } },
            { ThoughtBubble, new FontDef { Family = Sans, Size = 24 } },
            { UiText, new FontDef { Family = Sans, Size = 24 } },
            { "MonospaceTypewriterBold", new FontDef { Family = Mono, Size = 20, Bold = true } },
        };

        /// <summary>
        /// Slot i holds the font for handle index i, or null until it is rasterised; the leading
        /// null reserves index 0 as invalid.
        /// </summary>
        private static readonly List<SpriteFont> s_fonts = new List<SpriteFont> { null };
        private static readonly Dictionary<string, FontHandle> s_handles = new Dictionary<string, FontHandle>();
        private static string s_lang = "en";

        /// <summary>
        /// Latin with its supplements, Greek and Cyrillic, plus common punctuation.
        /// </summary>
        private static readonly KeyValuePair<char, char>[] s_ranges =
        {
            new KeyValuePair<char, char>(' ', '~'),
            new KeyValuePair<char, char>('\u00A0', '\u017F'),
            new KeyValuePair<char, char>('\u0391', '\u03C9'),
            new KeyValuePair<char, char>('\u0400', '\u045F'),
            new KeyValuePair<char, char>('\u2010', '\u2026'),
        };

        public static void Init(string lang)
        {
            s_lang = lang;
        }

        /// <summary>
        /// After a language change: fonts are made again on next use. Handles stay valid.
        /// </summary>
        public static void ReInit(string lang)
        {
            lock (s_fonts)
            {
                s_lang = lang;
                // Starting at 1 keeps the reserved slot; keys and handles are left alone, so each
                // handle maps to the same name and size afterwards and is rebuilt on its next use.
                for (int i = 1; i < s_fonts.Count; ++i)
                {
                    s_fonts[i] = null;
                }
            }
        }

        public static FontHandle GetFont(string name)
        {
            FontDef def;
            // For example "Debug" gives 16, and an unknown name gives 24.
            return GetFont(name, s_defs.TryGetValue(name, out def) ? def.Size : 24);
        }

        public static FontHandle GetFont(string name, int size)
        {
            // Each distinct name and size pair gets its own slot, so "Debug/16" and "Debug/20" are
            // cached separately.
            string key = name + "/" + size;
            lock (s_fonts)
            {
                FontHandle handle;
                if (!s_handles.TryGetValue(key, out handle))
                {
                    // The new index equals the count before the null is added, keeping s_fonts and
                    // s_keys the same length.
                    handle = new FontHandle(s_fonts.Count);
                    s_fonts.Add(null);
                    s_handles[key] = handle;
                    s_keys.Add(key);
                }
                return handle;
            }
        }

        /// <summary>
        /// Parallel to s_fonts: entry i is the key whose font lives in slot i.
        /// </summary>
        private static readonly List<string> s_keys = new List<string> { null };

        public static SpriteFont GetSpriteFont(FontHandle handle)
        {
            lock (s_fonts)
            {
                int index = handle.Index;
                if (index <= 0 || index >= s_fonts.Count)
                {
                    // Out-of-range handles fall back to UiText; calling GetFont here takes the
                    // lock on s_fonts again, which a C# lock allows on the same thread.
                    index = GetFont(UiText).Index;
                }
                if (s_fonts[index] == null)
                {
                    string key = s_keys[index];
                    // Splitting at the last slash keeps names that contain a slash intact, for
                    // example "A/B/24" gives the name "A/B" and the size 24.
                    int slash = key.LastIndexOf('/');
                    string name = key.Substring(0, slash);
                    int size = int.Parse(key.Substring(slash + 1));
                    FontDef def;
                    if (!s_defs.TryGetValue(name, out def))
                    {
                        def = new FontDef { Family = Sans };
                    }
                    s_fonts[index] = new SpriteFont(def.Family, size, def.Bold, s_ranges);
                    Log.Info("Font {0} made at {1}px for language {2}", name, size, s_lang);
                }
                return s_fonts[index];
            }
        }

        /// <summary>
        /// Fonts are rasterised at the size asked for, so they draw unscaled.
        /// </summary>
        public static float GetSizeRatio(FontHandle handle)
        {
            return 1f;
        }
    }
}
