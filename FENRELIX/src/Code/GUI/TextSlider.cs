namespace FENRELIX.Code.GUI
{
    /// <summary>
    /// An option shown on a button as "label: value" that steps through a list of values. The
    /// label is the display name of the button's layout Text, else the label given.
    /// </summary>
    public class TextSlider
    {
        private readonly string m_label;
        private readonly string[] m_values;

        public GUIComponentButton Button { get; private set; }
        public int Index { get; private set; }

        public TextSlider(GUIComponentButton button, string label, string[] values)
        {
            Button = button;
            m_label = label;
            m_values = values;
            set(0);
        }

        public void set(int index)
        {
            if (m_values.Length == 0) return;
            Index = ((index % m_values.Length) + m_values.Length) % m_values.Length;
            string label = Button.Data.Text != null ? GameDataManager.GetDisplayName(Button.Data.Text) : m_label;
            Button.setText(label + ": " + m_values[Index]);
        }

        /// <summary>
        /// Steps to the next (1) or previous (-1) value, wrapping round.
        /// </summary>
        public void change(int direction)
        {
            set(Index + direction);
        }
    }
}
