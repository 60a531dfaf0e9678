using System.ComponentModel;
using System.Configuration;
using System.Drawing;
using System.Windows.Forms;

namespace Editor
{
    /// <summary>
    /// Edits the editor's user settings (grid size, selection and comment options) in a
    /// property grid. Changes apply at once and are saved when the window closes.
    /// </summary>
    public class SettingsWindow : EditorForm
    {
        public SettingsWindow(MapEditor mapEditor)
        {
            Text = "Editor Settings";
            ClientSize = new Size(380, 320);
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            ShowInTaskbar = false;

            // Only the user settings that are meant to be browsed are shown, not the stored
            // window places or the settings object's own properties.
            var grid = new PropertyGrid
            {
                Dock = DockStyle.Fill,
                ToolbarVisible = false,
                BrowsableAttributes = new AttributeCollection(BrowsableAttribute.Yes, new UserScopedSettingAttribute()),
                SelectedObject = Properties.Settings.Default,
            };
            grid.PropertyValueChanged += (s, e) => Program.getEditor().InvalidateRenderView();
            Controls.Add(grid);
        }

        public override string getName()
        {
            return "Settings";
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            Properties.Settings.Default.Save();
            MapEditor.onFormClosed(this);
            base.OnFormClosed(e);
        }
    }
}
