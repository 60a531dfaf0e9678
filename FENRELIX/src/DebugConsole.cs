/*
 * Keeps a single line of typed text in a fixed char buffer, edits it one key at a time, and on
 * Enter stores it in history and runs it as a command. HandleKey is the entry point for each key
 * press. It edits _input, steps through _history, fills _autocompleteList on Tab, or hands the
 * finished line to Parse. Parse tries words as a debug key action, a DebugFunctions static method,
 * or a ConfigOptions property to read or assign, and echoes the line to the overlay when nothing
 * matched. Draw renders the same _input and _autocompleteList state that HandleKey changes: the
 * line, a caret at its measured position, and any list of several candidates.
 */
using FENRELIX.Code.Helpers;
using FENRELIX.Code.Helpers.Text;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using FENRELIX.Code.GUI.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace FENRELIX
{
    /// <summary>
    /// Single-line text console with a caret, a 32-entry history and Tab completion over
    /// ConfigOptions properties and DebugFunctions methods.
    /// </summary>
    public sealed partial class DebugConsole
    {
        /// <summary>
        /// This is a mutable struct held in a field. Its methods must be called on _input directly,
        /// because calling them on a copy would lose the edit.
        /// </summary>
        private struct Input
        {
            /// <summary>
            /// Index in Text where the next character goes. Set, Clear, Insert, Delete, Backspace,
            /// Forward and Back each keep it between 0 and TextLength.
            /// </summary>
            public int CaretPosition;
            /// <summary>
            /// Count of live characters at the front of Text. Anything after it is stale and is
            /// ignored by ToString and Draw.
            /// </summary>
            public int TextLength;
            /// <summary>
            /// Allocated once in the _input initializer. Edits shift characters inside this array
            /// instead of building new strings.
            /// </summary>
            public char[] Text;

            /// <summary>
            /// The text must fit in the Text buffer. The caret moves to the end of the text.
            /// </summary>
            public void Set(string text)
            {
                TextLength = text.Length;
                CaretPosition = text.Length;
                // CopyTo throws ArgumentOutOfRangeException when text is longer than Text.
                text.CopyTo(0, Text, 0, TextLength);
            }

            public void Clear()
            {
                TextLength = 0;
                CaretPosition = 0;
            }

            /// <summary>
            /// Shifts the characters from the caret onward one place right, then writes c at the
            /// caret. For example, "ac" with caret 1 and c = 'b' copies 'c' to index 2 and gives
            /// "abc" with caret 2. Array.Copy handles the overlapping ranges correctly. Text must
            /// have room for one more character, or the copy or the store throws.
            /// </summary>
            public void Insert(char c)
            {
                if (CaretPosition != TextLength)
                {
                    Array.Copy(Text, CaretPosition, Text, CaretPosition + 1, TextLength - CaretPosition);
                    Text[CaretPosition] = c;
                }
                else
                {
                    Text[TextLength] = c;
                }

                ++TextLength;
                ++CaretPosition;
            }

            /// <summary>
            /// Removes the character under the caret and leaves the caret where it is. It does
            /// nothing at the end of the text.
            /// </summary>
            public void Delete()
            {
                if (CaretPosition == TextLength)
                {
                    return;
                }
                TextLength = Math.Max(TextLength - 1, 0);
                // With "abc" and caret 1, TextLength becomes 2 and one character is copied from
                // index 2 to index 1, which leaves "ac" with the caret still at 1.
                Array.Copy(Text, CaretPosition + 1, Text, CaretPosition, TextLength - CaretPosition);
            }

            public void Backspace()
            {
                if (CaretPosition == 0)
                {
                    return;
                }

                // Shifts everything from the caret one place left over the character before it.
                // With "abc" and caret 1, this copies "bc" to index 0, and then the length and
                // caret drop to 2 and 0.
                Array.Copy(Text, CaretPosition, Text, CaretPosition - 1, TextLength - CaretPosition);
                TextLength = Math.Max(TextLength - 1, 0);
                CaretPosition = Math.Max(CaretPosition - 1, 0);
            }

            public void Forward()
            {
                // Clamped to TextLength, so Right at the end of the text leaves the caret where it
                // is.
                CaretPosition = Math.Min(CaretPosition + 1, TextLength);
            }

            public void Back()
            {
                CaretPosition = Math.Max(CaretPosition - 1, 0);
            }

            public override string ToString()
            {
                // Builds a new string from the live part of the buffer, so the result stays valid
                // after later edits reuse the buffer.
                return new string(Text, 0, TextLength);
            }
        }

        /// <summary>
        /// Constants.MaxStringSize, the buffer size, is the most characters a command line can
        /// hold.
        /// </summary>
        private Input _input = new Input
        {
            CaretPosition = 0,
            TextLength = 0,
            Text = new char[Constants.MaxStringSize],
        };

        private Dictionary<Keys, float> _repeatTimer = new Dictionary<Keys, float>();
        /// <summary>
        /// Once 32 entries are stored, older entries give way to newer ones.
        /// </summary>
        private CircularBuffer<string> _history = new CircularBuffer<string>(32);
        /// <summary>
        /// Position in _history that Up and Down move through. Enter sets it to Count, and the
        /// arrow keys clamp it to the range 0 to Count - 1.
        /// </summary>
        private int _historyIndex;
        /// <summary>
        /// Names found by the last Tab press. Each Tab replaces the list, Enter clears it, and Draw
        /// shows it when it holds more than one name.
        /// </summary>
        private List<string> _autocompleteList = new List<string>();

        public DebugConsole()
        {
        }

        public static void ToggleDebugConsole()
        {
            // From Console this goes to None, and from any other category, None included, it goes
            // to Console.
            ConfigOptions.DebugDisplay = ConfigOptions.DebugDisplay == DebugOverlay.Category.Console ? DebugOverlay.Category.None : DebugOverlay.Category.Console;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void OutputText(string text)
        {
            // All console output goes to the overlay under the Console category, the one
            // ToggleDebugConsole switches on.
            DebugOverlay.AddText(text, DebugOverlay.Category.Console);
        }

        /// <summary>
        /// Editing keys change _input in place. Tab, Up, Down and Enter work on completion and
        /// history. Any other key becomes a character through KeyboardHandler.GetChar, which
        /// receives the shift state.
        /// </summary>
        private void HandleKey(in Keys key, bool shift)
        {
            switch (key)
            {
                case Keys.Delete:
                    _input.Delete();
                    break;

                case Keys.Back:
                    _input.Backspace();
                    break;

                case Keys.Right:
                    _input.Forward();
                    break;

                case Keys.Left:
                    _input.Back();
                    break;

                case Keys.Tab:
                    // Tab on an empty line does nothing, so any earlier candidate list stays on
                    // screen.
                    if (_input.TextLength > 0)
                    {
                        Autocomplete();
                    }
                    break;

                case Keys.Up:
                    if (_history.Count > 0)
                    {
                        // Up moves towards the oldest entry and stops at index 0. With 3 entries
                        // and the index at 3 after Enter, successive presses give 2, 1, 0 and then
                        // 0 again.
                        _historyIndex = Math.Max(_historyIndex - 1, 0);
                        var h = _history[_historyIndex];
                        _input.Set(h);
                    }
                    break;

                case Keys.Down:
                    var count = _history.Count;
                    if (count > 0)
                    {
                        // Down stops at Count - 1 and reloads that entry rather than clearing the
                        // line.
                        _historyIndex = Math.Min(_historyIndex + 1, count - 1);
                        var h = _history[_historyIndex];
                        _input.Set(h);
                    }
                    break;

                case Keys.Enter:
                    // ToString must run before Clear, because Clear sets TextLength to 0 and the
                    // copy would then be empty. Empty lines are stored in history as well.
                    var cmd = _input.ToString();
                    _history.Add(cmd);
                    // The index goes one past the newest entry, so the first Up press recalls the
                    // command just entered.
                    _historyIndex = _history.Count;
                    _input.Clear();
                    _autocompleteList.Clear();

                    Parse(cmd);
                    break;

                default:
                    var c = FENRELIX.Code.GUI.Input.KeyboardHandler.GetChar(key, shift, false, false);
                    // GetChar returns 0 for a key that has no character, and such presses are
                    // ignored.
                    if (c != 0)
                    {
                        _input.Insert(c);
                    }
                    break;
            }
        }

        /// <summary>
        /// Prefix match against the typed text, case sensitive. The input is replaced only when
        /// exactly one name matches; with several matches the list is shown by Draw instead.
        /// </summary>
        private void Autocomplete()
        {
            // A longer input never matches. Otherwise the first TextLength characters must be
            // equal, so typing "Deb" matches "DebugDisplay".
            bool IsMatch(string str)
            {
                if (_input.TextLength > str.Length)
                {
                    return false;
                }

                for (int i = 0; i < str.Length && i < _input.TextLength; ++i)
                {
                    if (str[i] != _input.Text[i])
                    {
                        return false;
                    }
                }
                return true;
            }

            _autocompleteList.Clear();

            // ConfigOptions names are listed first, then DebugFunctions names. A name found in
            // both is listed twice, so it can never count as the single match.
            var confProperties = ReflectionHelper.GetProperties(typeof(ConfigOptions), BindingFlags.Static | BindingFlags.Public);
            foreach (var prop in confProperties)
            {
                if (IsMatch(prop.Name))
                {
                    _autocompleteList.Add(prop.Name);
                }
            }

            var methods = ReflectionHelper.GetMethods(typeof(DebugFunctions), BindingFlags.Static | BindingFlags.Public);
            foreach (var method in methods)
            {
                if (IsMatch(method.Name))
                {
                    _autocompleteList.Add(method.Name);
                }
            }

            if (_autocompleteList.Count == 1)
            {
                // Set puts the caret after the completed name, so typing continues from the end.
                _input.Set(_autocompleteList[0]);
            }
        }

        private static bool ParseDebugAction(in Token token)
        {
            // Looks at every action in every inner dictionary of Debug.DebugKeyMap and runs the
            // first whose Name equals the token. The dictionary keys themselves are not consulted.
            foreach (var dict in Debug.DebugKeyMap.Values)
            {
                foreach (var a in dict.Values)
                {
                    if (token.EqualsString(a.Name))
                    {
                        a.Callback();
                        return true;
                    }
                }
            }

            return false;
        }

        private static bool ParseDebugFunction(in Token token)
        {
            // Only the boolean from RunStaticMethod decides success. The called method's own
            // result goes to the discard.
            var success = ReflectionHelper.RunStaticMethod(typeof(DebugFunctions), token.GetString(), out _);
            return success;
        }

        private static bool ParseConfigOption(in Token token, ref TextTokenizer tokenizer)
        {
            var cmdName = token.GetString();
            // Returning false before reading another token leaves the tokenizer where it was, so
            // Parse can go on from there.
            if (!ReflectionHelper.HasProperty(typeof(ConfigOptions), cmdName))
            {
                return false;
            }

            // The token after the option name is taken as its value, and its token type decides
            // how the value is converted.
            var subToken = tokenizer.Next();
            switch (subToken.Type)
            {
                case TokenType.Word:
                    var v = subToken.GetString();
                    try
                    {
                        // Word values are handed to SetStaticProperty as text. Any exception it
                        // throws is reported on the console instead of ending the command.
                        ReflectionHelper.SetStaticProperty(typeof(ConfigOptions), cmdName, v);
                        OutputText($"{cmdName} = {v}");
                    }
                    catch
                    {
                        OutputText($"Unable to set {cmdName} to {v}");
                    }
                    break;

                case TokenType.FloatingPoint:
                    var strv = subToken.GetString();
                    try
                    {
                        // InvariantCulture makes "0.5" parse the same way whatever the current
                        // culture's decimal separator is.
                        var fv = float.Parse(strv, CultureInfo.InvariantCulture);
                        var prop = ReflectionHelper.GetProperty(typeof(ConfigOptions), cmdName);
                        // Both the parse and the SetValue call sit inside the try, so a failure in
                        // either one is reported as "Unable to set".
                        prop.SetValue(null, fv);
                        OutputText($"{cmdName} = {strv}");
                    }
                    catch
                    {
                        OutputText($"Unable to set {cmdName} to {strv}");
                    }
                    break;

                case TokenType.Integer:
                    var strvi = subToken.GetString();
                    try
                    {
                        var iv = int.Parse(strvi, CultureInfo.InvariantCulture);
                        var prop = ReflectionHelper.GetProperty(typeof(ConfigOptions), cmdName);
                        prop.SetValue(null, iv);
                        OutputText($"{cmdName} = {strvi}");
                    }
                    catch
                    {
                        OutputText($"Unable to set {cmdName} to {strvi}");
                    }
                    break;

                // With no value after the option name, the current value is reported instead of
                // being changed.
                default:
                    var val = ReflectionHelper.GetStaticValue(typeof(ConfigOptions), cmdName);
                    OutputText($"{cmdName} = {val}");
                    break;
            }

            // Returns true whenever the name is a ConfigOptions property, even when setting it
            // failed, so Parse stops at this word.
            return true;
        }

        /// <summary>
        /// The first Word token is tried as a debug action, then as a DebugFunctions method, then
        /// as a ConfigOptions property, and the first hit ends parsing. Tokens that are not words
        /// are skipped.
        /// </summary>
        private static void Parse(string cmd)
        {
            var tokenizer = new TextTokenizer
            {
                At = 0,
                Text = cmd,
                Loc = Localization.Lang
            };

            var done = false;
            while (!done)
            {
                var tok = tokenizer.Next();
                switch (tok.Type)
                {
                    case TokenType.EndOfStream:
                        done = true;
                        break;

                    case TokenType.Word:
                        // Whitespace after the word is consumed here, so the Next call in
                        // ParseConfigOption returns the value token.
                        tokenizer.EatWhitespace();
                        // The order settles clashes: a name that is both a debug action and a
                        // DebugFunctions method runs only the action.
                        if (ParseDebugAction(in tok)) return;
                        if (ParseDebugFunction(in tok)) return;
                        if (ParseConfigOption(in tok, ref tokenizer)) return;
                        break;

                    default:
                        break;
                }
            }

            // Reached only when no word was handled, an empty line included. The raw line is then
            // echoed.
            OutputText(cmd);
        }

        /// <summary>
        /// Writes each row into the caller's Text builder and moves the caller's Location down one
        /// overlay row per row drawn, so the caller sees the advanced Y after the call.
        /// </summary>
        public void Draw(ref DrawManager.StringDrawable stringDrawable)
        {
            var font = stringDrawable.Font;
            var lineHeight = font.LineSpacing * stringDrawable.Scale;
            var caretOffset = Vector2.Zero;
            // With empty input the caret is drawn at the start of the line.
            if (_input.TextLength > 0)
            {
                var sb = stringDrawable.Text;
                sb.Length = 0;
                sb.Append(_input.Text, 0, _input.TextLength);
                DrawManager.DrawString(ref stringDrawable);

                // The width of the text up to CaretPosition, scaled like the drawn text, gives the
                // caret's x offset.
                caretOffset = font.MeasureString(sb, _input.CaretPosition) * stringDrawable.Scale;
            }
            var pos = stringDrawable.Location;
            pos.X += caretOffset.X;
            // The caret is a white bar 2 units wide and as tall as one scaled font line.
            var caretRect = new RectangleF(pos.X, pos.Y, 2, lineHeight);
            DrawManager.DrawRectangle(caretRect, Color.White);
            // Rows advance by DebugOverlay.LineHeight, not by the font's scaled line spacing used
            // for the caret height.
            stringDrawable.Location.Y += DebugOverlay.LineHeight;

            // A single match has already been put into the input, so the list is drawn only when
            // there are several candidates.
            if (_autocompleteList.Count > 1)
            {
                var sb = stringDrawable.Text;
                foreach (var item in _autocompleteList)
                {
                    sb.Length = 0;
                    sb.Append(item);
                    DrawManager.DrawString(ref stringDrawable);

                    stringDrawable.Location.Y += DebugOverlay.LineHeight;
                }
            }
        }
    }
}
