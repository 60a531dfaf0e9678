/*
 * Modal form that shows a label above a drop-down list of the given items. On OK it exposes the
 * chosen item through SelectedItem. Any other way of closing leaves DialogResult as Cancel and
 * SelectedItem null.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Valvanix.ToolsUI
{
	public class ComboBoxSelectionDialog : Form
	{
		//////////////////////////
		// Init

#region Init

		public object SelectedItem { get; private set; }
		
		public ComboBoxSelectionDialog(string label, object[] items)
		{
			this.InitializeComponent();
			// Preset so that closing the window without a button still counts as Cancel.
			this.DialogResult = DialogResult.Cancel;
			choiceLabel.Text = label;
			choiceBox.Items.AddRange(items);
			// Setting index 0 throws when items is empty, so callers must pass at least one item.
			choiceBox.SelectedIndex = 0;
		}

#endregion

		//////////////////////////
		// Events

#region Events

		private void okButton_Click(object sender, EventArgs e)
		{
			this.DialogResult = DialogResult.OK;
			// SelectedItem is assigned only on this path.
			SelectedItem = choiceBox.SelectedItem;
			this.Close();
		}

		private void cancelButton_Click(object sender, EventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;
			this.Close();
		}

#endregion

		//////////////////////////
		// Form Designer Stuff

#region Form Designer Stuff

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing && (components != null))
				components.Dispose();
			base.Dispose(disposing);
		}

#endregion

		//////////////////////////////
		// Implementation

#region Implementation

		private IContainer components;
		private ComboBox choiceBox;
		private Label choiceLabel;
		private Button cancelButton;
		private Button okButton;

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
        {
			this.choiceBox = new System.Windows.Forms.ComboBox();
			this.choiceLabel = new System.Windows.Forms.Label();
			this.cancelButton = new System.Windows.Forms.Button();
			this.okButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// choiceBox
			// 
			this.choiceBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.choiceBox.FormattingEnabled = true;
			this.choiceBox.Location = new System.Drawing.Point(16, 48);
			this.choiceBox.Name = "choiceBox";
			this.choiceBox.Size = new System.Drawing.Size(404, 28);
			this.choiceBox.TabIndex = 0;
			// 
			// choiceLabel
			// 
			this.choiceLabel.AutoSize = true;
			this.choiceLabel.Location = new System.Drawing.Point(12, 15);
			this.choiceLabel.Name = "choiceLabel";
			this.choiceLabel.Size = new System.Drawing.Size(117, 20);
			this.choiceLabel.TabIndex = 1;
			this.choiceLabel.Text = "Please choose:";
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(308, 99);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(112, 35);
			this.cancelButton.TabIndex = 2;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.UseVisualStyleBackColor = true;
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			// 
			// okButton
			// 
			this.okButton.Location = new System.Drawing.Point(190, 99);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(112, 35);
			this.okButton.TabIndex = 3;
			this.okButton.Text = "Ok";
			this.okButton.UseVisualStyleBackColor = true;
			this.okButton.Click += new System.EventHandler(this.okButton_Click);
			// 
			// ComboBoxSelectionDialog
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 20F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(432, 146);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.choiceLabel);
			this.Controls.Add(this.choiceBox);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Name = "ComboBoxSelectionDialog";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Select";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

#endregion
	}
}
