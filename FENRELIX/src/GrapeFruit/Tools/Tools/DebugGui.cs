using System.Text;
using FENRELIX;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GrapeFruit.Tools.Tools
{
    /// <summary>
    /// Immediate debug drawing for developer tools: each call draws once, this frame.
    /// </summary>
    public static class DebugGui
    {
        /// <summary>
        /// Draws text at a screen location in the small debug font, outlined in black.
        /// </summary>
        public static void DrawString(string text, Vector2 location, Color color)
        {
            FontHandle fontHandle = Fonts.GetFont(Fonts.DebugSmall);
            DrawManager.StringDrawable drawable = DrawManager.getStringDrawable();
            drawable.Font = (SpriteFont)fontHandle;
            drawable.Scale = fontHandle.FontSizeRatio;
            drawable.Text = new StringBuilder(text);
            drawable.Location = location;
            drawable.Color = color;
            drawable.OutlineThickness = 1;
            drawable.OutlineColor = Color.Black;
            drawable.ScreenSpace = true;
            DrawManager.DrawString(ref drawable);
        }
    }
}
