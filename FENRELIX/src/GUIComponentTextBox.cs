/*
 * Keeps raw text, parameters and a dirty flag, and builds wrapped lines from them only when they
 * are read. Every setter only marks the box dirty. Rebuild, reached from GetText, getArea, the
 * scroll bounds, tooltips and Draw, expands parameters and control symbols into m_stringBuilder
 * and splits the result into m_lines. Update re-reads a remembered text id when asked, steps
 * ParamValue toward ParamTarget, auto-scrolls and follows an attached thing. Draw then walks the
 * lines, skips those outside the height window and cuts the text at the revealed character count.
 */
using System;
using System.Collections.Generic;
using System.Text;
using FENRELIX.Code.GUI.Input;
using FENRELIX.Code.Things;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NLua;

namespace FENRELIX
{
    /// <summary>
    /// A block of text wrapped to the layout's Width and, with a Height, shown through a window of
    /// that height that scrolls: the scroll offset runs from 0 at the top to minus the maximum
    /// offset at the bottom. The raw text may hold parameters ("{0}", "{NAME}") filled from
    /// AddFirstParam/AddParam/SetLuaParam, and control symbols (Delims, e.g. "{CF}") shown as the
    /// bound key or button. UseReveal types the text out; AttachedTo makes a world text box that
    /// follows a thing. A text box that shows a text id remembers it so the text can be read again
    /// after the language changes.
    /// </summary>
    public class GUIComponentTextBox : GUIComponentText
    {
        /// <summary>
        /// Control symbols; Controls adds each control's TextSymbol.
        /// </summary>
        public static List<string> Delims = new List<string>();

        /// <summary>
        /// Values put in for "{key}" when the text is expanded; entries stay until clear.
        /// </summary>
        private readonly Dictionary<string, string> m_params = new Dictionary<string, string>();
        private string m_rawText = string.Empty;
        /// <summary>
        /// Lines from the last rebuild; they are stale while m_dirty is set, so read them only
        /// after Rebuild.
        /// </summary>
        private List<string> m_lines = new List<string>();
        /// <summary>
        /// Starts true so the first read builds the lines; any change to text, parameters, font or
        /// layout data sets it again.
        /// </summary>
        private bool m_dirty = true;
        /// <summary>
        /// Set by ReReadText and handled on the next Update, which reloads the remembered text id
        /// and then clears it.
        /// </summary>
        private bool m_reRead;
        /// <summary>
        /// Never positive: 0 shows the first line at the top, and values down to minus
        /// GetMaxScrollOffset move the lines up.
        /// </summary>
        private float m_scrollOffset;
        private string m_tooltipKey;
        private LuaTable m_tooltipData;

        public Thing AttachedTo { get; set; }
        public bool IsShell { get; set; }
        public float AutoScrollSpeed { get; set; }
        public bool BlockTooltip { get; set; }
        public float ParamTarget { get; set; }
        public string LastHelpTextId { get; private set; }

        /// <summary>
        /// The text belongs to Lua: SetLuaParam leaves it alone.
        /// </summary>
        public bool LockInLua { get; set; }

        /// <summary>
        /// UseReveal hides the text a character at a time instead of showing it.
        /// </summary>
        public bool InvertCharacterFade { get; set; }
        public string LastDescriptionId { get; private set; }

        public GUIComponentTextBox() : this(Vector2.Zero)
        {
        }

        public GUIComponentTextBox(Vector2 location) : base(location)
        {
            IsShell = true;
        }

        public override void ApplyData()
        {
            base.ApplyData();
            // Layout data can change the width, height or font, so the wrapped lines must be built
            // again.
            m_dirty = true;
        }

        #region Text

        public override string RawText
        {
            get { return m_rawText; }
        }

        public override void setText(string text)
        {
            // Null becomes empty so the length checks and Expand never see null; once
            // toUpperAlways has run, new text is upper-cased too.
            m_rawText = text ?? string.Empty;
            if (m_toUpper) m_rawText = m_rawText.ToUpperInvariant();
            // New text starts at the top, and a running reveal (m_revealed not negative) starts
            // over from the first character.
            m_scrollOffset = 0f;
            if (m_revealed >= 0f) m_revealed = 0f;
            m_dirty = true;
        }

        public override void addText(string text)
        {
            if (text == null) return;
            // Unlike setText, appending keeps the scroll offset and the reveal progress.
            m_rawText += m_toUpper ? text.ToUpperInvariant() : text;
            m_dirty = true;
        }

        public void SetText(string text)
        {
            setText(text);
        }

        public void AddLineBreak()
        {
            // Appends a backslash followed by n, not a newline character; Rebuild turns that pair
            // into a line break.
            addText("\\n");
        }

