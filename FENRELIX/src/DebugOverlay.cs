using System;
using System.Collections.Generic;
using System.Text;
using FENRELIX.Code.GUI.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FENRELIX
{
    /// <summary>
    /// Developer text overlay. Lines are kept per category (the newest MaxLines of each);
    /// ConfigOptions.DebugDisplay picks the category drawn, and Console also shows the debug
    /// console's input line above its output.
    /// </summary>
    public static class DebugOverlay
    {
        public enum Category
        {
            None,
            Default,
            Console,
            Network,
            WINDOW_2,
        }

        public const float LineHeight = 16f;
        private const int MaxLines = 48;

        /// <summary>
        /// Guarded by a lock on itself in AddText and GetLines.
        /// </summary>
        private static readonly Dictionary<Category, Queue<string>> s_lines = new Dictionary<Category, Queue<string>>();
        private static readonly DebugConsole s_console = new DebugConsole();
        /// <summary>
        /// One builder serves every line in Draw. It is cleared and refilled for each line instead
        /// of a new string being built each time.
        /// </summary>
        private static readonly StringBuilder s_text = new StringBuilder(256);

        public static void AddText(string text)
        {
            AddText(text, Category.Default);
        }

        public static void AddText(string text, Category category)
        {
            lock (s_lines)
            {
                Queue<string> lines;
                if (!s_lines.TryGetValue(category, out lines))
                {
                    lines = new Queue<string>(MaxLines);
                    s_lines[category] = lines;
                }
                // At capacity, the oldest line goes before the new one is added. The 49th line
                // pushes out the first.
                if (lines.Count == MaxLines)
                    lines.Dequeue();
                lines.Enqueue(text);
            }
        }

        public static void AddText(string format, object arg0, Category category)
        {
            AddText(string.Format(format, arg0), category);
        }

        public static void AddText(string format, params object[] args)
        {
            AddText(string.Format(format, args), Category.Default);
        }

        /// <summary>
        /// The lines of a category, oldest first.
        /// </summary>
        public static string[] GetLines(Category category)
        {
            lock (s_lines)
            {
                Queue<string> lines;
                // ToArray copies the lines while the lock is held, so Draw iterates without the
                // lock. A category with no lines yet gives an empty array.
                return s_lines.TryGetValue(category, out lines) ? lines.ToArray() : new string[0];
            }
        }

        /// <summary>
        /// Feeds the keyboard to the debug console while it is shown.
        /// </summary>
        public static void Update(InputHandler input, float elapsedSeconds)
        {
            // Input reaches the console only while the Console category is selected, so typing
            // elsewhere does not feed it.
            if (ConfigOptions.DebugDisplay == Category.Console)
                s_console.Update(input, elapsedSeconds);
        }

        public static void Draw()
        {
            Category category = ConfigOptions.DebugDisplay;
            // With None selected, nothing is drawn and no font is looked up.
            if (category == Category.None)
                return;

            FontHandle fontHandle = Fonts.GetFont(Fonts.DebugSmall);
            DrawManager.StringDrawable drawable = DrawManager.getStringDrawable();
            drawable.Font = (SpriteFont)fontHandle;
            drawable.Scale = fontHandle.FontSizeRatio;
            drawable.Color = Color.White;
            drawable.OutlineThickness = 1;
            drawable.OutlineColor = Color.Black;
            drawable.ScreenSpace = true;
            drawable.Text = s_text;
            // Every line starts from the same drawable at (20, 20), and only its Y changes per
            // line.
            drawable.Location = new Vector2(20, 20);

            // The console is drawn before the category's lines, and the drawable is passed to it
            // by reference.
            if (category == Category.Console)
                s_console.Draw(ref drawable);

            foreach (string line in GetLines(category))
            {
                s_text.Length = 0;
                s_text.Append(line);
                DrawManager.DrawString(ref drawable);
                // Steps down by LineHeight, so the 48th line starts 47 × 16 = 752 pixels below the
                // first.
                drawable.Location.Y += LineHeight;
            }
        }
    }
}
