using EditorMVC;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Valvanix.ToolsUI;
namespace Editor {
    public partial class EditorMain : EditorForm {
        private void lockSelectionToggle_Click(object sender, EventArgs e) {
            if (SelectionManager.getSelectedThings().Count <= 0) {
                lockSelectionToggle.Checked = false;
            }
            if (lockSelectionToggle.Checked) {
                SelectionManager.OutlineColor = Microsoft.Xna.Framework.Color.Red;
            } else {
                SelectionManager.OutlineColor = Microsoft.Xna.Framework.Color.Gold;
            }
            InvalidateRenderView();
        }

        public void InvalidateRenderView() {
            renderView.Invalidate();
        }

        private void limitSelectionToScreenToolStripMenuItem_Click(object sender, EventArgs e) {
            var camArea = FENRELIX.Camera.GetArea();
            var camAreaScreen = FENRELIX.Functions.worldToScreenArea(camArea);
            var toRemove = new List<FENRELIX.Code.DataStructures.MapThing>();
            foreach(var st in SelectionManager.getSelectedThings()) {
                var t = st.getThing();
                if(!t.CalcSelectionArea().Intersects(camAreaScreen)) {
                    toRemove.Add(t);
                }
            }
            SelectionManager.removeThings(toRemove);
            InvalidateRenderView();
        }

        private void commentsTextBox_Enter(object sender, EventArgs e) {
            pasteToolStripMenuItem.Enabled = false;
            copyToolStripMenuItem.Enabled = false;
        }

        private void commentsTextBox_Leave(object sender, EventArgs e) {
            pasteToolStripMenuItem.Enabled = true;
            copyToolStripMenuItem.Enabled = true;
        }

        private void thingPropertyGrid_PreviewKeyDown(object sender, System.Windows.Forms.PreviewKeyDownEventArgs e) {
        }

        private void dataGridViewSelection_doSelectionStuff(bool unselect) {
            HashSet<string> indicesToAffect = new HashSet<string>();

            for(int i = 0; i < dataGridViewSelection.SelectedRows.Count; i++) {
                var selectedRow = dataGridViewSelection.SelectedRows[i];
            }

            foreach(DataGridViewRow row in dataGridViewSelection.SelectedRows) {
                indicesToAffect.Add(row.Cells[0].Value as string);
            }

            {
                var toRemove = new List<FENRELIX.Code.DataStructures.MapThing>();
                foreach(var selected in SelectionManager.getSelectedThings()) {
                    if(unselect == indicesToAffect.Contains(selected.getThing().Name)) {
                        toRemove.Add(selected.getThing());
                    }
                }
                SelectionManager.removeThings(toRemove);
            }
        }

        private void dataGridViewSelection_MouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e) {
            dataGridViewSelection_doSelectionStuff(isShiftDown());
        }

        private void contextMenuStripSelected_ItemClicked(object sender, ToolStripItemClickedEventArgs e) {
            if (e.ClickedItem.Tag as string == "unselect") {
                dataGridViewSelection_doSelectionStuff(true);
            } else if (e.ClickedItem.Tag as string == "selectOnly") {
                dataGridViewSelection_doSelectionStuff(false);
            }
        }

        public static void dataGridViewMakeRightClickGood_CellMouseDown(object sender, System.Windows.Forms.DataGridViewCellMouseEventArgs e) {
            DataGridView dataGridView = sender as DataGridView;
            if (e.Button == MouseButtons.Right) {
                int currentMouseOverRow = e.RowIndex;
                if (e.RowIndex != -1) {
                    if (dataGridView.Rows[e.RowIndex].Selected) {
                        return;
                    }
                    if (!isShiftDown()) {
                        dataGridView.ClearSelection();
                    }
                    dataGridView.Rows[currentMouseOverRow].Selected = true;
                }
            }
        }

        private void greenBackdropToolStripMenuItem_Click(object sender, EventArgs e) {
            renderView.DrawGreenBackdrop = greenBackdropToolStripMenuItem.Checked;
        }

        private void addScriptFindResults(ContextMenuStrip cms, string search) {
            cms.Items.Add(new ToolStripLabel("Find results for: "+search));
            var foundFilesPaths = new HashSet<string>();
            int numResults = 0;
            foreach (var editorData in m_currentMap.EditorData) {
                var flname = System.IO.Path.GetFileNameWithoutExtension(editorData.FilePath);
                flname = flname.Substring(0, flname.Length - 2);
                foreach (string file in System.IO.Directory.EnumerateFiles(FENRELIX.ScriptManager.RootPath, flname + "*", System.IO.SearchOption.AllDirectories)) {
                    if (!foundFilesPaths.Contains(file)) {
                        foundFilesPaths.Add(file);
                        int currentLineIndex = 1;
                        var lookin = System.IO.File.ReadAllText(file);
                        foreach (var line in lookin.Split(new string[] { "\r\n", "\n" }, System.StringSplitOptions.None)) {
                            if (line.Contains(search)) {
                                cms.Items.Add(System.IO.Path.GetFileName(file) + ":" + currentLineIndex + " " + line);
                                ++numResults;
                                if (numResults > 10) {
                                    return;
                                }
                            }
                            ++currentLineIndex;
                        }
                    }
                }
            }
        }

