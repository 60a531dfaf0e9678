/*
 * Handles the map editor window's menu items, toggles, property controls and mouse events, turning
 * each UI action into calls on MapEditor, SelectionManager, UndoManager and the map's settings,
 * then redrawing the render view. Handlers that edit the selection return early while
 * m_changingSelection is set, so filling the controls from a new selection doesn't write those
 * values back onto the things. Multi-step edits are bracketed by
 * UndoManager.registerThingChangeStart and registerThingChangeEnd so they undo as one step. Tool
 * windows go through toggleForm, which ties each form's lifetime to a checkbox. Static helpers
 * report keyboard state and move the camera, raising CameraMoved after each move.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Input;
using System.ComponentModel;
using System.Drawing.Design;

using System.Windows.Forms;
using FENRELIX;
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.Things;
using Editor.Properties;
using System.Drawing;
using System.Runtime.InteropServices;
using ScintillaNET;


using Point = Microsoft.Xna.Framework.Point;
using Vector2 = Microsoft.Xna.Framework.Vector2;
using MGVector2 = Microsoft.Xna.Framework.Vector2;
using Valvanix.ToolsUI;



namespace Editor
{
    public partial class EditorMain : EditorForm
    {        
        #region Events
        /// <summary>
        /// Replaces the selected things with the asset chosen in the tree. Only a leaf node counts
        /// as an asset. With no node or a folder selected, assetDef stays null and the type stays
        /// ANY.
        /// </summary>
        private void replaceSelectionToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string assetDef = null;
            FENRELIX.GameData.Type typeDef = FENRELIX.GameData.Type.ANY;
            TreeNode node = thingTreeView.SelectedNode;
            
            
                // A node with children is a folder, not an asset, so it is ignored here.
                if ((node != null) && (node.Nodes.Count == 0))
                {
                    string name = node.Name;
                    assetDef = name;
                    // The asset's type comes from the node's place in the tree through
                    // GetTypeName, not from the node's own name.
                    typeDef = GameDataManager.getType(GetTypeName(node));
                }

            
            MapEditor.replaceSelection(assetDef, typeDef);
            InvalidateRenderView();
        }

        /// <summary>
        /// Flood fills from the map point under the mouse. Unlike replace, any node with a parent
        /// is taken as the asset, so a subfolder name can be passed. With nothing selected, or the
        /// root selected, the fill gets a null asset and type ANY.
        /// </summary>
        private void floodFillToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string assetDef = null;
            FENRELIX.GameData.Type typeDef = FENRELIX.GameData.Type.ANY;
            TreeNode node = thingTreeView.SelectedNode;
            
            if ((node != null) 
                && node.Parent != null)
            {
                string name = node.Name;
                assetDef = name;
                typeDef = GameDataManager.getType(GetTypeName(node));
            }
               

            MapEditor.floodFill(getMouseMapLocation(), assetDef, typeDef);
            InvalidateRenderView();
        }

        /// <summary>
        /// The result of getGroup is discarded. After the call the groups grid is rebuilt, the
        /// named row is selected and the text box is cleared for the next name.
        /// </summary>
        private void addGroupButton_Click(object sender, EventArgs e)
        {
            var name = groupNameTextBox.Text;
            MapEditor.getGroup(name);   
                
            populateThingGroups();
            groupsGrid.selectGroup(name);
            groupNameTextBox.Clear();
        }

        /// <summary>
        /// Double-clicking a group's name selects its things.
        /// </summary>
        private void groupsGrid_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex >= 0 && e.ColumnIndex == 0)
            {
                // Only column 0, the name column, reacts, and a RowIndex of -1 (the header row) is
                // skipped. The cell value is taken as the group's name.
                selectGroupThings(MapEditor.getGroup((string)groupsGrid.Rows[e.RowIndex].Cells[0].Value));
            }
        }

        /// <summary>
        /// Replaces the current selection with every thing in the group. The group's things are
        /// copied into a new list before being passed to addThings.
        /// </summary>
        private void selectGroupThings(MapThingGroup group)
        {
            SelectionManager.clear();
            List<MapThing> things = new List<MapThing>();
            things.AddRange(group.getThings());
            SelectionManager.addThings(things);
            InvalidateRenderView();
        }

        /// <summary>
        /// Moves every selected thing into the named group. The undo snapshot is taken before any
        /// change, so one undo restores every thing's previous group together.
        /// </summary>
        internal void assignSelectionToGroup(string groupName)
        {
            UndoManager.registerThingChangeStart(SelectionManager.getSelectedThings());
            foreach (SelectedThing selection in SelectionManager.getSelectedThings())
            {
                var mapThing = selection.getThing();
                MapEditor.setGroup(mapThing, groupName);
            }
            UndoManager.registerThingChangeEnd();
        }

        private void groupNameComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Both selection flags are checked, so the combo box showing the selection's current
            // group doesn't reassign that group while it is being refreshed.
            if (ChangingSelection || m_changingSelection)
            {
                return;
            }
            if (groupNameComboBox.SelectedItem != null)
            {
                assignSelectionToGroup(groupNameComboBox.SelectedItem.ToString());
            }
        }
        /// <summary>
        /// Forwards a selection change to the terrain editor, but only while that window is open.
        /// m_terrainEditor is null once its toggle has been cleared.
        /// </summary>
        public void UpdateTerrainEditorSelection( MapThing mapThing )
        {
            if (m_terrainEditor != null)
            {
                m_terrainEditor.onThingSelected( mapThing );
            }
        }

        /// <summary>
        /// Opens or closes a tool window to match a checkbox and writes the live form back through
        /// ref. When checked, a new form is built only if there is none or the old one was
        /// disposed. When cleared, the form is closed and the field set to null. Closing the window
        /// itself clears the checkbox through the FormClosed handler, which reruns this method. On
        /// that second pass the form is already closing or disposed, so only the field is reset.
        /// </summary>
        private void toggleForm<T>(ref T form, bool addAsChild, CheckBox checkbox,  Func<T> createForm) where T : EditorForm
        {
            if (checkbox.Checked == true)
            {
                if (form == null || form.IsDisposed)
                {
                    form = createForm();
                    var winForm = form as Form;
                    if (winForm != null)
                    {
                        // This lambda captures the checkbox, so the window's own close button
                        // keeps the toggle and the field in step.
                        winForm.FormClosed += (sender, args) =>
                        {
                            checkbox.Checked = false;
                        };
                    }
                    if (addAsChild)
                    {
                        // Owned forms stay above this window and minimize with it.
                        this.AddOwnedForm(form);
                    }
                }
                form.BringToFront();
                form.Focus();
                form.Show();
            }
            else
            {
                if (form != null && !form.IsDisposed)
                {
                    form.Close();
                }
                form = null;
            }
        }

        /// <summary>
        /// Flipping the checkbox is enough; its CheckedChanged handler does the actual opening or
        /// closing.
        /// </summary>
        private void terrainEditorToolStripMenuItem_Click(object sender, EventArgs e)
        {
            terrainEditorToggle.Checked = !terrainEditorToggle.Checked;
        }

        private void terrainEditorToggle_CheckedChanged(object sender, EventArgs e)
        {
            // The terrain editor gets the current map's data and this menu item's shortcut keys at
            // creation time. Reopening it after a map change builds a new one with the map current
            // then.
            this.toggleForm(ref m_terrainEditor, addAsChild: true, checkbox: terrainEditorToggle, createForm: () => new TerrainEditor(MapEditor.CurrentMap.Data, terrainEditorToolStripMenuItem.ShortcutKeys));
        }

        /// <summary>
        /// The three snap menu items behave like radio items. Checking one sets its mode and
        /// unchecks the other two. Unchecking it sets NONE and also clears the others, so at most
        /// one stays checked.
        /// </summary>
        private void snapOrthogonalToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (snapOrthogonalToolStripMenuItem.Checked == true)
            {
                m_snapMode = SnapMode.ORTHOGONAL;
                snapIsometricToolStripMenuItem.Checked = false;
                snapSelfToolStripMenuItem.Checked = false;
                displayMessage("Snap Orhtogonal");
            }
            else
            {
                m_snapMode = SnapMode.NONE;
                snapIsometricToolStripMenuItem.Checked = false;
                snapSelfToolStripMenuItem.Checked = false;
                displayMessage("No Snapping");
            }
        }

        private void snapIsometricToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (snapIsometricToolStripMenuItem.Checked == true)
            {
                m_snapMode = SnapMode.ISOMETRIC;
                snapOrthogonalToolStripMenuItem.Checked = false;
                snapSelfToolStripMenuItem.Checked = false;
                displayMessage("Snap Isometric");
            }
            else
            {
                m_snapMode = SnapMode.NONE;
                snapOrthogonalToolStripMenuItem.Checked = false;
                snapSelfToolStripMenuItem.Checked = false;
                displayMessage("No Snapping");
            }
        }

        /// <summary>
        /// Toggles the script editor through its checkbox, the same way as the terrain editor.
        /// </summary>
        private void scripToolStripMenuItem_Click(object sender, EventArgs e)
        {
            scriptEditorToggle.Checked = !scriptEditorToggle.Checked;
        }

        private void scriptEditorToggle_CheckedChanged(object sender, EventArgs e)
        {
            // addAsChild is false here, so the script editor is not an owned form of this window,
            // unlike most tool windows in this file.
            this.toggleForm(ref m_scriptEditor, false, checkbox: scriptEditorToggle, createForm: () =>
            {
                var scriptEditor = new ScriptEditor(this, m_currentMap.EditorData, MapEditor.WorldData, scripToolStripMenuItem.ShortcutKeys);
                // onFormOpened is called on the new form before toggleForm shows it.
                MapEditor.onFormOpened(scriptEditor);
                return scriptEditor;
            });
        }

        private void groupNameTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            // '\r' is the Enter key, so pressing Enter in the name box acts like clicking Add. A
            // null EventArgs is passed because addGroupButton_Click doesn't read it.
            if (e.KeyChar == '\r')
            {
                addGroupButton_Click(this.addGroupButton, null);
            }
        }

        private void mapProperitesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            mapPropertiesToggle.Checked = !mapPropertiesToggle.Checked;
        }

        private void mapPropertiesToggle_CheckedChanged(object sender, EventArgs e)
        {
            // The properties window is built for whatever m_currentMap is when the toggle is
            // checked.
            this.toggleForm(ref m_mapPropertiesWindow, addAsChild: true, checkbox: mapPropertiesToggle, createForm: () => 
            { 
                var form = new MapPropertiesWindow(m_currentMap); 
                MapEditor.onFormOpened(form); 
                return form;    
            });
        }

        /// <summary>
        /// Asks about saving only when the map's status is UNSAVED. Yes saves and lets the window
        /// close. No closes without saving. Cancel sets e.Cancel, so the window stays open.
        /// </summary>
        private void Editor_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (MapEditor.SaveStatus != MapData.SaveStatus.UNSAVED)
                return;
            var result = Dialog.YesNoCancel("Do you want to save the changes?", "Unsaved Changes Detected");
            if (result == System.Windows.Forms.DialogResult.Yes)
            {
                save();
            }
            else if (result == System.Windows.Forms.DialogResult.No)
            {
                //do nothing
            }
            else if (result == System.Windows.Forms.DialogResult.Cancel)
            {
                e.Cancel = true;
            }
        }

        private void drawBackdropToolStripMenuItem_Click(object sender, EventArgs e)
        {
            MapBackground.DrawBackdrop = drawBackdropToolStripMenuItem.Checked;
            InvalidateRenderView();
        }
        /// <summary>
        /// These read modifier state from WinForms at call time, so they can be polled from any
        /// code without a key event. Each masks ModifierKeys with one flag, so other modifiers held
        /// at the same time don't change the answer.
        /// </summary>
        public static bool isShiftDown()
        {
            return ((System.Windows.Forms.Control.ModifierKeys & System.Windows.Forms.Keys.Shift) != 0);
        }
        public static bool isCtrlDown()
        {
            return ((System.Windows.Forms.Control.ModifierKeys & System.Windows.Forms.Keys.Control) != 0);
        }
        public static bool isAltDown()
        {
            return ((System.Windows.Forms.Control.ModifierKeys & System.Windows.Forms.Keys.Alt) != 0);
        }
        /// <summary>
        /// Queries WPF keyboard state directly. This reports the key even when another application
        /// has focus.
        /// </summary>
        public static bool isKeyDown(System.Windows.Input.Key key)
        {
            return System.Windows.Input.Keyboard.IsKeyDown(key);
        }
        /// <summary>
        /// Same as isKeyDown, but returns false while no form of this application is active. Keys
        /// held in other programs are then ignored.
        /// </summary>
        public static bool isKeyDownWithFocus(System.Windows.Input.Key key)
        {
            if (ApplicationIsActivated() == false)
                return false;

            return System.Windows.Input.Keyboard.IsKeyDown(key);
        }
        /// <summary>
        /// Holding Space is the signal to hide clutter, and only while this application has focus.
        /// </summary>
        public static bool ShouldHideClutter()
        {            
            return isKeyDownWithFocus(Key.Space);
        }

        public static bool ApplicationIsActivated()
        {
            // Form.ActiveForm is null while another application has focus; the user32 calls
            // that asked this before do not exist under Mono.
            return System.Windows.Forms.Form.ActiveForm != null;
        }

        private void scaleNumBox_ValueChanged(object sender, EventArgs e)
        {

        }

        private void drawOutlinesOnTopToolStripMenuItem_Click(object sender, EventArgs e)
        {
            MapEditor.DrawOutlinesOnTop = drawOutlinesOnTopToolStripMenuItem.Checked;
        }

        /// <summary>
        /// Reuses the existing go-to window unless it was closed and disposed. It is created with
        /// the map data current at first open.
        /// </summary>
        private void findToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (m_gotoBox == null || m_gotoBox.IsDisposed)
            {
                m_gotoBox = new GoToBox(MapEditor.getMapData());
            }
            
            m_gotoBox.BringToFront();
            m_gotoBox.Focus();
            m_gotoBox.Show();

        }
        /// <summary>
        /// Opens the thing picker for the given things. A live window is reused and handed the new
        /// list through SetThings instead of being rebuilt.
        /// </summary>
        private void OpenThingSelectBox(List<MapThing> things)
        {
            if (_thingSelectBox == null || _thingSelectBox.IsDisposed)
            {
                _thingSelectBox = new ThingSelectBox(MapEditor.getMapData(), things);                
            }
            else
            {
                _thingSelectBox.SetThings(things);
            }
            _thingSelectBox.BringToFront();
            _thingSelectBox.Focus();
            _thingSelectBox.Show();
        }
        

        /// <summary>
        /// Writes the checkbox's state onto every selected thing. With nothing selected, the loop
        /// does nothing and only the redraw happens.
        /// </summary>
        private void useAsFxCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (m_changingSelection)
                return;

            foreach (SelectedThing selection in SelectionManager.getSelectedThings())
            {
                var mapThing = selection.getThing();
               
                mapThing.UseAsFx = useAsFxCheckBox.Checked;                
            }
            InvalidateRenderView();
        }
        private void commentsTextBox_TextChanged(object sender, EventArgs e)
        {
            if (m_changingSelection)
                return;
            foreach (SelectedThing selection in SelectionManager.getSelectedThings())
            {
                var mapThing = selection.getThing();
                // Leading and trailing whitespace is trimmed. A blank or whitespace-only box
                // stores null rather than an empty comment.
                var comment = commentsTextBox.Text.Trim();
                if ( comment.Length == 0 )
                    comment = null;
                mapThing.Comments = comment;
            }
            InvalidateRenderView();
        }

        private void rotationSpeedNumBox_ValueChanged(object sender, EventArgs e)
        {
            if (m_changingSelection)
                return;
            foreach (SelectedThing selection in SelectionManager.getSelectedThings())
            {
                var mapThing = selection.getThing();
                // The numeric box's decimal value is narrowed to float for each selected thing. No
                // redraw follows this change.
                mapThing.RotationSpeed = (float)rotationSpeedNumBox.Value;                
            }
            
        }

        private void drawLayerComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_changingSelection)
                return;
            // The combo box text is parsed back into a DrawLayer ignoring case, so the item text
            // must match an enum name.
            var layer = ((DrawLayer)Enum.Parse(typeof(FENRELIX.Code.Things.DrawLayer), drawLayerComboBox.SelectedItem.ToString(), true));

            
            UndoManager.registerThingChangeStart(SelectionManager.getSelectedThings());
            foreach (SelectedThing selection in SelectionManager.getSelectedThings())
            {
                var mapThing = selection.getThing();
                // Only things with AttachToID 0 are passed to changeLayersOnChildren. Attached
                // things in the selection are skipped by this loop.
                if (mapThing.AttachToID == 0)
                {
                    MapEditor.changeLayersOnChildren(mapThing, layer);
                }

            }
            UndoManager.registerThingChangeEnd();

            InvalidateRenderView();
        }

        private void attachToIdNumBox_ValueChanged(object sender, EventArgs e)
        {
            if (m_changingSelection)
                return;
            // An id of 0 means detach and passes null. Any other id is looked up, and the
            // selection is attached to what MapEditor.getThing returns.
            var id = (int)attachToIdNumBox.Value;
            var toThing = (id == 0) ? null : MapEditor.getThing(id);

            MapEditor.AttachSelectedThingsTo(toThing);
            // updateControls runs after attaching so the panel shows the selection's new
            // attachment state.
            updateControls();
            InvalidateRenderView();
        }

        /// <summary>
        /// Each of the three activation radio buttons sets one pair of flags. Active gives Active
        /// true and ActivateAtRange false. Inactive gives false and false. At range gives true and
        /// true.
        /// </summary>
        private void activeRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (m_changingSelection)
                return;

            // CheckedChanged also fires on the button being unchecked, so only the newly checked
            // button applies its state.
            if (activeRadioButton.Checked == false)
                return;
            
            foreach (SelectedThing selection in SelectionManager.getSelectedThings())
            {
                var mapThing = selection.getThing();
                mapThing.Active = true;
                mapThing.ActivateAtRange = false;
            }
            InvalidateRenderView();
        }

        private void inactiveRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (m_changingSelection)
                return;

            if (inactiveRadioButton.Checked == false)
                return;

            foreach (SelectedThing selection in SelectionManager.getSelectedThings())
            {
                var mapThing = selection.getThing();
                mapThing.Active = false;
                mapThing.ActivateAtRange = false;
            }
            InvalidateRenderView();
        }
        private void activateAtRangeRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (m_changingSelection)
                return;

            if (activateAtRangeRadioButton.Checked == false)
                return;

            foreach (SelectedThing selection in SelectionManager.getSelectedThings())
            {
                var mapThing = selection.getThing();
                mapThing.Active = true;
                mapThing.ActivateAtRange = true;
            }
            InvalidateRenderView();
        }

        /// <summary>
        /// The range is written to each selected thing without a redraw or an undo bracket.
        /// </summary>
        private void activationRangeNumBox_ValueChanged(object sender, EventArgs e)
        {
            if (m_changingSelection)
                return;

            foreach (SelectedThing selection in SelectionManager.getSelectedThings())
            {
                var mapThing = selection.getThing();
                mapThing.ActivationRange = (float)activationRangeNumBox.Value;
            }
        }

        /// <summary>
        /// The first click turns on polygon selection mode. The next click closes the polygon and
        /// selects what lies inside. Fewer than three points can't enclose an area, so those points
        /// are dropped and the selection is left unchanged. In both cases the point list is cleared
        /// for the next polygon.
        /// </summary>
        private void polygonSelectionToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (PolygonSelection)
            {
                PolygonSelection = false;
                if (PolygonSelectionPoints.Count >= 3)
                {
                    // The polygon is only needed for the hit test, so the using block disposes it
                    // once the selection is built.
                    using (Polygon polygon = Polygon.create())
                    {
                        foreach (var point in PolygonSelectionPoints)
                        {
                            polygon.Points.Add(point);
                        }
                        polygon.rebuild();
                        SelectionManager.clear();
                        var things = new List<MapThing>();
                        foreach (var thing in m_currentMap.getSelectableThings())
                        {
                            // A thing is included when its location point intersects the polygon.
                            // A thing whose body overlaps the polygon but whose location lies
                            // outside is not picked.
                            if (PolygonHelpers.PolygonCollision(thing.getLocation(), polygon, Vector2.Zero).Intersect)
                            {
                                things.Add(thing);
                            }
                        }
                        SelectionManager.addThings(things); ;
                    }
                }
                PolygonSelectionPoints.Clear();
            }
            else
            {
                PolygonSelection = true;
            }
            InvalidateRenderView();
        }


        /// <summary>
        /// Saves the window geometry and settings, then records tool window states before
        /// closeAllForms runs, while those forms still exist.
        /// </summary>
        private void Editor_FormClosed(object sender, FormClosedEventArgs e)
        {
            Settings.Default.WindowGeometry = EditorHelpers.GeometryToString(this);
            Settings.Default.Save();
            
            MapEditor.saveFormStates();
            MapEditor.closeAllForms(this);
        }

        private void showInactiveToolStripMenuItem_Click(object sender, EventArgs e)
        {
            MapEditor.ShowInactive = showInactiveToolStripMenuItem.Checked;
            // The terrain is marked dirty so its cached drawing reflects whether inactive things
            // are shown.
            TerrainEditor.markDirty();
            InvalidateRenderView();
        }

        private void showFallInToolStripMenuItem_Click(object sender, EventArgs e)
        {
            MapEditor.ShowFallInOnly = showFallInToolStripMenuItem.Checked;
            InvalidateRenderView();
        }

        /// <summary>
        /// Turning the ruler off resets its start point to Vector2.Zero, so the next measurement
        /// starts fresh.
        /// </summary>
        private void rulerToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (UseRuler)
            {
                UseRuler = false;
                RulerStartPoint = Vector2.Zero;
            }
            else
            {
                UseRuler = true;
            }            
        }

        private void statusStrip1_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {

        }

        /// <summary>
        /// Freezing changes a group's combined state, so the groups grid checkboxes are recomputed.
        /// Focus goes back to the render view so keyboard shortcuts reach the map.
        /// </summary>
        private void frozenCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (m_changingSelection)
                return;

            foreach (SelectedThing selection in SelectionManager.getSelectedThings())
            {
                var mapThing = selection.getThing();
                mapThing.Frozen = frozenCheckBox.Checked;
            }
            groupsGrid.fixGroupCheckboxes();
            renderView.Focus();
        }

        private void drawLightsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The sender is cast to read its checked state, so this handler only works when wired
            // to a ToolStripMenuItem.
            MapEditor.DrawLights = ((ToolStripMenuItem)sender).Checked;
            InvalidateRenderView();

        }

        /// <summary>
        /// Averages the Y of all selected things, rounds it and moves each thing to that row,
        /// keeping its X. For example, Ys of 10, 11 and 13 average 11.33 and all things land on Y
        /// 11.
        /// </summary>
        private void alignHorizontalToolStripMenuItem_Click(object sender, EventArgs e)
        {
            float cnter = 0;
            var selectedThings = SelectionManager.getSelectedThings();

            foreach (var selection in selectedThings)
            {
                var mapThing = selection.getThing();
                cnter += mapThing.getLocationY();

            }
            cnter /= selectedThings.Count;
            {
                int c = (int)Math.Round(cnter);


                // The undo snapshot is taken after the average is computed but before any thing
                // moves, so undo restores the original Ys.
                UndoManager.registerThingChangeStart(selectedThings);

                foreach (var selection in selectedThings)
                {
                    var mapThing = selection.getThing();
                    mapThing.setLocation(mapThing.getLocationX(), c);
                }
                UndoManager.registerThingChangeEnd();

            }

        }

        /// <summary>
        /// Same as horizontal alignment but on X. For example, Xs of 4 and 7 average 5.5, and
        /// Math.Round's default banker's rounding gives 6.
        /// </summary>
        private void alignVerticalToolStripMenuItem_Click(object sender, EventArgs e)
        {
            float cnter = 0;
            var selectedThings = SelectionManager.getSelectedThings();

            foreach (var selection in selectedThings)
            {
                var mapThing = selection.getThing();
                cnter += mapThing.getLocationX();

            }
            cnter /= selectedThings.Count;
            {
                int c = (int)Math.Round(cnter);


                UndoManager.registerThingChangeStart(selectedThings);

                foreach (var selection in selectedThings)
                {
                    var mapThing = selection.getThing();
                    mapThing.setLocation(c, mapThing.getLocationY());
                }
                UndoManager.registerThingChangeEnd();
            }

        }

        private void thingTreeView_DoubleClick(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// The asset swatch window is built from whichever tree node is selected when the toggle is
        /// checked.
        /// </summary>
        private void assetSwatchToggle_CheckedChanged(object sender, EventArgs e)
        {
            this.toggleForm(ref m_assetSwatchWindow, true, assetSwatchToggle, () => new AssetSwatchWindow(this, thingTreeView.SelectedNode));
        }

        /// <summary>
        /// Third member of the snap group. Only one of the three items stays checked.
        /// </summary>
        private void snapSelfToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (snapSelfToolStripMenuItem.Checked == true)
            {
                m_snapMode = SnapMode.SELF;
                snapOrthogonalToolStripMenuItem.Checked = false;
                snapIsometricToolStripMenuItem.Checked = false;
                displayMessage("Snap Self");
            }
            else
            {
                m_snapMode = SnapMode.NONE;
                snapOrthogonalToolStripMenuItem.Checked = false;
                snapIsometricToolStripMenuItem.Checked = false;
                displayMessage("No Snapping");
            }
        }

        private void physicalPropertyToggle_CheckedChanged(object sender, EventArgs e)
        {
            
            // Opens the physical property editor. A fresh instance is built each time the toggle
            // is checked after a close.
            this.toggleForm(ref m_physicalPropertyEditor, addAsChild: true, checkbox: physicalPropertyToggle, createForm: () => { return new PhysicalPropertyEditor(); });
        }

        private void physicalEditorToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The redraw here goes with the toggle flip, because the checkbox handler for this
            // editor doesn't redraw.
            physicalPropertyToggle.Checked = !physicalPropertyToggle.Checked;
            InvalidateRenderView();
        }

        private void drawAreaToggle_CheckedChanged(object sender, EventArgs e)
        {
            // AreaEditor is passed by ref like the other tool window fields, so closing the area
            // editor also nulls it.
            this.toggleForm(ref this.AreaEditor, addAsChild: true, checkbox: _drawAreaToggle, createForm: () => { return new MapAreaEditor(); });
            InvalidateRenderView();
        }

        /// <summary>
        /// Runs rules that depend on which property was edited in the property grid, then refocuses
        /// and redraws.
        /// </summary>
        private void thingPropertyGrid_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            if (e.ChangedItem.Label == "HealthFraction")
            {
                // HealthFraction must lie in 0 to 1. An out-of-range value is refused with a
                // message and set back to e.OldValue. One selected object is reset through
                // SelectedObject; several go through the SelectedObjects array.
                if (Convert.ToSingle(e.ChangedItem.Value) < 0 || Convert.ToSingle(e.ChangedItem.Value) > 1)
                {
                    MessageBox.Show("HealthFraction must be between 0.0 and 1.0", "Illegal Value", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    if (thingPropertyGrid.SelectedObjects.Length == 1)
                    {
                        e.ChangedItem.PropertyDescriptor.SetValue(thingPropertyGrid.SelectedObject, e.OldValue);
                    }
                    else
                    {
                        e.ChangedItem.PropertyDescriptor.SetValue(thingPropertyGrid.SelectedObjects, e.OldValue);
                    }
                    updateControls();
                }
            }

            // By the time this runs, the grid has already written the new parallax onto the
            // things. The first loop reads the new value and puts the old one back. The undo
            // snapshot can then record the old state before the new value is reapplied.
            if (e.ChangedItem.Label == "ParallaxAmount")
            {
                var selectedThings = SelectionManager.getSelectedThings();
                float newParallax = 0f;
                float oldParallax;
                // A missing old value, or one at or below zero, is treated as 1. This keeps the
                // ratio computed below finite and positive.
                if (e.OldValue != null)
                {
                    oldParallax = (float)e.OldValue;
                }
                else
                {
                    oldParallax = 1f;
                }

                if (oldParallax <= 0f)
                {
                    oldParallax = 1f;
                }

                foreach (var selection in selectedThings)
                {
                    var mapThing = selection.getThing();
                    // newParallax ends up as the value read from the last thing in the selection,
                    // and that one value is then applied to all of them.
                    newParallax = mapThing.ParallaxAmount;
                    mapThing.ParallaxAmount = oldParallax;
                }

                {
                UndoManager.registerThingChangeStart(selectedThings);

                foreach (var selection in selectedThings)
                {
                    var mapThing = selection.getThing();
                    mapThing.ParallaxAmount = newParallax;

                    if (mapThing.Anim != null)
                        mapThing.Anim.setParallax(mapThing.ParallaxAmount);

                    // In group relative mode with more than one thing selected, scale and OffsetZ
                    // are multiplied by old over new. For example, going from 2 to 4 gives a
                    // factor of 0.5, halving each thing's Scale and OffsetZ.
                    if (PhysicalPropertyEditor.s_groupRelative && selectedThings.Count > 1)
                    {
                        var mod = oldParallax / mapThing.ParallaxAmount;
                        mapThing.Scale *= mod;
                        mapThing.OffsetZ *= mod;
                    }

                }
                // ParallaxFixup runs only when the old value is a boxed float. A null or non-float
                // old value skips it, and those things keep the fallback old parallax of 1.
                if ((e != null) && (e.OldValue is float)) //this  prevents us from reaching this when the user is typing in the box
                {
                    foreach (SelectedThing selection in selectedThings)
                    {
                        MapEditor.ParallaxFixup(selection.getThing(), oldParallax);

                    }
                }
                UndoManager.registerThingChangeEnd();
                }               
            }

            // Sort modifiers are refused on GROUND things: each one gets a message and its
            // SortModifier reset to 0. Things in other layers keep the new value. The terrain is
            // marked dirty before the check in either case.
            if (e.ChangedItem.Label == "SortModifier")
            {
                TerrainEditor.markDirty();
                var selectedThings = SelectionManager.getSelectedThings();                
                foreach (var selection in selectedThings)
                {
                    var mapThing = selection.getThing();
                    if (mapThing.DrawLayer == DrawLayer.GROUND)
                    {
                        MessageBox.Show("You cannot use the Sort Modifier on things in the GROUND layer. They are sorted by their geometry.", "Illegal Action", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        mapThing.SortModifier = 0;                        
                    }                   
                }
            }

            renderView.Focus();
            InvalidateRenderView();

            
            
            
        }

        

        /// <summary>
        /// Only records that a double-click happened. No action is taken in this handler.
        /// </summary>
        private void renderView_MouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            m_doubleClickOccured = true;
        }

        
        private void attachLinesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The status label shows "Attachments On" only while attachment lines are drawn and is
            // empty otherwise.
            ViewAttachments = attachLinesToolStripMenuItem.Checked;
            if (ViewAttachments)
                attachmentModeLabel.Text = "Attachments On";
            else
                attachmentModeLabel.Text = String.Empty;
        }

        private void soundBrowserToggle_CheckedChanged(object sender, EventArgs e)
        {
            this.toggleForm(ref m_soundBrowserWindow, addAsChild: true, checkbox: soundBrowserToggle, createForm: () => { return new SoundBrowser(); });
        }

        /// <summary>
        /// Reports window state changes to MapEditor. Maximizing counts as restoring too, so
        /// onEditorRestored runs before onEditorMaximized in that case.
        /// </summary>
        private void Editor_SizeChanged(object sender, EventArgs e)
        {
            if (this.WindowState == FormWindowState.Minimized)
            {
                MapEditor.onEditorMinimized();
            }
            else if (this.WindowState == FormWindowState.Maximized)
            {
                MapEditor.onEditorRestored();
                MapEditor.onEditorMaximized();
            }
            else if (this.WindowState == FormWindowState.Normal)
            {
                MapEditor.onEditorRestored();
            }
       }

        /// <summary>
        /// Filters the asset tree by text, ignoring case. Fewer than two characters restores the
        /// full tree under _rootNode. Otherwise a depth-first walk adds a clone of each matching
        /// node and doesn't search that node's children. For example, a folder named "Rocks"
        /// matching "ro" is added once with its whole subtree, and its children are not listed
        /// again separately.
        /// </summary>
        private void _assetSearchBox_TextChanged(object sender, EventArgs e)
        {
            thingTreeView.BeginUpdate();
            thingTreeView.Nodes.Clear();
            var searchText = _assetSearchBox.Text.ToLowerInvariant();
            if (searchText.Length < 2 || String.IsNullOrWhiteSpace(searchText))
            {
                if (!thingTreeView.Nodes.Contains(_rootNode))
                    thingTreeView.Nodes.Add(_rootNode);
            }
            else
            {
                var stack = new Stack<TreeNode>();
                var results = new List<TreeNode>();
                stack.Push(_rootNode);
                while (stack.Count > 0)
                {
                    var node = stack.Pop();
                    var text = node.Text.ToLowerInvariant();
                    if (text.Contains(searchText))
                    {
                        // Clones are added because the original nodes still belong to _rootNode's
                        // hierarchy. A TreeNode can sit in only one node collection at a time.
                        thingTreeView.Nodes.Add(node.Clone() as TreeNode);
                    }
                    else
                    {
                        foreach (TreeNode child in node.Nodes)
                        {
                            stack.Push(child);
                        }
                    }
                }
                thingTreeView.ExpandAll();
            }
            thingTreeView.EndUpdate();
        }

        /// <summary>
        /// Turns the spinner's percentage into a level of detail value scaled by the camera area.
        /// For example, a spinner of 20 gives (100 - 20) / 80000 = 0.001, so Lod is one thousandth
        /// of Camera.WIDTH times Camera.HEIGHT, truncated to int. A spinner of 100 gives 0.
        /// </summary>
        private void SetLod()
        {
            var lodValue = (100 - (float)this.lodSpinner.Value) / 80000;
            if (m_currentMap != null)
                this.m_currentMap.Lod = (int)(lodValue * Camera.WIDTH * Camera.HEIGHT);
        }

        private void lodSpinner_ValueChanged(object sender, EventArgs e)
        {
            // The value is stored in settings here but not saved; it is written with the next
            // Settings.Default.Save elsewhere.
            Settings.Default.EditorLod = (int)lodSpinner.Value;
            SetLod();
        }

        private void reloadShadersToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DrawManager.ReloadEffects();
        }

        /// <summary>
        /// Every camera change in this file goes through these wrappers, so CameraMoved subscribers
        /// are told after each move, moveTo or reset.
        /// </summary>
        public static void CameraMove(Vector2 delta)
        {
            Camera.move(delta);
            OnCameraMoved();
        }
        public static void CameraMoveTo(Vector2 location)
        {
            Camera.moveTo(location);
            OnCameraMoved();
        }
        public static void CameraReset()
        {
            Camera.ResetLocation();
            OnCameraMoved();
        }
        /// <summary>
        /// Raises the static CameraMoved event only when it has subscribers, so calls with no
        /// listeners do nothing.
        /// </summary>
        private static void OnCameraMoved()
        {
            if (CameraMoved != null)
            {
                CameraMoved();
            }
        }

        private void recalcAttachmentZsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Attachment IDs are checked before FixAttachmentIssues runs, and a single redraw
            // follows both.
            MapEditor.CheckAllAttachedIDs();
            MapEditor.FixAttachmentIssues();
            InvalidateRenderView( );
        }

        private void fullScreenToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Full screen opens only while this window is visible, so a second request from a
            // hidden editor is ignored.
            if (this.Visible)
            {
                ShowFullScreenNewForm( renderView, m_currentMap );
            }
            InvalidateRenderView( );
        }

        /// <summary>
        /// Besides the thing's own flag, the choice is recorded by ID in the map's settings. The
        /// groups grid checkboxes are then recomputed to match.
        /// </summary>
        private void selectableCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (m_changingSelection)
                return;

            foreach (SelectedThing selection in SelectionManager.getSelectedThings())
            {
                var mapThing = selection.getThing();
                mapThing.Selectable = selectableCheckBox.Checked;
                if (selectableCheckBox.Checked == true)
                {
                    m_currentMap.Settings.SetSelectable(mapThing.getID());
                }
                else
                {
                    m_currentMap.Settings.SetUnselectable(mapThing.getID());
                }
                
            }
            groupsGrid.fixGroupCheckboxes();
            renderView.Focus();
            InvalidateRenderView( );
        }
         /// <summary>
         /// Visibility works the same way as selectability. Each thing's Visible flag is set and
         /// its ID is shown or hidden in the map's settings.
         /// </summary>
         private void visibleCheckBox_CheckedChanged(object sender, EventArgs e)
         {
             if (m_changingSelection)
                 return;

             foreach (SelectedThing selection in SelectionManager.getSelectedThings())
             {
                 var mapThing = selection.getThing();
                 mapThing.Visible = visibleCheckBox.Checked;

                 if (visibleCheckBox.Checked == true)
                 {
                     m_currentMap.Settings.Show(mapThing.getID());
                 }
                 else
                 {
                     m_currentMap.Settings.Hide(mapThing.getID());
                 }
             }
             groupsGrid.fixGroupCheckboxes();
             renderView.Focus();
             InvalidateRenderView();
         }

         private void showDebugZToolStripMenuItem_Click(object sender, EventArgs e)
         {
             MapEditor.DrawZValues = showDebugZToolStripMenuItem.Checked;
             InvalidateRenderView( );
         }

         private void shiftTypeSelectOption_Click(object sender, EventArgs e)
         {
            // Saved right away, so the option survives even if the editor doesn't close normally.
            Settings.Default.ShiftTypeSelect = shiftTypeSelectOption.Checked;
            Settings.Default.Save();
            InvalidateRenderView();
         }

         private void toolStripMenuItem1_Click(object sender, EventArgs e)
         {

         }

         private void selectionPreviewToggle_Click(object sender, EventArgs e)
         {
            Settings.Default.SelectionPreview = selectionPreviewToggle.Checked;
            Settings.Default.Save();
            InvalidateRenderView( );
         }

         /// <summary>
         /// Mouse event state on the render view is reset before the map location under the cursor
         /// is recomputed.
         /// </summary>
         private void renderView_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
         {
             renderView.ResetMouseEvents();
             UpdateMouseLocation();
            
         }

         /// <summary>
         /// The selection preview is refreshed on hover only when that setting is on. The render
         /// view is repainted either way.
         /// </summary>
         private void renderView_MouseHover(object sender, EventArgs e)
         {
             if (Settings.Default.SelectionPreview)
             {
                 UpdateSelectionPreview();
             }
             renderView.Invalidate();
             
         }

         /// <summary>
         /// Passing null detaches every selected thing, the same path an attach ID of 0 takes.
         /// </summary>
         private void detachButton_Click(object sender, EventArgs e)
         {
             MapEditor.AttachSelectedThingsTo(null);
             updateControls();
             InvalidateRenderView();
         }

         private void splitContainer1_SplitterMoved(object sender, SplitterEventArgs e)
         {
             // Splitter moves before m_initiazlied is set are not saved, so layout during startup
             // doesn't overwrite the stored position.
             if (m_initiazlied)
             {
                 Settings.Default.GroupSplitterLocation = splitContainer1.SplitterDistance;
                 Settings.Default.Save();
             }
         }

         private void renderControlsToggle_CheckedChanged(object sender, EventArgs e)
         {
             // The render controls window is bound to this form's render view when it is created.
             this.toggleForm(ref m_renderControlsWindow, addAsChild: true, checkbox: renderControlsToggle, createForm: () => { return new RenderControls(this.renderView); });
             InvalidateRenderView();
         }

         private void numObjectsSelectedLabel_Click(object sender, EventArgs e)
         {

         }

         private void viewToolStripMenuItem_Click(object sender, EventArgs e)
         {

         }

        /// <summary>
        /// Creates and shows the settings window only when none is open. If one is already open and
        /// not disposed, this click does nothing.
        /// </summary>
        private void sToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (_settingsWindow == null || _settingsWindow.IsDisposed)
            {
                _settingsWindow = new SettingsWindow(this.m_currentMap);
                MapEditor.onFormOpened(_settingsWindow);
                _settingsWindow.BringToFront();
                _settingsWindow.Focus();
                _settingsWindow.Show();
            }
        }

        private void thingPropertyGrid_Click(object sender, EventArgs e)
        {

        }

        
        #endregion

    }

}
