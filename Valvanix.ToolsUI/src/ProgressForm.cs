/*
 * Fixed dialog with no close box that shows a caption over a continuous progress bar;
 * UpdateProgress changes both.
 */
using System;

namespace Valvanix.ToolsUI {
	public class ProgressForm : System.Windows.Forms.Form {
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ProgressBar saveProgressBar;
		private System.Windows.Forms.Label saveText;

		public ProgressForm(String label = "", Int32 percentage = 0) {
			InitializeComponent();
			UpdateProgress(label, percentage);
		}

		public void UpdateProgress(String label, Int32 percentage) {
			saveText.Text = label;
			// percentage must lie between 0 and 100, the bar's default range, or setting Value
			// throws.
			saveProgressBar.Value = percentage;
		}

		protected override void Dispose(bool disposing) {
			if (disposing && (components != null))
				components.Dispose();
			base.Dispose(disposing);
		}

		private void InitializeComponent() {
			this.saveProgressBar = new System.Windows.Forms.ProgressBar();
			this.saveText = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// saveProgressBar
			// 
			this.saveProgressBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.saveProgressBar.Location = new System.Drawing.Point(12, 38);
			this.saveProgressBar.Name = "saveProgressBar";
			this.saveProgressBar.Size = new System.Drawing.Size(440, 23);
			this.saveProgressBar.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
			this.saveProgressBar.TabIndex = 0;
			// 
			// saveText
			// 
			this.saveText.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.saveText.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.saveText.Location = new System.Drawing.Point(12, 9);
			this.saveText.Name = "saveText";
			this.saveText.Size = new System.Drawing.Size(440, 26);
			this.saveText.TabIndex = 1;
			this.saveText.Text = "aoeu";
			this.saveText.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// ProgressForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(464, 73);
			this.ControlBox = false;
			this.Controls.Add(this.saveText);
			this.Controls.Add(this.saveProgressBar);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "SaveProgressForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Saving";
			this.ResumeLayout(false);
		}
	}
}
