/*
 * Draws a solid rectangle whose top-left corner is the component's location and whose size comes
 * from setSize or from the component's data. If the border colour is visible, it then draws four
 * one-pixel strips along the inside edges. The border starts fully transparent, so only the fill
 * shows until a border colour is set.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FENRELIX
{
    /// <summary>
    /// A filled rectangle with a one-pixel border, from the location (its top-left corner).
    /// </summary>
    public class GUIComponentBox : GUIComponent
    {
        private Color m_borderColor = Color.TransparentWhite;
        private Color m_fillColor = Color.White;
        /// <summary>
        /// Starts at zero, so the box covers no area until a size is set.
        /// </summary>
        private Vector2 m_size;

        public GUIComponentBox(Vector2 location) : base(location)
        {
        }

        public override void ApplyData()
        {
            base.ApplyData();
            if (Data.Color != null) m_fillColor = Data.GetColor();
            if (Data.BackColor != null) m_borderColor = Data.GetBackColor();
            // A size is taken only when both dimensions are positive; otherwise the previous size
            // stays.
            if (Data.Width > 0f && Data.Height > 0f) setSize(Data.Width, Data.Height);
        }

        public void setColors(Color border, Color fill)
        {
            m_borderColor = border;
            m_fillColor = fill;
        }

        public void setSize(float width, float height)
        {
            m_size = new Vector2(width, height);
        }

        public override Rectangle getArea()
        {
            // Casting truncates, so a location X of 10.7 gives a rectangle X of 10.
            return new Rectangle((int)m_location.X, (int)m_location.Y, (int)m_size.X, (int)m_size.Y);
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            if (!m_isVisible || FadeOpacity <= 0f) return;
            RectangleF area = new RectangleF(m_location.X, m_location.Y, m_size.X, m_size.Y);
            DrawManager.DrawRectangle(spriteBatch, area, getDrawColor(m_fillColor));
            Color border = getDrawColor(m_borderColor);
            // This is checked after getDrawColor, so the border is skipped whenever the colour it
            // returns has zero alpha.
            if (border.A == 0) return;
            // The strips lie inside the area and overlap at the corners, so the box stays width by
            // height overall.
            DrawManager.DrawRectangle(spriteBatch, new RectangleF(area.X, area.Y, area.Width, 1f), border);
            DrawManager.DrawRectangle(spriteBatch, new RectangleF(area.X, area.Bottom - 1f, area.Width, 1f), border);
            DrawManager.DrawRectangle(spriteBatch, new RectangleF(area.X, area.Y, 1f, area.Height), border);
            DrawManager.DrawRectangle(spriteBatch, new RectangleF(area.Right - 1f, area.Y, 1f, area.Height), border);
        }
    }
}
