namespace Editor
{
    partial class ConflictResolver
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.splitContainer = new System.Windows.Forms.SplitContainer();
            this.conflictBox = new System.Windows.Forms.GroupBox();
            this.conflictListBox = new System.Windows.Forms.ListBox();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.theirsBox = new System.Windows.Forms.GroupBox();
            this.theirChangesText = new System.Windows.Forms.RichTextBox();
            this.useTheirsButton = new System.Windows.Forms.Button();
            this.mineBox = new System.Windows.Forms.GroupBox();
            this.myChangesText = new System.Windows.Forms.RichTextBox();
            this.useMineButton = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer)).BeginInit();
            this.splitContainer.Panel1.SuspendLayout();
            this.splitContainer.Panel2.SuspendLayout();
            this.splitContainer.SuspendLayout();
            this.conflictBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.theirsBox.SuspendLayout();
            this.mineBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer
            // 
            this.splitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer.Location = new System.Drawing.Point(0, 0);
            this.splitContainer.Name = "splitContainer";
            this.splitContainer.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer.Panel1
            // 
            this.splitContainer.Panel1.Controls.Add(this.conflictBox);
            // 
            // splitContainer.Panel2
            // 
            this.splitContainer.Panel2.Controls.Add(this.splitContainer1);
            this.splitContainer.Size = new System.Drawing.Size(724, 607);
            this.splitContainer.SplitterDistance = 240;
            this.splitContainer.TabIndex = 0;
            // 
            // conflictBox
            // 
            this.conflictBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.conflictBox.Controls.Add(this.conflictListBox);
            this.conflictBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.conflictBox.ForeColor = System.Drawing.Color.DarkRed;
            this.conflictBox.Location = new System.Drawing.Point(10, 10);
            this.conflictBox.Margin = new System.Windows.Forms.Padding(10);
            this.conflictBox.Name = "conflictBox";
            this.conflictBox.Size = new System.Drawing.Size(704, 224);
            this.conflictBox.TabIndex = 0;
            this.conflictBox.TabStop = false;
            this.conflictBox.Text = "Conflicts";
            // 
            // conflictListBox
            // 
            this.conflictListBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.conflictListBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.conflictListBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.conflictListBox.FormattingEnabled = true;
            this.conflictListBox.IntegralHeight = false;
            this.conflictListBox.ItemHeight = 16;
            this.conflictListBox.Location = new System.Drawing.Point(6, 28);
            this.conflictListBox.Name = "conflictListBox";
            this.conflictListBox.Size = new System.Drawing.Size(690, 190);
            this.conflictListBox.TabIndex = 0;
            this.conflictListBox.SelectedIndexChanged += new System.EventHandler(this.conflictListBox_SelectedIndexChanged);
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.theirsBox);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.mineBox);
            this.splitContainer1.Size = new System.Drawing.Size(724, 363);
            this.splitContainer1.SplitterDistance = 352;
            this.splitContainer1.TabIndex = 0;
            // 
            // theirsBox
            // 
            this.theirsBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.theirsBox.Controls.Add(this.theirChangesText);
            this.theirsBox.Controls.Add(this.useTheirsButton);
            this.theirsBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.theirsBox.ForeColor = System.Drawing.Color.Blue;
            this.theirsBox.Location = new System.Drawing.Point(10, 3);
            this.theirsBox.Name = "theirsBox";
            this.theirsBox.Size = new System.Drawing.Size(339, 357);
            this.theirsBox.TabIndex = 0;
            this.theirsBox.TabStop = false;
            this.theirsBox.Text = "Theirs";
            // 
            // theirChangesText
            // 
            this.theirChangesText.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.theirChangesText.BackColor = System.Drawing.SystemColors.Control;
            this.theirChangesText.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.theirChangesText.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.theirChangesText.Location = new System.Drawing.Point(6, 25);
            this.theirChangesText.Margin = new System.Windows.Forms.Padding(6);
            this.theirChangesText.Name = "theirChangesText";
            this.theirChangesText.ReadOnly = true;
            this.theirChangesText.Size = new System.Drawing.Size(327, 278);
            this.theirChangesText.TabIndex = 4;
            this.theirChangesText.Text = "";
            // 
            // useTheirsButton
            // 
            this.useTheirsButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.useTheirsButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.useTheirsButton.Location = new System.Drawing.Point(6, 319);
            this.useTheirsButton.Name = "useTheirsButton";
            this.useTheirsButton.Size = new System.Drawing.Size(125, 29);
            this.useTheirsButton.TabIndex = 1;
            this.useTheirsButton.Text = "Use Theirs";
            this.useTheirsButton.UseVisualStyleBackColor = true;
            this.useTheirsButton.Click += new System.EventHandler(this.useTheirsButton_Click);
            // 
            // mineBox
            // 
            this.mineBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.mineBox.Controls.Add(this.myChangesText);
            this.mineBox.Controls.Add(this.useMineButton);
            this.mineBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.mineBox.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(192)))), ((int)(((byte)(0)))));
            this.mineBox.Location = new System.Drawing.Point(3, 3);
            this.mineBox.Name = "mineBox";
            this.mineBox.Size = new System.Drawing.Size(353, 357);
            this.mineBox.TabIndex = 0;
            this.mineBox.TabStop = false;
            this.mineBox.Text = "Mine";
            // 
            // myChangesText
            // 
            this.myChangesText.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.myChangesText.BackColor = System.Drawing.SystemColors.Control;
            this.myChangesText.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.myChangesText.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.myChangesText.Location = new System.Drawing.Point(6, 25);
            this.myChangesText.Margin = new System.Windows.Forms.Padding(6);
            this.myChangesText.Name = "myChangesText";
            this.myChangesText.ReadOnly = true;
            this.myChangesText.Size = new System.Drawing.Size(341, 278);
            this.myChangesText.TabIndex = 3;
            this.myChangesText.Text = "";
            // 
            // useMineButton
            // 
            this.useMineButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.useMineButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.useMineButton.Location = new System.Drawing.Point(234, 319);
            this.useMineButton.Name = "useMineButton";
            this.useMineButton.Size = new System.Drawing.Size(113, 29);
            this.useMineButton.TabIndex = 2;
            this.useMineButton.Text = "Use Mine";
            this.useMineButton.UseVisualStyleBackColor = true;
            this.useMineButton.Click += new System.EventHandler(this.useMineButton_Click);
            // 
            // ConflictResolver
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(724, 607);
            this.Controls.Add(this.splitContainer);
            this.Name = "ConflictResolver";
            this.Text = "ConflictResolver";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ConflictResolver_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.ConflictResolver_FormClosed);
            this.splitContainer.Panel1.ResumeLayout(false);
            this.splitContainer.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer)).EndInit();
            this.splitContainer.ResumeLayout(false);
            this.conflictBox.ResumeLayout(false);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.theirsBox.ResumeLayout(false);
            this.mineBox.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.SplitContainer splitContainer;
        private System.Windows.Forms.GroupBox conflictBox;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.GroupBox theirsBox;
        private System.Windows.Forms.GroupBox mineBox;
        private System.Windows.Forms.Button useTheirsButton;
        private System.Windows.Forms.Button useMineButton;
        private System.Windows.Forms.RichTextBox myChangesText;
        private System.Windows.Forms.RichTextBox theirChangesText;
        private System.Windows.Forms.ListBox conflictListBox;
    }
}
