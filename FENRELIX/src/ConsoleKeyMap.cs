/*
 * Translates a key plus modifier into the character it types. The map is filled at type
 * initialization with a layout where, for example, Shift+2 gives '@'. SetCharacter and
 * UnsetCharacter change the one shared static map at runtime, so every caller sees those edits.
 * GetRegisteredCharacters lists each distinct character the map can currently produce.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using FENRELIX;
using KeyModifier = FENRELIX.Debug.KeyModifier;

namespace FENRELIX
{
    public static class ConsoleKeyMap
    {
        /// <summary>
        /// The outer key is a key and the inner key is a modifier. UnsetCharacter drops an inner
        /// dictionary once it becomes empty, so an outer entry exists only while it maps at least
        /// one modifier.
        /// </summary>
        static Dictionary<Keys, Dictionary<KeyModifier, char>> mMap = new Dictionary<Keys, Dictionary<KeyModifier, char>>();

        static ConsoleKeyMap()
        {
            // Space has only a no-modifier entry, so Shift+Space is not found by GetCharacter.
            mMap[Keys.Space] = new Dictionary<KeyModifier, char>();
            mMap[Keys.Space][KeyModifier.None] = ' ';
            char[] symbols = new char[] { '!', '@', '#', '$', '%', '^', '&', '*', '(', ')' };
            // XNA's Keys values for the digit and letter keys equal the character codes of '0'-'9'
            // and 'A'-'Z', so the cast picks the matching key.
            for (char number = '0'; number <= '9'; number++)
            {
                mMap[(Keys)number] = new Dictionary<KeyModifier, char>();
                mMap[(Keys)number][KeyModifier.None] = number;
                // The symbols array starts with the symbol for '1', so the index is shifted by 9:
                // '1' gives (1+9)%10 = 0 → '!', and '0' gives (0+9)%10 = 9 → ')'.
                mMap[(Keys)number][KeyModifier.Shift] = symbols[(number - '0' + 9) % 10];
            }
            for (char letter = 'A'; letter <= 'Z'; letter++)
            {
                mMap[(Keys)letter] = new Dictionary<KeyModifier, char>();
                // Adding the space character's code 32 lowers the case: 'A' (65) becomes 'a' (97).
                mMap[(Keys)letter][KeyModifier.None] = (char)(letter + ' ');
                mMap[(Keys)letter][KeyModifier.Shift] = letter;
            }
            
            mMap[Keys.OemPipe] = new Dictionary<KeyModifier, char>();
            mMap[Keys.OemPipe][KeyModifier.None] = '\\';
            mMap[Keys.OemPipe][KeyModifier.Shift] = '|';

            mMap[Keys.OemOpenBrackets] = new Dictionary<KeyModifier, char>();
            mMap[Keys.OemOpenBrackets][KeyModifier.None] = '[';
            mMap[Keys.OemOpenBrackets][KeyModifier.Shift] = '{';

            mMap[Keys.OemCloseBrackets] = new Dictionary<KeyModifier, char>();
            mMap[Keys.OemCloseBrackets][KeyModifier.None] = ']';
            mMap[Keys.OemCloseBrackets][KeyModifier.Shift] = '}';

            mMap[Keys.OemComma] = new Dictionary<KeyModifier, char>();
            mMap[Keys.OemComma][KeyModifier.None] = ',';
            mMap[Keys.OemComma][KeyModifier.Shift] = '<';

            mMap[Keys.OemPeriod] = new Dictionary<KeyModifier, char>();
            mMap[Keys.OemPeriod][KeyModifier.None] = '.';
            mMap[Keys.OemPeriod][KeyModifier.Shift] = '>';

            mMap[Keys.OemSemicolon] = new Dictionary<KeyModifier, char>();
            mMap[Keys.OemSemicolon][KeyModifier.None] = ';';
            mMap[Keys.OemSemicolon][KeyModifier.Shift] = ':';

            mMap[Keys.OemQuestion] = new Dictionary<KeyModifier, char>();
            mMap[Keys.OemQuestion][KeyModifier.None] = '/';
            mMap[Keys.OemQuestion][KeyModifier.Shift] = '?';

            mMap[Keys.OemQuotes] = new Dictionary<KeyModifier, char>();
            mMap[Keys.OemQuotes][KeyModifier.None] = '\'';
            mMap[Keys.OemQuotes][KeyModifier.Shift] = '"';

            mMap[Keys.OemMinus] = new Dictionary<KeyModifier, char>();
            mMap[Keys.OemMinus][KeyModifier.None] = '-';
            mMap[Keys.OemMinus][KeyModifier.Shift] = '_';

            mMap[Keys.OemPlus] = new Dictionary<KeyModifier, char>();
            mMap[Keys.OemPlus][KeyModifier.None] = '=';
            mMap[Keys.OemPlus][KeyModifier.Shift] = '+';
        }

        /// <summary>
        /// Returns false and leaves ch unchanged when the key or that modifier has no entry, so
        /// callers should use ch only after a true result.
        /// </summary>
        public static bool GetCharacter(Keys key, KeyModifier mod, ref char ch)
        {
            if (!mMap.ContainsKey(key))
                return false;

            if (!mMap[key].ContainsKey(mod))
                return false;

            ch = mMap[key][mod];
            return true;
        }

        /// <summary>
        /// Adds the key's inner map on first use. An existing character for the same key and
        /// modifier is overwritten.
        /// </summary>
        public static void SetCharacter(Keys key, KeyModifier mod, char ch)
        {
            if (!mMap.ContainsKey(key))
                mMap.Add(key, new Dictionary<KeyModifier, char>());
            mMap[key][mod] = ch;
        }

        /// <summary>
        /// Returns '\0' when nothing was removed, which cannot be told apart from removing a
        /// mapping that was itself '\0'.
        /// </summary>
        public static char UnsetCharacter(Keys key, KeyModifier mod)
        {
            if (!mMap.ContainsKey(key))
                return '\0';

            if (!mMap[key].ContainsKey(mod))
                return '\0';

            char ch = mMap[key][mod];
            mMap[key].Remove(mod);
            if (mMap[key].Count == 0)
                mMap.Remove(key);
            return ch;
        }

        /// <summary>
        /// The Contains check keeps each character once, even when several key and modifier pairs
        /// produce it. The order follows dictionary enumeration.
        /// </summary>
        public static List<char> GetRegisteredCharacters()
        {
            List<char> characters = new List<char>();
            foreach (Keys key in mMap.Keys)
            {
                foreach (KeyModifier mod in mMap[key].Keys)
                    if (!characters.Contains(mMap[key][mod]))
                        characters.Add(mMap[key][mod]);
            }
            return characters;
        }
    }
}
