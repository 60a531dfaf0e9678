/*
 * Shows the assets of one set from the editor's tree as square thumbnails and makes whichever
 * asset the user picks the thing to place on the map. The constructor restores the saved window
 * geometry, registers the form with the map editor, collects the names of the selected node's
 * children and passes them to loadAssets. loadAssets finds each asset's graphic, draws any chained
 * child animation frames onto it, pads it to a square and caches it in the image list under its
 * cleaned graphic path. Selection, check and click events all lead to checkThingToPlace, and
 * closing saves the geometry for the next opening.
 */
using FENRELIX;
using Microsoft.Build.Evaluation;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Editor
{
    public partial class AssetSwatchWindow : EditorForm
    {
        /// <summary>
        /// Set by loadAssets and sent with every pick in checkThingToPlace, so the editor learns
        /// which type the chosen asset name belongs to.
        /// </summary>
        private GameData.Type m_setType;

        public AssetSwatchWindow(EditorMain editor, TreeNode selectedNode)
        {
            InitializeComponent();

            EditorHelpers.GeometryFromString(Properties.Settings.Default.AssetSwatchWindowGeometry, this);
            MapEditor.onFormOpened(this);

            // With no node the form opens empty, and the label keeps the text "None" set in the
            // designer.
            if (selectedNode != null)
            {                
                List<string> names = new List<string>();
                var type = GameDataManager.getType(editor.GetTypeName(selectedNode));
                foreach (TreeNode node in selectedNode.Nodes)
                {
                    names.Add(node.Name);
                }

                loadAssets(selectedNode.Name, names, type);
            }
        }

        /// <summary>
        /// Unregisters the form and stores its geometry in the setting the constructor reads back.
        /// </summary>
        private void AssetSwatchWindow_FormClosed(object sender, FormClosedEventArgs e)
        {
            MapEditor.onFormClosed(this);

            Properties.Settings.Default.AssetSwatchWindowGeometry = EditorHelpers.GeometryToString(this);
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Graphic names already handled, including ones whose file was not found. The image list
        /// is never cleared, so later loads reuse cached thumbnails and never retry missing files.
        /// </summary>
        private HashSet<string> m_createdImages = new HashSet<string>();
        public void loadAssets(string setName, List<string> names, GameData.Type type)
        {
            m_setType = type;
            setNameLabel.Text = setName;

            assetListView.Items.Clear();
            assetListView.LargeImageList = imageList1;
            assetListView.LargeImageList.ImageSize = new Size(192, 192);

            // GetImage resolves the texture path with Path.GetFullPath, which works from the
            // current directory, so this must run before any image is loaded.
            System.IO.Directory.SetCurrentDirectory(Program.WorkingDirectory);

            //Display the assets
            foreach (var name in names)
            {
                // Stays the asset name when no graphic is found; that key has no image in the
                // list, so the item shows without a picture.
                string imageKey = name;
                GameData data = GameDataManager.getData(type, name);
                if (data != null)
                {
                    string graphicName = data.getGraphicName();
                    AnimationData animationData = GameDataManager.getAnimationData(graphicName);

                    // An animated asset uses frame 1 of its animation as its thumbnail.
                    if (animationData != null)
                        graphicName = animationData.getFrameName(1);

                    if (graphicName != null)
                    {
                        graphicName = FENRELIX.AssetManager.CleanPath(graphicName);
                        imageKey = graphicName;
                        // Several assets can share one graphic, and this check adds that graphic
                        // to the image list only once.
                        if (!m_createdImages.Contains(graphicName))
                        {
                            Image img = GetImage(graphicName);
                            if (img != null)
                            {
                                if (animationData != null)
                                {
                                    // Follows the ChildAnimation chain until getAnimationData
                                    // returns null and centres each child's frame 1 on the parent
                                    // image; a 64x64 parent gets a 32x32 child drawn at (16, 16).
                                    // Missing child images are skipped.
                                    for (var childAnim = GameDataManager.getAnimationData(animationData.ChildAnimation); childAnim != null; childAnim = GameDataManager.getAnimationData(childAnim.ChildAnimation))
                                    {
                                        var childImg = GetImage(childAnim.getFrameName(1));
                                        if (childImg == null)
                                            continue;
                                        using (childImg)
                                        using (Graphics g = Graphics.FromImage(img))
                                        {
                                            g.DrawImage(childImg, img.Width / 2 - childImg.Width / 2, img.Height / 2 - childImg.Height / 2);
                                        }
                                    }
                                }
                                // Only the padded copy goes into the list, so the loaded image is
                                // disposed, which also releases the file that Image.FromFile holds
                                // open.
                                var original = img;
                                img = padImage(img);
                                original.Dispose();
                                imageList1.Images.Add(graphicName, img);
                            }
                        }
                        m_createdImages.Add(graphicName);
                    }
                }

                var item = new ListViewItem(name, imageKey);
                assetListView.Items.Add(item);                
            }
        }

        static Image GetImage(string graphicName)
        {
            // Joins the full texture root to the cleaned name, with backslashes turned into the
            // platform separator, then tries each extension in order and loads the first file that
            // exists; for example "props\tree" becomes "<root>/props/tree" plus each extension.
            string path = Path.GetFullPath(Program.TEXTURE_PATH);
            graphicName = AssetManager.CleanPath(graphicName).Replace('\\', Path.DirectorySeparatorChar);
            path = Path.Combine(path, graphicName);
            foreach (var ext in EditorAssetManager.Extensions)
            {
                path = Path.ChangeExtension(path, ext);
                if (File.Exists(path))
                {
                    Image img = Image.FromFile(path, true);
                    return img;
                }
            }
            return null;
        }

        // This will place your original picture in the middle of a square dark grey canvas
        public static Bitmap padImage(Image originalImage)
        {
            // The side of the square is the larger dimension: a 100x40 image gives a 100x100
            // canvas with the original drawn at (0, 30).
            int max = Math.Max(originalImage.Height, originalImage.Width);
            var imageSize = new Size(max, max);
            // Create a new bitmap which will hold the padded image
            Bitmap newBitmap = new Bitmap(imageSize.Width, imageSize.Height);
            // Create a graphic that represents the new bitmap and draw a rectangle in the background
            using (Graphics g = Graphics.FromImage(newBitmap))
            {
                // Matches the list view's background, so the padding blends in.
                var unselectedColor = System.Drawing.Color.FromArgb(70, 70, 70);
                Brush b = new SolidBrush(unselectedColor);
                g.FillRectangle(b, 0, 0, imageSize.Width, imageSize.Height);
                // Draw the original bitmap onto the graphic of the new bitmap
                g.CompositingQuality = CompositingQuality.HighQuality;
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.SmoothingMode = SmoothingMode.HighQuality;
                g.DrawImage(originalImage, imageSize.Width / 2 - originalImage.Width / 2, imageSize.Height / 2 - originalImage.Height / 2, originalImage.Width, originalImage.Height);
            }
            // Return the image
            return newBitmap;
        }

        /// <summary>
        /// Every selection, check and click handler calls the same method, so each way of picking
        /// an item gives the same result.
        /// </summary>
        private void assetListView_SelectedIndexChanged(object sender, EventArgs e)
        {
            checkThingToPlace();
        }

        private void assetListView_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
        {
            checkThingToPlace();
        }

        // Make the selected asset the thing to place.
        private void checkThingToPlace()
        {
            // Select only the first one if it somehow gets multiply selected
            foreach (ListViewItem item in assetListView.SelectedItems)
            {
                // Sends the item's text, which is the asset name rather than its image key. When
                // nothing is selected nothing is sent, and the earlier choice stays.
                EditorMain.setThingToPlace(m_setType, item.Text);
                break;
            }
        }

        private void assetListView_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            checkThingToPlace();
        }

        private void assetListView_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            checkThingToPlace();
        }

        private void assetListView_Click(object sender, EventArgs e)
        {
            checkThingToPlace();
        }

        /// <summary>
        /// KeyPreview is on, so keys reach this form before the list view and are passed to the
        /// editor's shortcut handling.
        /// </summary>
        private void AssetSwatchWindow_KeyDown(object sender, KeyEventArgs e)
        {
            EditorMain.ManualShortcutHandling(Program.getEditor(), e);
        }
    }
}
