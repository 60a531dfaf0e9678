// Stands in for the ScintillaNET editor control (a Scintilla wrapper for WinForms): styles,
// indicators, markers and margins. Their settings are kept but not drawn (the text box shows
// plain text); the margin width is kept the same way.
using System.Collections.Generic;
using System.Drawing;

namespace ScintillaNET
{
    public class Style
    {
        public Color ForeColor { get; set; }
        public Color BackColor { get; set; }
        public Font Font { get; set; }
        public float Size { get; set; }
    }

    /// <summary>
    /// Styles by number; the named ones are Scintilla's predefined style numbers.
    /// </summary>
    public class StyleCollection
    {
        private readonly Dictionary<int, Style> _styles = new Dictionary<int, Style>();

        public Style this[int index]
        {
            get
            {
                Style style;
                if (!_styles.TryGetValue(index, out style))
                {
                    style = new Style();
                    _styles[index] = style;
                }
                return style;
            }
        }

        public Style Default { get { return this[32]; } }
        public Style LineNumber { get { return this[33]; } }
        public Style BraceLight { get { return this[34]; } }
        public Style BraceBad { get { return this[35]; } }
        public Style ControlChar { get { return this[36]; } }
        public Style IndentGuide { get { return this[37]; } }
        public Style CallTip { get { return this[38]; } }
        public Style LastPredefined { get { return this[39]; } }
        public Style Max { get { return this[127]; } }
    }

    public class Indicator
    {
        public Color Color { get; set; }
        public IndicatorStyle Style { get; set; }
        public bool IsDrawnUnder { get; set; }
    }

    public class Marker
    {
        public MarkerSymbol Symbol { get; set; }
        public Color ForeColor { get; set; }
        public Color BackColor { get; set; }
    }

    public class MarginInfo
    {
        public int Width { get; set; }
    }

    /// <summary>
    /// A numbered list of settings objects made on first use.
    /// </summary>
    public class SettingsList<T> where T : new()
    {
        private readonly Dictionary<int, T> _items = new Dictionary<int, T>();

        public T this[int index]
        {
            get
            {
                T item;
                if (!_items.TryGetValue(index, out item))
                {
                    item = new T();
                    _items[index] = item;
                }
                return item;
            }
        }
    }
}
