using System;
using System.Drawing;
using System.Windows.Forms;
using FENRELIX.Code.DataStructures;

namespace Editor
{
    /// <summary>
    /// A small window that selects the thing with the typed id and centres the camera on it.
    /// </summary>
    public class GoToBox : Form
    {
        private readonly MapData _mapData;
        private readonly TextBox _idBox;
        private readonly Label _statusLabel;

        public GoToBox(MapData mapData)
        {
            _mapData = mapData;
            Text = "Go To Id";
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(260, 66);

            _idBox = new TextBox { Location = new Point(10, 10), Width = 160 };
            var goButton = new Button { Text = "Go", Location = new Point(180, 8), Width = 70 };
            _statusLabel = new Label { Location = new Point(10, 40), AutoSize = true };
            goButton.Click += (s, e) => Go();
            Controls.AddRange(new Control[] { _idBox, goButton, _statusLabel });
            AcceptButton = goButton;
        }

        /// <summary>
        /// Selects the thing whose id the text is and centres on it; false when the text is not
        /// the id of a thing of the map.
        /// </summary>
        public static bool search(string text, MapData mapData)
        {
            int id;
            if (text == null || !int.TryParse(text.Trim(), out id) || mapData.getMapThing(id) == null)
            {
                return false;
            }
            MapEditor.SelectAndCenter(id);
            Program.getEditor().InvalidateRenderView();
            return true;
        }

        private void Go()
        {
            if (search(_idBox.Text, _mapData))
            {
                _statusLabel.Text = string.Empty;
            }
            else
            {
                _statusLabel.Text = "No thing with id \"" + _idBox.Text.Trim() + "\"";
            }
            _idBox.SelectAll();
            _idBox.Focus();
        }
    }
}
