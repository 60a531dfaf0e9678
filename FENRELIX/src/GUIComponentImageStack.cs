/*
 * Reuses GUIComponentImage's drawing to draw several copies of one texture. It temporarily moves
 * m_location and swaps m_color for each copy, then restores both fields. The step between copies
 * is Spacing times the component's total scale, so the row keeps its proportions when the
 * component is scaled.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FENRELIX
{
    /// <summary>
    /// NumImages copies of one texture in a row from the location, Spacing apart: upward when
    /// vertical, rightward when horizontal. Copies from ColorSplitIndex on are drawn in
    /// SecondColor.
    /// </summary>
    public class GUIComponentImageStack : GUIComponentImage
    {
        public enum Direction
        {
            Horizontal,
            Vertical,
        }

        public Direction StackDirection { get; set; }
        public int NumImages { get; set; }
        public int ColorSplitIndex { get; set; }
        public Color SecondColor { get; set; }

        /// <summary>
        /// Backed by the layout data, so a Spacing attribute in the layout and code that sets this
        /// property change the same value.
        /// </summary>
        public float Spacing
        {
            get { return Data.Spacing; }
            set { Data.Spacing = value; }
        }

        public GUIComponentImageStack(Vector2 location) : base(location)
        {
            StackDirection = Direction.Horizontal;
            // int.MaxValue keeps every copy in the main colour until a split index is chosen.
            ColorSplitIndex = int.MaxValue;
            SecondColor = Color.White;
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            // The real location and colour are saved here because the loop below overwrites both
            // before each base.Draw.
            Vector2 location = m_location;
            Color color = m_color;
            // Vertical steps use negative Y, so copies go up the screen. For example, Spacing 20
            // at scale 1.5 gives a step of (0, -30), putting copy 2 at 60 above the first.
            Vector2 step = StackDirection == Direction.Vertical
                ? new Vector2(0f, -Spacing * getTotalScale())
                : new Vector2(Spacing * getTotalScale(), 0f);
            for (int i = 0; i < NumImages; i++)
            {
                m_location = location + step * i;
                // For example, with NumImages 5 and ColorSplitIndex 3, copies 0–2 use the
                // component colour and copies 3–4 use SecondColor.
                m_color = i < ColorSplitIndex ? color : SecondColor;
                base.Draw(spriteBatch);
            }
            // Restoring the fields keeps the loop from moving or recolouring the component for
            // later updates, area checks or draws.
            m_location = location;
            m_color = color;
        }
    }
}
