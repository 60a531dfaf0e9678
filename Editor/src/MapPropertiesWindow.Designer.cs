namespace Editor
{
    partial class MapPropertiesWindow
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MapPropertiesWindow));
            this.pathBonusNumBox = new System.Windows.Forms.NumericUpDown();
            this.label2 = new System.Windows.Forms.Label();
            this.terrainColorDialog = new System.Windows.Forms.ColorDialog();
            this.label11 = new System.Windows.Forms.Label();
            this.brightnessNumBox = new System.Windows.Forms.NumericUpDown();
            this.playerStartFallCheckBox = new System.Windows.Forms.CheckBox();
            this.titleIdBox = new System.Windows.Forms.TextBox();
            this.titleIdLabel = new System.Windows.Forms.Label();
            this.mapHeightNumBox = new System.Windows.Forms.NumericUpDown();
            this.mapHeightLabel = new System.Windows.Forms.Label();
            this.mapWidthNumBox = new System.Windows.Forms.NumericUpDown();
            this.widthLabel = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.ambientLightColorButton = new System.Windows.Forms.Button();
            this._mapComboBox = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this._mapColorButton = new System.Windows.Forms.Button();
            this._originYNumBox = new System.Windows.Forms.NumericUpDown();
            this.label4 = new System.Windows.Forms.Label();
            this._originXNumBox = new System.Windows.Forms.NumericUpDown();
            this.label5 = new System.Windows.Forms.Label();
            this.ambientLightIntensityUpDown = new System.Windows.Forms.NumericUpDown();
            this.label6 = new System.Windows.Forms.Label();
            this.removeButton = new System.Windows.Forms.Button();
            this.label7 = new System.Windows.Forms.Label();
            this.backdropColorButton = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.pathBonusNumBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.brightnessNumBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.mapHeightNumBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.mapWidthNumBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._originYNumBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._originXNumBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ambientLightIntensityUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // pathBonusNumBox
            // 
            this.pathBonusNumBox.DecimalPlaces = 2;
            this.pathBonusNumBox.Increment = new decimal(new int[] { 1, 0, 0, 65536 });
            this.pathBonusNumBox.Location = new System.Drawing.Point(114, 181);
            this.pathBonusNumBox.Maximum = new decimal(new int[] { 9, 0, 0, 0 });
            this.pathBonusNumBox.Name = "pathBonusNumBox";
            this.pathBonusNumBox.Size = new System.Drawing.Size(63, 20);
            this.pathBonusNumBox.TabIndex = 90;
            this.pathBonusNumBox.Value = new decimal(new int[] { 1, 0, 0, 0 });
            this.pathBonusNumBox.ValueChanged += new System.EventHandler(this.pathBonusNumBox_ValueChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(20, 184);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(88, 13);
            this.label2.TabIndex = 89;
            this.label2.Text = "Pathfinder Bonus";
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(194, 148);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(94, 13);
            this.label11.TabIndex = 132;
            this.label11.Text = "Legacy Brightness";
            // 
            // brightnessNumBox
            // 
            this.brightnessNumBox.DecimalPlaces = 2;
            this.brightnessNumBox.Increment = new decimal(new int[] { 1, 0, 0, 131072 });
            this.brightnessNumBox.Location = new System.Drawing.Point(294, 146);
            this.brightnessNumBox.Maximum = new decimal(new int[] { 100, 0, 0, 131072 });
            this.brightnessNumBox.Name = "brightnessNumBox";
            this.brightnessNumBox.Size = new System.Drawing.Size(65, 20);
            this.brightnessNumBox.TabIndex = 131;
            this.brightnessNumBox.Value = new decimal(new int[] { 5, 0, 0, 65536 });
            this.brightnessNumBox.ValueChanged += new System.EventHandler(this.brightnessNumBox_ValueChanged);
            // 
            // playerStartFallCheckBox
            // 
            this.playerStartFallCheckBox.AutoSize = true;
            this.playerStartFallCheckBox.Location = new System.Drawing.Point(333, 49);
            this.playerStartFallCheckBox.Name = "playerStartFallCheckBox";
            this.playerStartFallCheckBox.Size = new System.Drawing.Size(99, 17);
            this.playerStartFallCheckBox.TabIndex = 133;
            this.playerStartFallCheckBox.Text = "Player Start Fall";
            this.playerStartFallCheckBox.UseVisualStyleBackColor = true;
            this.playerStartFallCheckBox.CheckedChanged += new System.EventHandler(this.playerStartFallCheckBox_CheckedChanged);
            // 
            // titleIdBox
            // 
            this.titleIdBox.Location = new System.Drawing.Point(113, 112);
            this.titleIdBox.Name = "titleIdBox";
            this.titleIdBox.Size = new System.Drawing.Size(164, 20);
            this.titleIdBox.TabIndex = 153;
            this.titleIdBox.TextChanged += new System.EventHandler(this.titleIdBox_TextChanged);
            // 
            // titleIdLabel
            // 
            this.titleIdLabel.AutoSize = true;
            this.titleIdLabel.Location = new System.Drawing.Point(44, 115);
            this.titleIdLabel.Name = "titleIdLabel";
            this.titleIdLabel.Size = new System.Drawing.Size(63, 13);
            this.titleIdLabel.TabIndex = 154;
            this.titleIdLabel.Text = "Map Title Id";
            // 
            // mapHeightNumBox
            // 
            this.mapHeightNumBox.Location = new System.Drawing.Point(113, 72);
            this.mapHeightNumBox.Maximum = new decimal(new int[] { 99999, 0, 0, 0 });
            this.mapHeightNumBox.Name = "mapHeightNumBox";
            this.mapHeightNumBox.Size = new System.Drawing.Size(63, 20);
            this.mapHeightNumBox.TabIndex = 159;
            this.mapHeightNumBox.Value = new decimal(new int[] { 2048, 0, 0, 0 });
            this.mapHeightNumBox.ValueChanged += new System.EventHandler(this.mapHeightNumBox_ValueChanged);
            // 
            // mapHeightLabel
            // 
            this.mapHeightLabel.AutoSize = true;
            this.mapHeightLabel.Location = new System.Drawing.Point(69, 74);
            this.mapHeightLabel.Name = "mapHeightLabel";
            this.mapHeightLabel.Size = new System.Drawing.Size(38, 13);
            this.mapHeightLabel.TabIndex = 158;
            this.mapHeightLabel.Text = "Height";
            // 
            // mapWidthNumBox
            // 
            this.mapWidthNumBox.Location = new System.Drawing.Point(114, 46);
            this.mapWidthNumBox.Maximum = new decimal(new int[] { 99999, 0, 0, 0 });
            this.mapWidthNumBox.Name = "mapWidthNumBox";
            this.mapWidthNumBox.Size = new System.Drawing.Size(63, 20);
            this.mapWidthNumBox.TabIndex = 157;
            this.mapWidthNumBox.Value = new decimal(new int[] { 3840, 0, 0, 0 });
            this.mapWidthNumBox.ValueChanged += new System.EventHandler(this.mapWidthNumBox_ValueChanged);
            // 
            // widthLabel
            // 
            this.widthLabel.AutoSize = true;
            this.widthLabel.Location = new System.Drawing.Point(73, 48);
            this.widthLabel.Name = "widthLabel";
            this.widthLabel.Size = new System.Drawing.Size(35, 13);
            this.widthLabel.TabIndex = 156;
            this.widthLabel.Text = "Width";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(9, 212);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(98, 13);
            this.label1.TabIndex = 161;
            this.label1.Text = "Ambient Light Color";
            // 
            // ambientLightColorButton
            // 
            this.ambientLightColorButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.ambientLightColorButton.Location = new System.Drawing.Point(114, 207);
            this.ambientLightColorButton.Name = "ambientLightColorButton";
            this.ambientLightColorButton.Size = new System.Drawing.Size(75, 23);
            this.ambientLightColorButton.TabIndex = 160;
            this.ambientLightColorButton.UseVisualStyleBackColor = true;
            this.ambientLightColorButton.Click += new System.EventHandler(this.ambientLightColorButton_Click);
            // 
            // _mapComboBox
            // 
            this._mapComboBox.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.CustomSource;
            this._mapComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._mapComboBox.FormattingEnabled = true;
            this._mapComboBox.Location = new System.Drawing.Point(57, 12);
            this._mapComboBox.Name = "_mapComboBox";
            this._mapComboBox.Size = new System.Drawing.Size(252, 21);
            this._mapComboBox.Sorted = true;
            this._mapComboBox.TabIndex = 162;
            this._mapComboBox.SelectedIndexChanged += new System.EventHandler(this._mapComboBox_SelectedIndexChanged);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(20, 15);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(31, 13);
            this.label3.TabIndex = 163;
            this.label3.Text = "Map:";
            // 
            // _mapColorButton
            // 
            this._mapColorButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this._mapColorButton.Location = new System.Drawing.Point(333, 12);
            this._mapColorButton.Name = "_mapColorButton";
            this._mapColorButton.Size = new System.Drawing.Size(75, 23);
            this._mapColorButton.TabIndex = 164;
            this._mapColorButton.Text = "Map Color";
            this._mapColorButton.UseVisualStyleBackColor = true;
            this._mapColorButton.Click += new System.EventHandler(this.MapColorButton_Click);
            // 
            // _originYNumBox
            // 
            this._originYNumBox.Location = new System.Drawing.Point(243, 72);
            this._originYNumBox.Maximum = new decimal(new int[] { 1000000, 0, 0, 0 });
            this._originYNumBox.Minimum = new decimal(new int[] { 1000000, 0, 0, -2147483648 });
            this._originYNumBox.Name = "_originYNumBox";
            this._originYNumBox.Size = new System.Drawing.Size(63, 20);
            this._originYNumBox.TabIndex = 168;
            this._originYNumBox.ValueChanged += new System.EventHandler(this.OriginNumBox_ValueChanged);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(194, 74);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(44, 13);
            this.label4.TabIndex = 167;
            this.label4.Text = "Origin Y";
            // 
            // _originXNumBox
            // 
            this._originXNumBox.Location = new System.Drawing.Point(244, 46);
            this._originXNumBox.Maximum = new decimal(new int[] { 1000000, 0, 0, 0 });
            this._originXNumBox.Minimum = new decimal(new int[] { 1000000, 0, 0, -2147483648 });
            this._originXNumBox.Name = "_originXNumBox";
            this._originXNumBox.Size = new System.Drawing.Size(63, 20);
            this._originXNumBox.TabIndex = 166;
            this._originXNumBox.ValueChanged += new System.EventHandler(this.OriginNumBox_ValueChanged);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(194, 49);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(44, 13);
            this.label5.TabIndex = 165;
            this.label5.Text = "Origin X";
            // 
            // ambientLightIntensityUpDown
            // 
            this.ambientLightIntensityUpDown.DecimalPlaces = 2;
            this.ambientLightIntensityUpDown.Increment = new decimal(new int[] { 5, 0, 0, 131072 });
            this.ambientLightIntensityUpDown.Location = new System.Drawing.Point(113, 240);
            this.ambientLightIntensityUpDown.Maximum = new decimal(new int[] { 20, 0, 0, 0 });
            this.ambientLightIntensityUpDown.Name = "ambientLightIntensityUpDown";
            this.ambientLightIntensityUpDown.Size = new System.Drawing.Size(63, 20);
            this.ambientLightIntensityUpDown.TabIndex = 162;
            this.ambientLightIntensityUpDown.Value = new decimal(new int[] { 1, 0, 0, 0 });
            this.ambientLightIntensityUpDown.ValueChanged += new System.EventHandler(this.ambientLightIntensityUpDown_ValueChanged);
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(61, 242);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(46, 13);
            this.label6.TabIndex = 163;
            this.label6.Text = "Intensity";
            // 
            // removeButton
            // 
            this.removeButton.Location = new System.Drawing.Point(347, 237);
            this.removeButton.Name = "removeButton";
            this.removeButton.Size = new System.Drawing.Size(75, 23);
            this.removeButton.TabIndex = 169;
            this.removeButton.Text = "Remove";
            this.removeButton.UseVisualStyleBackColor = true;
            this.removeButton.Click += new System.EventHandler(this.removeButton_Click);
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(226, 212);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(80, 13);
            this.label7.TabIndex = 170;
            this.label7.Text = "Backdrop Color";
            // 
            // backdropColorButton
            // 
            this.backdropColorButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.backdropColorButton.Location = new System.Drawing.Point(312, 207);
            this.backdropColorButton.Name = "backdropColorButton";
            this.backdropColorButton.Size = new System.Drawing.Size(75, 23);
            this.backdropColorButton.TabIndex = 171;
            this.backdropColorButton.UseVisualStyleBackColor = true;
            this.backdropColorButton.Click += new System.EventHandler(this.backdropColorButton_Click);
            // 
            // MapPropertiesWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(424, 259);
            this.Controls.Add(this.backdropColorButton);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.removeButton);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.ambientLightIntensityUpDown);
            this.Controls.Add(this._originYNumBox);
            this.Controls.Add(this.label4);
            this.Controls.Add(this._originXNumBox);
            this.Controls.Add(this.label5);
            this.Controls.Add(this._mapColorButton);
            this.Controls.Add(this.label3);
            this.Controls.Add(this._mapComboBox);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.ambientLightColorButton);
            this.Controls.Add(this.mapHeightNumBox);
            this.Controls.Add(this.mapHeightLabel);
            this.Controls.Add(this.mapWidthNumBox);
            this.Controls.Add(this.widthLabel);
            this.Controls.Add(this.titleIdLabel);
            this.Controls.Add(this.titleIdBox);
            this.Controls.Add(this.playerStartFallCheckBox);
            this.Controls.Add(this.label11);
            this.Controls.Add(this.brightnessNumBox);
            this.Controls.Add(this.pathBonusNumBox);
            this.Controls.Add(this.label2);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(444, 301);
            this.MinimumSize = new System.Drawing.Size(444, 301);
            this.Name = "MapPropertiesWindow";
            this.Text = "Map Properties";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MapPropertiesWindow_FormClosed);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.MapPropertiesWindow_KeyDown);
            ((System.ComponentModel.ISupportInitialize)(this.pathBonusNumBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.brightnessNumBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.mapHeightNumBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.mapWidthNumBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._originYNumBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._originXNumBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ambientLightIntensityUpDown)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.NumericUpDown pathBonusNumBox;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ColorDialog terrainColorDialog;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.NumericUpDown brightnessNumBox;
        private System.Windows.Forms.CheckBox playerStartFallCheckBox;
        private System.Windows.Forms.TextBox titleIdBox;
        private System.Windows.Forms.Label titleIdLabel;
        private System.Windows.Forms.NumericUpDown mapHeightNumBox;
        private System.Windows.Forms.Label mapHeightLabel;
        private System.Windows.Forms.NumericUpDown mapWidthNumBox;
        private System.Windows.Forms.Label widthLabel;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button ambientLightColorButton;
        private System.Windows.Forms.ComboBox _mapComboBox;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Button _mapColorButton;
        private System.Windows.Forms.NumericUpDown _originYNumBox;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.NumericUpDown _originXNumBox;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.NumericUpDown ambientLightIntensityUpDown;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Button removeButton;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Button backdropColorButton;
    }
}
