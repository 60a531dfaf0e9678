using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FENRELIX
{
    /// <summary>
    /// A font of Fonts by index. FontSizeRatio is the requested size over the rasterised size, to
    /// scale text drawn and measured with the SpriteFont.
    /// </summary>
    public struct FontHandle
    {
        public readonly int Index;

        public FontHandle(int index)
        {
            Index = index;
        }

        public float FontSizeRatio => Fonts.GetSizeRatio(this);

        public Vector2 MeasureString(string text)
        {
            return Fonts.GetSpriteFont(this).MeasureString(text) * FontSizeRatio;
        }

        public static implicit operator SpriteFont(FontHandle handle)
        {
            return Fonts.GetSpriteFont(handle);
        }
    }
}