        public override bool HasText()
        {
            return m_rawText.Length > 0;
        }

        public override void toUpperAlways()
        {
            m_toUpper = true;
            m_rawText = m_rawText.ToUpperInvariant();
            m_dirty = true;
        }

        public string GetText()
        {
            // Returns the expanded text, with parameters and control symbols filled in, not the
            // raw text.
            Rebuild();
            return m_stringBuilder.ToString();
        }

        public void SetNumber(int number)
        {
            setText(number.ToString());
        }

        public void SetTextColor(Color color)
        {
            setTextColor(color);
        }

        public void SetFont(string fontName)
        {
            if (fontName != null) setFont(fontName);
            m_dirty = true;
        }

        public void Clear()
        {
            clear();
        }

        public override void clear()
        {
            // Besides the text, this drops the parameters, the remembered text ids (so ResetText
            // stops re-reading) and the tooltip.
            setText(string.Empty);
            m_params.Clear();
            LastHelpTextId = null;
            LastDescriptionId = null;
            m_tooltipKey = null;
            m_tooltipData = null;
        }

        /// <summary>
        /// Shows (and fades in) the description of a text id.
        /// </summary>
        public void ShowDescription(string id)
        {
            setText(GameDataManager.GetDescription(id));
            // Both ids are kept so ReReadTextImmediately can tell a description from a display
            // name and call the same method again.
            LastHelpTextId = id;
            LastDescriptionId = id;
            show();
            FadeIn();
        }

        /// <summary>
        /// Shows the display name of a text id.
        /// </summary>
        public override void ShowDisplayName(string id)
        {
            setText(GameDataManager.GetDisplayName(id));
            LastHelpTextId = id;
            LastDescriptionId = null;
            show();
        }

        /// <summary>
        /// Reads the shown text id again on the next update (after a language change).
        /// </summary>
        public void ReReadText()
        {
            m_dirty = true;
            m_reRead = true;
        }

        public override void ResetText()
        {
            // A box that shows a text id reloads it on the next Update; any other box leaves the
            // reset to the base class.
            if (LastHelpTextId != null) ReReadText();
            else base.ResetText();
        }

        public void ReReadTextImmediately()
        {
            if (LastHelpTextId != null)
            {
                string id = LastHelpTextId;
                // The show methods go through setText, so a re-read also resets the scroll and the
                // reveal and shows the box again.
                if (LastDescriptionId != null) ShowDescription(id);
                else ShowDisplayName(id);
            }
            // Cleared so Update does not reload every frame; Rebuild then wraps the new text at
            // once.
            m_reRead = false;
            Rebuild();
        }

        #endregion

        #region Parameters

        public void AddFirstParam(string value)
        {
            // Because Expand applies m_params first, this value wins over the rounded ParamValue
            // for "{0}".
            m_params["0"] = value;
            m_dirty = true;
        }

        public void AddParam(string name, string value)
        {
            m_params[name] = value;
            m_dirty = true;
        }

        public void SetLuaParam(string name, object value)
        {
            if (name == null || LockInLua) return;
            // A null value blanks the parameter; numbers use the invariant culture, so 1.5 is
            // always written "1.5".
            m_params[name] = value == null ? string.Empty : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
            m_dirty = true;
        }

        public void CopyParams(GUIComponentTextBox other)
        {
            foreach (KeyValuePair<string, string> param in other.m_params)
            {
                // Adds or overwrites by key; parameters this box has that the other lacks are
                // kept.
                m_params[param.Key] = param.Value;
            }
            m_dirty = true;
        }

        #endregion

        #region Tooltips

        public void SetupTooltip(string key, LuaTable data)
        {
            m_tooltipKey = key;
            m_tooltipData = data;
        }

