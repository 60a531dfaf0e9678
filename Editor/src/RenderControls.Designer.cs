namespace Editor
{
    partial class RenderControls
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
            this.blurLabel = new System.Windows.Forms.Label();
            this.blurStrengthUpDown = new System.Windows.Forms.NumericUpDown();
            this.blurDistanceUpDown = new System.Windows.Forms.NumericUpDown();
            this.strengthLabel = new System.Windows.Forms.Label();
            this.distanceLabel = new System.Windows.Forms.Label();
            this.bloomLabel = new System.Windows.Forms.Label();
            this.bloomComboBox = new System.Windows.Forms.ComboBox();
            this.resetButton = new System.Windows.Forms.Button();
            this.vignetteLabel = new System.Windows.Forms.Label();
            this.vignetteRadiusLabel = new System.Windows.Forms.Label();
            this.colorDialog = new System.Windows.Forms.ColorDialog();
            this.vignetteColorButton = new System.Windows.Forms.Button();
            this.vignetteRadiusUpDown = new System.Windows.Forms.NumericUpDown();
            this.vignetteAlphaUpDown = new System.Windows.Forms.NumericUpDown();
            this.vignetteAlphaLabel = new System.Windows.Forms.Label();
            this.enableCheckBox = new System.Windows.Forms.CheckBox();
            this.ambientColorButton = new System.Windows.Forms.Button();
            this.ambientLabel = new System.Windows.Forms.Label();
            this.ambientIntensityUpDown = new System.Windows.Forms.NumericUpDown();
            this.ambientIntensityLabel = new System.Windows.Forms.Label();
            this.ambientEnableCheckbox = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.blurStrengthUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.blurDistanceUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.vignetteRadiusUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.vignetteAlphaUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ambientIntensityUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // blurLabel
            // 
            this.blurLabel.AutoSize = true;
            this.blurLabel.Location = new System.Drawing.Point(12, 9);
            this.blurLabel.Name = "blurLabel";
            this.blurLabel.Size = new System.Drawing.Size(25, 13);
            this.blurLabel.TabIndex = 0;
            this.blurLabel.Text = "Blur";
            // 
            // blurStrengthUpDown
            // 
            this.blurStrengthUpDown.DecimalPlaces = 1;
            this.blurStrengthUpDown.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this.blurStrengthUpDown.Location = new System.Drawing.Point(139, 7);
            this.blurStrengthUpDown.Maximum = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.blurStrengthUpDown.Name = "blurStrengthUpDown";
            this.blurStrengthUpDown.Size = new System.Drawing.Size(57, 20);
            this.blurStrengthUpDown.TabIndex = 1;
            this.blurStrengthUpDown.ValueChanged += new System.EventHandler(this.blurStrengthUpDown_ValueChanged);
            // 
            // blurDistanceUpDown
            // 
            this.blurDistanceUpDown.DecimalPlaces = 1;
            this.blurDistanceUpDown.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this.blurDistanceUpDown.Location = new System.Drawing.Point(298, 7);
            this.blurDistanceUpDown.Maximum = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.blurDistanceUpDown.Name = "blurDistanceUpDown";
            this.blurDistanceUpDown.Size = new System.Drawing.Size(54, 20);
            this.blurDistanceUpDown.TabIndex = 2;
            this.blurDistanceUpDown.ValueChanged += new System.EventHandler(this.blurDistanceUpDown_ValueChanged);
            // 
            // strengthLabel
            // 
            this.strengthLabel.AutoSize = true;
            this.strengthLabel.Location = new System.Drawing.Point(86, 9);
            this.strengthLabel.Name = "strengthLabel";
            this.strengthLabel.Size = new System.Drawing.Size(47, 13);
            this.strengthLabel.TabIndex = 3;
            this.strengthLabel.Text = "Strength";
            // 
            // distanceLabel
            // 
            this.distanceLabel.AutoSize = true;
            this.distanceLabel.Location = new System.Drawing.Point(243, 9);
            this.distanceLabel.Name = "distanceLabel";
            this.distanceLabel.Size = new System.Drawing.Size(49, 13);
            this.distanceLabel.TabIndex = 4;
            this.distanceLabel.Text = "Distance";
            // 
            // bloomLabel
            // 
            this.bloomLabel.AutoSize = true;
            this.bloomLabel.Location = new System.Drawing.Point(12, 40);
            this.bloomLabel.Name = "bloomLabel";
            this.bloomLabel.Size = new System.Drawing.Size(36, 13);
            this.bloomLabel.TabIndex = 5;
            this.bloomLabel.Text = "Bloom";
            // 
            // bloomComboBox
            // 
            this.bloomComboBox.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
            this.bloomComboBox.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            this.bloomComboBox.FormattingEnabled = true;
            this.bloomComboBox.Location = new System.Drawing.Point(89, 37);
            this.bloomComboBox.Name = "bloomComboBox";
            this.bloomComboBox.Size = new System.Drawing.Size(263, 21);
            this.bloomComboBox.TabIndex = 6;
            this.bloomComboBox.SelectedIndexChanged += new System.EventHandler(this.bloomComboBox_SelectedIndexChanged);
            // 
            // resetButton
            // 
            this.resetButton.Location = new System.Drawing.Point(277, 136);
            this.resetButton.Name = "resetButton";
            this.resetButton.Size = new System.Drawing.Size(75, 23);
            this.resetButton.TabIndex = 7;
            this.resetButton.Text = "Reset";
            this.resetButton.UseVisualStyleBackColor = true;
            this.resetButton.Click += new System.EventHandler(this.resetButton_Click);
            // 
            // vignetteLabel
            // 
            this.vignetteLabel.AutoSize = true;
            this.vignetteLabel.Location = new System.Drawing.Point(12, 71);
            this.vignetteLabel.Name = "vignetteLabel";
            this.vignetteLabel.Size = new System.Drawing.Size(46, 13);
            this.vignetteLabel.TabIndex = 8;
            this.vignetteLabel.Text = "Vignette";
            // 
            // vignetteRadiusLabel
            // 
            this.vignetteRadiusLabel.AutoSize = true;
            this.vignetteRadiusLabel.Location = new System.Drawing.Point(86, 71);
            this.vignetteRadiusLabel.Name = "vignetteRadiusLabel";
            this.vignetteRadiusLabel.Size = new System.Drawing.Size(40, 13);
            this.vignetteRadiusLabel.TabIndex = 9;
            this.vignetteRadiusLabel.Text = "Radius";
            // 
            // vignetteColorButton
            // 
            this.vignetteColorButton.Location = new System.Drawing.Point(188, 66);
            this.vignetteColorButton.Name = "vignetteColorButton";
            this.vignetteColorButton.Size = new System.Drawing.Size(75, 23);
            this.vignetteColorButton.TabIndex = 11;
            this.vignetteColorButton.Text = "Color";
            this.vignetteColorButton.UseVisualStyleBackColor = true;
            this.vignetteColorButton.Click += new System.EventHandler(this.vignetteColorButton_Click);
            // 
            // vignetteRadiusUpDown
            // 
            this.vignetteRadiusUpDown.DecimalPlaces = 1;
            this.vignetteRadiusUpDown.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this.vignetteRadiusUpDown.Location = new System.Drawing.Point(132, 69);
            this.vignetteRadiusUpDown.Maximum = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.vignetteRadiusUpDown.Minimum = new decimal(new int[] {
            4,
            0,
            0,
            -2147483648});
            this.vignetteRadiusUpDown.Name = "vignetteRadiusUpDown";
            this.vignetteRadiusUpDown.Size = new System.Drawing.Size(43, 20);
            this.vignetteRadiusUpDown.TabIndex = 12;
            this.vignetteRadiusUpDown.ValueChanged += new System.EventHandler(this.vignetteRadiusUpDown_ValueChanged);
            // 
            // vignetteAlphaUpDown
            // 
            this.vignetteAlphaUpDown.DecimalPlaces = 1;
            this.vignetteAlphaUpDown.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this.vignetteAlphaUpDown.Location = new System.Drawing.Point(309, 69);
            this.vignetteAlphaUpDown.Maximum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.vignetteAlphaUpDown.Name = "vignetteAlphaUpDown";
            this.vignetteAlphaUpDown.Size = new System.Drawing.Size(43, 20);
            this.vignetteAlphaUpDown.TabIndex = 13;
            this.vignetteAlphaUpDown.ValueChanged += new System.EventHandler(this.vignetteAlphaUpDown_ValueChanged);
            // 
            // vignetteAlphaLabel
            // 
            this.vignetteAlphaLabel.AutoSize = true;
            this.vignetteAlphaLabel.Location = new System.Drawing.Point(269, 71);
            this.vignetteAlphaLabel.Name = "vignetteAlphaLabel";
            this.vignetteAlphaLabel.Size = new System.Drawing.Size(34, 13);
            this.vignetteAlphaLabel.TabIndex = 14;
            this.vignetteAlphaLabel.Text = "Alpha";
            // 
            // enableCheckBox
            // 
            this.enableCheckBox.Appearance = System.Windows.Forms.Appearance.Button;
            this.enableCheckBox.AutoSize = true;
            this.enableCheckBox.Location = new System.Drawing.Point(15, 136);
            this.enableCheckBox.Name = "enableCheckBox";
            this.enableCheckBox.Size = new System.Drawing.Size(50, 23);
            this.enableCheckBox.TabIndex = 15;
            this.enableCheckBox.Text = "Enable";
            this.enableCheckBox.UseVisualStyleBackColor = true;
            this.enableCheckBox.CheckedChanged += new System.EventHandler(this.enableCheckBox_CheckedChanged);
            // 
            // ambientColorButton
            // 
            this.ambientColorButton.Location = new System.Drawing.Point(89, 99);
            this.ambientColorButton.Name = "ambientColorButton";
            this.ambientColorButton.Size = new System.Drawing.Size(75, 23);
            this.ambientColorButton.TabIndex = 16;
            this.ambientColorButton.Text = "Color";
            this.ambientColorButton.UseVisualStyleBackColor = true;
            this.ambientColorButton.Click += new System.EventHandler(this.ambientColorButton_Click);
            // 
            // ambientLabel
            // 
            this.ambientLabel.AutoSize = true;
            this.ambientLabel.Location = new System.Drawing.Point(12, 104);
            this.ambientLabel.Name = "ambientLabel";
            this.ambientLabel.Size = new System.Drawing.Size(45, 13);
            this.ambientLabel.TabIndex = 17;
            this.ambientLabel.Text = "Ambient";
            // 
            // ambientIntensityUpDown
            // 
            this.ambientIntensityUpDown.DecimalPlaces = 1;
            this.ambientIntensityUpDown.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this.ambientIntensityUpDown.Location = new System.Drawing.Point(222, 102);
            this.ambientIntensityUpDown.Maximum = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.ambientIntensityUpDown.Name = "ambientIntensityUpDown";
            this.ambientIntensityUpDown.Size = new System.Drawing.Size(43, 20);
            this.ambientIntensityUpDown.TabIndex = 19;
            this.ambientIntensityUpDown.ValueChanged += new System.EventHandler(this.ambientIntensityUpDown_ValueChanged);
            // 
            // ambientIntensityLabel
            // 
            this.ambientIntensityLabel.AutoSize = true;
            this.ambientIntensityLabel.Location = new System.Drawing.Point(170, 104);
            this.ambientIntensityLabel.Name = "ambientIntensityLabel";
            this.ambientIntensityLabel.Size = new System.Drawing.Size(46, 13);
            this.ambientIntensityLabel.TabIndex = 18;
            this.ambientIntensityLabel.Text = "Intensity";
            // 
            // ambientEnableCheckbox
            // 
            this.ambientEnableCheckbox.Appearance = System.Windows.Forms.Appearance.Button;
            this.ambientEnableCheckbox.AutoSize = true;
            this.ambientEnableCheckbox.Location = new System.Drawing.Point(278, 99);
            this.ambientEnableCheckbox.Name = "ambientEnableCheckbox";
            this.ambientEnableCheckbox.Size = new System.Drawing.Size(74, 23);
            this.ambientEnableCheckbox.TabIndex = 20;
            this.ambientEnableCheckbox.Text = "Amb Enable";
            this.ambientEnableCheckbox.UseVisualStyleBackColor = true;
            this.ambientEnableCheckbox.CheckedChanged += new System.EventHandler(this.ambientEnableCheckbox_CheckedChanged);
            // 
            // RenderControls
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(364, 168);
            this.Controls.Add(this.ambientEnableCheckbox);
            this.Controls.Add(this.ambientIntensityUpDown);
            this.Controls.Add(this.ambientIntensityLabel);
            this.Controls.Add(this.ambientLabel);
            this.Controls.Add(this.ambientColorButton);
            this.Controls.Add(this.enableCheckBox);
            this.Controls.Add(this.vignetteAlphaLabel);
            this.Controls.Add(this.vignetteAlphaUpDown);
            this.Controls.Add(this.vignetteRadiusUpDown);
            this.Controls.Add(this.vignetteColorButton);
            this.Controls.Add(this.vignetteRadiusLabel);
            this.Controls.Add(this.vignetteLabel);
            this.Controls.Add(this.resetButton);
            this.Controls.Add(this.bloomComboBox);
            this.Controls.Add(this.bloomLabel);
            this.Controls.Add(this.distanceLabel);
            this.Controls.Add(this.strengthLabel);
            this.Controls.Add(this.blurDistanceUpDown);
            this.Controls.Add(this.blurStrengthUpDown);
            this.Controls.Add(this.blurLabel);
            this.KeyPreview = true;
            this.Name = "RenderControls";
            this.Text = "Render Preview";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.RenderControls_FormClosed);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.RenderControls_KeyDown);
            ((System.ComponentModel.ISupportInitialize)(this.blurStrengthUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.blurDistanceUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.vignetteRadiusUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.vignetteAlphaUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ambientIntensityUpDown)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private System.Windows.Forms.Label blurLabel;
        private System.Windows.Forms.NumericUpDown blurStrengthUpDown;
        private System.Windows.Forms.NumericUpDown blurDistanceUpDown;
        private System.Windows.Forms.Label strengthLabel;
        private System.Windows.Forms.Label distanceLabel;
        private System.Windows.Forms.Label bloomLabel;
        private System.Windows.Forms.ComboBox bloomComboBox;
        private System.Windows.Forms.Button resetButton;
        private System.Windows.Forms.Label vignetteLabel;
        private System.Windows.Forms.Label vignetteRadiusLabel;
        private System.Windows.Forms.ColorDialog colorDialog;
        private System.Windows.Forms.Button vignetteColorButton;
        private System.Windows.Forms.NumericUpDown vignetteRadiusUpDown;
        private System.Windows.Forms.NumericUpDown vignetteAlphaUpDown;
        private System.Windows.Forms.Label vignetteAlphaLabel;
        private System.Windows.Forms.CheckBox enableCheckBox;
        private System.Windows.Forms.Button ambientColorButton;
        private System.Windows.Forms.Label ambientLabel;
        private System.Windows.Forms.NumericUpDown ambientIntensityUpDown;
        private System.Windows.Forms.Label ambientIntensityLabel;
        private System.Windows.Forms.CheckBox ambientEnableCheckbox;
    }
}
