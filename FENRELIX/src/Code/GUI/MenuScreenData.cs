namespace FENRELIX.Code.GUI
{
    /// <summary>
    /// Screen-wide settings, read from the attributes of the root element of a screen's layout
    /// file.
    /// </summary>
    public class MenuScreenData
    {
        /// <summary>
        /// The screen's name (its class name unless the layout gives one).
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Played when the selection moves.
        /// </summary>
        public SoundCue SelectionSound { get; set; }

        /// <summary>
        /// The cursor shows over this screen even where it otherwise would not.
        /// </summary>
        public bool ForceShowCursor { get; set; }

        public bool ForceHideCursor { get; set; }

        /// <summary>
        /// Players keep control of their units while this screen is the top menu.
        /// </summary>
        public bool AllowUnitInput { get; set; }
    }
}
