using System.ComponentModel;

namespace Editor
{
    /// <summary>
    /// One open script tab of the script editor: the file it came from, its text until the tab is
    /// first shown (DataToLoad), then its editor control, and whether it has unsaved changes.
    /// </summary>
    class ScriptBlock : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private bool _unsaved;

        public string Id { get; set; }
        public string FilePath { get; set; }
        public string DataToLoad { get; set; }
        public bool ReadOnly { get; private set; }
        public bool Loaded { get; set; }
        /// <summary>Caret position to restore when the tab is first shown.</summary>
        public int LastPosition { get; set; }
        public ScriptScintilla scintilla;

        public bool Unsaved
        {
            get { return _unsaved; }
            set
            {
                if (_unsaved == value)
                    return;
                _unsaved = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DisplayText"));
            }
        }

        /// <summary>
        /// The name shown in the script list: "*" marks unsaved changes.
        /// </summary>
        public string DisplayText
        {
            get { return Id + (Unsaved ? " *" : "") + (ReadOnly ? " (read only)" : ""); }
        }

        public ScriptBlock(string id, string dataToLoad, bool readOnly)
        {
            Id = id;
            DataToLoad = dataToLoad;
            ReadOnly = readOnly;
        }

        public override string ToString()
        {
            return DisplayText;
        }
    }
}
