namespace Editor
{
    public partial class EditorMain : EditorForm
    {
        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void
            InitializeComponent()
        {

            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EditorMain));
            this.mapNameLabel = new System.Windows.Forms.Label();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.newToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.newWorldMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.saveToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveAsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.reSaveAllMapsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.importToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exportToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.editToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.undoToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.redoToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.copyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.pasteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.replaceSelectionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.floodFillToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.lockSelectionToggle = new System.Windows.Forms.ToolStripMenuItem();
            this.limitSelectionToScreenToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            this.snapOrthogonalToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.snapIsometricToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.snapSelfToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator7 = new System.Windows.Forms.ToolStripSeparator();
            this.findToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.polygonSelectionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.rulerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.alignHorizontalToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.alignVerticalToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator8 = new System.Windows.Forms.ToolStripSeparator();
            this.shiftTypeSelectOption = new System.Windows.Forms.ToolStripMenuItem();
            this.viewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.showGridToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.showVisionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.showIDsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.showNamesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.showCommentsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.showExtentsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.showCollisionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.showInactiveToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.showDebugZToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.showFallInToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.drawBackdropToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.drawOutlinesOnTopToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.attachLinesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mapsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.fullScreenToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.selectionPreviewToggle = new System.Windows.Forms.ToolStripMenuItem();
            this.greenBackdropToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.windowsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.spawnEditorToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.terrainEditorToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.scripToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.backdropEditorToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mapProperitesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.physicalEditorToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.reloadShadersToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.recalcAttachmentZsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.dumpSortScoreToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.fixSelectionZToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.settingsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.alignHorizontalToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.exportSpawnDataDialog = new System.Windows.Forms.SaveFileDialog();
            this.importSpawnDataDialog = new System.Windows.Forms.OpenFileDialog();
            this.detachButton = new System.Windows.Forms.Button();
            this.attachToIdNumBox = new System.Windows.Forms.NumericUpDown();
            this.label13 = new System.Windows.Forms.Label();
            this.drawLayerComboBox = new System.Windows.Forms.ComboBox();
            this.label9 = new System.Windows.Forms.Label();
            this.visibleCheckBox = new System.Windows.Forms.CheckBox();
            this.selectableCheckBox = new System.Windows.Forms.CheckBox();
            this.thingPropertyGrid = new System.Windows.Forms.PropertyGrid();
            this.frozenCheckBox = new System.Windows.Forms.CheckBox();
            this.groupNameComboBox = new System.Windows.Forms.ComboBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.activationRangeNumBox = new System.Windows.Forms.NumericUpDown();
            this.activeRadioButton = new System.Windows.Forms.RadioButton();
            this.activateAtRangeRadioButton = new System.Windows.Forms.RadioButton();
            this.inactiveRadioButton = new System.Windows.Forms.RadioButton();
            this.currentSelectionLabel = new System.Windows.Forms.Label();
            this.rotationSpeedNumBox = new System.Windows.Forms.NumericUpDown();
            this.label8 = new System.Windows.Forms.Label();
            this.useAsFxCheckBox = new System.Windows.Forms.CheckBox();
            this.nameLabel = new System.Windows.Forms.Label();
            this.idLabel = new System.Windows.Forms.Label();
            this.renderView = new EditorMVC.ModelViewerControl();
            this.contextMenuStripRenderView = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
            this.thingTreeView = new System.Windows.Forms.TreeView();
            this.terrainEditorToggle = new System.Windows.Forms.CheckBox();
            this.scriptEditorToggle = new System.Windows.Forms.CheckBox();
            this.mapPropertiesToggle = new System.Windows.Forms.CheckBox();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.numObjectsSelectedLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.spacerLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.attachmentModeLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.alignVerticalToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.assetSwatchToggle = new System.Windows.Forms.CheckBox();
            this.physicalPropertyToggle = new System.Windows.Forms.CheckBox();
            this.helpProvider1 = new System.Windows.Forms.HelpProvider();
            this.soundBrowserToggle = new System.Windows.Forms.CheckBox();
            this._assetSearchBox = new System.Windows.Forms.TextBox();
            this.thingPropertiesPanel = new System.Windows.Forms.TableLayoutPanel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel3 = new System.Windows.Forms.Panel();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.panel4 = new System.Windows.Forms.Panel();
            this.panel5 = new System.Windows.Forms.Panel();
            this.panel6 = new System.Windows.Forms.Panel();
            this.flowLayoutPanel2 = new System.Windows.Forms.FlowLayoutPanel();
            this.label2 = new System.Windows.Forms.Label();
            this.commentsTextBox = new System.Windows.Forms.TextBox();
            this.dataGridViewSelection = new System.Windows.Forms.DataGridView();
            this.selectionCountsColumnAsset = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.selectionCountsColumnCount = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.contextMenuStripSelected = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.Unselect = new System.Windows.Forms.ToolStripMenuItem();
            this.selectOnly = new System.Windows.Forms.ToolStripMenuItem();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.groupSearchBox = new System.Windows.Forms.TextBox();
            this.groupsGrid = new GroupsGrid();
            this.mapsBox = new System.Windows.Forms.GroupBox();
            this.lodLabel = new System.Windows.Forms.Label();
            this.lodSpinner = new System.Windows.Forms.NumericUpDown();
            this.selectMapButton = new System.Windows.Forms.Button();
            this.toggleMapSelectable = new System.Windows.Forms.CheckBox();
            this.toggleMapVisible = new System.Windows.Forms.CheckBox();
            this.mapsListBox = new System.Windows.Forms.ListBox();
            this.selectableNoneButton = new System.Windows.Forms.Button();
            this.selectableAllButton = new System.Windows.Forms.Button();
            this.hideAllButton = new System.Windows.Forms.Button();
            this.addGroupButton = new System.Windows.Forms.Button();
            this.selectGroupButton = new System.Windows.Forms.Button();
            this.showAllButton = new System.Windows.Forms.Button();
            this.groupNameTextBox = new System.Windows.Forms.TextBox();
            this._drawAreaToggle = new System.Windows.Forms.CheckBox();
            this.renderControlsToggle = new System.Windows.Forms.CheckBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.countObjectsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.menuStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.attachToIdNumBox)).BeginInit();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.activationRangeNumBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.rotationSpeedNumBox)).BeginInit();
            this.contextMenuStripRenderView.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.thingPropertiesPanel.SuspendLayout();
            this.panel1.SuspendLayout();
            this.panel3.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.panel4.SuspendLayout();
            this.panel5.SuspendLayout();
            this.panel6.SuspendLayout();
            this.flowLayoutPanel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewSelection)).BeginInit();
            this.contextMenuStripSelected.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.mapsBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.lodSpinner)).BeginInit();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // mapNameLabel
            // 
            this.mapNameLabel.AutoSize = true;
            this.mapNameLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.mapNameLabel.Location = new System.Drawing.Point(9, 33);
            this.mapNameLabel.Name = "mapNameLabel";
            this.mapNameLabel.Size = new System.Drawing.Size(79, 17);
            this.mapNameLabel.TabIndex = 1;
            this.mapNameLabel.Text = "MapName";
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.editToolStripMenuItem,
            this.viewToolStripMenuItem,
            this.windowsToolStripMenuItem,
            this.helpToolStripMenuItem,
            this.settingsToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(1284, 24);
            this.menuStrip1.TabIndex = 3;
            this.menuStrip1.Text = "menuStrip1";
            this.menuStrip1.Resize += new System.EventHandler(this.menuStrip1_Resize);
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.newToolStripMenuItem,
            this.newWorldMenuItem,
            this.openToolStripMenuItem,
            this.toolStripSeparator5,
            this.saveToolStripMenuItem,
            this.saveAsToolStripMenuItem,
            this.reSaveAllMapsToolStripMenuItem,
            this.toolStripSeparator4,
            this.importToolStripMenuItem,
            this.exportToolStripMenuItem,
            this.toolStripSeparator3,
            this.exitToolStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new System.Drawing.Size(37, 20);
            this.fileToolStripMenuItem.Text = "File";
            // 
            // newToolStripMenuItem
            // 
            this.newToolStripMenuItem.Name = "newToolStripMenuItem";
            this.newToolStripMenuItem.ShortcutKeyDisplayString = "Ctrl + N";
            this.newToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.N | System.Windows.Forms.Keys.Control)));
            this.newToolStripMenuItem.Size = new System.Drawing.Size(208, 22);
            this.newToolStripMenuItem.Text = "New Map";
            this.newToolStripMenuItem.Click += new System.EventHandler(this.newToolStripMenuItem_Click);
            // 
            // newWorldMenuItem
            // 
            this.newWorldMenuItem.Name = "newWorldMenuItem";
            this.newWorldMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)(((System.Windows.Forms.Keys.N | System.Windows.Forms.Keys.Shift) 
            | System.Windows.Forms.Keys.Control)));
            this.newWorldMenuItem.Size = new System.Drawing.Size(208, 22);
            this.newWorldMenuItem.Text = "New World";
            this.newWorldMenuItem.Click += new System.EventHandler(this.newWorldMenuItem_Click);
            // 
            // openToolStripMenuItem
            // 
            this.openToolStripMenuItem.Name = "openToolStripMenuItem";
            this.openToolStripMenuItem.ShortcutKeyDisplayString = "Ctrl + O";
            this.openToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.O | System.Windows.Forms.Keys.Control)));
            this.openToolStripMenuItem.Size = new System.Drawing.Size(208, 22);
            this.openToolStripMenuItem.Text = "Open...";
            this.openToolStripMenuItem.Click += new System.EventHandler(this.openToolStripMenuItem_Click);
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(205, 6);
            // 
            // saveToolStripMenuItem
            // 
            this.saveToolStripMenuItem.Name = "saveToolStripMenuItem";
            this.saveToolStripMenuItem.ShortcutKeyDisplayString = "Ctrl + S";
            this.saveToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.S | System.Windows.Forms.Keys.Control)));
            this.saveToolStripMenuItem.Size = new System.Drawing.Size(208, 22);
            this.saveToolStripMenuItem.Text = "Save";
            this.saveToolStripMenuItem.Click += new System.EventHandler(this.saveToolStripMenuItem_Click);
            // 
            // saveAsToolStripMenuItem
            // 
            this.saveAsToolStripMenuItem.Name = "saveAsToolStripMenuItem";
            this.saveAsToolStripMenuItem.Size = new System.Drawing.Size(208, 22);
            this.saveAsToolStripMenuItem.Text = "Save As...";
            this.saveAsToolStripMenuItem.Click += new System.EventHandler(this.saveAsToolStripMenuItem_Click);
            // 
            // reSaveAllMapsToolStripMenuItem
            // 
            this.reSaveAllMapsToolStripMenuItem.Name = "reSaveAllMapsToolStripMenuItem";
            this.reSaveAllMapsToolStripMenuItem.Size = new System.Drawing.Size(208, 22);
            this.reSaveAllMapsToolStripMenuItem.Text = "Re-Save All Maps";
            this.reSaveAllMapsToolStripMenuItem.Click += new System.EventHandler(this.reSaveAllMapsToolStripMenuItem_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(205, 6);
            // 
            // importToolStripMenuItem
            // 
            this.importToolStripMenuItem.Name = "importToolStripMenuItem";
            this.importToolStripMenuItem.Size = new System.Drawing.Size(208, 22);
            this.importToolStripMenuItem.Text = "Import...";
            this.importToolStripMenuItem.Click += new System.EventHandler(this.importToolStripMenuItem_Click);
            // 
            // exportToolStripMenuItem
            // 
            this.exportToolStripMenuItem.Name = "exportToolStripMenuItem";
            this.exportToolStripMenuItem.Size = new System.Drawing.Size(208, 22);
            this.exportToolStripMenuItem.Text = "Export...";
            this.exportToolStripMenuItem.Click += new System.EventHandler(this.exportToolStripMenuItem_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(205, 6);
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Size = new System.Drawing.Size(208, 22);
            this.exitToolStripMenuItem.Text = "Exit";
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // editToolStripMenuItem
            // 
            this.editToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.undoToolStripMenuItem,
            this.redoToolStripMenuItem,
            this.toolStripSeparator1,
            this.copyToolStripMenuItem,
            this.pasteToolStripMenuItem,
            this.toolStripSeparator2,
            this.replaceSelectionToolStripMenuItem,
            this.floodFillToolStripMenuItem,
            this.lockSelectionToggle,
            this.limitSelectionToScreenToolStripMenuItem,
            this.toolStripSeparator6,
            this.snapOrthogonalToolStripMenuItem,
            this.snapIsometricToolStripMenuItem,
            this.snapSelfToolStripMenuItem,
            this.toolStripSeparator7,
            this.findToolStripMenuItem,
            this.polygonSelectionToolStripMenuItem,
            this.rulerToolStripMenuItem,
            this.alignHorizontalToolStripMenuItem1,
            this.alignVerticalToolStripMenuItem1,
            this.toolStripSeparator8,
            this.shiftTypeSelectOption});
            this.editToolStripMenuItem.Name = "editToolStripMenuItem";
            this.editToolStripMenuItem.Size = new System.Drawing.Size(39, 20);
            this.editToolStripMenuItem.Text = "Edit";
            // 
            // undoToolStripMenuItem
            // 
            this.undoToolStripMenuItem.Name = "undoToolStripMenuItem";
            this.undoToolStripMenuItem.ShortcutKeyDisplayString = "Ctrl + Z";
            this.undoToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Z | System.Windows.Forms.Keys.Control)));
            this.undoToolStripMenuItem.Size = new System.Drawing.Size(289, 22);
            this.undoToolStripMenuItem.Text = "Undo";
            this.undoToolStripMenuItem.Click += new System.EventHandler(this.undoToolStripMenuItem_Click);
            // 
            // redoToolStripMenuItem
            // 
            this.redoToolStripMenuItem.Name = "redoToolStripMenuItem";
            this.redoToolStripMenuItem.ShortcutKeyDisplayString = "Ctrl + Y";
            this.redoToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Y | System.Windows.Forms.Keys.Control)));
            this.redoToolStripMenuItem.Size = new System.Drawing.Size(289, 22);
            this.redoToolStripMenuItem.Text = "Redo";
            this.redoToolStripMenuItem.Click += new System.EventHandler(this.redoToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(286, 6);
            // 
            // copyToolStripMenuItem
            // 
            this.copyToolStripMenuItem.Name = "copyToolStripMenuItem";
            this.copyToolStripMenuItem.ShortcutKeyDisplayString = "Ctrl + C";
            this.copyToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.C | System.Windows.Forms.Keys.Control)));
            this.copyToolStripMenuItem.Size = new System.Drawing.Size(289, 22);
            this.copyToolStripMenuItem.Text = "Copy";
            this.copyToolStripMenuItem.Click += new System.EventHandler(this.copyToolStripMenuItem_Click);
            // 
            // pasteToolStripMenuItem
            // 
            this.pasteToolStripMenuItem.Name = "pasteToolStripMenuItem";
            this.pasteToolStripMenuItem.ShortcutKeyDisplayString = "Ctrl + V";
            this.pasteToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.V | System.Windows.Forms.Keys.Control)));
            this.pasteToolStripMenuItem.Size = new System.Drawing.Size(289, 22);
            this.pasteToolStripMenuItem.Text = "Paste";
            this.pasteToolStripMenuItem.Click += new System.EventHandler(this.pasteToolStripMenuItem_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(286, 6);
            // 
            // replaceSelectionToolStripMenuItem
            // 
            this.replaceSelectionToolStripMenuItem.Name = "replaceSelectionToolStripMenuItem";
            this.replaceSelectionToolStripMenuItem.ShortcutKeyDisplayString = "Ctrl + D";
            this.replaceSelectionToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.D | System.Windows.Forms.Keys.Control)));
            this.replaceSelectionToolStripMenuItem.Size = new System.Drawing.Size(289, 22);
            this.replaceSelectionToolStripMenuItem.Text = "Replace Selection";
            this.replaceSelectionToolStripMenuItem.Click += new System.EventHandler(this.replaceSelectionToolStripMenuItem_Click);
            // 
            // floodFillToolStripMenuItem
            // 
            this.floodFillToolStripMenuItem.Name = "floodFillToolStripMenuItem";
            this.floodFillToolStripMenuItem.ShortcutKeyDisplayString = "";
            this.floodFillToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.F | System.Windows.Forms.Keys.Alt)));
            this.floodFillToolStripMenuItem.Size = new System.Drawing.Size(289, 22);
            this.floodFillToolStripMenuItem.Text = "Flood Fill";
            this.floodFillToolStripMenuItem.Click += new System.EventHandler(this.floodFillToolStripMenuItem_Click);
            // 
            // lockSelectionToggle
            // 
            this.lockSelectionToggle.CheckOnClick = true;
            this.lockSelectionToggle.Name = "lockSelectionToggle";
            this.lockSelectionToggle.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.E | System.Windows.Forms.Keys.Alt)));
            this.lockSelectionToggle.Size = new System.Drawing.Size(289, 22);
            this.lockSelectionToggle.Text = "Lock Selection";
            this.lockSelectionToggle.Click += new System.EventHandler(this.lockSelectionToggle_Click);
            // 
            // limitSelectionToScreenToolStripMenuItem
            // 
            this.limitSelectionToScreenToolStripMenuItem.Name = "limitSelectionToScreenToolStripMenuItem";
            this.limitSelectionToScreenToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)(((System.Windows.Forms.Keys.S | System.Windows.Forms.Keys.Shift) 
            | System.Windows.Forms.Keys.Control)));
            this.limitSelectionToScreenToolStripMenuItem.Size = new System.Drawing.Size(289, 22);
            this.limitSelectionToScreenToolStripMenuItem.Text = "Deselect Off-Screen Things";
            this.limitSelectionToScreenToolStripMenuItem.Click += new System.EventHandler(this.limitSelectionToScreenToolStripMenuItem_Click);
            // 
            // toolStripSeparator6
            // 
            this.toolStripSeparator6.Name = "toolStripSeparator6";
            this.toolStripSeparator6.Size = new System.Drawing.Size(286, 6);
            // 
            // snapOrthogonalToolStripMenuItem
            // 
            this.snapOrthogonalToolStripMenuItem.CheckOnClick = true;
            this.snapOrthogonalToolStripMenuItem.Name = "snapOrthogonalToolStripMenuItem";
            this.snapOrthogonalToolStripMenuItem.ShortcutKeyDisplayString = "";
            this.snapOrthogonalToolStripMenuItem.Size = new System.Drawing.Size(289, 22);
            this.snapOrthogonalToolStripMenuItem.Text = "Snap Orthogonal";
            this.snapOrthogonalToolStripMenuItem.Click += new System.EventHandler(this.snapOrthogonalToolStripMenuItem_Click);
            // 
            // snapIsometricToolStripMenuItem
            // 
            this.snapIsometricToolStripMenuItem.CheckOnClick = true;
            this.snapIsometricToolStripMenuItem.Name = "snapIsometricToolStripMenuItem";
            this.snapIsometricToolStripMenuItem.ShortcutKeyDisplayString = "";
            this.snapIsometricToolStripMenuItem.Size = new System.Drawing.Size(289, 22);
            this.snapIsometricToolStripMenuItem.Text = "Snap Isometric";
            this.snapIsometricToolStripMenuItem.Click += new System.EventHandler(this.snapIsometricToolStripMenuItem_Click);
            // 
            // snapSelfToolStripMenuItem
            // 
            this.snapSelfToolStripMenuItem.CheckOnClick = true;
            this.snapSelfToolStripMenuItem.Name = "snapSelfToolStripMenuItem";
            this.snapSelfToolStripMenuItem.Size = new System.Drawing.Size(289, 22);
            this.snapSelfToolStripMenuItem.Text = "Snap Self";
            this.snapSelfToolStripMenuItem.Click += new System.EventHandler(this.snapSelfToolStripMenuItem_Click);
            // 
            // toolStripSeparator7
            // 
            this.toolStripSeparator7.Name = "toolStripSeparator7";
            this.toolStripSeparator7.Size = new System.Drawing.Size(286, 6);
            // 
            // findToolStripMenuItem
            // 
            this.findToolStripMenuItem.Name = "findToolStripMenuItem";
            this.findToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.G | System.Windows.Forms.Keys.Control)));
            this.findToolStripMenuItem.Size = new System.Drawing.Size(289, 22);
            this.findToolStripMenuItem.Text = "Go To";
            this.findToolStripMenuItem.Click += new System.EventHandler(this.findToolStripMenuItem_Click);
            // 
            // polygonSelectionToolStripMenuItem
            // 
            this.polygonSelectionToolStripMenuItem.Name = "polygonSelectionToolStripMenuItem";
            this.polygonSelectionToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.B | System.Windows.Forms.Keys.Control)));
            this.polygonSelectionToolStripMenuItem.Size = new System.Drawing.Size(289, 22);
            this.polygonSelectionToolStripMenuItem.Text = "Polygon Selection";
            this.polygonSelectionToolStripMenuItem.Click += new System.EventHandler(this.polygonSelectionToolStripMenuItem_Click);
            // 
            // rulerToolStripMenuItem
            // 
            this.rulerToolStripMenuItem.Name = "rulerToolStripMenuItem";
            this.rulerToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.R | System.Windows.Forms.Keys.Control)));
            this.rulerToolStripMenuItem.Size = new System.Drawing.Size(289, 22);
            this.rulerToolStripMenuItem.Text = "Ruler";
            this.rulerToolStripMenuItem.Click += new System.EventHandler(this.rulerToolStripMenuItem_Click);
            // 
            // alignHorizontalToolStripMenuItem1
            // 
            this.alignHorizontalToolStripMenuItem1.Name = "alignHorizontalToolStripMenuItem1";
            this.alignHorizontalToolStripMenuItem1.Size = new System.Drawing.Size(289, 22);
            this.alignHorizontalToolStripMenuItem1.Text = "Align Horizontal";
            this.alignHorizontalToolStripMenuItem1.Click += new System.EventHandler(this.alignHorizontalToolStripMenuItem_Click);
            // 
            // alignVerticalToolStripMenuItem1
            // 
            this.alignVerticalToolStripMenuItem1.Name = "alignVerticalToolStripMenuItem1";
            this.alignVerticalToolStripMenuItem1.Size = new System.Drawing.Size(289, 22);
            this.alignVerticalToolStripMenuItem1.Text = "Align Vertical";
            this.alignVerticalToolStripMenuItem1.Click += new System.EventHandler(this.alignVerticalToolStripMenuItem_Click);
            // 
            // toolStripSeparator8
            // 
            this.toolStripSeparator8.Name = "toolStripSeparator8";
            this.toolStripSeparator8.Size = new System.Drawing.Size(286, 6);
            // 
            // shiftTypeSelectOption
            // 
            this.shiftTypeSelectOption.Checked = true;
            this.shiftTypeSelectOption.CheckOnClick = true;
            this.shiftTypeSelectOption.CheckState = System.Windows.Forms.CheckState.Checked;
            this.shiftTypeSelectOption.Name = "shiftTypeSelectOption";
            this.shiftTypeSelectOption.ShortcutKeyDisplayString = "";
            this.shiftTypeSelectOption.Size = new System.Drawing.Size(289, 22);
            this.shiftTypeSelectOption.Text = "Shift Type Select";
            this.shiftTypeSelectOption.Click += new System.EventHandler(this.shiftTypeSelectOption_Click);
            // 
            // viewToolStripMenuItem
            // 
            this.viewToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.showGridToolStripMenuItem,
            this.showVisionToolStripMenuItem,
            this.showIDsToolStripMenuItem,
            this.showNamesToolStripMenuItem,
            this.showCommentsToolStripMenuItem,
            this.showExtentsToolStripMenuItem,
            this.showCollisionToolStripMenuItem,
            this.showInactiveToolStripMenuItem,
            this.showDebugZToolStripMenuItem,
            this.showFallInToolStripMenuItem,
            this.drawBackdropToolStripMenuItem,
            this.drawOutlinesOnTopToolStripMenuItem,
            this.toolStripMenuItem1,
            this.attachLinesToolStripMenuItem,
            this.mapsToolStripMenuItem,
            this.fullScreenToolStripMenuItem,
            this.selectionPreviewToggle,
            this.greenBackdropToolStripMenuItem});
            this.viewToolStripMenuItem.Name = "viewToolStripMenuItem";
            this.viewToolStripMenuItem.Size = new System.Drawing.Size(44, 20);
            this.viewToolStripMenuItem.Text = "View";
            this.viewToolStripMenuItem.Click += new System.EventHandler(this.viewToolStripMenuItem_Click);
            // 
            // showGridToolStripMenuItem
            // 
            this.showGridToolStripMenuItem.CheckOnClick = true;
            this.showGridToolStripMenuItem.Name = "showGridToolStripMenuItem";
            this.showGridToolStripMenuItem.ShortcutKeyDisplayString = "";
            this.showGridToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.G | System.Windows.Forms.Keys.Alt)));
            this.showGridToolStripMenuItem.Size = new System.Drawing.Size(236, 22);
            this.showGridToolStripMenuItem.Text = "Show Grid";
            this.showGridToolStripMenuItem.Click += new System.EventHandler(this.showGridToolStripMenuItem_Click);
            // 
            // showVisionToolStripMenuItem
            // 
            this.showVisionToolStripMenuItem.CheckOnClick = true;
            this.showVisionToolStripMenuItem.Name = "showVisionToolStripMenuItem";
            this.showVisionToolStripMenuItem.ShortcutKeyDisplayString = "";
            this.showVisionToolStripMenuItem.Size = new System.Drawing.Size(236, 22);
            this.showVisionToolStripMenuItem.Text = "Show Vision";
            this.showVisionToolStripMenuItem.Click += new System.EventHandler(this.showVisionToolStripMenuItem_Click);
            // 
            // showIDsToolStripMenuItem
            // 
            this.showIDsToolStripMenuItem.CheckOnClick = true;
            this.showIDsToolStripMenuItem.Name = "showIDsToolStripMenuItem";
            this.showIDsToolStripMenuItem.ShortcutKeyDisplayString = "Ctrl + I";
            this.showIDsToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.I | System.Windows.Forms.Keys.Control)));
            this.showIDsToolStripMenuItem.Size = new System.Drawing.Size(236, 22);
            this.showIDsToolStripMenuItem.Text = "Show IDs";
            this.showIDsToolStripMenuItem.Click += new System.EventHandler(this.showIDsToolStripMenuItem_Click);
            // 
            // showNamesToolStripMenuItem
            // 
            this.showNamesToolStripMenuItem.CheckOnClick = true;
            this.showNamesToolStripMenuItem.Name = "showNamesToolStripMenuItem";
            this.showNamesToolStripMenuItem.ShortcutKeyDisplayString = "Alt + N";
            this.showNamesToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.N | System.Windows.Forms.Keys.Alt)));
            this.showNamesToolStripMenuItem.Size = new System.Drawing.Size(236, 22);
            this.showNamesToolStripMenuItem.Text = "Show Names";
            this.showNamesToolStripMenuItem.Click += new System.EventHandler(this.showNamesToolStripMenuItem_Click);
            // 
            // showCommentsToolStripMenuItem
            // 
            this.showCommentsToolStripMenuItem.Checked = true;
            this.showCommentsToolStripMenuItem.CheckOnClick = true;
            this.showCommentsToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.showCommentsToolStripMenuItem.Name = "showCommentsToolStripMenuItem";
            this.showCommentsToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.C | System.Windows.Forms.Keys.Alt)));
            this.showCommentsToolStripMenuItem.Size = new System.Drawing.Size(236, 22);
            this.showCommentsToolStripMenuItem.Text = "Show Comments";
            this.showCommentsToolStripMenuItem.Click += new System.EventHandler(this.showCommentsToolStripMenuItem_Click);
            // 
            // showExtentsToolStripMenuItem
            // 
            this.showExtentsToolStripMenuItem.CheckOnClick = true;
            this.showExtentsToolStripMenuItem.Name = "showExtentsToolStripMenuItem";
            this.showExtentsToolStripMenuItem.ShortcutKeyDisplayString = "Ctrl + E";
            this.showExtentsToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.E | System.Windows.Forms.Keys.Control)));
            this.showExtentsToolStripMenuItem.Size = new System.Drawing.Size(236, 22);
            this.showExtentsToolStripMenuItem.Text = "Show Extents";
            this.showExtentsToolStripMenuItem.Click += new System.EventHandler(this.showExtentsToolStripMenuItem_Click);
            // 
            // showCollisionToolStripMenuItem
            // 
            this.showCollisionToolStripMenuItem.CheckOnClick = true;
            this.showCollisionToolStripMenuItem.Name = "showCollisionToolStripMenuItem";
            this.showCollisionToolStripMenuItem.ShortcutKeyDisplayString = "Ctrl + Shift + E";
            this.showCollisionToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)(((System.Windows.Forms.Keys.E | System.Windows.Forms.Keys.Shift) 
            | System.Windows.Forms.Keys.Control)));
            this.showCollisionToolStripMenuItem.Size = new System.Drawing.Size(236, 22);
            this.showCollisionToolStripMenuItem.Text = "Show Collision";
            this.showCollisionToolStripMenuItem.Click += new System.EventHandler(this.showCollisionToolStripMenuItem_Click);
            // 
            // showInactiveToolStripMenuItem
            // 
            this.showInactiveToolStripMenuItem.Checked = true;
            this.showInactiveToolStripMenuItem.CheckOnClick = true;
            this.showInactiveToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.showInactiveToolStripMenuItem.Name = "showInactiveToolStripMenuItem";
            this.showInactiveToolStripMenuItem.ShortcutKeyDisplayString = "";
            this.showInactiveToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.W | System.Windows.Forms.Keys.Alt)));
            this.showInactiveToolStripMenuItem.Size = new System.Drawing.Size(236, 22);
            this.showInactiveToolStripMenuItem.Text = "Show Inactive";
            this.showInactiveToolStripMenuItem.Click += new System.EventHandler(this.showInactiveToolStripMenuItem_Click);
            // 
            // showDebugZToolStripMenuItem
            // 
            this.showDebugZToolStripMenuItem.CheckOnClick = true;
            this.showDebugZToolStripMenuItem.Name = "showDebugZToolStripMenuItem";
            this.showDebugZToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Z | System.Windows.Forms.Keys.Alt)));
            this.showDebugZToolStripMenuItem.Size = new System.Drawing.Size(236, 22);
            this.showDebugZToolStripMenuItem.Text = "Show Debug Z";
            this.showDebugZToolStripMenuItem.Click += new System.EventHandler(this.showDebugZToolStripMenuItem_Click);
            // 
            // showFallInToolStripMenuItem
            // 
            this.showFallInToolStripMenuItem.CheckOnClick = true;
            this.showFallInToolStripMenuItem.Name = "showFallInToolStripMenuItem";
            this.showFallInToolStripMenuItem.Size = new System.Drawing.Size(236, 22);
            this.showFallInToolStripMenuItem.Text = "Show Fall In Only";
            this.showFallInToolStripMenuItem.Click += new System.EventHandler(this.showFallInToolStripMenuItem_Click);
            // 
            // drawBackdropToolStripMenuItem
            // 
            this.drawBackdropToolStripMenuItem.CheckOnClick = true;
            this.drawBackdropToolStripMenuItem.Name = "drawBackdropToolStripMenuItem";
            this.drawBackdropToolStripMenuItem.Size = new System.Drawing.Size(236, 22);
            this.drawBackdropToolStripMenuItem.Text = "Draw Backdrop";
            this.drawBackdropToolStripMenuItem.Click += new System.EventHandler(this.drawBackdropToolStripMenuItem_Click);
            // 
            // drawOutlinesOnTopToolStripMenuItem
            // 
            this.drawOutlinesOnTopToolStripMenuItem.Checked = true;
            this.drawOutlinesOnTopToolStripMenuItem.CheckOnClick = true;
            this.drawOutlinesOnTopToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.drawOutlinesOnTopToolStripMenuItem.Name = "drawOutlinesOnTopToolStripMenuItem";
            this.drawOutlinesOnTopToolStripMenuItem.ShortcutKeyDisplayString = "";
            this.drawOutlinesOnTopToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.L | System.Windows.Forms.Keys.Alt)));
            this.drawOutlinesOnTopToolStripMenuItem.Size = new System.Drawing.Size(236, 22);
            this.drawOutlinesOnTopToolStripMenuItem.Text = "Draw Outlines On Top";
            this.drawOutlinesOnTopToolStripMenuItem.Click += new System.EventHandler(this.drawOutlinesOnTopToolStripMenuItem_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Checked = true;
            this.toolStripMenuItem1.CheckOnClick = true;
            this.toolStripMenuItem1.CheckState = System.Windows.Forms.CheckState.Checked;
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(236, 22);
            this.toolStripMenuItem1.Text = "Draw Lights";
            this.toolStripMenuItem1.Click += new System.EventHandler(this.toolStripMenuItem1_Click);
            // 
            // attachLinesToolStripMenuItem
            // 
            this.attachLinesToolStripMenuItem.CheckOnClick = true;
            this.attachLinesToolStripMenuItem.Name = "attachLinesToolStripMenuItem";
            this.attachLinesToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.A | System.Windows.Forms.Keys.Alt)));
            this.attachLinesToolStripMenuItem.Size = new System.Drawing.Size(236, 22);
            this.attachLinesToolStripMenuItem.Text = "Attachments";
            this.attachLinesToolStripMenuItem.Click += new System.EventHandler(this.attachLinesToolStripMenuItem_Click);
            // 
            // mapsToolStripMenuItem
            // 
            this.mapsToolStripMenuItem.CheckOnClick = true;
            this.mapsToolStripMenuItem.Name = "mapsToolStripMenuItem";
            this.mapsToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.M | System.Windows.Forms.Keys.Control)));
            this.mapsToolStripMenuItem.Size = new System.Drawing.Size(236, 22);
            this.mapsToolStripMenuItem.Text = "Move Maps";
            // 
            // fullScreenToolStripMenuItem
            // 
            this.fullScreenToolStripMenuItem.Name = "fullScreenToolStripMenuItem";
            this.fullScreenToolStripMenuItem.ShortcutKeyDisplayString = "F11";
            this.fullScreenToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.F11)));
            this.fullScreenToolStripMenuItem.Size = new System.Drawing.Size(236, 22);
            this.fullScreenToolStripMenuItem.Text = "Full Screen";
            this.fullScreenToolStripMenuItem.Click += new System.EventHandler(this.fullScreenToolStripMenuItem_Click);
            // 
            // selectionPreviewToggle
            // 
            this.selectionPreviewToggle.Checked = true;
            this.selectionPreviewToggle.CheckOnClick = true;
            this.selectionPreviewToggle.CheckState = System.Windows.Forms.CheckState.Checked;
            this.selectionPreviewToggle.Name = "selectionPreviewToggle";
            this.selectionPreviewToggle.Size = new System.Drawing.Size(236, 22);
            this.selectionPreviewToggle.Text = "Selection Preview";
            this.selectionPreviewToggle.Click += new System.EventHandler(this.selectionPreviewToggle_Click);
            // 
            // greenBackdropToolStripMenuItem
            // 
            this.greenBackdropToolStripMenuItem.Checked = true;
            this.greenBackdropToolStripMenuItem.CheckOnClick = true;
            this.greenBackdropToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.greenBackdropToolStripMenuItem.Name = "greenBackdropToolStripMenuItem";
            this.greenBackdropToolStripMenuItem.Size = new System.Drawing.Size(236, 22);
            this.greenBackdropToolStripMenuItem.Text = "Green Backdrop";
            this.greenBackdropToolStripMenuItem.Click += new System.EventHandler(this.greenBackdropToolStripMenuItem_Click);
            // 
            // windowsToolStripMenuItem
            // 
            this.windowsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.spawnEditorToolStripMenuItem1,
            this.terrainEditorToolStripMenuItem,
            this.scripToolStripMenuItem,
            this.backdropEditorToolStripMenuItem,
            this.mapProperitesToolStripMenuItem,
            this.physicalEditorToolStripMenuItem});
            this.windowsToolStripMenuItem.Name = "windowsToolStripMenuItem";
            this.windowsToolStripMenuItem.Size = new System.Drawing.Size(68, 20);
            this.windowsToolStripMenuItem.Text = "Windows";
            // 
            // spawnEditorToolStripMenuItem1
            // 
            this.spawnEditorToolStripMenuItem1.Name = "spawnEditorToolStripMenuItem1";
            this.spawnEditorToolStripMenuItem1.ShortcutKeyDisplayString = "";
            this.spawnEditorToolStripMenuItem1.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.H | System.Windows.Forms.Keys.Control)));
            this.spawnEditorToolStripMenuItem1.Size = new System.Drawing.Size(196, 22);
            this.spawnEditorToolStripMenuItem1.Text = "Spawn Editor";
            this.spawnEditorToolStripMenuItem1.Click += new System.EventHandler(this.spawnEditorToolStripMenuItem1_Click);
            // 
            // terrainEditorToolStripMenuItem
            // 
            this.terrainEditorToolStripMenuItem.Name = "terrainEditorToolStripMenuItem";
            this.terrainEditorToolStripMenuItem.ShortcutKeyDisplayString = "";
            this.terrainEditorToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.T | System.Windows.Forms.Keys.Control)));
            this.terrainEditorToolStripMenuItem.Size = new System.Drawing.Size(196, 22);
            this.terrainEditorToolStripMenuItem.Text = "Terrain Editor";
            this.terrainEditorToolStripMenuItem.Click += new System.EventHandler(this.terrainEditorToolStripMenuItem_Click);
            // 
            // scripToolStripMenuItem
            // 
            this.scripToolStripMenuItem.Name = "scripToolStripMenuItem";
            this.scripToolStripMenuItem.ShortcutKeyDisplayString = "";
            this.scripToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.P | System.Windows.Forms.Keys.Control)));
            this.scripToolStripMenuItem.Size = new System.Drawing.Size(196, 22);
            this.scripToolStripMenuItem.Text = "Script Editor";
            this.scripToolStripMenuItem.Click += new System.EventHandler(this.scripToolStripMenuItem_Click);
            // 
            // backdropEditorToolStripMenuItem
            // 
            this.backdropEditorToolStripMenuItem.Name = "backdropEditorToolStripMenuItem";
            this.backdropEditorToolStripMenuItem.Size = new System.Drawing.Size(196, 22);
            // 
            // mapProperitesToolStripMenuItem
            // 
            this.mapProperitesToolStripMenuItem.Name = "mapProperitesToolStripMenuItem";
            this.mapProperitesToolStripMenuItem.Size = new System.Drawing.Size(196, 22);
            this.mapProperitesToolStripMenuItem.Text = "Map Properites";
            this.mapProperitesToolStripMenuItem.Click += new System.EventHandler(this.mapProperitesToolStripMenuItem_Click);
            // 
            // physicalEditorToolStripMenuItem
            // 
            this.physicalEditorToolStripMenuItem.Name = "physicalEditorToolStripMenuItem";
            this.physicalEditorToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.W | System.Windows.Forms.Keys.Control)));
            this.physicalEditorToolStripMenuItem.Size = new System.Drawing.Size(196, 22);
            this.physicalEditorToolStripMenuItem.Text = "Physical Editor";
            this.physicalEditorToolStripMenuItem.Click += new System.EventHandler(this.physicalEditorToolStripMenuItem_Click);
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.countObjectsToolStripMenuItem,
            this.reloadShadersToolStripMenuItem,
            this.recalcAttachmentZsToolStripMenuItem,
            this.dumpSortScoreToolStripMenuItem,
            this.fixSelectionZToolStripMenuItem});
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            this.helpToolStripMenuItem.Size = new System.Drawing.Size(48, 20);
            this.helpToolStripMenuItem.Text = "Tools";
            // 
            // reloadShadersToolStripMenuItem
            // 
            this.reloadShadersToolStripMenuItem.Name = "reloadShadersToolStripMenuItem";
            this.reloadShadersToolStripMenuItem.Size = new System.Drawing.Size(188, 22);
            this.reloadShadersToolStripMenuItem.Text = "Reload Shaders";
            this.reloadShadersToolStripMenuItem.Click += new System.EventHandler(this.reloadShadersToolStripMenuItem_Click);
            // 
            // recalcAttachmentZsToolStripMenuItem
            // 
            this.recalcAttachmentZsToolStripMenuItem.Name = "recalcAttachmentZsToolStripMenuItem";
            this.recalcAttachmentZsToolStripMenuItem.Size = new System.Drawing.Size(188, 22);
            this.recalcAttachmentZsToolStripMenuItem.Text = "Fix Attachment Issues";
            this.recalcAttachmentZsToolStripMenuItem.Click += new System.EventHandler(this.recalcAttachmentZsToolStripMenuItem_Click);
            // 
            // dumpSortScoreToolStripMenuItem
            // 
            this.dumpSortScoreToolStripMenuItem.Name = "dumpSortScoreToolStripMenuItem";
            this.dumpSortScoreToolStripMenuItem.Size = new System.Drawing.Size(188, 22);
            this.dumpSortScoreToolStripMenuItem.Text = "Dump Sort Scores";
            this.dumpSortScoreToolStripMenuItem.Click += new System.EventHandler(this.dumpSortScoreToolStripMenuItem_Click);
            // 
            // fixSelectionZToolStripMenuItem
            // 
            this.fixSelectionZToolStripMenuItem.Name = "fixSelectionZToolStripMenuItem";
            this.fixSelectionZToolStripMenuItem.Size = new System.Drawing.Size(188, 22);
            this.fixSelectionZToolStripMenuItem.Text = "Fix Selection Z";
            this.fixSelectionZToolStripMenuItem.Click += new System.EventHandler(this.fixSelectionZToolStripMenuItem_Click);
            // 
            // settingsToolStripMenuItem
            // 
            this.settingsToolStripMenuItem.Name = "settingsToolStripMenuItem";
            this.settingsToolStripMenuItem.Size = new System.Drawing.Size(61, 20);
            this.settingsToolStripMenuItem.Text = "Settings";
            this.settingsToolStripMenuItem.Click += new System.EventHandler(this.sToolStripMenuItem_Click);
            // 
            // alignHorizontalToolStripMenuItem
            // 
            this.alignHorizontalToolStripMenuItem.Name = "alignHorizontalToolStripMenuItem";
            this.alignHorizontalToolStripMenuItem.Size = new System.Drawing.Size(214, 22);
            this.alignHorizontalToolStripMenuItem.Text = "Align Horizontal";
            this.alignHorizontalToolStripMenuItem.Click += new System.EventHandler(this.alignHorizontalToolStripMenuItem_Click);
            // 
            // saveFileDialog1
            // 
            this.saveFileDialog1.DefaultExt = "map";
            this.saveFileDialog1.FileName = "New Map";
            this.saveFileDialog1.InitialDirectory = "D:\\My Documents\\FENRELIX_Maps\\";
            this.saveFileDialog1.RestoreDirectory = true;
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.InitialDirectory = "D:\\My Documents\\FENRELIX_Maps\\";
            this.openFileDialog1.RestoreDirectory = true;
            this.openFileDialog1.FileOk += new System.ComponentModel.CancelEventHandler(this.openFileDialog1_FileOk);
            // 
            // exportSpawnDataDialog
            // 
            this.exportSpawnDataDialog.DefaultExt = "spwn";
            this.exportSpawnDataDialog.FileName = "SpawnData";
            this.exportSpawnDataDialog.Filter = "Spawn Files | *.spwn";
            this.exportSpawnDataDialog.InitialDirectory = "D:\\My Documents\\FENRELIX_Maps\\";
            this.exportSpawnDataDialog.FileOk += new System.ComponentModel.CancelEventHandler(this.exportSpawnDataDialog_FileOk);
            // 
            // importSpawnDataDialog
            // 
            this.importSpawnDataDialog.FileName = "openFileDialog2";
            this.importSpawnDataDialog.Filter = "Spawn Files | *.spwn";
            this.importSpawnDataDialog.InitialDirectory = "D:\\My Documents\\FENRELIX_Maps\\";
            this.importSpawnDataDialog.FileOk += new System.ComponentModel.CancelEventHandler(this.importSpawnDataDialog_FileOk);
            // 
            // detachButton
            // 
            this.detachButton.Location = new System.Drawing.Point(160, 0);
            this.detachButton.Name = "detachButton";
            this.detachButton.Size = new System.Drawing.Size(65, 21);
            this.detachButton.TabIndex = 165;
            this.detachButton.Text = "Detach";
            this.detachButton.UseVisualStyleBackColor = true;
            this.detachButton.Click += new System.EventHandler(this.detachButton_Click);
            // 
            // attachToIdNumBox
            // 
            this.attachToIdNumBox.InterceptArrowKeys = false;
            this.attachToIdNumBox.Location = new System.Drawing.Point(71, 0);
            this.attachToIdNumBox.Maximum = new decimal(new int[] {
            9999999,
            0,
            0,
            0});
            this.attachToIdNumBox.Name = "attachToIdNumBox";
            this.attachToIdNumBox.Size = new System.Drawing.Size(72, 20);
            this.attachToIdNumBox.TabIndex = 144;
            this.attachToIdNumBox.ValueChanged += new System.EventHandler(this.attachToIdNumBox_ValueChanged);
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(-3, 5);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(64, 13);
            this.label13.TabIndex = 143;
            this.label13.Text = "Attach to ID";
            // 
            // drawLayerComboBox
            // 
            this.drawLayerComboBox.FormattingEnabled = true;
            this.drawLayerComboBox.Location = new System.Drawing.Point(71, 0);
            this.drawLayerComboBox.Name = "drawLayerComboBox";
            this.drawLayerComboBox.Size = new System.Drawing.Size(121, 21);
            this.drawLayerComboBox.TabIndex = 134;
            this.drawLayerComboBox.SelectedIndexChanged += new System.EventHandler(this.drawLayerComboBox_SelectedIndexChanged);
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(-3, 3);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(61, 13);
            this.label9.TabIndex = 133;
            this.label9.Text = "Draw Layer";
            // 
            // visibleCheckBox
            // 
            this.visibleCheckBox.AutoSize = true;
            this.visibleCheckBox.Location = new System.Drawing.Point(149, 3);
            this.visibleCheckBox.Name = "visibleCheckBox";
            this.visibleCheckBox.Size = new System.Drawing.Size(56, 17);
            this.visibleCheckBox.TabIndex = 164;
            this.visibleCheckBox.Text = "Visible";
            this.visibleCheckBox.UseVisualStyleBackColor = true;
            this.visibleCheckBox.CheckedChanged += new System.EventHandler(this.visibleCheckBox_CheckedChanged);
            // 
            // selectableCheckBox
            // 
            this.selectableCheckBox.AutoSize = true;
            this.selectableCheckBox.Location = new System.Drawing.Point(67, 3);
            this.selectableCheckBox.Name = "selectableCheckBox";
            this.selectableCheckBox.Size = new System.Drawing.Size(76, 17);
            this.selectableCheckBox.TabIndex = 163;
            this.selectableCheckBox.Text = "Selectable";
            this.selectableCheckBox.UseVisualStyleBackColor = true;
            this.selectableCheckBox.CheckedChanged += new System.EventHandler(this.selectableCheckBox_CheckedChanged);
            // 
            // thingPropertyGrid
            // 
            this.thingPropertyGrid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.thingPropertyGrid.Location = new System.Drawing.Point(3, 369);
            this.thingPropertyGrid.Name = "thingPropertyGrid";
            this.thingPropertyGrid.Size = new System.Drawing.Size(225, 206);
            this.thingPropertyGrid.TabIndex = 162;
            this.thingPropertyGrid.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this.thingPropertyGrid_PropertyValueChanged);
            this.thingPropertyGrid.Click += new System.EventHandler(this.thingPropertyGrid_Click);
            // 
            // frozenCheckBox
            // 
            this.frozenCheckBox.AutoSize = true;
            this.frozenCheckBox.Location = new System.Drawing.Point(3, 3);
            this.frozenCheckBox.Name = "frozenCheckBox";
            this.frozenCheckBox.Size = new System.Drawing.Size(58, 17);
            this.frozenCheckBox.TabIndex = 161;
            this.frozenCheckBox.Text = "Frozen";
            this.frozenCheckBox.UseVisualStyleBackColor = true;
            this.frozenCheckBox.CheckedChanged += new System.EventHandler(this.frozenCheckBox_CheckedChanged);
            // 
            // groupNameComboBox
            // 
            this.groupNameComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.groupNameComboBox.FormattingEnabled = true;
            this.groupNameComboBox.Location = new System.Drawing.Point(56, 4);
            this.groupNameComboBox.Name = "groupNameComboBox";
            this.groupNameComboBox.Size = new System.Drawing.Size(169, 21);
            this.groupNameComboBox.Sorted = true;
            this.groupNameComboBox.TabIndex = 96;
            this.groupNameComboBox.SelectedIndexChanged += new System.EventHandler(this.groupNameComboBox_SelectedIndexChanged);
            // 
            // groupBox1
            // 
            this.groupBox1.AutoSize = true;
            this.groupBox1.Controls.Add(this.activationRangeNumBox);
            this.groupBox1.Controls.Add(this.activeRadioButton);
            this.groupBox1.Controls.Add(this.activateAtRangeRadioButton);
            this.groupBox1.Controls.Add(this.inactiveRadioButton);
            this.groupBox1.Location = new System.Drawing.Point(3, 88);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Padding = new System.Windows.Forms.Padding(3, 3, 3, 0);
            this.groupBox1.Size = new System.Drawing.Size(215, 86);
            this.groupBox1.TabIndex = 150;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "State";
            // 
            // activationRangeNumBox
            // 
            this.activationRangeNumBox.Location = new System.Drawing.Point(123, 50);
            this.activationRangeNumBox.Maximum = new decimal(new int[] {
            999999,
            0,
            0,
            0});
            this.activationRangeNumBox.Name = "activationRangeNumBox";
            this.activationRangeNumBox.Size = new System.Drawing.Size(86, 20);
            this.activationRangeNumBox.TabIndex = 151;
            this.activationRangeNumBox.Value = new decimal(new int[] {
            600,
            0,
            0,
            0});
            this.activationRangeNumBox.ValueChanged += new System.EventHandler(this.activationRangeNumBox_ValueChanged);
            // 
            // activeRadioButton
            // 
            this.activeRadioButton.AutoSize = true;
            this.activeRadioButton.Checked = true;
            this.activeRadioButton.Location = new System.Drawing.Point(6, 19);
            this.activeRadioButton.Margin = new System.Windows.Forms.Padding(3, 0, 3, 0);
            this.activeRadioButton.Name = "activeRadioButton";
            this.activeRadioButton.Size = new System.Drawing.Size(85, 17);
            this.activeRadioButton.TabIndex = 147;
            this.activeRadioButton.TabStop = true;
            this.activeRadioButton.Text = "Starts Active";
            this.activeRadioButton.UseVisualStyleBackColor = true;
            this.activeRadioButton.CheckedChanged += new System.EventHandler(this.activeRadioButton_CheckedChanged);
            // 
            // activateAtRangeRadioButton
            // 
            this.activateAtRangeRadioButton.AutoSize = true;
            this.activateAtRangeRadioButton.Location = new System.Drawing.Point(6, 53);
            this.activateAtRangeRadioButton.Margin = new System.Windows.Forms.Padding(3, 0, 3, 0);
            this.activateAtRangeRadioButton.Name = "activateAtRangeRadioButton";
            this.activateAtRangeRadioButton.Size = new System.Drawing.Size(111, 17);
            this.activateAtRangeRadioButton.TabIndex = 149;
            this.activateAtRangeRadioButton.Text = "Activate at Range";
            this.activateAtRangeRadioButton.UseVisualStyleBackColor = true;
            this.activateAtRangeRadioButton.CheckedChanged += new System.EventHandler(this.activateAtRangeRadioButton_CheckedChanged);
            // 
            // inactiveRadioButton
            // 
            this.inactiveRadioButton.AutoSize = true;
            this.inactiveRadioButton.Location = new System.Drawing.Point(6, 36);
            this.inactiveRadioButton.Margin = new System.Windows.Forms.Padding(3, 0, 3, 0);
            this.inactiveRadioButton.Name = "inactiveRadioButton";
            this.inactiveRadioButton.Size = new System.Drawing.Size(63, 17);
            this.inactiveRadioButton.TabIndex = 148;
            this.inactiveRadioButton.Text = "Inactive";
            this.inactiveRadioButton.UseVisualStyleBackColor = true;
            this.inactiveRadioButton.CheckedChanged += new System.EventHandler(this.inactiveRadioButton_CheckedChanged);
            // 
            // currentSelectionLabel
            // 
            this.currentSelectionLabel.AutoSize = true;
            this.currentSelectionLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.currentSelectionLabel.Location = new System.Drawing.Point(6, 7);
            this.currentSelectionLabel.Name = "currentSelectionLabel";
            this.currentSelectionLabel.Size = new System.Drawing.Size(36, 13);
            this.currentSelectionLabel.TabIndex = 95;
            this.currentSelectionLabel.Text = "Group";
            // 
            // rotationSpeedNumBox
            // 
            this.rotationSpeedNumBox.Increment = new decimal(new int[] {
            1,
            0,
            0,
            131072});
            this.rotationSpeedNumBox.Location = new System.Drawing.Point(91, 2);
            this.rotationSpeedNumBox.Maximum = new decimal(new int[] {
            9999,
            0,
            0,
            0});
            this.rotationSpeedNumBox.Minimum = new decimal(new int[] {
            9999,
            0,
            0,
            -2147483648});
            this.rotationSpeedNumBox.Name = "rotationSpeedNumBox";
            this.rotationSpeedNumBox.Size = new System.Drawing.Size(65, 20);
            this.rotationSpeedNumBox.TabIndex = 132;
            this.rotationSpeedNumBox.Value = new decimal(new int[] {
            360,
            0,
            0,
            0});
            this.rotationSpeedNumBox.ValueChanged += new System.EventHandler(this.rotationSpeedNumBox_ValueChanged);
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(-3, 4);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(81, 13);
            this.label8.TabIndex = 131;
            this.label8.Text = "Rotation Speed";
            // 
            // useAsFxCheckBox
            // 
            this.useAsFxCheckBox.AutoSize = true;
            this.useAsFxCheckBox.Location = new System.Drawing.Point(3, 581);
            this.useAsFxCheckBox.Name = "useAsFxCheckBox";
            this.useAsFxCheckBox.Size = new System.Drawing.Size(74, 17);
            this.useAsFxCheckBox.TabIndex = 130;
            this.useAsFxCheckBox.Text = "Use As Fx";
            this.useAsFxCheckBox.UseVisualStyleBackColor = true;
            this.useAsFxCheckBox.CheckedChanged += new System.EventHandler(this.useAsFxCheckBox_CheckedChanged);
            // 
            // nameLabel
            // 
            this.nameLabel.AutoSize = true;
            this.nameLabel.Location = new System.Drawing.Point(4, 3);
            this.nameLabel.Name = "nameLabel";
            this.nameLabel.Size = new System.Drawing.Size(35, 13);
            this.nameLabel.TabIndex = 81;
            this.nameLabel.Text = "Name";
            // 
            // idLabel
            // 
            this.idLabel.AutoSize = true;
            this.idLabel.Location = new System.Drawing.Point(166, 3);
            this.idLabel.Name = "idLabel";
            this.idLabel.Size = new System.Drawing.Size(49, 13);
            this.idLabel.TabIndex = 66;
            this.idLabel.Text = "0000000";
            // 
            // renderView
            // 
            this.renderView.AmbientOverride = null;
            this.renderView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.renderView.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.renderView.BackColor = System.Drawing.Color.Black;
            this.renderView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.renderView.ContextMenuStrip = this.contextMenuStripRenderView;
            this.renderView.Location = new System.Drawing.Point(236, 3);
            this.renderView.MapEditor = null;
            this.renderView.Name = "renderView";
            this.renderView.ParentEditor = null;
            this.renderView.Size = new System.Drawing.Size(808, 692);
            this.renderView.TabIndex = 58;
            this.renderView.VSync = false;
            this.renderView.Click += new System.EventHandler(this.renderView_Click);
            this.renderView.MouseClick += new System.Windows.Forms.MouseEventHandler(this.renderView_MouseClick);
            this.renderView.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.renderView_MouseDoubleClick);
            this.renderView.MouseDown += new System.Windows.Forms.MouseEventHandler(this.renderView_MouseDown);
            this.renderView.MouseHover += new System.EventHandler(this.renderView_MouseHover);
            this.renderView.MouseMove += new System.Windows.Forms.MouseEventHandler(this.renderView_MouseMove);
            this.renderView.MouseUp += new System.Windows.Forms.MouseEventHandler(this.renderView_MouseUp);
            // 
            // contextMenuStripRenderView
            // 
            this.contextMenuStripRenderView.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem2});
            this.contextMenuStripRenderView.Name = "contextMenuStripSelected";
            this.contextMenuStripRenderView.Size = new System.Drawing.Size(181, 26);
            this.contextMenuStripRenderView.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStripRenderView_Opening);
            // 
            // toolStripMenuItem2
            // 
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            this.toolStripMenuItem2.Size = new System.Drawing.Size(180, 22);
            this.toolStripMenuItem2.Text = "toolStripMenuItem2";
            // 
            // thingTreeView
            // 
            this.thingTreeView.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.thingTreeView.HideSelection = false;
            this.thingTreeView.Location = new System.Drawing.Point(3, 29);
            this.thingTreeView.Name = "thingTreeView";
            this.thingTreeView.Size = new System.Drawing.Size(215, 199);
            this.thingTreeView.TabIndex = 68;
            this.thingTreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.thingTreeView_AfterSelect);
            this.thingTreeView.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.thingTreeView_NodeMouseClick);
            this.thingTreeView.DoubleClick += new System.EventHandler(this.thingTreeView_DoubleClick);
            // 
            // terrainEditorToggle
            // 
            this.terrainEditorToggle.Appearance = System.Windows.Forms.Appearance.Button;
            this.terrainEditorToggle.AutoSize = true;
            this.terrainEditorToggle.Location = new System.Drawing.Point(228, 30);
            this.terrainEditorToggle.Name = "terrainEditorToggle";
            this.terrainEditorToggle.Size = new System.Drawing.Size(80, 23);
            this.terrainEditorToggle.TabIndex = 86;
            this.terrainEditorToggle.Text = "Terrain Editor";
            this.terrainEditorToggle.UseVisualStyleBackColor = true;
            this.terrainEditorToggle.CheckedChanged += new System.EventHandler(this.terrainEditorToggle_CheckedChanged);
            // 
            // scriptEditorToggle
            // 
            this.scriptEditorToggle.Appearance = System.Windows.Forms.Appearance.Button;
            this.scriptEditorToggle.AutoSize = true;
            this.scriptEditorToggle.Location = new System.Drawing.Point(314, 30);
            this.scriptEditorToggle.Name = "scriptEditorToggle";
            this.scriptEditorToggle.Size = new System.Drawing.Size(74, 23);
            this.scriptEditorToggle.TabIndex = 87;
            this.scriptEditorToggle.Text = "Script Editor";
            this.scriptEditorToggle.UseVisualStyleBackColor = true;
            this.scriptEditorToggle.CheckedChanged += new System.EventHandler(this.scriptEditorToggle_CheckedChanged);
            // 
            // mapPropertiesToggle
            // 
            this.mapPropertiesToggle.Appearance = System.Windows.Forms.Appearance.Button;
            this.mapPropertiesToggle.AutoSize = true;
            this.mapPropertiesToggle.Location = new System.Drawing.Point(394, 30);
            this.mapPropertiesToggle.Name = "mapPropertiesToggle";
            this.mapPropertiesToggle.Size = new System.Drawing.Size(88, 23);
            this.mapPropertiesToggle.TabIndex = 88;
            this.mapPropertiesToggle.Text = "Map Properties";
            this.mapPropertiesToggle.UseVisualStyleBackColor = true;
            this.mapPropertiesToggle.CheckedChanged += new System.EventHandler(this.mapPropertiesToggle_CheckedChanged);
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.numObjectsSelectedLabel,
            this.spacerLabel,
            this.attachmentModeLabel});
            this.statusStrip1.Location = new System.Drawing.Point(0, 760);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(1284, 22);
            this.statusStrip1.TabIndex = 90;
            this.statusStrip1.Text = "statusStrip1";
            this.statusStrip1.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.statusStrip1_ItemClicked);
            // 
            // numObjectsSelectedLabel
            // 
            this.numObjectsSelectedLabel.Name = "numObjectsSelectedLabel";
            this.numObjectsSelectedLabel.Size = new System.Drawing.Size(97, 17);
            this.numObjectsSelectedLabel.Text = "Objects Selected:";
            this.numObjectsSelectedLabel.Click += new System.EventHandler(this.numObjectsSelectedLabel_Click);
            // 
            // spacerLabel
            // 
            this.spacerLabel.Name = "spacerLabel";
            this.spacerLabel.Size = new System.Drawing.Size(1068, 17);
            this.spacerLabel.Spring = true;
            this.spacerLabel.Text = "Empty";
            // 
            // attachmentModeLabel
            // 
            this.attachmentModeLabel.Name = "attachmentModeLabel";
            this.attachmentModeLabel.Size = new System.Drawing.Size(104, 17);
            this.attachmentModeLabel.Text = "Attachment Mode";
            // 
            // alignVerticalToolStripMenuItem
            // 
            this.alignVerticalToolStripMenuItem.Name = "alignVerticalToolStripMenuItem";
            this.alignVerticalToolStripMenuItem.Size = new System.Drawing.Size(214, 22);
            this.alignVerticalToolStripMenuItem.Text = "Align Vertical";
            this.alignVerticalToolStripMenuItem.Click += new System.EventHandler(this.alignVerticalToolStripMenuItem_Click);
            // 
            // assetSwatchToggle
            // 
            this.assetSwatchToggle.Appearance = System.Windows.Forms.Appearance.Button;
            this.assetSwatchToggle.AutoSize = true;
            this.assetSwatchToggle.Location = new System.Drawing.Point(488, 30);
            this.assetSwatchToggle.Name = "assetSwatchToggle";
            this.assetSwatchToggle.Size = new System.Drawing.Size(82, 23);
            this.assetSwatchToggle.TabIndex = 91;
            this.assetSwatchToggle.Text = "Asset Swatch";
            this.assetSwatchToggle.UseVisualStyleBackColor = true;
            this.assetSwatchToggle.CheckedChanged += new System.EventHandler(this.assetSwatchToggle_CheckedChanged);
            // 
            // physicalPropertyToggle
            // 
            this.physicalPropertyToggle.Appearance = System.Windows.Forms.Appearance.Button;
            this.physicalPropertyToggle.AutoSize = true;
            this.physicalPropertyToggle.Location = new System.Drawing.Point(576, 30);
            this.physicalPropertyToggle.Name = "physicalPropertyToggle";
            this.physicalPropertyToggle.Size = new System.Drawing.Size(86, 23);
            this.physicalPropertyToggle.TabIndex = 92;
            this.physicalPropertyToggle.Text = "Physical Editor";
            this.physicalPropertyToggle.UseVisualStyleBackColor = true;
            this.physicalPropertyToggle.CheckedChanged += new System.EventHandler(this.physicalPropertyToggle_CheckedChanged);
            // 
            // soundBrowserToggle
            // 
            this.soundBrowserToggle.Appearance = System.Windows.Forms.Appearance.Button;
            this.soundBrowserToggle.AutoSize = true;
            this.soundBrowserToggle.Location = new System.Drawing.Point(668, 30);
            this.soundBrowserToggle.Name = "soundBrowserToggle";
            this.soundBrowserToggle.Size = new System.Drawing.Size(89, 23);
            this.soundBrowserToggle.TabIndex = 93;
            this.soundBrowserToggle.Text = "Sound Browser";
            this.soundBrowserToggle.UseVisualStyleBackColor = true;
            this.soundBrowserToggle.CheckedChanged += new System.EventHandler(this.soundBrowserToggle_CheckedChanged);
            // 
            // _assetSearchBox
            // 
            this._assetSearchBox.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
            this._assetSearchBox.Location = new System.Drawing.Point(3, 3);
            this._assetSearchBox.Name = "_assetSearchBox";
            this._assetSearchBox.Size = new System.Drawing.Size(215, 20);
            this._assetSearchBox.TabIndex = 94;
            this._assetSearchBox.TextChanged += new System.EventHandler(this._assetSearchBox_TextChanged);
            // 
            // thingPropertiesPanel
            // 
            this.thingPropertiesPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.thingPropertiesPanel.AutoScroll = true;
            this.thingPropertiesPanel.AutoScrollMinSize = new System.Drawing.Size(0, 600);
            this.thingPropertiesPanel.AutoSize = true;
            this.thingPropertiesPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.thingPropertiesPanel.ColumnCount = 1;
            this.thingPropertiesPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.thingPropertiesPanel.Controls.Add(this.panel1, 0, 0);
            this.thingPropertiesPanel.Controls.Add(this.thingPropertyGrid, 0, 6);
            this.thingPropertiesPanel.Controls.Add(this.panel3, 0, 1);
            this.thingPropertiesPanel.Controls.Add(this.flowLayoutPanel1, 0, 2);
            this.thingPropertiesPanel.Controls.Add(this.groupBox1, 0, 3);
            this.thingPropertiesPanel.Controls.Add(this.panel4, 0, 8);
            this.thingPropertiesPanel.Controls.Add(this.panel5, 0, 9);
            this.thingPropertiesPanel.Controls.Add(this.panel6, 0, 10);
            this.thingPropertiesPanel.Controls.Add(this.useAsFxCheckBox, 0, 7);
            this.thingPropertiesPanel.Controls.Add(this.flowLayoutPanel2, 0, 4);
            this.thingPropertiesPanel.Controls.Add(this.dataGridViewSelection, 0, 5);
            this.thingPropertiesPanel.GrowStyle = System.Windows.Forms.TableLayoutPanelGrowStyle.FixedSize;
            this.thingPropertiesPanel.Location = new System.Drawing.Point(1050, 3);
            this.thingPropertiesPanel.Name = "thingPropertiesPanel";
            this.thingPropertiesPanel.RowCount = 11;
            this.thingPropertiesPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.thingPropertiesPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.thingPropertiesPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.thingPropertiesPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.thingPropertiesPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.thingPropertiesPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.thingPropertiesPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.thingPropertiesPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.thingPropertiesPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.thingPropertiesPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.thingPropertiesPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.thingPropertiesPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.thingPropertiesPanel.Size = new System.Drawing.Size(231, 692);
            this.thingPropertiesPanel.TabIndex = 98;
            // 
            // panel1
            // 
            this.panel1.AutoSize = true;
            this.panel1.Controls.Add(this.nameLabel);
            this.panel1.Controls.Add(this.idLabel);
            this.panel1.Location = new System.Drawing.Point(3, 3);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(218, 16);
            this.panel1.TabIndex = 0;
            // 
            // panel3
            // 
            this.panel3.AutoSize = true;
            this.panel3.Controls.Add(this.groupNameComboBox);
            this.panel3.Controls.Add(this.currentSelectionLabel);
            this.panel3.Location = new System.Drawing.Point(3, 25);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(225, 28);
            this.panel3.TabIndex = 1;
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.AutoSize = true;
            this.flowLayoutPanel1.Controls.Add(this.frozenCheckBox);
            this.flowLayoutPanel1.Controls.Add(this.selectableCheckBox);
            this.flowLayoutPanel1.Controls.Add(this.visibleCheckBox);
            this.flowLayoutPanel1.Location = new System.Drawing.Point(3, 59);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(208, 23);
            this.flowLayoutPanel1.TabIndex = 2;
            // 
            // panel4
            // 
            this.panel4.AutoSize = true;
            this.panel4.Controls.Add(this.label8);
            this.panel4.Controls.Add(this.rotationSpeedNumBox);
            this.panel4.Location = new System.Drawing.Point(3, 604);
            this.panel4.Name = "panel4";
            this.panel4.Size = new System.Drawing.Size(159, 25);
            this.panel4.TabIndex = 163;
            // 
            // panel5
            // 
            this.panel5.AutoSize = true;
            this.panel5.Controls.Add(this.label9);
            this.panel5.Controls.Add(this.drawLayerComboBox);
            this.panel5.Location = new System.Drawing.Point(3, 635);
            this.panel5.Name = "panel5";
            this.panel5.Size = new System.Drawing.Size(195, 24);
            this.panel5.TabIndex = 164;
            // 
            // panel6
            // 
            this.panel6.AutoSize = true;
            this.panel6.Controls.Add(this.detachButton);
            this.panel6.Controls.Add(this.label13);
            this.panel6.Controls.Add(this.attachToIdNumBox);
            this.panel6.Location = new System.Drawing.Point(3, 665);
            this.panel6.Name = "panel6";
            this.panel6.Size = new System.Drawing.Size(225, 24);
            this.panel6.TabIndex = 165;
            // 
            // flowLayoutPanel2
            // 
            this.flowLayoutPanel2.AutoSize = true;
            this.flowLayoutPanel2.Controls.Add(this.label2);
            this.flowLayoutPanel2.Controls.Add(this.commentsTextBox);
            this.flowLayoutPanel2.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flowLayoutPanel2.Location = new System.Drawing.Point(3, 180);
            this.flowLayoutPanel2.Name = "flowLayoutPanel2";
            this.flowLayoutPanel2.Size = new System.Drawing.Size(225, 77);
            this.flowLayoutPanel2.TabIndex = 166;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(3, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(56, 13);
            this.label2.TabIndex = 0;
            this.label2.Text = "Comments";
            // 
            // commentsTextBox
            // 
            this.commentsTextBox.AcceptsReturn = true;
            this.commentsTextBox.Location = new System.Drawing.Point(3, 16);
            this.commentsTextBox.Multiline = true;
            this.commentsTextBox.Name = "commentsTextBox";
            this.commentsTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.commentsTextBox.Size = new System.Drawing.Size(222, 58);
            this.commentsTextBox.TabIndex = 1;
            this.commentsTextBox.TextChanged += new System.EventHandler(this.commentsTextBox_TextChanged);
            this.commentsTextBox.Enter += new System.EventHandler(this.commentsTextBox_Enter);
            this.commentsTextBox.Leave += new System.EventHandler(this.commentsTextBox_Leave);
            // 
            // dataGridViewSelection
            // 
            this.dataGridViewSelection.AllowUserToAddRows = false;
            this.dataGridViewSelection.AllowUserToDeleteRows = false;
            this.dataGridViewSelection.AllowUserToResizeRows = false;
            this.dataGridViewSelection.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridViewSelection.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.selectionCountsColumnAsset,
            this.selectionCountsColumnCount});
            this.dataGridViewSelection.ContextMenuStrip = this.contextMenuStripSelected;
            this.dataGridViewSelection.Location = new System.Drawing.Point(3, 263);
            this.dataGridViewSelection.Name = "dataGridViewSelection";
            this.dataGridViewSelection.ReadOnly = true;
            this.dataGridViewSelection.RowHeadersVisible = false;
            this.dataGridViewSelection.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.dataGridViewSelection.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dataGridViewSelection.Size = new System.Drawing.Size(225, 100);
            this.dataGridViewSelection.TabIndex = 168;
            this.dataGridViewSelection.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.dataGridViewSelection_MouseDoubleClick);
            // 
            // selectionCountsColumnAsset
            // 
            this.selectionCountsColumnAsset.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.selectionCountsColumnAsset.HeaderText = "Asset";
            this.selectionCountsColumnAsset.Name = "selectionCountsColumnAsset";
            this.selectionCountsColumnAsset.ReadOnly = true;
            // 
            // selectionCountsColumnCount
            // 
            dataGridViewCellStyle1.Format = "N0";
            dataGridViewCellStyle1.NullValue = null;
            this.selectionCountsColumnCount.DefaultCellStyle = dataGridViewCellStyle1;
            this.selectionCountsColumnCount.HeaderText = "Count";
            this.selectionCountsColumnCount.Name = "selectionCountsColumnCount";
            this.selectionCountsColumnCount.ReadOnly = true;
            // 
            // contextMenuStripSelected
            // 
            this.contextMenuStripSelected.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.Unselect,
            this.selectOnly});
            this.contextMenuStripSelected.Name = "contextMenuStripSelected";
            this.contextMenuStripSelected.Size = new System.Drawing.Size(134, 48);
            this.contextMenuStripSelected.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.contextMenuStripSelected_ItemClicked);
            // 
            // Unselect
            // 
            this.Unselect.Name = "Unselect";
            this.Unselect.Size = new System.Drawing.Size(133, 22);
            this.Unselect.Tag = "unselect";
            this.Unselect.Text = "Unselect";
            // 
            // selectOnly
            // 
            this.selectOnly.Name = "selectOnly";
            this.selectOnly.Size = new System.Drawing.Size(133, 22);
            this.selectOnly.Tag = "selectOnly";
            this.selectOnly.Text = "Select Only";
            // 
            // splitContainer1
            // 
            this.splitContainer1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.splitContainer1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.splitContainer1.Location = new System.Drawing.Point(3, 3);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.thingTreeView);
            this.splitContainer1.Panel1.Controls.Add(this._assetSearchBox);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.groupSearchBox);
            this.splitContainer1.Panel2.Controls.Add(this.groupsGrid);
            this.splitContainer1.Panel2.Controls.Add(this.mapsBox);
            this.splitContainer1.Panel2.Controls.Add(this.selectableNoneButton);
            this.splitContainer1.Panel2.Controls.Add(this.selectableAllButton);
            this.splitContainer1.Panel2.Controls.Add(this.hideAllButton);
            this.splitContainer1.Panel2.Controls.Add(this.addGroupButton);
            this.splitContainer1.Panel2.Controls.Add(this.selectGroupButton);
            this.splitContainer1.Panel2.Controls.Add(this.showAllButton);
            this.splitContainer1.Panel2.Controls.Add(this.groupNameTextBox);
            this.splitContainer1.Size = new System.Drawing.Size(227, 692);
            this.splitContainer1.SplitterDistance = 235;
            this.splitContainer1.TabIndex = 97;
            this.splitContainer1.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.splitContainer1_SplitterMoved);
            // 
            // groupSearchBox
            // 
            this.groupSearchBox.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
            this.groupSearchBox.Location = new System.Drawing.Point(3, 3);
            this.groupSearchBox.Name = "groupSearchBox";
            this.groupSearchBox.Size = new System.Drawing.Size(215, 20);
            this.groupSearchBox.TabIndex = 95;
            this.groupSearchBox.TextChanged += new System.EventHandler(this.groupSearchBox_TextChanged);
            // 
            // groupsGrid
            // 
            this.groupsGrid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupsGrid.Location = new System.Drawing.Point(3, 28);
            this.groupsGrid.Name = "groupsGrid";
            this.groupsGrid.Size = new System.Drawing.Size(217, 181);
            this.groupsGrid.TabIndex = 109;
            this.groupsGrid.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.groupsGrid_CellDoubleClick);
            // 
            // selectGroupButton
            // 
            this.selectGroupButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.selectGroupButton.Location = new System.Drawing.Point(3, 215);
            this.selectGroupButton.Name = "selectGroupButton";
            this.selectGroupButton.Size = new System.Drawing.Size(75, 23);
            this.selectGroupButton.TabIndex = 108;
            this.selectGroupButton.Text = "Select";
            this.selectGroupButton.UseVisualStyleBackColor = true;
            this.selectGroupButton.Click += new System.EventHandler(this.selectGroupButton_Click);
            // 
            // mapsBox
            // 
            this.mapsBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.mapsBox.Controls.Add(this.lodLabel);
            this.mapsBox.Controls.Add(this.lodSpinner);
            this.mapsBox.Controls.Add(this.selectMapButton);
            this.mapsBox.Controls.Add(this.toggleMapSelectable);
            this.mapsBox.Controls.Add(this.toggleMapVisible);
            this.mapsBox.Controls.Add(this.mapsListBox);
            this.mapsBox.Location = new System.Drawing.Point(3, 329);
            this.mapsBox.Name = "mapsBox";
            this.mapsBox.Size = new System.Drawing.Size(228, 119);
            this.mapsBox.TabIndex = 95;
            this.mapsBox.TabStop = false;
            this.mapsBox.Text = "Maps";
            // 
            // lodLabel
            // 
            this.lodLabel.AutoSize = true;
            this.lodLabel.Location = new System.Drawing.Point(133, 64);
            this.lodLabel.Name = "lodLabel";
            this.lodLabel.Size = new System.Drawing.Size(29, 13);
            this.lodLabel.TabIndex = 108;
            this.lodLabel.Text = "LOD";
            // 
            // lodSpinner
            // 
            this.lodSpinner.Location = new System.Drawing.Point(168, 60);
            this.lodSpinner.Name = "lodSpinner";
            this.lodSpinner.Size = new System.Drawing.Size(45, 20);
            this.lodSpinner.TabIndex = 107;
            this.lodSpinner.Value = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.lodSpinner.ValueChanged += new System.EventHandler(this.lodSpinner_ValueChanged);
            // 
            // selectMapButton
            // 
            this.selectMapButton.Location = new System.Drawing.Point(136, 86);
            this.selectMapButton.Name = "selectMapButton";
            this.selectMapButton.Size = new System.Drawing.Size(75, 23);
            this.selectMapButton.TabIndex = 106;
            this.selectMapButton.Text = "Select";
            this.selectMapButton.UseVisualStyleBackColor = true;
            this.selectMapButton.Click += new System.EventHandler(this.SelectMapButton_Click);
            // 
            // toggleMapSelectable
            // 
            this.toggleMapSelectable.AutoSize = true;
            this.toggleMapSelectable.Location = new System.Drawing.Point(136, 19);
            this.toggleMapSelectable.Name = "toggleMapSelectable";
            this.toggleMapSelectable.Size = new System.Drawing.Size(76, 17);
            this.toggleMapSelectable.TabIndex = 104;
            this.toggleMapSelectable.Text = "Selectable";
            this.toggleMapSelectable.UseVisualStyleBackColor = true;
            this.toggleMapSelectable.CheckedChanged += new System.EventHandler(this.ToggleMap_Checked);
            // 
            // toggleMapVisible
            // 
            this.toggleMapVisible.AutoSize = true;
            this.toggleMapVisible.Location = new System.Drawing.Point(136, 39);
            this.toggleMapVisible.Name = "toggleMapVisible";
            this.toggleMapVisible.Size = new System.Drawing.Size(56, 17);
            this.toggleMapVisible.TabIndex = 105;
            this.toggleMapVisible.Text = "Visible";
            this.toggleMapVisible.UseVisualStyleBackColor = true;
            this.toggleMapVisible.CheckedChanged += new System.EventHandler(this.ToggleMap_Checked);
            // 
            // mapsListBox
            // 
            this.mapsListBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.mapsListBox.FormattingEnabled = true;
            this.mapsListBox.Location = new System.Drawing.Point(6, 17);
            this.mapsListBox.Name = "mapsListBox";
            this.mapsListBox.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.mapsListBox.Size = new System.Drawing.Size(124, 95);
            this.mapsListBox.Sorted = true;
            this.mapsListBox.TabIndex = 94;
            this.mapsListBox.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.MapsListBox_MouseDoubleClick);
            // 
            // selectableNoneButton
            // 
            this.selectableNoneButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.selectableNoneButton.Location = new System.Drawing.Point(115, 301);
            this.selectableNoneButton.Name = "selectableNoneButton";
            this.selectableNoneButton.Size = new System.Drawing.Size(103, 23);
            this.selectableNoneButton.TabIndex = 107;
            this.selectableNoneButton.Text = "Selectable None";
            this.selectableNoneButton.UseVisualStyleBackColor = true;
            this.selectableNoneButton.Click += new System.EventHandler(this.selectableNoneButton_Click);
            // 
            // selectableAllButton
            // 
            this.selectableAllButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.selectableAllButton.Location = new System.Drawing.Point(3, 301);
            this.selectableAllButton.Name = "selectableAllButton";
            this.selectableAllButton.Size = new System.Drawing.Size(103, 23);
            this.selectableAllButton.TabIndex = 106;
            this.selectableAllButton.Text = "Selectable All";
            this.selectableAllButton.UseVisualStyleBackColor = true;
            this.selectableAllButton.Click += new System.EventHandler(this.selectableAllButton_Click);
            // 
            // hideAllButton
            // 
            this.hideAllButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.hideAllButton.Location = new System.Drawing.Point(115, 272);
            this.hideAllButton.Name = "hideAllButton";
            this.hideAllButton.Size = new System.Drawing.Size(103, 23);
            this.hideAllButton.TabIndex = 105;
            this.hideAllButton.Text = "Visible None";
            this.hideAllButton.UseVisualStyleBackColor = true;
            this.hideAllButton.Click += new System.EventHandler(this.hideAllButton_Click);
            // 
            // addGroupButton
            // 
            this.addGroupButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.addGroupButton.Location = new System.Drawing.Point(3, 244);
            this.addGroupButton.Name = "addGroupButton";
            this.addGroupButton.Size = new System.Drawing.Size(75, 23);
            this.addGroupButton.TabIndex = 97;
            this.addGroupButton.Text = "Add";
            this.addGroupButton.UseVisualStyleBackColor = true;
            this.addGroupButton.Click += new System.EventHandler(this.addGroupButton_Click);
            // 
            // showAllButton
            // 
            this.showAllButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.showAllButton.Location = new System.Drawing.Point(3, 272);
            this.showAllButton.Name = "showAllButton";
            this.showAllButton.Size = new System.Drawing.Size(103, 23);
            this.showAllButton.TabIndex = 104;
            this.showAllButton.Text = "Visible All";
            this.showAllButton.UseVisualStyleBackColor = true;
            this.showAllButton.Click += new System.EventHandler(this.showAllButton_Click);
            // 
            // groupNameTextBox
            // 
            this.groupNameTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.groupNameTextBox.Location = new System.Drawing.Point(87, 246);
            this.groupNameTextBox.Name = "groupNameTextBox";
            this.groupNameTextBox.Size = new System.Drawing.Size(131, 20);
            this.groupNameTextBox.TabIndex = 100;
            this.groupNameTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.groupNameTextBox_KeyPress);
            // 
            // _drawAreaToggle
            // 
            this._drawAreaToggle.Appearance = System.Windows.Forms.Appearance.Button;
            this._drawAreaToggle.AutoSize = true;
            this._drawAreaToggle.Location = new System.Drawing.Point(763, 30);
            this._drawAreaToggle.Name = "_drawAreaToggle";
            this._drawAreaToggle.Size = new System.Drawing.Size(67, 23);
            this._drawAreaToggle.TabIndex = 96;
            this._drawAreaToggle.Text = "Draw Area";
            this._drawAreaToggle.UseVisualStyleBackColor = true;
            this._drawAreaToggle.CheckedChanged += new System.EventHandler(this.drawAreaToggle_CheckedChanged);
            // 
            // renderControlsToggle
            // 
            this.renderControlsToggle.Appearance = System.Windows.Forms.Appearance.Button;
            this.renderControlsToggle.AutoSize = true;
            this.renderControlsToggle.Location = new System.Drawing.Point(836, 30);
            this.renderControlsToggle.Name = "renderControlsToggle";
            this.renderControlsToggle.Size = new System.Drawing.Size(93, 23);
            this.renderControlsToggle.TabIndex = 97;
            this.renderControlsToggle.Text = "Render Preview";
            this.renderControlsToggle.UseVisualStyleBackColor = true;
            this.renderControlsToggle.CheckedChanged += new System.EventHandler(this.renderControlsToggle_CheckedChanged);
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tableLayoutPanel1.ColumnCount = 3;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 233F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 237F));
            this.tableLayoutPanel1.Controls.Add(this.splitContainer1, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.renderView, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.thingPropertiesPanel, 2, 0);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 59);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(1284, 698);
            this.tableLayoutPanel1.TabIndex = 98;
            // 
            // countObjectsToolStripMenuItem
            // 
            this.countObjectsToolStripMenuItem.Name = "countObjectsToolStripMenuItem";
            this.countObjectsToolStripMenuItem.Size = new System.Drawing.Size(188, 22);
            this.countObjectsToolStripMenuItem.Text = "Count Objects";
            this.countObjectsToolStripMenuItem.Click += new System.EventHandler(this.countObjectsToolStripMenuItem_Click);
            // 
            // EditorMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1284, 782);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this.renderControlsToggle);
            this.Controls.Add(this._drawAreaToggle);
            this.Controls.Add(this.soundBrowserToggle);
            this.Controls.Add(this.physicalPropertyToggle);
            this.Controls.Add(this.assetSwatchToggle);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.mapPropertiesToggle);
            this.Controls.Add(this.scriptEditorToggle);
            this.Controls.Add(this.terrainEditorToggle);
            this.Controls.Add(this.mapNameLabel);
            this.Controls.Add(this.menuStrip1);
            this.HelpButton = true;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "EditorMain";
            this.Text = "Editor";
            this.Activated += new System.EventHandler(this.FENRELIX_Editor_Activated);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Editor_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.Editor_FormClosed);
            this.Load += new System.EventHandler(this.FENRELIX_Editor_Load);
            this.SizeChanged += new System.EventHandler(this.Editor_SizeChanged);
            this.Enter += new System.EventHandler(this.FENRELIX_Editor_Enter);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FENRELIX_Editor_KeyDown);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.FENRELIX_Editor_KeyUp);
            this.Resize += new System.EventHandler(this.Editor_Resize);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.attachToIdNumBox)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.activationRangeNumBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.rotationSpeedNumBox)).EndInit();
            this.contextMenuStripRenderView.ResumeLayout(false);
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.thingPropertiesPanel.ResumeLayout(false);
            this.thingPropertiesPanel.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.panel4.ResumeLayout(false);
            this.panel4.PerformLayout();
            this.panel5.ResumeLayout(false);
            this.panel5.PerformLayout();
            this.panel6.ResumeLayout(false);
            this.panel6.PerformLayout();
            this.flowLayoutPanel2.ResumeLayout(false);
            this.flowLayoutPanel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewSelection)).EndInit();
            this.contextMenuStripSelected.ResumeLayout(false);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel1.PerformLayout();
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.mapsBox.ResumeLayout(false);
            this.mapsBox.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.lodSpinner)).EndInit();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion



    }
}
