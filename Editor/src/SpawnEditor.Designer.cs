namespace Editor
{
    partial class SpawnEditor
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

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SpawnEditor));
            this.spawnWavesListBox = new System.Windows.Forms.ListBox();
            this.spawnsListBox = new System.Windows.Forms.ListBox();
            this.nameTextBox = new System.Windows.Forms.TextBox();
            this.numSpawnsLabel = new System.Windows.Forms.Label();
            this.spawnNameLabel = new System.Windows.Forms.Label();
            this.numSpawnsNumBox = new System.Windows.Forms.NumericUpDown();
            this.attackerListBox = new System.Windows.Forms.ListBox();
            this.spawnWaveListLabel = new System.Windows.Forms.Label();
            this.spawnListLabel = new System.Windows.Forms.Label();
            this.addWaveButton = new System.Windows.Forms.Button();
            this.addSpawnButton = new System.Windows.Forms.Button();
            this.spawnPointsListBox = new System.Windows.Forms.ListBox();
            this.spawnPointsListLabel = new System.Windows.Forms.Label();
            this.addSpawnPointButton = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.minIntervalNumBox = new System.Windows.Forms.NumericUpDown();
            this.maxIntervalNumBox = new System.Windows.Forms.NumericUpDown();
            this.label2 = new System.Windows.Forms.Label();
            this.deleteSpawnButton = new System.Windows.Forms.Button();
            this.xOffsetMinNumBox = new System.Windows.Forms.NumericUpDown();
            this.xOffsetMaxNumBox = new System.Windows.Forms.NumericUpDown();
            this.yOffsetMinNumBox = new System.Windows.Forms.NumericUpDown();
            this.yOffsetMaxNumBox = new System.Windows.Forms.NumericUpDown();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.deleteSpawnPointButton = new System.Windows.Forms.Button();
            this.deleteSpawnWaveButton = new System.Windows.Forms.Button();
            this.closeButton = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.totalWaveSpawnsLabel = new System.Windows.Forms.Label();
            this.totalWaveValueLabel = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.loopToWaveNumBox = new System.Windows.Forms.NumericUpDown();
            this.label8 = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.repeatTimesNumBox = new System.Windows.Forms.NumericUpDown();
            this.label11 = new System.Windows.Forms.Label();
            this.scaleSpawnCountNumBox = new System.Windows.Forms.NumericUpDown();
            this.waveTimeValueLabel = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.valuePerTimeLabel = new System.Windows.Forms.Label();
            this.label14 = new System.Windows.Forms.Label();
            this.label12 = new System.Windows.Forms.Label();
            this.scaleSpawnIntervalNumBox = new System.Windows.Forms.NumericUpDown();
            this.label15 = new System.Windows.Forms.Label();
            this.adjustSpawnIntervalsNumBox = new System.Windows.Forms.NumericUpDown();
            this.label16 = new System.Windows.Forms.Label();
            this.adjustSpawnCountsNumBox = new System.Windows.Forms.NumericUpDown();
            this.scaleAllButton = new System.Windows.Forms.Button();
            this.label17 = new System.Windows.Forms.Label();
            this.scaleRatioLabel = new System.Windows.Forms.Label();
            this.label18 = new System.Windows.Forms.Label();
            this.maxFirstIntervalNumBox = new System.Windows.Forms.NumericUpDown();
            this.minFirstIntervalNumBox = new System.Windows.Forms.NumericUpDown();
            this.label19 = new System.Windows.Forms.Label();
            this.snapHorizontalCheckBox = new System.Windows.Forms.CheckBox();
            this.snapVerticalCheckBox = new System.Windows.Forms.CheckBox();
            this.spawnAttemptsNumBox = new System.Windows.Forms.NumericUpDown();
            this.label20 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.numSpawnsNumBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.minIntervalNumBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.maxIntervalNumBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.xOffsetMinNumBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.xOffsetMaxNumBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.yOffsetMinNumBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.yOffsetMaxNumBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.loopToWaveNumBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repeatTimesNumBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.scaleSpawnCountNumBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.scaleSpawnIntervalNumBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.adjustSpawnIntervalsNumBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.adjustSpawnCountsNumBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.maxFirstIntervalNumBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.minFirstIntervalNumBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.spawnAttemptsNumBox)).BeginInit();
            this.SuspendLayout();
            // 
            // spawnWavesListBox
            // 
            this.spawnWavesListBox.FormattingEnabled = true;
            this.spawnWavesListBox.Location = new System.Drawing.Point(195, 40);
            this.spawnWavesListBox.Name = "spawnWavesListBox";
            this.spawnWavesListBox.Size = new System.Drawing.Size(151, 316);
            this.spawnWavesListBox.TabIndex = 0;
            this.spawnWavesListBox.SelectedIndexChanged += new System.EventHandler(this.spawnWavesListBox_SelectedIndexChanged);
            // 
            // spawnsListBox
            // 
            this.spawnsListBox.FormattingEnabled = true;
            this.spawnsListBox.Location = new System.Drawing.Point(352, 40);
            this.spawnsListBox.Name = "spawnsListBox";
            this.spawnsListBox.Size = new System.Drawing.Size(153, 160);
            this.spawnsListBox.TabIndex = 1;
            this.spawnsListBox.SelectedIndexChanged += new System.EventHandler(this.spawnsListBox_SelectedIndexChanged);
            // 
            // nameTextBox
            // 
            this.nameTextBox.Location = new System.Drawing.Point(72, 362);
            this.nameTextBox.Name = "nameTextBox";
            this.nameTextBox.Size = new System.Drawing.Size(113, 20);
            this.nameTextBox.TabIndex = 2;
            // 
            // numSpawnsLabel
            // 
            this.numSpawnsLabel.AutoSize = true;
            this.numSpawnsLabel.Location = new System.Drawing.Point(511, 112);
            this.numSpawnsLabel.Name = "numSpawnsLabel";
            this.numSpawnsLabel.Size = new System.Drawing.Size(44, 13);
            this.numSpawnsLabel.TabIndex = 4;
            this.numSpawnsLabel.Text = "Number";
            // 
            // spawnNameLabel
            // 
            this.spawnNameLabel.AutoSize = true;
            this.spawnNameLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.spawnNameLabel.Location = new System.Drawing.Point(624, 23);
            this.spawnNameLabel.Name = "spawnNameLabel";
            this.spawnNameLabel.Size = new System.Drawing.Size(59, 13);
            this.spawnNameLabel.TabIndex = 5;
            this.spawnNameLabel.Text = "Available";
            // 
            // numSpawnsNumBox
            // 
            this.numSpawnsNumBox.Location = new System.Drawing.Point(561, 110);
            this.numSpawnsNumBox.Maximum = new decimal(new int[] {
            99,
            0,
            0,
            0});
            this.numSpawnsNumBox.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numSpawnsNumBox.Name = "numSpawnsNumBox";
            this.numSpawnsNumBox.Size = new System.Drawing.Size(60, 20);
            this.numSpawnsNumBox.TabIndex = 6;
            this.numSpawnsNumBox.TabStop = false;
            this.numSpawnsNumBox.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numSpawnsNumBox.ValueChanged += new System.EventHandler(this.numSpawnsNumBox_ValueChanged);
            // 
            // attackerListBox
            // 
            this.attackerListBox.FormattingEnabled = true;
            this.attackerListBox.Location = new System.Drawing.Point(627, 39);
            this.attackerListBox.Name = "attackerListBox";
            this.attackerListBox.Size = new System.Drawing.Size(167, 316);
            this.attackerListBox.TabIndex = 7;
            this.attackerListBox.SelectedIndexChanged += new System.EventHandler(this.attackerListBox_SelectedIndexChanged);
            // 
            // spawnWaveListLabel
            // 
            this.spawnWaveListLabel.AutoSize = true;
            this.spawnWaveListLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.spawnWaveListLabel.Location = new System.Drawing.Point(197, 24);
            this.spawnWaveListLabel.Name = "spawnWaveListLabel";
            this.spawnWaveListLabel.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.spawnWaveListLabel.Size = new System.Drawing.Size(46, 13);
            this.spawnWaveListLabel.TabIndex = 8;
            this.spawnWaveListLabel.Text = "Waves";
            // 
            // spawnListLabel
            // 
            this.spawnListLabel.AutoSize = true;
            this.spawnListLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.spawnListLabel.Location = new System.Drawing.Point(349, 24);
            this.spawnListLabel.Name = "spawnListLabel";
            this.spawnListLabel.Size = new System.Drawing.Size(51, 13);
            this.spawnListLabel.TabIndex = 9;
            this.spawnListLabel.Text = "Spawns";
            // 
            // addWaveButton
            // 
            this.addWaveButton.Location = new System.Drawing.Point(195, 362);
            this.addWaveButton.Name = "addWaveButton";
            this.addWaveButton.Size = new System.Drawing.Size(58, 21);
            this.addWaveButton.TabIndex = 10;
            this.addWaveButton.Text = "Add";
            this.addWaveButton.UseVisualStyleBackColor = true;
            this.addWaveButton.Click += new System.EventHandler(this.addWaveButton_Click);
            // 
            // addSpawnButton
            // 
            this.addSpawnButton.Location = new System.Drawing.Point(509, 40);
            this.addSpawnButton.Name = "addSpawnButton";
            this.addSpawnButton.Size = new System.Drawing.Size(112, 24);
            this.addSpawnButton.TabIndex = 11;
            this.addSpawnButton.Text = "Add";
            this.addSpawnButton.UseVisualStyleBackColor = true;
            this.addSpawnButton.Click += new System.EventHandler(this.addSpawnButton_Click);
            // 
            // spawnPointsListBox
            // 
            this.spawnPointsListBox.FormattingEnabled = true;
            this.spawnPointsListBox.Location = new System.Drawing.Point(12, 40);
            this.spawnPointsListBox.Name = "spawnPointsListBox";
            this.spawnPointsListBox.Size = new System.Drawing.Size(177, 316);
            this.spawnPointsListBox.TabIndex = 12;
            this.spawnPointsListBox.SelectedIndexChanged += new System.EventHandler(this.spawnPointsListBox_SelectedIndexChanged);
            // 
            // spawnPointsListLabel
            // 
            this.spawnPointsListLabel.AutoSize = true;
            this.spawnPointsListLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.spawnPointsListLabel.Location = new System.Drawing.Point(12, 24);
            this.spawnPointsListLabel.Name = "spawnPointsListLabel";
            this.spawnPointsListLabel.Size = new System.Drawing.Size(84, 13);
            this.spawnPointsListLabel.TabIndex = 13;
            this.spawnPointsListLabel.Text = "Spawn Points";
            // 
            // addSpawnPointButton
            // 
            this.addSpawnPointButton.Location = new System.Drawing.Point(12, 362);
            this.addSpawnPointButton.Name = "addSpawnPointButton";
            this.addSpawnPointButton.Size = new System.Drawing.Size(54, 21);
            this.addSpawnPointButton.TabIndex = 14;
            this.addSpawnPointButton.Text = "Add";
            this.addSpawnPointButton.UseVisualStyleBackColor = true;
            this.addSpawnPointButton.Click += new System.EventHandler(this.addSpawnPointButton_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(184, 456);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(24, 13);
            this.label1.TabIndex = 15;
            this.label1.Text = "Min";
            // 
            // minIntervalNumBox
            // 
            this.minIntervalNumBox.DecimalPlaces = 2;
            this.minIntervalNumBox.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this.minIntervalNumBox.Location = new System.Drawing.Point(214, 454);
            this.minIntervalNumBox.Name = "minIntervalNumBox";
            this.minIntervalNumBox.Size = new System.Drawing.Size(56, 20);
            this.minIntervalNumBox.TabIndex = 16;
            this.minIntervalNumBox.Value = new decimal(new int[] {
            10,
            0,
            0,
            65536});
            this.minIntervalNumBox.ValueChanged += new System.EventHandler(this.minIntervalNumBox_ValueChanged);
            // 
            // maxIntervalNumBox
            // 
            this.maxIntervalNumBox.DecimalPlaces = 2;
            this.maxIntervalNumBox.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this.maxIntervalNumBox.Location = new System.Drawing.Point(214, 480);
            this.maxIntervalNumBox.Name = "maxIntervalNumBox";
            this.maxIntervalNumBox.Size = new System.Drawing.Size(56, 20);
            this.maxIntervalNumBox.TabIndex = 18;
            this.maxIntervalNumBox.Value = new decimal(new int[] {
            10,
            0,
            0,
            65536});
            this.maxIntervalNumBox.ValueChanged += new System.EventHandler(this.maxIntervalNumBox_ValueChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(181, 482);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(27, 13);
            this.label2.TabIndex = 17;
            this.label2.Text = "Max";
            // 
            // deleteSpawnButton
            // 
            this.deleteSpawnButton.Location = new System.Drawing.Point(511, 70);
            this.deleteSpawnButton.Name = "deleteSpawnButton";
            this.deleteSpawnButton.Size = new System.Drawing.Size(110, 24);
            this.deleteSpawnButton.TabIndex = 19;
            this.deleteSpawnButton.Text = "Delete";
            this.deleteSpawnButton.UseVisualStyleBackColor = true;
            this.deleteSpawnButton.Click += new System.EventHandler(this.deleteSpawnButton_Click);
            // 
            // xOffsetMinNumBox
            // 
            this.xOffsetMinNumBox.Location = new System.Drawing.Point(26, 454);
            this.xOffsetMinNumBox.Maximum = new decimal(new int[] {
            9999,
            0,
            0,
            0});
            this.xOffsetMinNumBox.Minimum = new decimal(new int[] {
            9999,
            0,
            0,
            -2147483648});
            this.xOffsetMinNumBox.Name = "xOffsetMinNumBox";
            this.xOffsetMinNumBox.Size = new System.Drawing.Size(55, 20);
            this.xOffsetMinNumBox.TabIndex = 20;
            this.xOffsetMinNumBox.ValueChanged += new System.EventHandler(this.xOffsetMinNumBox_ValueChanged);
            // 
            // xOffsetMaxNumBox
            // 
            this.xOffsetMaxNumBox.Location = new System.Drawing.Point(87, 454);
            this.xOffsetMaxNumBox.Maximum = new decimal(new int[] {
            9999,
            0,
            0,
            0});
            this.xOffsetMaxNumBox.Minimum = new decimal(new int[] {
            9999,
            0,
            0,
            -2147483648});
            this.xOffsetMaxNumBox.Name = "xOffsetMaxNumBox";
            this.xOffsetMaxNumBox.Size = new System.Drawing.Size(59, 20);
            this.xOffsetMaxNumBox.TabIndex = 21;
            this.xOffsetMaxNumBox.ValueChanged += new System.EventHandler(this.xOffsetMaxNumBox_ValueChanged);
            // 
            // yOffsetMinNumBox
            // 
            this.yOffsetMinNumBox.Location = new System.Drawing.Point(26, 480);
            this.yOffsetMinNumBox.Maximum = new decimal(new int[] {
            9999,
            0,
            0,
            0});
            this.yOffsetMinNumBox.Minimum = new decimal(new int[] {
            9999,
            0,
            0,
            -2147483648});
            this.yOffsetMinNumBox.Name = "yOffsetMinNumBox";
            this.yOffsetMinNumBox.Size = new System.Drawing.Size(55, 20);
            this.yOffsetMinNumBox.TabIndex = 22;
            this.yOffsetMinNumBox.Value = new decimal(new int[] {
            100,
            0,
            0,
            -2147483648});
            this.yOffsetMinNumBox.ValueChanged += new System.EventHandler(this.yOffsetMinNumBox_ValueChanged);
            // 
            // yOffsetMaxNumBox
            // 
            this.yOffsetMaxNumBox.Location = new System.Drawing.Point(87, 480);
            this.yOffsetMaxNumBox.Maximum = new decimal(new int[] {
            9999,
            0,
            0,
            0});
            this.yOffsetMaxNumBox.Minimum = new decimal(new int[] {
            9999,
            0,
            0,
            -2147483648});
            this.yOffsetMaxNumBox.Name = "yOffsetMaxNumBox";
            this.yOffsetMaxNumBox.Size = new System.Drawing.Size(59, 20);
            this.yOffsetMaxNumBox.TabIndex = 23;
            this.yOffsetMaxNumBox.Value = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.yOffsetMaxNumBox.ValueChanged += new System.EventHandler(this.yOffsetMaxNumBox_ValueChanged);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(3, 456);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(14, 13);
            this.label4.TabIndex = 25;
            this.label4.Text = "X";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(3, 482);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(14, 13);
            this.label5.TabIndex = 26;
            this.label5.Text = "Y";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(84, 435);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(27, 13);
            this.label6.TabIndex = 27;
            this.label6.Text = "Max";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(23, 435);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(24, 13);
            this.label7.TabIndex = 28;
            this.label7.Text = "Min";
            // 
            // deleteSpawnPointButton
            // 
            this.deleteSpawnPointButton.Location = new System.Drawing.Point(12, 389);
            this.deleteSpawnPointButton.Name = "deleteSpawnPointButton";
            this.deleteSpawnPointButton.Size = new System.Drawing.Size(54, 21);
            this.deleteSpawnPointButton.TabIndex = 29;
            this.deleteSpawnPointButton.Text = "Delete";
            this.deleteSpawnPointButton.UseVisualStyleBackColor = true;
            this.deleteSpawnPointButton.Click += new System.EventHandler(this.deleteSpawnPointButton_Click);
            // 
            // deleteSpawnWaveButton
            // 
            this.deleteSpawnWaveButton.Location = new System.Drawing.Point(195, 389);
            this.deleteSpawnWaveButton.Name = "deleteSpawnWaveButton";
            this.deleteSpawnWaveButton.Size = new System.Drawing.Size(58, 21);
            this.deleteSpawnWaveButton.TabIndex = 30;
            this.deleteSpawnWaveButton.Text = "Delete";
            this.deleteSpawnWaveButton.UseVisualStyleBackColor = true;
            this.deleteSpawnWaveButton.Click += new System.EventHandler(this.deleteSpawnWaveButton_Click);
            // 
            // closeButton
            // 
            this.closeButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.closeButton.Location = new System.Drawing.Point(928, 540);
            this.closeButton.Name = "closeButton";
            this.closeButton.Size = new System.Drawing.Size(75, 23);
            this.closeButton.TabIndex = 31;
            this.closeButton.Text = "Close";
            this.closeButton.UseVisualStyleBackColor = true;
            this.closeButton.Click += new System.EventHandler(this.closeButton_Click);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(349, 216);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(80, 13);
            this.label3.TabIndex = 32;
            this.label3.Text = "Wave Spawns:";
            // 
            // totalWaveSpawnsLabel
            // 
            this.totalWaveSpawnsLabel.AutoSize = true;
            this.totalWaveSpawnsLabel.Location = new System.Drawing.Point(443, 216);
            this.totalWaveSpawnsLabel.Name = "totalWaveSpawnsLabel";
            this.totalWaveSpawnsLabel.Size = new System.Drawing.Size(13, 13);
            this.totalWaveSpawnsLabel.TabIndex = 33;
            this.totalWaveSpawnsLabel.Text = "0";
            // 
            // totalWaveValueLabel
            // 
            this.totalWaveValueLabel.AutoSize = true;
            this.totalWaveValueLabel.Location = new System.Drawing.Point(443, 238);
            this.totalWaveValueLabel.Name = "totalWaveValueLabel";
            this.totalWaveValueLabel.Size = new System.Drawing.Size(13, 13);
            this.totalWaveValueLabel.TabIndex = 35;
            this.totalWaveValueLabel.Text = "0";
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(360, 238);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(69, 13);
            this.label9.TabIndex = 34;
            this.label9.Text = "Wave Value:";
            // 
            // loopToWaveNumBox
            // 
            this.loopToWaveNumBox.Location = new System.Drawing.Point(436, 319);
            this.loopToWaveNumBox.Name = "loopToWaveNumBox";
            this.loopToWaveNumBox.Size = new System.Drawing.Size(69, 20);
            this.loopToWaveNumBox.TabIndex = 36;
            this.loopToWaveNumBox.ValueChanged += new System.EventHandler(this.loopToWaveNumBox_ValueChanged);
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(352, 321);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(75, 13);
            this.label8.TabIndex = 37;
            this.label8.Text = "Loop to Wave";
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(352, 354);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(73, 13);
            this.label10.TabIndex = 39;
            this.label10.Text = "Repeat Times";
            // 
            // repeatTimesNumBox
            // 
            this.repeatTimesNumBox.Location = new System.Drawing.Point(436, 352);
            this.repeatTimesNumBox.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.repeatTimesNumBox.Name = "repeatTimesNumBox";
            this.repeatTimesNumBox.Size = new System.Drawing.Size(69, 20);
            this.repeatTimesNumBox.TabIndex = 38;
            this.repeatTimesNumBox.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.repeatTimesNumBox.ValueChanged += new System.EventHandler(this.repeatTimesNumBox_ValueChanged);
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(331, 383);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(101, 13);
            this.label11.TabIndex = 41;
            this.label11.Text = "Scale Spawn Count";
            // 
            // scaleSpawnCountNumBox
            // 
            this.scaleSpawnCountNumBox.DecimalPlaces = 2;
            this.scaleSpawnCountNumBox.Increment = new decimal(new int[] {
            5,
            0,
            0,
            131072});
            this.scaleSpawnCountNumBox.Location = new System.Drawing.Point(436, 381);
            this.scaleSpawnCountNumBox.Name = "scaleSpawnCountNumBox";
            this.scaleSpawnCountNumBox.Size = new System.Drawing.Size(69, 20);
            this.scaleSpawnCountNumBox.TabIndex = 40;
            this.scaleSpawnCountNumBox.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.scaleSpawnCountNumBox.ValueChanged += new System.EventHandler(this.scaleNumBox_ValueChanged);
            // 
            // waveTimeValueLabel
            // 
            this.waveTimeValueLabel.AutoSize = true;
            this.waveTimeValueLabel.Location = new System.Drawing.Point(443, 260);
            this.waveTimeValueLabel.Name = "waveTimeValueLabel";
            this.waveTimeValueLabel.Size = new System.Drawing.Size(13, 13);
            this.waveTimeValueLabel.TabIndex = 43;
            this.waveTimeValueLabel.Text = "0";
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(364, 260);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(65, 13);
            this.label13.TabIndex = 42;
            this.label13.Text = "Wave Time:";
            // 
            // valuePerTimeLabel
            // 
            this.valuePerTimeLabel.AutoSize = true;
            this.valuePerTimeLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.valuePerTimeLabel.Location = new System.Drawing.Point(443, 283);
            this.valuePerTimeLabel.Name = "valuePerTimeLabel";
            this.valuePerTimeLabel.Size = new System.Drawing.Size(14, 13);
            this.valuePerTimeLabel.TabIndex = 45;
            this.valuePerTimeLabel.Text = "0";
            // 
            // label14
            // 
            this.label14.AutoSize = true;
            this.label14.Location = new System.Drawing.Point(362, 283);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(67, 13);
            this.label14.TabIndex = 44;
            this.label14.Text = "Value / Sec:";
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(324, 409);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(108, 13);
            this.label12.TabIndex = 47;
            this.label12.Text = "Scale Spawn Interval";
            // 
            // scaleSpawnIntervalNumBox
            // 
            this.scaleSpawnIntervalNumBox.DecimalPlaces = 2;
            this.scaleSpawnIntervalNumBox.Increment = new decimal(new int[] {
            5,
            0,
            0,
            131072});
            this.scaleSpawnIntervalNumBox.Location = new System.Drawing.Point(436, 407);
            this.scaleSpawnIntervalNumBox.Name = "scaleSpawnIntervalNumBox";
            this.scaleSpawnIntervalNumBox.Size = new System.Drawing.Size(69, 20);
            this.scaleSpawnIntervalNumBox.TabIndex = 46;
            this.scaleSpawnIntervalNumBox.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.scaleSpawnIntervalNumBox.ValueChanged += new System.EventHandler(this.scaleSpawnIntervalNumBox_ValueChanged);
            // 
            // label15
            // 
            this.label15.AutoSize = true;
            this.label15.Location = new System.Drawing.Point(636, 437);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(83, 13);
            this.label15.TabIndex = 51;
            this.label15.Text = "Spawn Intervals";
            // 
            // adjustSpawnIntervalsNumBox
            // 
            this.adjustSpawnIntervalsNumBox.DecimalPlaces = 2;
            this.adjustSpawnIntervalsNumBox.Location = new System.Drawing.Point(725, 435);
            this.adjustSpawnIntervalsNumBox.Name = "adjustSpawnIntervalsNumBox";
            this.adjustSpawnIntervalsNumBox.Size = new System.Drawing.Size(69, 20);
            this.adjustSpawnIntervalsNumBox.TabIndex = 50;
            this.adjustSpawnIntervalsNumBox.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // label16
            // 
            this.label16.AutoSize = true;
            this.label16.Location = new System.Drawing.Point(643, 411);
            this.label16.Name = "label16";
            this.label16.Size = new System.Drawing.Size(76, 13);
            this.label16.TabIndex = 49;
            this.label16.Text = "Spawn Counts";
            // 
            // adjustSpawnCountsNumBox
            // 
            this.adjustSpawnCountsNumBox.DecimalPlaces = 2;
            this.adjustSpawnCountsNumBox.Location = new System.Drawing.Point(725, 409);
            this.adjustSpawnCountsNumBox.Name = "adjustSpawnCountsNumBox";
            this.adjustSpawnCountsNumBox.Size = new System.Drawing.Size(69, 20);
            this.adjustSpawnCountsNumBox.TabIndex = 48;
            this.adjustSpawnCountsNumBox.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.adjustSpawnCountsNumBox.ValueChanged += new System.EventHandler(this.adjustSpawnCountsNumBox_ValueChanged);
            // 
            // scaleAllButton
            // 
            this.scaleAllButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.scaleAllButton.Location = new System.Drawing.Point(639, 461);
            this.scaleAllButton.Name = "scaleAllButton";
            this.scaleAllButton.Size = new System.Drawing.Size(155, 23);
            this.scaleAllButton.TabIndex = 52;
            this.scaleAllButton.Text = "Scale All";
            this.scaleAllButton.UseVisualStyleBackColor = true;
            this.scaleAllButton.Click += new System.EventHandler(this.scaleAllButton_Click);
            // 
            // label17
            // 
            this.label17.AutoSize = true;
            this.label17.Location = new System.Drawing.Point(394, 437);
            this.label17.Name = "label17";
            this.label17.Size = new System.Drawing.Size(35, 13);
            this.label17.TabIndex = 53;
            this.label17.Text = "Ratio:";
            // 
            // scaleRatioLabel
            // 
            this.scaleRatioLabel.AutoSize = true;
            this.scaleRatioLabel.Location = new System.Drawing.Point(435, 437);
            this.scaleRatioLabel.Name = "scaleRatioLabel";
            this.scaleRatioLabel.Size = new System.Drawing.Size(22, 13);
            this.scaleRatioLabel.TabIndex = 54;
            this.scaleRatioLabel.Text = "1.0";
            // 
            // label18
            // 
            this.label18.AutoSize = true;
            this.label18.Location = new System.Drawing.Point(273, 435);
            this.label18.Name = "label18";
            this.label18.Size = new System.Drawing.Size(26, 13);
            this.label18.TabIndex = 55;
            this.label18.Text = "First";
            // 
            // maxFirstIntervalNumBox
            // 
            this.maxFirstIntervalNumBox.DecimalPlaces = 2;
            this.maxFirstIntervalNumBox.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this.maxFirstIntervalNumBox.Location = new System.Drawing.Point(276, 480);
            this.maxFirstIntervalNumBox.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            -2147483648});
            this.maxFirstIntervalNumBox.Name = "maxFirstIntervalNumBox";
            this.maxFirstIntervalNumBox.Size = new System.Drawing.Size(56, 20);
            this.maxFirstIntervalNumBox.TabIndex = 57;
            this.maxFirstIntervalNumBox.Value = new decimal(new int[] {
            1,
            0,
            0,
            -2147483648});
            this.maxFirstIntervalNumBox.ValueChanged += new System.EventHandler(this.maxFirstIntervalNumBox_ValueChanged);
            // 
            // minFirstIntervalNumBox
            // 
            this.minFirstIntervalNumBox.DecimalPlaces = 2;
            this.minFirstIntervalNumBox.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this.minFirstIntervalNumBox.Location = new System.Drawing.Point(276, 454);
            this.minFirstIntervalNumBox.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            -2147483648});
            this.minFirstIntervalNumBox.Name = "minFirstIntervalNumBox";
            this.minFirstIntervalNumBox.Size = new System.Drawing.Size(56, 20);
            this.minFirstIntervalNumBox.TabIndex = 56;
            this.minFirstIntervalNumBox.Value = new decimal(new int[] {
            1,
            0,
            0,
            -2147483648});
            this.minFirstIntervalNumBox.ValueChanged += new System.EventHandler(this.minFirstIntervalNumBox_ValueChanged);
            // 
            // label19
            // 
            this.label19.AutoSize = true;
            this.label19.Location = new System.Drawing.Point(211, 435);
            this.label19.Name = "label19";
            this.label19.Size = new System.Drawing.Size(42, 13);
            this.label19.TabIndex = 58;
            this.label19.Text = "Interval";
            // 
            // snapHorizontalCheckBox
            // 
            this.snapHorizontalCheckBox.AutoSize = true;
            this.snapHorizontalCheckBox.Location = new System.Drawing.Point(26, 510);
            this.snapHorizontalCheckBox.Name = "snapHorizontalCheckBox";
            this.snapHorizontalCheckBox.Size = new System.Drawing.Size(101, 17);
            this.snapHorizontalCheckBox.TabIndex = 59;
            this.snapHorizontalCheckBox.Text = "Snap Horizontal";
            this.snapHorizontalCheckBox.UseVisualStyleBackColor = true;
            this.snapHorizontalCheckBox.CheckedChanged += new System.EventHandler(this.snapHorizontalCheckBox_CheckedChanged);
            // 
            // snapVerticalCheckBox
            // 
            this.snapVerticalCheckBox.AutoSize = true;
            this.snapVerticalCheckBox.Location = new System.Drawing.Point(26, 533);
            this.snapVerticalCheckBox.Name = "snapVerticalCheckBox";
            this.snapVerticalCheckBox.Size = new System.Drawing.Size(89, 17);
            this.snapVerticalCheckBox.TabIndex = 60;
            this.snapVerticalCheckBox.Text = "Snap Vertical";
            this.snapVerticalCheckBox.UseVisualStyleBackColor = true;
            this.snapVerticalCheckBox.CheckedChanged += new System.EventHandler(this.snapVerticalCheckBox_CheckedChanged);
            // 
            // spawnAttemptsNumBox
            // 
            this.spawnAttemptsNumBox.Location = new System.Drawing.Point(561, 155);
            this.spawnAttemptsNumBox.Maximum = new decimal(new int[] {
            9999,
            0,
            0,
            0});
            this.spawnAttemptsNumBox.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.spawnAttemptsNumBox.Name = "spawnAttemptsNumBox";
            this.spawnAttemptsNumBox.Size = new System.Drawing.Size(60, 20);
            this.spawnAttemptsNumBox.TabIndex = 62;
            this.spawnAttemptsNumBox.TabStop = false;
            this.spawnAttemptsNumBox.Value = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.spawnAttemptsNumBox.ValueChanged += new System.EventHandler(this.spawnAttemptsNumBox_ValueChanged);
            // 
            // label20
            // 
            this.label20.AutoSize = true;
            this.label20.Location = new System.Drawing.Point(511, 157);
            this.label20.Name = "label20";
            this.label20.Size = new System.Drawing.Size(48, 13);
            this.label20.TabIndex = 61;
            this.label20.Text = "Attempts";
            // 
            // SpawnEditor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.closeButton;
            this.ClientSize = new System.Drawing.Size(1015, 575);
            this.Controls.Add(this.spawnAttemptsNumBox);
            this.Controls.Add(this.label20);
            this.Controls.Add(this.snapVerticalCheckBox);
            this.Controls.Add(this.snapHorizontalCheckBox);
            this.Controls.Add(this.label19);
            this.Controls.Add(this.maxFirstIntervalNumBox);
            this.Controls.Add(this.minFirstIntervalNumBox);
            this.Controls.Add(this.label18);
            this.Controls.Add(this.scaleRatioLabel);
            this.Controls.Add(this.label17);
            this.Controls.Add(this.scaleAllButton);
            this.Controls.Add(this.label15);
            this.Controls.Add(this.adjustSpawnIntervalsNumBox);
            this.Controls.Add(this.label16);
            this.Controls.Add(this.adjustSpawnCountsNumBox);
            this.Controls.Add(this.label12);
            this.Controls.Add(this.scaleSpawnIntervalNumBox);
            this.Controls.Add(this.valuePerTimeLabel);
            this.Controls.Add(this.label14);
            this.Controls.Add(this.waveTimeValueLabel);
            this.Controls.Add(this.label13);
            this.Controls.Add(this.label11);
            this.Controls.Add(this.scaleSpawnCountNumBox);
            this.Controls.Add(this.label10);
            this.Controls.Add(this.repeatTimesNumBox);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.loopToWaveNumBox);
            this.Controls.Add(this.totalWaveValueLabel);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.totalWaveSpawnsLabel);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.closeButton);
            this.Controls.Add(this.deleteSpawnWaveButton);
            this.Controls.Add(this.deleteSpawnPointButton);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.yOffsetMaxNumBox);
            this.Controls.Add(this.yOffsetMinNumBox);
            this.Controls.Add(this.xOffsetMaxNumBox);
            this.Controls.Add(this.xOffsetMinNumBox);
            this.Controls.Add(this.deleteSpawnButton);
            this.Controls.Add(this.maxIntervalNumBox);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.minIntervalNumBox);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.addSpawnPointButton);
            this.Controls.Add(this.spawnPointsListLabel);
            this.Controls.Add(this.spawnPointsListBox);
            this.Controls.Add(this.addSpawnButton);
            this.Controls.Add(this.addWaveButton);
            this.Controls.Add(this.spawnListLabel);
            this.Controls.Add(this.spawnWaveListLabel);
            this.Controls.Add(this.attackerListBox);
            this.Controls.Add(this.numSpawnsNumBox);
            this.Controls.Add(this.spawnNameLabel);
            this.Controls.Add(this.numSpawnsLabel);
            this.Controls.Add(this.nameTextBox);
            this.Controls.Add(this.spawnsListBox);
            this.Controls.Add(this.spawnWavesListBox);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "SpawnEditor";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Spawn Point Editor";
            this.Load += new System.EventHandler(this.SpawnEditor_Load);
            ((System.ComponentModel.ISupportInitialize)(this.numSpawnsNumBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.minIntervalNumBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.maxIntervalNumBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.xOffsetMinNumBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.xOffsetMaxNumBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.yOffsetMinNumBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.yOffsetMaxNumBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.loopToWaveNumBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repeatTimesNumBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.scaleSpawnCountNumBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.scaleSpawnIntervalNumBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.adjustSpawnIntervalsNumBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.adjustSpawnCountsNumBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.maxFirstIntervalNumBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.minFirstIntervalNumBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.spawnAttemptsNumBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ListBox spawnWavesListBox;
        private System.Windows.Forms.ListBox spawnsListBox;
        private System.Windows.Forms.TextBox nameTextBox;
        private System.Windows.Forms.Label numSpawnsLabel;
        private System.Windows.Forms.Label spawnNameLabel;
        private System.Windows.Forms.NumericUpDown numSpawnsNumBox;
        private System.Windows.Forms.ListBox attackerListBox;
        private System.Windows.Forms.Label spawnWaveListLabel;
        private System.Windows.Forms.Label spawnListLabel;
        private System.Windows.Forms.Button addWaveButton;
        private System.Windows.Forms.Button addSpawnButton;
        private System.Windows.Forms.ListBox spawnPointsListBox;
        private System.Windows.Forms.Label spawnPointsListLabel;
        private System.Windows.Forms.Button addSpawnPointButton;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.NumericUpDown minIntervalNumBox;
        private System.Windows.Forms.NumericUpDown maxIntervalNumBox;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button deleteSpawnButton;
        private System.Windows.Forms.NumericUpDown xOffsetMinNumBox;
        private System.Windows.Forms.NumericUpDown xOffsetMaxNumBox;
        private System.Windows.Forms.NumericUpDown yOffsetMinNumBox;
        private System.Windows.Forms.NumericUpDown yOffsetMaxNumBox;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Button deleteSpawnPointButton;
        private System.Windows.Forms.Button deleteSpawnWaveButton;
        private System.Windows.Forms.Button closeButton;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label totalWaveSpawnsLabel;
        private System.Windows.Forms.Label totalWaveValueLabel;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.NumericUpDown loopToWaveNumBox;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.NumericUpDown repeatTimesNumBox;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.NumericUpDown scaleSpawnCountNumBox;
        private System.Windows.Forms.Label waveTimeValueLabel;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.Label valuePerTimeLabel;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.NumericUpDown scaleSpawnIntervalNumBox;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.NumericUpDown adjustSpawnIntervalsNumBox;
        private System.Windows.Forms.Label label16;
        private System.Windows.Forms.NumericUpDown adjustSpawnCountsNumBox;
        private System.Windows.Forms.Button scaleAllButton;
        private System.Windows.Forms.Label label17;
        private System.Windows.Forms.Label scaleRatioLabel;
        private System.Windows.Forms.Label label18;
        private System.Windows.Forms.NumericUpDown maxFirstIntervalNumBox;
        private System.Windows.Forms.NumericUpDown minFirstIntervalNumBox;
        private System.Windows.Forms.Label label19;
        private System.Windows.Forms.CheckBox snapHorizontalCheckBox;
        private System.Windows.Forms.CheckBox snapVerticalCheckBox;
        private System.Windows.Forms.NumericUpDown spawnAttemptsNumBox;
        private System.Windows.Forms.Label label20;
    }
}
