using System;
using System.Linq;
using FENRELIX;
using ScintillaNET;

namespace Editor
{
    /// <summary>
    /// Offers the script words (actions, conditions, triggers, Lua keywords and parameter names)
    /// that start with the word being typed, once it is two characters long.
    /// </summary>
    public class ScriptAutoComplete
    {
        private const int MinLength = 2;
        private static string s_words;

        private static string Words
        {
            get
            {
                if (s_words == null)
                {
                    s_words = string.Join(" ", Enum.GetNames(typeof(ScriptAction.Action))
                        .Concat(Enum.GetNames(typeof(ScriptCondition.Condition)))
                        .Concat(Enum.GetNames(typeof(Script.Trigger)))
                        .Concat(ScriptLexer.LUA_RESERVED_WORDS)
                        .Concat(ScriptLexer.EXTRA_PARAMS)
                        .Concat(ScriptMeta.GetAllParams())
                        .Distinct());
                }
                return s_words;
            }
        }

        public void DoAutoComplete(Scintilla scintilla)
        {
            int position = scintilla.CurrentPos;
            int length = position - scintilla.NativeInterface.WordStartPosition(position, true);
            if (length < MinLength)
            {
                scintilla.AutoComplete.Cancel();
                return;
            }
            scintilla.AutoComplete.ListString = Words;
            scintilla.AutoComplete.Show(length);
        }
    }
}
