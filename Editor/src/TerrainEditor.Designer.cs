namespace Editor
{
    partial class TerrainEditor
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TerrainEditor));
            this.panel1 = new System.Windows.Forms.Panel();
            this.selectableNoneButton = new System.Windows.Forms.Button();
            this.selectableAllButton = new System.Windows.Forms.Button();
            this.visibleNoneButton = new System.Windows.Forms.Button();
            this.visibleAllButton = new System.Windows.Forms.Button();
            this.label8 = new System.Windows.Forms.Label();
            this.averageScaleNumBox = new System.Windows.Forms.NumericUpDown();
            this.randomizeColorsButton = new System.Windows.Forms.Button();
            this.evenDistributionButton = new System.Windows.Forms.Button();
            this.decreaseDensityButton = new System.Windows.Forms.Button();
            this.increaseDensityButton = new System.Windows.Forms.Button();
            this.jumbleButton = new System.Windows.Forms.Button();
            this.resetBlueButton = new System.Windows.Forms.Button();
            this.resetGreenButton = new System.Windows.Forms.Button();
            this.resetRedButton = new System.Windows.Forms.Button();
            this.resetOpacityButton = new System.Windows.Forms.Button();
            this.resetSaturationButton = new System.Windows.Forms.Button();
            this.resetContrastButton = new System.Windows.Forms.Button();
            this.randomizeButton = new System.Windows.Forms.Button();
            this.resetAllButton = new System.Windows.Forms.Button();
            this.saturationTrackBar = new System.Windows.Forms.TrackBar();
            this.label7 = new System.Windows.Forms.Label();
            this.saturationNumBox = new System.Windows.Forms.NumericUpDown();
            this.blueTrackBar = new System.Windows.Forms.TrackBar();
            this.greenTrackBar = new System.Windows.Forms.TrackBar();
            this.redTrackBar = new System.Windows.Forms.TrackBar();
            this.opacityTrackBar = new System.Windows.Forms.TrackBar();
            this.contrastTrackBar = new System.Windows.Forms.TrackBar();
            this.label6 = new System.Windows.Forms.Label();
            this.contrastNumBox = new System.Windows.Forms.NumericUpDown();
            this.splitter1 = new System.Windows.Forms.Splitter();
            this.moveLayerDownButton = new System.Windows.Forms.Button();
            this.moveLayerUpButton = new System.Windows.Forms.Button();
            this.label4 = new System.Windows.Forms.Label();
            this.blueNumBox = new System.Windows.Forms.NumericUpDown();
            this.label3 = new System.Windows.Forms.Label();
            this.greenNumBox = new System.Windows.Forms.NumericUpDown();
            this.label2 = new System.Windows.Forms.Label();
            this.redNumBox = new System.Windows.Forms.NumericUpDown();
            this.label1 = new System.Windows.Forms.Label();
            this.opacityNumBox = new System.Windows.Forms.NumericUpDown();
            this.selectThingsButton = new System.Windows.Forms.Button();
            this.layerNameBox = new System.Windows.Forms.TextBox();
            this.deleteButton = new System.Windows.Forms.Button();
            this.addButton = new System.Windows.Forms.Button();
            this.groupNameComboBox = new System.Windows.Forms.ComboBox();
            this.currentSelectionLabel = new System.Windows.Forms.Label();
            this.layersLabel = new System.Windows.Forms.Label();
            this.layersBox = new System.Windows.Forms.ListBox();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.averageScaleNumBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.saturationTrackBar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.saturationNumBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.blueTrackBar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.greenTrackBar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.redTrackBar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.opacityTrackBar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.contrastTrackBar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.contrastNumBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.blueNumBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.greenNumBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.redNumBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.opacityNumBox)).BeginInit();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.selectableNoneButton);
            this.panel1.Controls.Add(this.selectableAllButton);
            this.panel1.Controls.Add(this.visibleNoneButton);
            this.panel1.Controls.Add(this.visibleAllButton);
            this.panel1.Controls.Add(this.label8);
            this.panel1.Controls.Add(this.averageScaleNumBox);
            this.panel1.Controls.Add(this.randomizeColorsButton);
            this.panel1.Controls.Add(this.evenDistributionButton);
            this.panel1.Controls.Add(this.decreaseDensityButton);
            this.panel1.Controls.Add(this.increaseDensityButton);
            this.panel1.Controls.Add(this.jumbleButton);
            this.panel1.Controls.Add(this.resetBlueButton);
            this.panel1.Controls.Add(this.resetGreenButton);
            this.panel1.Controls.Add(this.resetRedButton);
            this.panel1.Controls.Add(this.resetOpacityButton);
            this.panel1.Controls.Add(this.resetSaturationButton);
            this.panel1.Controls.Add(this.resetContrastButton);
            this.panel1.Controls.Add(this.randomizeButton);
            this.panel1.Controls.Add(this.resetAllButton);
            this.panel1.Controls.Add(this.saturationTrackBar);
            this.panel1.Controls.Add(this.label7);
            this.panel1.Controls.Add(this.saturationNumBox);
            this.panel1.Controls.Add(this.blueTrackBar);
            this.panel1.Controls.Add(this.greenTrackBar);
            this.panel1.Controls.Add(this.redTrackBar);
            this.panel1.Controls.Add(this.opacityTrackBar);
            this.panel1.Controls.Add(this.contrastTrackBar);
            this.panel1.Controls.Add(this.label6);
            this.panel1.Controls.Add(this.contrastNumBox);
            this.panel1.Controls.Add(this.splitter1);
            this.panel1.Controls.Add(this.moveLayerDownButton);
            this.panel1.Controls.Add(this.moveLayerUpButton);
            this.panel1.Controls.Add(this.label4);
            this.panel1.Controls.Add(this.blueNumBox);
            this.panel1.Controls.Add(this.label3);
            this.panel1.Controls.Add(this.greenNumBox);
            this.panel1.Controls.Add(this.label2);
            this.panel1.Controls.Add(this.redNumBox);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.opacityNumBox);
            this.panel1.Controls.Add(this.selectThingsButton);
            this.panel1.Controls.Add(this.layerNameBox);
            this.panel1.Controls.Add(this.deleteButton);
            this.panel1.Controls.Add(this.addButton);
            this.panel1.Controls.Add(this.groupNameComboBox);
            this.panel1.Controls.Add(this.currentSelectionLabel);
            this.panel1.Controls.Add(this.layersLabel);
            this.panel1.Controls.Add(this.layersBox);
            this.panel1.Location = new System.Drawing.Point(5, 12);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(759, 467);
            this.panel1.TabIndex = 86;
            // 
            // selectableNoneButton
            // 
            this.selectableNoneButton.Location = new System.Drawing.Point(118, 259);
            this.selectableNoneButton.Name = "selectableNoneButton";
            this.selectableNoneButton.Size = new System.Drawing.Size(102, 23);
            this.selectableNoneButton.TabIndex = 148;
            this.selectableNoneButton.Text = "Selectable None";
            this.selectableNoneButton.UseVisualStyleBackColor = true;
            this.selectableNoneButton.Click += new System.EventHandler(this.selectableNoneButton_Click);
            // 
            // selectableAllButton
            // 
            this.selectableAllButton.Location = new System.Drawing.Point(10, 259);
            this.selectableAllButton.Name = "selectableAllButton";
            this.selectableAllButton.Size = new System.Drawing.Size(102, 23);
            this.selectableAllButton.TabIndex = 147;
            this.selectableAllButton.Text = "Selectable All";
            this.selectableAllButton.UseVisualStyleBackColor = true;
            this.selectableAllButton.Click += new System.EventHandler(this.selectableAllButton_Click);
            // 
            // visibleNoneButton
            // 
            this.visibleNoneButton.Location = new System.Drawing.Point(118, 230);
            this.visibleNoneButton.Name = "visibleNoneButton";
            this.visibleNoneButton.Size = new System.Drawing.Size(102, 23);
            this.visibleNoneButton.TabIndex = 146;
            this.visibleNoneButton.Text = "Visible None";
            this.visibleNoneButton.UseVisualStyleBackColor = true;
            this.visibleNoneButton.Click += new System.EventHandler(this.visibleNoneButton_Click);
            // 
            // visibleAllButton
            // 
            this.visibleAllButton.Location = new System.Drawing.Point(10, 230);
            this.visibleAllButton.Name = "visibleAllButton";
            this.visibleAllButton.Size = new System.Drawing.Size(102, 23);
            this.visibleAllButton.TabIndex = 145;
            this.visibleAllButton.Text = "Visible All";
            this.visibleAllButton.UseVisualStyleBackColor = true;
            this.visibleAllButton.Click += new System.EventHandler(this.visibleAllButton_Click);
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(528, 27);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(77, 13);
            this.label8.TabIndex = 144;
            this.label8.Text = "Average Scale";
            // 
            // averageScaleNumBox
            // 
            this.averageScaleNumBox.DecimalPlaces = 2;
            this.averageScaleNumBox.Increment = new decimal(new int[] {
            1,
            0,
            0,
            131072});
            this.averageScaleNumBox.Location = new System.Drawing.Point(457, 25);
            this.averageScaleNumBox.Maximum = new decimal(new int[] {
            10,
            0,
            0,
            65536});
            this.averageScaleNumBox.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            131072});
            this.averageScaleNumBox.Name = "averageScaleNumBox";
            this.averageScaleNumBox.Size = new System.Drawing.Size(65, 20);
            this.averageScaleNumBox.TabIndex = 143;
            this.averageScaleNumBox.Value = new decimal(new int[] {
            100,
            0,
            0,
            131072});
            // 
            // randomizeColorsButton
            // 
            this.randomizeColorsButton.Location = new System.Drawing.Point(311, 320);
            this.randomizeColorsButton.Name = "randomizeColorsButton";
            this.randomizeColorsButton.Size = new System.Drawing.Size(140, 23);
            this.randomizeColorsButton.TabIndex = 142;
            this.randomizeColorsButton.Text = "Randomize Colors";
            this.randomizeColorsButton.UseVisualStyleBackColor = true;
            this.randomizeColorsButton.Click += new System.EventHandler(this.randomizeColorsButton_Click);
            // 
            // evenDistributionButton
            // 
            this.evenDistributionButton.Location = new System.Drawing.Point(311, 112);
            this.evenDistributionButton.Name = "evenDistributionButton";
            this.evenDistributionButton.Size = new System.Drawing.Size(140, 23);
            this.evenDistributionButton.TabIndex = 141;
            this.evenDistributionButton.Text = "Even Distribution";
            this.evenDistributionButton.UseVisualStyleBackColor = true;
            this.evenDistributionButton.Click += new System.EventHandler(this.evenDistributionButton_Click);
            // 
            // decreaseDensityButton
            // 
            this.decreaseDensityButton.Location = new System.Drawing.Point(311, 83);
            this.decreaseDensityButton.Name = "decreaseDensityButton";
            this.decreaseDensityButton.Size = new System.Drawing.Size(140, 23);
            this.decreaseDensityButton.TabIndex = 140;
            this.decreaseDensityButton.Text = "Decrease Density";
            this.decreaseDensityButton.UseVisualStyleBackColor = true;
            this.decreaseDensityButton.Click += new System.EventHandler(this.decreaseDensityButton_Click);
            // 
            // increaseDensityButton
            // 
            this.increaseDensityButton.Location = new System.Drawing.Point(311, 54);
            this.increaseDensityButton.Name = "increaseDensityButton";
            this.increaseDensityButton.Size = new System.Drawing.Size(140, 23);
            this.increaseDensityButton.TabIndex = 139;
            this.increaseDensityButton.Text = "Increase Density";
            this.increaseDensityButton.UseVisualStyleBackColor = true;
            this.increaseDensityButton.Click += new System.EventHandler(this.increaseDensityButton_Click);
            // 
            // jumbleButton
            // 
            this.jumbleButton.Location = new System.Drawing.Point(311, 25);
            this.jumbleButton.Name = "jumbleButton";
            this.jumbleButton.Size = new System.Drawing.Size(140, 23);
            this.jumbleButton.TabIndex = 138;
            this.jumbleButton.Text = "Jumble Selection";
            this.jumbleButton.UseVisualStyleBackColor = true;
            this.jumbleButton.Click += new System.EventHandler(this.jumbleButton_Click);
            // 
            // resetBlueButton
            // 
            this.resetBlueButton.Location = new System.Drawing.Point(544, 282);
            this.resetBlueButton.Name = "resetBlueButton";
            this.resetBlueButton.Size = new System.Drawing.Size(75, 23);
            this.resetBlueButton.TabIndex = 137;
            this.resetBlueButton.Text = "Reset";
            this.resetBlueButton.UseVisualStyleBackColor = true;
            this.resetBlueButton.Click += new System.EventHandler(this.resetBlueButton_Click);
            // 
            // resetGreenButton
            // 
            this.resetGreenButton.Location = new System.Drawing.Point(544, 256);
            this.resetGreenButton.Name = "resetGreenButton";
            this.resetGreenButton.Size = new System.Drawing.Size(75, 23);
            this.resetGreenButton.TabIndex = 136;
            this.resetGreenButton.Text = "Reset";
            this.resetGreenButton.UseVisualStyleBackColor = true;
            this.resetGreenButton.Click += new System.EventHandler(this.resetGreenButton_Click);
            // 
            // resetRedButton
            // 
            this.resetRedButton.Location = new System.Drawing.Point(544, 230);
            this.resetRedButton.Name = "resetRedButton";
            this.resetRedButton.Size = new System.Drawing.Size(75, 23);
            this.resetRedButton.TabIndex = 135;
            this.resetRedButton.Text = "Reset";
            this.resetRedButton.UseVisualStyleBackColor = true;
            this.resetRedButton.Click += new System.EventHandler(this.resetRedButton_Click);
            // 
            // resetOpacityButton
            // 
            this.resetOpacityButton.Location = new System.Drawing.Point(544, 204);
            this.resetOpacityButton.Name = "resetOpacityButton";
            this.resetOpacityButton.Size = new System.Drawing.Size(75, 23);
            this.resetOpacityButton.TabIndex = 134;
            this.resetOpacityButton.Text = "Reset";
            this.resetOpacityButton.UseVisualStyleBackColor = true;
            this.resetOpacityButton.Click += new System.EventHandler(this.resetOpacityButton_Click);
            // 
            // resetSaturationButton
            // 
            this.resetSaturationButton.Location = new System.Drawing.Point(544, 388);
            this.resetSaturationButton.Name = "resetSaturationButton";
            this.resetSaturationButton.Size = new System.Drawing.Size(75, 23);
            this.resetSaturationButton.TabIndex = 133;
            this.resetSaturationButton.Text = "Reset";
            this.resetSaturationButton.UseVisualStyleBackColor = true;
            this.resetSaturationButton.Click += new System.EventHandler(this.resetSaturationButton_Click);
            // 
            // resetContrastButton
            // 
            this.resetContrastButton.Location = new System.Drawing.Point(544, 356);
            this.resetContrastButton.Name = "resetContrastButton";
            this.resetContrastButton.Size = new System.Drawing.Size(75, 23);
            this.resetContrastButton.TabIndex = 132;
            this.resetContrastButton.Text = "Reset";
            this.resetContrastButton.UseVisualStyleBackColor = true;
            this.resetContrastButton.Click += new System.EventHandler(this.resetContrastButton_Click);
            // 
            // randomizeButton
            // 
            this.randomizeButton.Location = new System.Drawing.Point(311, 425);
            this.randomizeButton.Name = "randomizeButton";
            this.randomizeButton.Size = new System.Drawing.Size(140, 23);
            this.randomizeButton.TabIndex = 131;
            this.randomizeButton.Text = "Randomize All";
            this.randomizeButton.UseVisualStyleBackColor = true;
            this.randomizeButton.Click += new System.EventHandler(this.randomizeButton_Click);
            // 
            // resetAllButton
            // 
            this.resetAllButton.Location = new System.Drawing.Point(311, 175);
            this.resetAllButton.Name = "resetAllButton";
            this.resetAllButton.Size = new System.Drawing.Size(140, 23);
            this.resetAllButton.TabIndex = 130;
            this.resetAllButton.Text = "Reset All";
            this.resetAllButton.UseVisualStyleBackColor = true;
            this.resetAllButton.Click += new System.EventHandler(this.resetAllButton_Click);
            // 
            // saturationTrackBar
            // 
            this.saturationTrackBar.Location = new System.Drawing.Point(296, 388);
            this.saturationTrackBar.Maximum = 100;
            this.saturationTrackBar.Name = "saturationTrackBar";
            this.saturationTrackBar.Size = new System.Drawing.Size(171, 45);
            this.saturationTrackBar.TabIndex = 129;
            this.saturationTrackBar.TickStyle = System.Windows.Forms.TickStyle.None;
            this.saturationTrackBar.Value = 50;
            this.saturationTrackBar.Scroll += new System.EventHandler(this.saturationTrackBar_Scroll);
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(238, 390);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(55, 13);
            this.label7.TabIndex = 128;
            this.label7.Text = "Saturation";
            // 
            // saturationNumBox
            // 
            this.saturationNumBox.DecimalPlaces = 2;
            this.saturationNumBox.Increment = new decimal(new int[] {
            1,
            0,
            0,
            131072});
            this.saturationNumBox.Location = new System.Drawing.Point(473, 388);
            this.saturationNumBox.Maximum = new decimal(new int[] {
            100,
            0,
            0,
            131072});
            this.saturationNumBox.Name = "saturationNumBox";
            this.saturationNumBox.Size = new System.Drawing.Size(65, 20);
            this.saturationNumBox.TabIndex = 127;
            this.saturationNumBox.Value = new decimal(new int[] {
            5,
            0,
            0,
            65536});
            this.saturationNumBox.ValueChanged += new System.EventHandler(this.saturationNumBox_ValueChanged_1);
            // 
            // blueTrackBar
            // 
            this.blueTrackBar.Location = new System.Drawing.Point(299, 282);
            this.blueTrackBar.Maximum = 100;
            this.blueTrackBar.Name = "blueTrackBar";
            this.blueTrackBar.Size = new System.Drawing.Size(171, 45);
            this.blueTrackBar.TabIndex = 126;
            this.blueTrackBar.TickStyle = System.Windows.Forms.TickStyle.None;
            this.blueTrackBar.Value = 100;
            this.blueTrackBar.Scroll += new System.EventHandler(this.blueTrackBar_Scroll);
            // 
            // greenTrackBar
            // 
            this.greenTrackBar.Location = new System.Drawing.Point(299, 256);
            this.greenTrackBar.Maximum = 100;
            this.greenTrackBar.Name = "greenTrackBar";
            this.greenTrackBar.Size = new System.Drawing.Size(171, 45);
            this.greenTrackBar.TabIndex = 125;
            this.greenTrackBar.TickStyle = System.Windows.Forms.TickStyle.None;
            this.greenTrackBar.Value = 100;
            this.greenTrackBar.Scroll += new System.EventHandler(this.greenTrackBar_Scroll);
            // 
            // redTrackBar
            // 
            this.redTrackBar.Location = new System.Drawing.Point(299, 230);
            this.redTrackBar.Maximum = 100;
            this.redTrackBar.Name = "redTrackBar";
            this.redTrackBar.Size = new System.Drawing.Size(171, 45);
            this.redTrackBar.TabIndex = 124;
            this.redTrackBar.TickStyle = System.Windows.Forms.TickStyle.None;
            this.redTrackBar.Value = 100;
            this.redTrackBar.Scroll += new System.EventHandler(this.redTrackBar_Scroll);
            // 
            // opacityTrackBar
            // 
            this.opacityTrackBar.Location = new System.Drawing.Point(299, 204);
            this.opacityTrackBar.Maximum = 100;
            this.opacityTrackBar.Name = "opacityTrackBar";
            this.opacityTrackBar.Size = new System.Drawing.Size(171, 45);
            this.opacityTrackBar.TabIndex = 123;
            this.opacityTrackBar.TickStyle = System.Windows.Forms.TickStyle.None;
            this.opacityTrackBar.Value = 100;
            this.opacityTrackBar.Scroll += new System.EventHandler(this.opacityTrackBar_Scroll);
            // 
            // contrastTrackBar
            // 
            this.contrastTrackBar.Location = new System.Drawing.Point(296, 356);
            this.contrastTrackBar.Maximum = 100;
            this.contrastTrackBar.Name = "contrastTrackBar";
            this.contrastTrackBar.Size = new System.Drawing.Size(171, 45);
            this.contrastTrackBar.TabIndex = 122;
            this.contrastTrackBar.TickStyle = System.Windows.Forms.TickStyle.None;
            this.contrastTrackBar.Scroll += new System.EventHandler(this.contrastTrackBar_Scroll);
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(247, 359);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(46, 13);
            this.label6.TabIndex = 121;
            this.label6.Text = "Contrast";
            // 
            // contrastNumBox
            // 
            this.contrastNumBox.DecimalPlaces = 2;
            this.contrastNumBox.Increment = new decimal(new int[] {
            1,
            0,
            0,
            131072});
            this.contrastNumBox.Location = new System.Drawing.Point(473, 356);
            this.contrastNumBox.Maximum = new decimal(new int[] {
            100,
            0,
            0,
            131072});
            this.contrastNumBox.Name = "contrastNumBox";
            this.contrastNumBox.Size = new System.Drawing.Size(65, 20);
            this.contrastNumBox.TabIndex = 120;
            this.contrastNumBox.ValueChanged += new System.EventHandler(this.contrastNumBox_ValueChanged);
            // 
            // splitter1
            // 
            this.splitter1.Location = new System.Drawing.Point(0, 0);
            this.splitter1.Name = "splitter1";
            this.splitter1.Size = new System.Drawing.Size(3, 467);
            this.splitter1.TabIndex = 119;
            this.splitter1.TabStop = false;
            // 
            // moveLayerDownButton
            // 
            this.moveLayerDownButton.Location = new System.Drawing.Point(156, 25);
            this.moveLayerDownButton.Name = "moveLayerDownButton";
            this.moveLayerDownButton.Size = new System.Drawing.Size(75, 23);
            this.moveLayerDownButton.TabIndex = 118;
            this.moveLayerDownButton.Text = "Lower";
            this.moveLayerDownButton.UseVisualStyleBackColor = true;
            this.moveLayerDownButton.Click += new System.EventHandler(this.moveLayerDownButton_Click);
            // 
            // moveLayerUpButton
            // 
            this.moveLayerUpButton.Location = new System.Drawing.Point(156, 54);
            this.moveLayerUpButton.Name = "moveLayerUpButton";
            this.moveLayerUpButton.Size = new System.Drawing.Size(75, 23);
            this.moveLayerUpButton.TabIndex = 117;
            this.moveLayerUpButton.Text = "Raise";
            this.moveLayerUpButton.UseVisualStyleBackColor = true;
            this.moveLayerUpButton.Click += new System.EventHandler(this.moveLayerUpButton_Click);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(265, 289);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(28, 13);
            this.label4.TabIndex = 113;
            this.label4.Text = "Blue";
            // 
            // blueNumBox
            // 
            this.blueNumBox.DecimalPlaces = 2;
            this.blueNumBox.Increment = new decimal(new int[] {
            1,
            0,
            0,
            131072});
            this.blueNumBox.Location = new System.Drawing.Point(473, 282);
            this.blueNumBox.Maximum = new decimal(new int[] {
            100,
            0,
            0,
            131072});
            this.blueNumBox.Name = "blueNumBox";
            this.blueNumBox.Size = new System.Drawing.Size(65, 20);
            this.blueNumBox.TabIndex = 112;
            this.blueNumBox.Value = new decimal(new int[] {
            100,
            0,
            0,
            131072});
            this.blueNumBox.ValueChanged += new System.EventHandler(this.blueNumBox_ValueChanged);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(257, 263);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(36, 13);
            this.label3.TabIndex = 111;
            this.label3.Text = "Green";
            // 
            // greenNumBox
            // 
            this.greenNumBox.DecimalPlaces = 2;
            this.greenNumBox.Increment = new decimal(new int[] {
            1,
            0,
            0,
            131072});
            this.greenNumBox.Location = new System.Drawing.Point(473, 256);
            this.greenNumBox.Maximum = new decimal(new int[] {
            100,
            0,
            0,
            131072});
            this.greenNumBox.Name = "greenNumBox";
            this.greenNumBox.Size = new System.Drawing.Size(65, 20);
            this.greenNumBox.TabIndex = 110;
            this.greenNumBox.Value = new decimal(new int[] {
            100,
            0,
            0,
            131072});
            this.greenNumBox.ValueChanged += new System.EventHandler(this.greenNumBox_ValueChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(266, 237);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(27, 13);
            this.label2.TabIndex = 109;
            this.label2.Text = "Red";
            // 
            // redNumBox
            // 
            this.redNumBox.DecimalPlaces = 2;
            this.redNumBox.Increment = new decimal(new int[] {
            1,
            0,
            0,
            131072});
            this.redNumBox.Location = new System.Drawing.Point(473, 230);
            this.redNumBox.Maximum = new decimal(new int[] {
            100,
            0,
            0,
            131072});
            this.redNumBox.Name = "redNumBox";
            this.redNumBox.Size = new System.Drawing.Size(65, 20);
            this.redNumBox.TabIndex = 108;
            this.redNumBox.Value = new decimal(new int[] {
            100,
            0,
            0,
            131072});
            this.redNumBox.ValueChanged += new System.EventHandler(this.redNumBox_ValueChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(250, 208);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(43, 13);
            this.label1.TabIndex = 105;
            this.label1.Text = "Opacity";
            // 
            // opacityNumBox
            // 
            this.opacityNumBox.DecimalPlaces = 2;
            this.opacityNumBox.Increment = new decimal(new int[] {
            1,
            0,
            0,
            131072});
            this.opacityNumBox.Location = new System.Drawing.Point(473, 204);
            this.opacityNumBox.Maximum = new decimal(new int[] {
            100,
            0,
            0,
            131072});
            this.opacityNumBox.Name = "opacityNumBox";
            this.opacityNumBox.Size = new System.Drawing.Size(65, 20);
            this.opacityNumBox.TabIndex = 104;
            this.opacityNumBox.Value = new decimal(new int[] {
            100,
            0,
            0,
            131072});
            this.opacityNumBox.ValueChanged += new System.EventHandler(this.opacityNumBox_ValueChanged);
            // 
            // selectThingsButton
            // 
            this.selectThingsButton.Location = new System.Drawing.Point(9, 191);
            this.selectThingsButton.Name = "selectThingsButton";
            this.selectThingsButton.Size = new System.Drawing.Size(150, 23);
            this.selectThingsButton.TabIndex = 101;
            this.selectThingsButton.Text = "Select Tiles";
            this.selectThingsButton.UseVisualStyleBackColor = true;
            this.selectThingsButton.Click += new System.EventHandler(this.selectThingsButton_Click);
            // 
            // layerNameBox
            // 
            this.layerNameBox.Location = new System.Drawing.Point(88, 309);
            this.layerNameBox.Name = "layerNameBox";
            this.layerNameBox.Size = new System.Drawing.Size(123, 20);
            this.layerNameBox.TabIndex = 100;
            // 
            // deleteButton
            // 
            this.deleteButton.Location = new System.Drawing.Point(7, 335);
            this.deleteButton.Name = "deleteButton";
            this.deleteButton.Size = new System.Drawing.Size(75, 23);
            this.deleteButton.TabIndex = 98;
            this.deleteButton.Text = "Delete";
            this.deleteButton.UseVisualStyleBackColor = true;
            this.deleteButton.Click += new System.EventHandler(this.deleteButton_Click);
            // 
            // addButton
            // 
            this.addButton.Location = new System.Drawing.Point(7, 306);
            this.addButton.Name = "addButton";
            this.addButton.Size = new System.Drawing.Size(75, 23);
            this.addButton.TabIndex = 97;
            this.addButton.Text = "Add";
            this.addButton.UseVisualStyleBackColor = true;
            this.addButton.Click += new System.EventHandler(this.addButton_Click);
            // 
            // groupNameComboBox
            // 
            this.groupNameComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.groupNameComboBox.FormattingEnabled = true;
            this.groupNameComboBox.Location = new System.Drawing.Point(10, 441);
            this.groupNameComboBox.Name = "groupNameComboBox";
            this.groupNameComboBox.Size = new System.Drawing.Size(116, 21);
            this.groupNameComboBox.TabIndex = 96;
            this.groupNameComboBox.SelectedIndexChanged += new System.EventHandler(this.groupNameComboBox_SelectedIndexChanged);
            this.groupNameComboBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.groupNameComboBox_KeyDown);
            // 
            // currentSelectionLabel
            // 
            this.currentSelectionLabel.AutoSize = true;
            this.currentSelectionLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.currentSelectionLabel.Location = new System.Drawing.Point(7, 425);
            this.currentSelectionLabel.Name = "currentSelectionLabel";
            this.currentSelectionLabel.Size = new System.Drawing.Size(105, 13);
            this.currentSelectionLabel.TabIndex = 95;
            this.currentSelectionLabel.Text = "Current Selection";
            // 
            // layersLabel
            // 
            this.layersLabel.AutoSize = true;
            this.layersLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.layersLabel.Location = new System.Drawing.Point(9, 9);
            this.layersLabel.Name = "layersLabel";
            this.layersLabel.Size = new System.Drawing.Size(44, 13);
            this.layersLabel.TabIndex = 94;
            this.layersLabel.Text = "Layers";
            // 
            // layersBox
            // 
            this.layersBox.FormattingEnabled = true;
            this.layersBox.Location = new System.Drawing.Point(9, 25);
            this.layersBox.Name = "layersBox";
            this.layersBox.Size = new System.Drawing.Size(141, 160);
            this.layersBox.TabIndex = 93;
            this.layersBox.SelectedIndexChanged += new System.EventHandler(this.layersBox_SelectedIndexChanged);
            this.layersBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.layersBox_KeyDown);
            // 
            // TerrainEditor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(775, 492);
            this.Controls.Add(this.panel1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.Name = TerrainEditor.NAME;
            this.Text = "Terrain Draw Editor";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.TerrainEditor_FormClosed);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.TerrainEditor_KeyDown);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.averageScaleNumBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.saturationTrackBar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.saturationNumBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.blueTrackBar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.greenTrackBar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.redTrackBar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.opacityTrackBar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.contrastTrackBar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.contrastNumBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.blueNumBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.greenNumBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.redNumBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.opacityNumBox)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button selectThingsButton;
        private System.Windows.Forms.TextBox layerNameBox;
        private System.Windows.Forms.Button deleteButton;
        private System.Windows.Forms.Button addButton;
        private System.Windows.Forms.ComboBox groupNameComboBox;
        private System.Windows.Forms.Label currentSelectionLabel;
        private System.Windows.Forms.Label layersLabel;
        private System.Windows.Forms.ListBox layersBox;
        private System.Windows.Forms.NumericUpDown opacityNumBox;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.NumericUpDown redNumBox;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.NumericUpDown blueNumBox;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.NumericUpDown greenNumBox;
        private System.Windows.Forms.Button moveLayerDownButton;
        private System.Windows.Forms.Button moveLayerUpButton;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.NumericUpDown contrastNumBox;
        private System.Windows.Forms.Splitter splitter1;
        private System.Windows.Forms.TrackBar contrastTrackBar;
        private System.Windows.Forms.TrackBar opacityTrackBar;
        private System.Windows.Forms.TrackBar redTrackBar;
        private System.Windows.Forms.TrackBar greenTrackBar;
        private System.Windows.Forms.TrackBar blueTrackBar;
        private System.Windows.Forms.TrackBar saturationTrackBar;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.NumericUpDown saturationNumBox;
        private System.Windows.Forms.Button randomizeButton;
        private System.Windows.Forms.Button resetAllButton;
        private System.Windows.Forms.Button resetSaturationButton;
        private System.Windows.Forms.Button resetContrastButton;
        private System.Windows.Forms.Button resetOpacityButton;
        private System.Windows.Forms.Button resetRedButton;
        private System.Windows.Forms.Button resetGreenButton;
        private System.Windows.Forms.Button resetBlueButton;
        private System.Windows.Forms.Button jumbleButton;
        private System.Windows.Forms.Button decreaseDensityButton;
        private System.Windows.Forms.Button increaseDensityButton;
        private System.Windows.Forms.Button evenDistributionButton;
        private System.Windows.Forms.Button randomizeColorsButton;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.NumericUpDown averageScaleNumBox;
        private System.Windows.Forms.Button selectableNoneButton;
        private System.Windows.Forms.Button selectableAllButton;
        private System.Windows.Forms.Button visibleNoneButton;
        private System.Windows.Forms.Button visibleAllButton;
    }
}