        /// <summary>
        /// The tooltip text when location is over a line of the box and the box has a tooltip: the
        /// description of its tooltip key (or TooltipId); with the line's index, the key as the
        /// link and the line's area. Null otherwise.
        /// </summary>
        public string GetTooltipData(Vector2 location, out int line, out StringBuilder link, out Rectangle area)
        {
            line = -1;
            link = null;
            area = Rectangle.Empty;
            string key = m_tooltipKey ?? TooltipId;
            if (key == null || BlockTooltip || !IsPhysicallyVisible()) return null;
            Rebuild();
            Rectangle box = getArea();
            if (!box.Contains(location)) return null;
            float lineHeight = getLineHeight();
            // Line index from the height inside the box, allowing for scroll: with box.Y 100,
            // offset -40 and line height 20, a point at Y 130 gives (130-100+40)/20 = 3.
            line = lineHeight > 0f ? (int)((location.Y - box.Y - m_scrollOffset) / lineHeight) : 0;
            // A point below the last line maps to the last line; with no lines the result is
            // Max(0, -1) = 0.
            line = Math.Max(0, Math.Min(line, m_lines.Count - 1));
            area = new Rectangle(box.X, (int)(box.Y + m_scrollOffset + line * lineHeight), box.Width, (int)lineHeight);
            link = new StringBuilder(key);
            string text = GameDataManager.GetDescription(key);
            if (m_tooltipData != null)
            {
                foreach (object k in m_tooltipData.Keys)
                {
                    // Each key of the Lua table replaces its "{key}" placeholder in the
                    // description; a key with no placeholder changes nothing.
                    text = text.Replace("{" + k + "}", Convert.ToString(m_tooltipData[k], System.Globalization.CultureInfo.InvariantCulture));
                }
            }
            return text;
        }

        #endregion

        #region Scrolling and reveal

        public float GetScrollOffset()
        {
            return m_scrollOffset;
        }

        public float getScrollOffset()
        {
            return m_scrollOffset;
        }

        public float GetMaxScrollOffset()
        {
            Rebuild();
            // Without a set Height the box grows to fit all its lines, so there is nothing to
            // scroll.
            if (Data.Height <= 0f) return 0f;
            // The height of all lines beyond the visible height: 10 lines of 20 in a height of 120
            // at scale 1 give 200 - 120 = 80. Text that fits gives 0.
            return Math.Max(0f, m_lines.Count * getLineHeight() - Data.Height * getTotalScale());
        }

        public float getMaxScrollOffset()
        {
            return GetMaxScrollOffset();
        }

        /// <summary>
        /// Positive amounts scroll toward the top.
        /// </summary>
        public void Scroll(float amount)
        {
            // The maximum is worked out again on each call, so the offset comes back into range on
            // the next scroll after the text shrinks.
            m_scrollOffset = MathHelper.Clamp(m_scrollOffset + amount, -GetMaxScrollOffset(), 0f);
        }

        public void ScrollUp(float amount)
        {
            Scroll(amount);
        }

        public void ScrollDown(float amount)
        {
            Scroll(-amount);
        }

        public void scrollUp(float amount)
        {
            Scroll(amount);
        }

        public void scrollDown(float amount)
        {
            Scroll(-amount);
        }

        public void ScrollToFraction(float fraction)
        {
            // 0 is the top and 1 the bottom: with a maximum of 80, 0.25 gives -20. Fractions
            // outside 0..1 are clamped.
            m_scrollOffset = -MathHelper.Clamp(fraction, 0f, 1f) * GetMaxScrollOffset();
        }

        #endregion

        #region Layout

        private float getLineHeight()
        {
            // Uses the same draw scale that Rebuild measures widths with.
            return Fonts.GetSpriteFont(_fontHandle).LineSpacing * getDrawScale();
        }

        private string Expand(string text)
        {
            foreach (KeyValuePair<string, string> param in m_params)
            {
                text = text.Replace("{" + param.Key + "}", param.Value);
            }
            // Any "{0}" still left shows ParamValue rounded to even, so 2.5 becomes 2.
            if (text.Contains("{0}")) text = text.Replace("{0}", ((int)Math.Round(ParamValue)).ToString());
            // Delims holds the symbols only once Controls has set up its scheme.
            if (text.IndexOf('{') >= 0 && Delims.Exists(symbol => text.Contains(symbol)))
            {
                // Each symbol found is replaced by the bound input in brackets: the mouse or key
                // name when ConfigOptions.UseMouse is set, otherwise the gamepad button.
                foreach (RemappableControl control in Controls.Scheme)
                {
                    if (control.TextSymbol == null || !text.Contains(control.TextSymbol)) continue;
                    string name = ConfigOptions.UseMouse ? control.GetMouseOrKeyButtonName() : control.GetGamepadButtonName();
                    text = text.Replace(control.TextSymbol, "[" + name + "]");
                }
            }
            return text;
        }

