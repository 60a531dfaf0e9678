/*
 * Form filled by a PropertyGrid that edits the given AppSettings instance in place; edits go
 * straight to the object, and nothing is saved here.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace Valvanix.ToolsUI
{
	public class SettingsForm : Form
	{
		private IContainer components;
		private PropertyGrid settingsGrid;

		public SettingsForm(AppSettings settings)
		{
			InitializeComponent();
			settingsGrid.SelectedObject = settings;
		}
		
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
				components.Dispose();
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.settingsGrid = new System.Windows.Forms.PropertyGrid();
			this.SuspendLayout();
			// 
			// settingsGrid
			// 
			this.settingsGrid.Dock = System.Windows.Forms.DockStyle.Fill;
			this.settingsGrid.Location = new System.Drawing.Point(0, 0);
			this.settingsGrid.Name = "settingsGrid";
			this.settingsGrid.Size = new System.Drawing.Size(624, 442);
			this.settingsGrid.TabIndex = 0;
			// 
			// SettingsForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(624, 442);
			this.Controls.Add(this.settingsGrid);
			this.Name = "SettingsForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "SettingsForm";
			this.ResumeLayout(false);
		}
	}
}
