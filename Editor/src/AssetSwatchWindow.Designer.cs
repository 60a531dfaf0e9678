namespace Editor
{
    partial class AssetSwatchWindow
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
            this.components = new System.ComponentModel.Container();
            this.assetListView = new System.Windows.Forms.ListView();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.setNameLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // assetListView
            // 
            this.assetListView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.assetListView.BackColor = System.Drawing.Color.FromArgb(70, 70, 70);
            this.assetListView.LargeImageList = this.imageList1;
            this.assetListView.Location = new System.Drawing.Point(14, 49);
            this.assetListView.Name = "assetListView";
            this.assetListView.Size = new System.Drawing.Size(969, 526);
            this.assetListView.TabIndex = 1;
            this.assetListView.UseCompatibleStateImageBehavior = false;
            this.assetListView.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.assetListView_ItemCheck);
            this.assetListView.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this.assetListView_ItemChecked);
            this.assetListView.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(this.assetListView_ItemSelectionChanged);
            this.assetListView.SelectedIndexChanged += new System.EventHandler(this.assetListView_SelectedIndexChanged);
            this.assetListView.Click += new System.EventHandler(this.assetListView_Click);
            // 
            // imageList1
            // 
            this.imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
            this.imageList1.ImageSize = new System.Drawing.Size(256, 256);
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // setNameLabel
            // 
            this.setNameLabel.AutoSize = true;
            this.setNameLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 24F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.setNameLabel.ForeColor = System.Drawing.Color.FromArgb(255, 128, 0);
            this.setNameLabel.Location = new System.Drawing.Point(14, 9);
            this.setNameLabel.Name = "setNameLabel";
            this.setNameLabel.Size = new System.Drawing.Size(94, 37);
            this.setNameLabel.TabIndex = 2;
            this.setNameLabel.Text = "None";
            // 
            // AssetSwatchWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(997, 587);
            this.Controls.Add(this.setNameLabel);
            this.Controls.Add(this.assetListView);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.KeyPreview = true;
            this.Name = "AssetSwatchWindow";
            this.Text = "Asset Swatch";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.AssetSwatchWindow_FormClosed);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.AssetSwatchWindow_KeyDown);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.ListView assetListView;
        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.Label setNameLabel;
    }
}
