/*
 * Shows every audio cue in a tree built by splitting cue names on '/', and lets the user play,
 * stop or copy the selected cue. The constructor builds the tree once and registers the window
 * with MapEditor. FormClosed unregisters it and saves its geometry. Playback shares one field,
 * m_activeChannelID, between PlaySound, StopSound and Dispose. getNodeCueName reverses the
 * constructor's split, so the tree's shape must stay in step with it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using FENRELIX;

namespace Editor
{
    public class SoundBrowser : EditorForm
    {
        private System.ComponentModel.IContainer components;
        private TreeView soundTreeView;
        private Button playButton;
        private Button stopButton;
        private BindingSource bindingSource1;
        private Button copyCueButton;

        public SoundBrowser()
        {
            // This must run first, because the lines below use soundTreeView and the form's size,
            // which only exist once the designer code has built them.
            InitializeComponent();
            EditorHelpers.GeometryFromString(Editor.Properties.Settings.Default.SoundBrowserGeometry, this);
            MapEditor.onFormOpened(this);

            // Set before any node is added, so every level is kept in alphabetical order as nodes
            // are inserted.
            soundTreeView.Sorted = true;
            // Names are split on '/'. The loop starts at 1 because pieces[0] is the empty text
            // before the leading '/' that getNodeCueName puts back. Example: "/a/b/c" becomes
            // folders a > b with leaf c.
            List<string> cueNames = FENRELIX.AudioManager.GetAllCueNames();
            char[] delimitors = { '/' };
            foreach (string name in cueNames)
            {
                string[] pieces = name.Split(delimitors);

                // iterate thru each piece of the name, skipping the last one
                TreeNodeCollection nodes = soundTreeView.Nodes;
                // The bound Length - 1 keeps the last piece out of the loop so it becomes the
                // leaf. For "/a/b/c", pieces is ["", "a", "b", "c"], so i takes 1 and 2.
                for (int i = 1; i < pieces.Length - 1; ++i)
                {
                    string piece = pieces[i];
                    // The string indexer looks up nodes by key and gives null when none matches,
                    // so each folder is created once and then shared by later names.
                    TreeNode node = nodes[piece];
                    if (node == null)
                    {
                        // Folders are added with a key so nodes[piece] finds them. Leaves have no
                        // key, so a leaf never matches a folder lookup of the same text.
                        node = nodes.Add(piece, piece);
                    }
                    // Moves down one level, so the next piece is looked up only among this
                    // folder's children.
                    nodes = node.Nodes;
                }

                // now add the item
                nodes.Add(pieces[pieces.Length - 1]);
            }
        }

        /// <summary>
        /// Searches only the direct children of nodes, not deeper levels, and compares each node's
        /// key (Name), not its Text. Returns null when nothing matches.
        /// </summary>
        private TreeNode FindTreeNode(string name, TreeNodeCollection nodes)
        {
            foreach (TreeNode node in nodes)
            {
                if (node.Name == name)
                {
                    return node;
                }
            }
            return null;
        }

        #region Sound Playback Testing Utilities

        private void soundTreeView_AfterSelect(object sender, TreeViewEventArgs e)
        {

        }

        /// <summary>
        /// -1 means no cue is playing. PlaySound stops the current cue first, so at most one cue
        /// plays from this window.
        /// </summary>
        private void StopSound()
        {
            if (m_activeChannelID >= 0)
            {
                AudioManager.StopCue(m_activeChannelID);
                m_activeChannelID = -1;
            }
        }

        private void PlaySound(string cueName)
        {
            StopSound();
            // The returned channel ID is kept so a later StopSound or Dispose can stop this cue.
            m_activeChannelID = FENRELIX.AudioManager.PlayCue(new SoundCue(cueName));
        }

        /// <summary>
        /// Rebuilds the cue name from node texts root-first and restores the leading '/' that the
        /// constructor dropped.
        /// </summary>
        private string getNodeCueName(TreeNode node)
        {
            string cueName = node.Text;
            // Walks up toward the root and prepends each parent's text. Example: leaf "c" gives
            // "b/c", then "a/b/c", and the line below makes it "/a/b/c".
            while (node.Parent != null)
            {
                node = node.Parent;
                cueName = node.Text + '/' + cueName;
            }

            cueName = '/' + cueName;
            return cueName;
        }

        /// <summary>
        /// Returns the rebuilt name so the double-click handler can copy the exact text it played.
        /// </summary>
        private string playNode(TreeNode node)
        {
            string cueName = getNodeCueName(node);
            PlaySound(cueName);
            return cueName;
        }

        private void soundTreeView_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            TreeNode node = e.Node;

            // Double-click both plays the cue and copies its name, using SetText without the
            // retries the copy button uses.
            string cueName = playNode(node);
            System.Windows.Forms.Clipboard.SetText(cueName);
        }

        private void playButton_Click(object sender, EventArgs e)
        {
            // With no node selected, the button does nothing.
            if (soundTreeView.SelectedNode != null)
            {
                playNode(soundTreeView.SelectedNode);
            }
        }

        private void stopButton_Click(object sender, EventArgs e)
        {
            StopSound();
        }

        private void copyCueButton_Click(object sender, EventArgs e)
        {
            if (soundTreeView.SelectedNode != null)
            {
                string cueName = getNodeCueName(soundTreeView.SelectedNode);

                try
                {
                    // Retries 10 times, 100 ms apart. If the clipboard stays unavailable, the
                    // ExternalException is swallowed and nothing is copied.
                    System.Windows.Forms.Clipboard.SetDataObject(cueName, /* retry */ true, /* ntimes */ 10, 100);
                }
                catch (System.Runtime.InteropServices.ExternalException)
                {

                }
            }
        }

        #endregion Sound Playback Testing Utilities

        /// <summary>
        /// Saves the window geometry that the constructor restores through GeometryFromString.
        /// </summary>
        private void SoundBrowser_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Pairs with the onFormOpened call in the constructor.
            MapEditor.onFormClosed(this);
            Editor.Properties.Settings.Default.SoundBrowserGeometry = Editor.EditorHelpers.GeometryToString(this);
            Editor.Properties.Settings.Default.Save();
        }

        private void SoundBrowser_KeyDown(object sender, KeyEventArgs e)
        {
            // KeyPreview is set in InitializeComponent, so the form sees keys before its child
            // controls do and can pass them to the editor's shortcut handling.
            EditorMain.ManualShortcutHandling(Program.getEditor(), e);
        }

        /// <summary>
        /// Stops any playing cue on dispose so it does not outlive the window.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            StopSound();

            // components is disposed only on an explicit dispose, not from a finalizer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private int m_activeChannelID = -1;

        /// <summary>
        /// Anchors let the tree stretch with the window while Play and Stop stay at the bottom left
        /// and Copy Cue at the bottom right.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SoundBrowser));
            this.soundTreeView = new System.Windows.Forms.TreeView();
            this.playButton = new System.Windows.Forms.Button();
            this.stopButton = new System.Windows.Forms.Button();
            this.bindingSource1 = new System.Windows.Forms.BindingSource(this.components);
            this.copyCueButton = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.bindingSource1)).BeginInit();
            this.SuspendLayout();
            // 
            // soundTreeView
            // 
            this.soundTreeView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.soundTreeView.Location = new System.Drawing.Point(13, 13);
            this.soundTreeView.Name = "soundTreeView";
            this.soundTreeView.Size = new System.Drawing.Size(259, 209);
            this.soundTreeView.TabIndex = 0;
            this.soundTreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.soundTreeView_AfterSelect);
            this.soundTreeView.NodeMouseDoubleClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.soundTreeView_NodeMouseDoubleClick);
            // 
            // playButton
            // 
            this.playButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.playButton.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.playButton.Image = ((System.Drawing.Image)(resources.GetObject("playButton.Image")));
            this.playButton.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.playButton.Location = new System.Drawing.Point(12, 227);
            this.playButton.Name = "playButton";
            this.playButton.Size = new System.Drawing.Size(56, 31);
            this.playButton.TabIndex = 1;
            this.playButton.Text = "Play";
            this.playButton.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.playButton.UseVisualStyleBackColor = true;
            this.playButton.Click += new System.EventHandler(this.playButton_Click);
            // 
            // stopButton
            // 
            this.stopButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.stopButton.Image = ((System.Drawing.Image)(resources.GetObject("stopButton.Image")));
            this.stopButton.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.stopButton.Location = new System.Drawing.Point(74, 227);
            this.stopButton.Name = "stopButton";
            this.stopButton.Size = new System.Drawing.Size(59, 31);
            this.stopButton.TabIndex = 2;
            this.stopButton.Text = "Stop";
            this.stopButton.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.stopButton.UseVisualStyleBackColor = true;
            this.stopButton.Click += new System.EventHandler(this.stopButton_Click);
            // 
            // copyCueButton
            // 
            this.copyCueButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.copyCueButton.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.copyCueButton.Location = new System.Drawing.Point(191, 228);
            this.copyCueButton.Name = "copyCueButton";
            this.copyCueButton.Size = new System.Drawing.Size(81, 31);
            this.copyCueButton.TabIndex = 3;
            this.copyCueButton.Text = "Copy Cue";
            this.copyCueButton.UseVisualStyleBackColor = true;
            this.copyCueButton.Click += new System.EventHandler(this.copyCueButton_Click);
            // 
            // SoundBrowser
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 262);
            this.Controls.Add(this.copyCueButton);
            this.Controls.Add(this.stopButton);
            this.Controls.Add(this.playButton);
            this.Controls.Add(this.soundTreeView);
            this.KeyPreview = true;
            this.Name = "SoundBrowser";
            this.Text = "SoundBrowser";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.SoundBrowser_FormClosed);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.SoundBrowser_KeyDown);
            ((System.ComponentModel.ISupportInitialize)(this.bindingSource1)).EndInit();
            this.ResumeLayout(false);

        }
    }
}
