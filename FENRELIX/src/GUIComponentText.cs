/*
 * Keeps the text in a StringBuilder and works out lines, size and drawing from it each time.
 * getLines fills in "{0}", turns both line-break forms into real newlines and splits the result.
 * MeasureText and getArea size the whole block from those lines, while Draw walks them one at a
 * time and hands each to doDraw. An optional reveal counter, advanced in Update and reset by
 * setText, limits how many characters Draw passes on. Upper-casing happens when text is appended,
 * so the toUpper flag must be set before the text arrives.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FENRELIX
{
    /// <summary>
    /// A string drawn in a font at the component's location plus Offset, justified about it. The
    /// two characters backslash and n (or a newline) break lines, and "{0}" shows ParamValue
    /// rounded. With toUpperAlways every text set is upper-cased.
    /// </summary>
    public class GUIComponentText : GUIComponent
    {
        protected StringBuilder m_stringBuilder = new StringBuilder();
        protected FontHandle _fontHandle;
        protected Justification m_justification = Justification.LEFT;
        protected VerticalJustification m_verticalJustification = VerticalJustification.TOP;
        protected bool m_toUpper;

        /// <summary>
        /// Characters shown so far while revealing (UseReveal); negative: all.
        /// </summary>
        protected float m_revealed = -1f;

        /// <summary>
        /// Multiplied by the draw scale before being added to the location, so the offset scales
        /// with the text.
        /// </summary>
        public Vector2 Offset { get; set; }
        public float OutlineThickness { get; set; }
        public Color OutlineColor { get; set; }
        public float ShadowBlur { get; set; }
        public Color ShadowColor { get; set; }
        public Vector2 ShadowOffset { get; set; }
        public float ParamValue { get; set; }
        public float TextScale { get; set; }

        public GUIComponentText() : this(Vector2.Zero)
        {
        }

        public GUIComponentText(Vector2 location) : base(location)
        {
            _fontHandle = Fonts.GetFont(Fonts.UiText);
            // Transparent outline and shadow colours mean neither shows until one is given.
            OutlineColor = Color.TransparentBlack;
            ShadowColor = Color.TransparentBlack;
            TextScale = 1f;
        }

        public override void ApplyData()
        {
            base.ApplyData();
            m_justification = Data.Justification;
            m_verticalJustification = Data.VerticalJustification;
            TextScale = Data.TextScale;
            // The layout can only switch upper-casing on, never off. It is set before setText
            // below so the layout text arrives already upper-cased.
            if (Data.ToUpper) m_toUpper = true;
            if (Data.Font != null) setFont(Data.Font);
            if (Data.OutlineColor != null) OutlineColor = GameDataManager.GetColor(Data.OutlineColor);
            // A zero thickness in the layout leaves the current OutlineThickness unchanged.
            if (Data.OutlineThickness > 0f) OutlineThickness = Data.OutlineThickness;
            if (Data.Text != null) setText(GameDataManager.GetDisplayName(Data.Text));
        }

        #region Text

        public virtual void setText(string text)
        {
            m_stringBuilder.Length = 0;
            // Only restarts a reveal that is already on. Text without UseReveal stays fully shown
            // at -1.
            if (m_revealed >= 0f) m_revealed = 0f;
            addText(text);
        }

        public virtual void addText(string text)
        {
            if (text == null) return;
            // Null text is ignored. Upper-casing is applied per append, so text added before
            // toUpperAlways is not covered by it.
            m_stringBuilder.Append(m_toUpper ? text.ToUpperInvariant() : text);
        }

        public void AddText(string text)
        {
            addText(text);
        }

        public void ShowText(string text)
        {
            setText(text);
            show();
        }

        /// <summary>
        /// Shows the display name of a text id.
        /// </summary>
        public virtual void ShowDisplayName(string id)
        {
            setText(GameDataManager.GetDisplayName(id));
            show();
        }

        /// <summary>
        /// The text as set, before parameters are filled in.
        /// </summary>
        public virtual string RawText
        {
            get { return m_stringBuilder.ToString(); }
        }

        /// <summary>
        /// Types the text out from its start at the layout's RevealSpeed characters a second (60
        /// when unset); setting a new text starts again.
        /// </summary>
        public void UseReveal()
        {
            m_revealed = 0f;
        }

        /// <summary>
        /// How many characters to draw now.
        /// </summary>
        protected int RevealedCount(int length)
        {
            // For example, m_revealed 7.8 with a length of 20 gives 7. With the reveal off, the
            // full length is returned.
            return m_revealed >= 0f ? System.Math.Min(length, (int)m_revealed) : length;
        }

        public override void Update(float elapsedSeconds)
        {
            base.Update(elapsedSeconds);
            if (m_revealed >= 0f)
            {
                float speed = Data.RevealSpeed > 0f ? Data.RevealSpeed : 60f;
                // The counter grows by speed × seconds, so at 60 a second it reveals 3 characters
                // in 0.05 s. It is capped at RawText.Length + 1 so it stops growing.
                m_revealed = System.Math.Min(m_revealed + speed * elapsedSeconds, RawText.Length + 1);
            }
        }

        public void setNumber(int number)
        {
            setText(number.ToString());
        }

        public void addNumber(int number)
        {
            addText(number.ToString());
        }

        /// <summary>
        /// Adds a fraction (0.25) as a whole percentage ("25%").
        /// </summary>
        public void AddPercent(float fraction)
        {
            // Rounds to the nearest whole percent: 0.256 becomes 25.6, then 26, and "26%" is
            // appended.
            addText((int)Math.Round(fraction * 100f) + "%");
        }

        public string getText()
        {
            return m_stringBuilder.ToString();
        }

        public virtual bool HasText()
        {
            return m_stringBuilder.Length > 0;
        }

        public override void clear()
        {
            m_stringBuilder.Length = 0;
        }

        public virtual void toUpperAlways()
        {
            m_toUpper = true;
            // Existing text is rebuilt upper-cased, because addText only upper-cases text added
            // after the flag is set.
            string text = m_stringBuilder.ToString().ToUpperInvariant();
            m_stringBuilder.Length = 0;
            m_stringBuilder.Append(text);
        }

        #endregion

        #region Look

        public void setFont(string fontName)
        {
            _fontHandle = Fonts.GetFont(fontName);
        }

        public void setTextColor(Color color)
        {
            setColor(color);
        }

        public void setOutlineColor(Color color)
        {
            OutlineColor = color;
            // Giving a colour while the thickness is 0 or less sets the thickness to 2, so the
            // outline actually shows.
            if (OutlineThickness <= 0f) OutlineThickness = 2f;
        }

        public void setJustification(Justification justification)
        {
            m_justification = justification;
        }

        public void centerVertically()
        {
            m_verticalJustification = VerticalJustification.CENTER;
        }

        public override void ResetText()
        {
            if (Data.Text != null) setText(GameDataManager.GetDisplayName(Data.Text));
        }

        public void UseDefaultText(bool show = false)
        {
            if (Data.Text != null) setText(GameDataManager.GetDisplayName(Data.Text));
            if (show) this.show();
        }

        public void UseDefaultScale()
        {
            TextScale = Data.TextScale;
        }

        public void UseDefaultFont()
        {
            // Falls back to Fonts.UiText, the same font the constructor loads.
            setFont(Data.Font ?? Fonts.UiText);
        }

        public float getDrawScale()
        {
            // The component's total scale times TextScale. MeasureText, getArea, Draw and doDraw
            // all use it.
            return getTotalScale() * TextScale;
        }

        #endregion

        #region Drawing

        protected bool shouldDraw()
        {
            // Empty text is never drawn. A text of just "{0}" still counts as text and shows the
            // number.
            return m_isVisible && FadeOpacity > 0f && HasText();
        }

        /// <summary>
        /// The text with "{0}" replaced, split into its lines.
        /// </summary>
        protected List<string> getLines()
        {
            string text = m_stringBuilder.ToString();
            // ParamValue is rounded with Math.Round's default ties-to-even rule: 7.6 shows "8" and
            // 2.5 shows "2".
            if (text.Contains("{0}")) text = text.Replace("{0}", ((int)Math.Round(ParamValue)).ToString());
            // The two-character sequence backslash-n is turned into a newline before splitting, so
            // both forms break lines. There is always at least one line, possibly empty.
            return new List<string>(text.Replace("\\n", "\n").Split('\n'));
        }

        public Vector2 MeasureText()
        {
            SpriteFont font = Fonts.GetSpriteFont(_fontHandle);
            List<string> lines = getLines();
            float width = 0f;
            foreach (string line in lines)
            {
                width = Math.Max(width, font.MeasureString(line).X);
            }
            // Width is the widest line and height is LineSpacing times the line count, both
            // multiplied by the draw scale. The reveal counter is not taken into account.
            return new Vector2(width, font.LineSpacing * lines.Count) * getDrawScale();
        }

        public override Rectangle getArea()
        {
            Vector2 size = MeasureText();
            // Starts from m_location plus the scaled Offset, then moves up or left by the block's
            // size to match the justification.
            Vector2 location = m_location + Offset * getDrawScale();
            if (m_verticalJustification == VerticalJustification.CENTER) location.Y -= size.Y / 2f;
            else if (m_verticalJustification == VerticalJustification.BOTTOM) location.Y -= size.Y;
            if (m_justification == Justification.CENTER) location.X -= size.X / 2f;
            else if (m_justification == Justification.RIGHT) location.X -= size.X;
            // For example, a 101.3×40 block centred at x 200 starts at 149.35, truncated to 149,
            // with its width rounded up to 102.
            return new Rectangle((int)location.X, (int)location.Y, (int)Math.Ceiling(size.X), (int)Math.Ceiling(size.Y));
        }

        /// <summary>
        /// Draws one line of text at location, justified horizontally (and, centred vertically,
        /// about its middle).
        /// </summary>
        protected void doDraw(SpriteBatch spriteBatch, StringBuilder text, Vector2 location)
        {
            if (text.Length == 0) return;
            SpriteFont font = Fonts.GetSpriteFont(_fontHandle);
            Vector2 size = font.MeasureString(text);
            Vector2 origin = Vector2.Zero;
            if (m_justification == Justification.CENTER) origin.X = size.X / 2f;
            else if (m_justification == Justification.RIGHT) origin.X = size.X;
            if (m_verticalJustification == VerticalJustification.CENTER) origin.Y = size.Y / 2f;
            else if (m_verticalJustification == VerticalJustification.BOTTOM) origin.Y = size.Y;

            Color color = getDrawColor(m_color);
            float opacity = color.A / 255f;
            DrawManager.StringDrawable s = DrawManager.getStringDrawable();
            // Copied into a new StringBuilder, so Draw's reuse of its line buffer for the next
            // line cannot change text already handed to DrawManager.
            s.Text = new StringBuilder(text.ToString());
            s.Font = font;
            s.Location = location;
            s.Origin = origin;
            s.Color = color;
            s.Scale = getDrawScale();
            s.ScreenSpace = !m_useWorldLocation;
            s.OutlineThickness = OutlineThickness;
            // The outline and shadow alphas are multiplied by the text's alpha fraction so they
            // fade with it. For example, a fully opaque outline on half-faded text ends at half
            // opacity.
            s.OutlineColor = Functions.setOpacity(OutlineColor, OutlineColor.A / 255f * opacity);
            s.ShadowBlur = ShadowBlur;
            s.ShadowColor = Functions.setOpacity(ShadowColor, ShadowColor.A / 255f * opacity);
            s.ShadowOffset = ShadowOffset;
            DrawManager.DrawString(spriteBatch, s);
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            if (!shouldDraw()) return;
            float scale = getDrawScale();
            SpriteFont font = Fonts.GetSpriteFont(_fontHandle);
            // Line height in screen units; it also sets how far the first line moves for vertical
            // justification.
            float lineSpacing = font.LineSpacing * scale;
            List<string> lines = getLines();
            Vector2 location = getDrawLocation() + Offset * scale;
            if (m_verticalJustification == VerticalJustification.CENTER) location.Y -= lineSpacing * (lines.Count - 1) / 2f;
            else if (m_verticalJustification == VerticalJustification.BOTTOM) location.Y -= lineSpacing * (lines.Count - 1);
            StringBuilder line = new StringBuilder();
            // int.MaxValue means no reveal limit; otherwise this is the number of characters
            // revealed so far.
            int remaining = RevealedCount(int.MaxValue);
            foreach (string text in lines)
            {
                if (remaining <= 0) break;
                line.Length = 0;
                // A line longer than the remaining count is cut to the revealed characters.
                line.Append(text.Length > remaining ? text.Substring(0, remaining) : text);
                doDraw(spriteBatch, line, location);
                // Each line break counts as one character. For example, with 8 revealed, "HELLO"
                // draws in full leaving 2, and "WORLD" then shows "WO".
                remaining -= text.Length + 1;
                location.Y += lineSpacing;
            }
        }

        #endregion
    }
}