        /// <summary>
        /// Expands the raw text into m_stringBuilder and wraps it into lines at the layout's width.
        /// </summary>
        private void Rebuild()
        {
            // Draw and getArea call this every frame, so it returns at once when nothing has
            // changed.
            if (!m_dirty) return;
            m_dirty = false;
            string text = Expand(m_rawText);
            m_stringBuilder.Length = 0;
            m_stringBuilder.Append(text);
            m_lines.Clear();
            SpriteFont font = Fonts.GetSpriteFont(_fontHandle);
            float scale = getDrawScale();
            // The wrap width is the layout Width at total scale, else MaxWidth, else no limit,
            // which keeps each paragraph on one line.
            float maxWidth = Data.Width > 0f ? Data.Width * getTotalScale() : (Data.MaxWidth > 0f ? Data.MaxWidth : float.MaxValue);
            // The escaped pair and real newlines both end a paragraph; every paragraph adds at
            // least one line, even an empty one.
            foreach (string paragraph in text.Replace("\\n", "\n").Split('\n'))
            {
                StringBuilder line = new StringBuilder();
                foreach (string word in paragraph.Split(' '))
                {
                    string candidate = line.Length == 0 ? word : line + " " + word;
                    // A word moves to a new line only when the current line already holds
                    // something, so a word wider than maxWidth gets a line of its own. With
                    // maxWidth 100 and "aa bb" measuring 120, "aa" is stored and "bb" starts the
                    // next line.
                    if (line.Length > 0 && font.MeasureString(candidate).X * scale > maxWidth)
                    {
                        m_lines.Add(line.ToString());
                        line.Length = 0;
                        line.Append(word);
                    }
                    else
                    {
                        line.Length = 0;
                        line.Append(candidate);
                    }
                }
                m_lines.Add(line.ToString());
            }
        }

        public override Rectangle getArea()
        {
            Rebuild();
            // Without a Width the box is as wide as the measured text; without a Height it is as
            // tall as all its lines.
            float width = Data.Width > 0f ? Data.Width * getTotalScale() : MeasureText().X;
            float height = Data.Height > 0f ? Data.Height * getTotalScale() : m_lines.Count * getLineHeight();
            return AreaAround(m_location + Offset * getDrawScale(), width, height, m_justification);
        }

        #endregion

        #region Update and draw

        public override void Update(float elapsedSeconds)
        {
            base.Update(elapsedSeconds);
            if (m_reRead) ReReadTextImmediately();
            // A ParamTarget of 0 turns this off. The amount passed is four times the gap, but at
            // least 1, per second: from 0 toward 100 at 1/60 s that is 400/60, about 6.7.
            if (ParamValue != ParamTarget && ParamTarget != 0f)
            {
                ParamValue = Functions.stepToward(ParamValue, ParamTarget, Math.Max(1f, Math.Abs(ParamTarget - ParamValue) * 4f) * elapsedSeconds);
                m_dirty = true;
            }
            // A positive speed scrolls toward the bottom, where the clamp in Scroll stops it.
            if (AutoScrollSpeed != 0f) ScrollDown(AutoScrollSpeed * elapsedSeconds);
            if (AttachedTo != null && !AttachedTo.IsDisposed)
            {
                // Once attached, the box uses world coordinates and sits at the thing's location
                // plus the layout offset; a disposed thing leaves it at its last place.
                m_useWorldLocation = true;
                m_location = AttachedTo.getLocation() + Data.GetOffset();
            }
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            Rebuild();
            if (!m_isVisible || FadeOpacity <= 0f || m_lines.Count == 0) return;
            float lineHeight = getLineHeight();
            Rectangle area = getArea();
            Vector2 location = getDrawLocation() + Offset * getDrawScale();
            location.Y += m_scrollOffset;
            // With no fixed height, centering lifts the block by half of all lines but one: three
            // lines of 20 start 20 higher.
            if (m_verticalJustification == VerticalJustification.CENTER && Data.Height <= 0f)
            {
                location.Y -= lineHeight * (m_lines.Count - 1) / 2f;
            }
            int remaining = RevealedCount(int.MaxValue);
            // An inverted fade shows fewer characters as m_revealed grows: a raw length of 50 with
            // 20 revealed leaves 30.
            if (m_revealed >= 0f && InvertCharacterFade) remaining = System.Math.Max(0, m_rawText.Length - (int)m_revealed);
            StringBuilder text = new StringBuilder();
            foreach (string line in m_lines)
            {
                if (remaining <= 0) break;
                // With a Height, only lines lying wholly inside the area, give or take half a
                // pixel, are drawn; lines outside still use up characters and height.
                bool inWindow = Data.Height <= 0f || (location.Y >= area.Top - 0.5f && location.Y + lineHeight <= area.Bottom + 0.5f);
                if (inWindow)
                {
                    text.Length = 0;
                    text.Append(line.Length > remaining ? line.Substring(0, remaining) : line);
                    doDraw(spriteBatch, text, location);
                }
                // Each line also counts one character for the space or break removed where it was
                // wrapped.
                remaining -= line.Length + 1;
                location.Y += lineHeight;
            }
        }

        #endregion
    }
}