        private void contextMenuStripRenderView_Opening(object sender, System.ComponentModel.CancelEventArgs e) {
            if (!isCtrlDown()) {
                e.Cancel = true;
                return;
            }
            contextMenuStripRenderView.Items.Clear();
            {
                var items = GetItemsAtLocation(m_mouseMapLocation, MapEditor.getAllThings());
                foreach (var thing in items) {
                    string text = thing.Name + ", (" + string.Join(",", thing.GroupNames) + "), " + thing.DataType + ", " + thing.Id;
                    if (!m_currentMap.Settings.IsVisible(thing.Id)) {
                        text += " (hidden)";
                    }
                    var tmp = new ToolStripMenuItem(text);
                    var thisMapThing = thing;
                    tmp.Click += (s, ee) => {
                        SelectionManager.clear();
                        SelectionManager.addThing(thisMapThing);
                        if (!ViewAttachments) {
                            MapEditor.SelectParents();
                            MapEditor.SelectChildren();
                        }
                    };
                    tmp.MouseHover += (s, ee) => {
                        SelectionManager.SelectionPreview = thisMapThing;
                        renderView.Invalidate();
                    };
                    if (!isAltDown()) {
                        if (!m_currentMap.Settings.IsSelectable(thing.Id) || !m_currentMap.Settings.IsVisible(thing.Id)) {
                            tmp.Enabled = false;
                        }
                    }
                    contextMenuStripRenderView.Items.Add(tmp);
                }
            }
            {
                FENRELIX.Code.DataStructures.MapThing idToFind = null;
                if (SelectionManager.SelectionPreview != null) { // user is hovering on a different thing than whats selected
                    idToFind = SelectionManager.SelectionPreview;
                } else if (SelectionManager.getSelectedThings().Count == 1) {
                    idToFind = SelectionManager.getFirstSelectedMapThing();
                } // no else, nothing selected
                if (idToFind != null) {
                    if (contextMenuStripRenderView.Items.Count > 0) {
                        contextMenuStripRenderView.Items.Add(new ToolStripSeparator());
                    }
                    addScriptFindResults(contextMenuStripRenderView, idToFind.Id.ToString());
                }
                if (contextMenuStripRenderView.Items.Count == 0) {
                    e.Cancel = true;
                }
            }
        }

        private void populateThingGroups() {
            groupsGrid.populateThingGroups();
            groupNameComboBox.Items.Clear();
            groupNameComboBox.Items.Add(NO_SELECTION_STRING);
            foreach (var g in MapEditor.getThingGroups()) {
                groupNameComboBox.Items.Add(g.getName());
            }
            ChangingSelection = true;
            {
                var firstThing = SelectionManager.getFirstSelectedMapThing();
                if (firstThing != null) {
                    groupNameComboBox.SelectedItem = firstThing.getFirstGroupName();
                } else {
                    groupNameComboBox.SelectedItem = NO_SELECTION_STRING;
                }
                ChangingSelection = false;
            }
        }

        private void cleanupThingGroups() {
            var toRemove = new List<FENRELIX.Code.DataStructures.MapThingGroup>();

            var thingGroups = MapEditor.getThingGroups();

            foreach (var group in MapEditor.getThingGroups()) {
                if (group.getThings().Count == 0) {
                    toRemove.Add(group);
                }
            }

            foreach (var g in toRemove) {
                thingGroups.Remove(g);
            }
        }

        private void selectGroupButton_Click(object sender, EventArgs e) {
            var selected = groupsGrid.GetSelectedGroups();
            if(selected.Count == 0) {
                return;
            }
            m_currentMap.SelectGroups(selected);
        }

        private void showAllButton_Click(object sender, EventArgs e) {
            var allThings = MapEditor.getAllThings();
            foreach (var t in allThings) {
                t.Visible = true;
                m_currentMap.Settings.Show(t.getID());
            }
            groupsGrid.fixGroupCheckboxes();
        }

        private void hideAllButton_Click(object sender, EventArgs e) {
            var allThings = MapEditor.getAllThings();
            foreach (var t in allThings) {
                t.Visible = false;
                m_currentMap.Settings.Hide(t.getID());
            }
            groupsGrid.fixGroupCheckboxes();
        }

        private void selectableAllButton_Click(object sender, EventArgs e) {
            var allThings = MapEditor.getAllThings();
            foreach (var t in allThings) {
                t.Selectable = true;
                m_currentMap.Settings.SetSelectable(t.getID());
            }
            groupsGrid.fixGroupCheckboxes();
        }

        private void selectableNoneButton_Click(object sender, EventArgs e) {
            var allThings = MapEditor.getAllThings();
            foreach (var t in allThings) {
                t.Selectable = false;
                m_currentMap.Settings.SetUnselectable(t.getID());
            }
            groupsGrid.fixGroupCheckboxes();
        }

        private void groupSearchBox_TextChanged(object sender, EventArgs e) {
            groupsGrid.setFilter(groupSearchBox.Text);
        }

        private void dumpSortScoreToolStripMenuItem_Click(object sender, EventArgs e) {
            string filePath;

            var result = Dialog.PromptWithCancel("Enter sort score file name", "Sort Score", MapEditor.WorldData.Name, out filePath);
            if (result != System.Windows.Forms.DialogResult.Cancel) {
                FENRELIX.DrawManager.SortScoreFile = filePath;
            }
        }

        private void fixSelectionZToolStripMenuItem_Click(object sender, EventArgs e) {
            float minZ = float.MaxValue;

            foreach (var sel in SelectionManager.getSelectedThings()) {
                var thing = sel.getThing();
                if (thing.getZLocation() <= minZ) {
                    minZ = thing.getZLocation();
                }
            }
            foreach (var sel in SelectionManager.getSelectedThings()) {
                var thing = sel.getThing();
                thing.OffsetZ -= minZ;
            }
        }

        private void countObjectsToolStripMenuItem_Click(object sender, EventArgs e) {
            Dialog.Info("Total # of objects: " + MapEditor.WorldData.getAllThings().Count, "Object Count");
        }

        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
