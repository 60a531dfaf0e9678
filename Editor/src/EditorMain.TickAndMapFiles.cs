/*
 * Runs the editor's per-tick loop and handles opening, saving and removing map files. Each timer
 * tick stops the timer, does its work and starts the timer again at the end. The work covers
 * first-run setup, the cursor preview, selection dragging, placing things continuously while the
 * mouse is held ("hosing"), camera panning and hiding the status message after it expires. Opening
 * goes through openMap, and saving goes through the private save; together they update
 * Content.csproj, copy timestamped backups and run a FileSystemWatcher. The fields _lastLoadTime
 * and _reloadPrompt are shared between save, openMap and OnOpenedMapChanged, so that the editor's
 * own writes and events arriving during an open prompt do not raise a reload question.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using FENRELIX;
using FENRELIX.Code.DataStructures;
using Microsoft.Build.Construction;
using Microsoft.Build.Evaluation;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Editor.Properties;
using System.ComponentModel;
using Valvanix.ToolsUI;
using EditorMVC;

namespace Editor
{
    public partial class EditorMain : EditorForm
    {

        /// <summary>
        /// Per-frame driver of the editor. The order matters: the cursor preview is drawn before
        /// hosing reads ModelViewerControl.m_thingOnCursorLocation, and map, terrain and audio
        /// updates run after input has been applied.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            // The timer is stopped for the whole tick and restarted only on the last line, so the
            // next interval counts from the end of this work and ticks cannot pile up behind a
            // slow one.
            m_timer.Stop();

            // One-time setup on the first tick. The flag is set before the work, so a failure in
            // it is not retried on the next tick.
            if (!m_initiazlied)
            {
                m_initiazlied = true;

                try
                {
                    // An empty LastOpenedMap makes openMap return without loading anything. If
                    // opening throws past openMap's own handler, a fresh world is created so the
                    // editor still starts with something to edit.
                    openMostRecentMap();
                }
                catch
                {
                    m_currentMap.NewWorld();
                }
                resize(renderView.Width, renderView.Height);
                // Restores the splitter position saved in user settings.
                splitContainer1.SplitterDistance = Settings.Default.GroupSplitterLocation;
                renderView.Invalidate();
            }

            UpdateMouseLocation();


            drawThingToBuild();

            // While dragging, the map selection and the thing selection are both moved to the
            // mouse location. Only a true result from DragMapSelectionTo marks the map unsaved.
            if (m_dragging)
            {
                if (SelectionManager.DragMapSelectionTo(m_mouseMapLocation))
                {
                    MapEditor.markUnsaved();
                }
                SelectionManager.dragSelectionTo(m_mouseMapLocation);
                renderView.Invalidate();
            }

            // In map-moving mode the properties panel is always hidden and no hosing happens.
            if (MoveMaps)
            {
                thingPropertiesPanel.Hide();
            }
            else
            {

                // Hosing needs all four conditions at once: mouse held, a type other than 0, a
                // name, and m_useHose. Releasing a key clears m_useHose (see
                // FENRELIX_Editor_KeyUp), which ends hosing on the next tick.
                if (m_mouseDown == true && m_thingToBuildType != 0 && m_thingToBuildName != null && m_useHose == true)
                {
                    // On the first tick of a new hose stroke the collection list is emptied, so
                    // one stroke becomes one undo entry.
                    if (m_hosing == false)
                    {
                        m_hosedThings.Clear();
                        m_hosing = true;
                    }

                    Vector2 mouseMapLocation = ModelViewerControl.m_thingOnCursorLocation;

                    // Vector2.Zero is treated as "no cursor location yet", so nothing is placed
                    // until the preview has a position.
                    if (mouseMapLocation != Vector2.Zero)
                    {
                        Vector2 offsetSize = Vector2.Zero;
                        Vector2 drawOffset = Vector2.Zero;
                        // Fills offsetSize and drawOffset through ref. Only offsetSize is used
                        // here, to shift the centre used for the bounding rectangle.
                        TextureHandle texture = AssetManager.GetThingTexture(m_thingToBuildType, m_thingToBuildName, ref offsetSize, ref drawOffset);

                        Vector2 rectCenter = (mouseMapLocation + offsetSize);
                        Rectangle rect = Functions.getRectangle(rectCenter, texture);

                        // Isometric snapping uses the raw cursor location, snapped to a 256 grid,
                        // plus a per-name offset; the rectangle is used only by the orthogonal
                        // branch.
                        if (m_snapMode == SnapMode.ISOMETRIC)
                        {
                            Vector2 point = Functions.snapToIsometricGridCenter(mouseMapLocation, 256);
                            point = point + TerrainEditor.getIsometricOffset(m_thingToBuildName);

                            // The mouse stays held over the same snapped point for many ticks. The
                            // isNearThing check with 16 and the type keeps those ticks from adding
                            // a thing again where that check already finds one.
                            if (MapEditor.isNearThing(point, 16, m_thingToBuildType) == false)
                            {
                                MapThing newThing = MapEditor.addThing(m_thingToBuildType, m_thingToBuildName, point);
                                m_hosedThings.Add(newThing);
                            }
                        }
                        else if (m_snapMode == SnapMode.ORTHOGONAL)
                        {
                            Vector2 point = Functions.snapToOrthogonalGridCenter(rect);

                            if (MapEditor.isNearThing(point, 16, m_thingToBuildType) == false)
                            {
                                MapThing newThing = MapEditor.addThing(m_thingToBuildType, m_thingToBuildName, point);
                                m_hosedThings.Add(newThing);
                            }
                        }
                        else
                        {
                            MapThing thing = MapEditor.addThing(m_thingToBuildType, m_thingToBuildName, mouseMapLocation);
                            m_hosedThings.Add(thing);
                        }
                    }
                }
                else
                {
                    // The first tick after the hose conditions stop holding closes the stroke.
                    // Placed things are registered together as a single undo entry, and the thing
                    // groups are rebuilt.
                    if (m_hosing == true)
                    {
                        if (m_hosedThings.Count > 0)
                        {
                            UndoManager.registerThingPlaced(m_hosedThings);
                            // A new list is assigned rather than clearing this one, because the
                            // list passed to registerThingPlaced may still be held by UndoManager.
                            m_hosedThings = new List<MapThing>();
                            populateThingGroups();
                        }
                        m_hosing = false;
                    }
                }
                // The properties panel is visible exactly when at least one thing is selected.
                if (SelectionManager.getSelectedThings().Count > 0)
                {
                    thingPropertiesPanel.Show();
                }
                else
                {
                    thingPropertiesPanel.Hide();
                }

            }

            // Point.Zero marks "right button not down". The anchor stays fixed while the button is
            // held, so the pan per tick grows with distance from the press point. Example: an
            // offset of (40, -20) times 0.25 gives (10, -5); at zoom 2 this becomes a move of (5,
            // -2.5) each tick.
            if (m_rightMouseDownLocation != Point.Zero)
            {
                Point mouseDelta = getMouseScreenLocation();
                Vector2 camMove = new Vector2(mouseDelta.X - m_rightMouseDownLocation.X, mouseDelta.Y - m_rightMouseDownLocation.Y);
                camMove *= 0.25f;
                camMove *= 1 / Camera.Zoom;
                CameraMove(camMove);
                renderView.Invalidate();
            }

            // The middle button drags the view directly. The move is the negated mouse movement
            // since the last tick, and the anchor is moved to the current position, so each tick
            // applies only the new movement and there is no zoom scaling.
            if (m_middleMouseDownLocation != Point.Zero)
            {
                Point mouseDelta = getMouseScreenLocation();
                Vector2 camMove = Vector2.Zero - new Vector2(mouseDelta.X - m_middleMouseDownLocation.X, mouseDelta.Y - m_middleMouseDownLocation.Y);
                CameraMove(camMove);
                m_middleMouseDownLocation.X = mouseDelta.X;
                m_middleMouseDownLocation.Y = mouseDelta.Y;
                renderView.Invalidate();
            }

            // The status message hides once 3 seconds have passed since displayMessage last set
            // m_messageDisplayTime; each new message restarts that count.
            if (m_message != null)
            {
                TimeSpan length = new TimeSpan(0, 0, 3);
                if (DateTime.Now > m_messageDisplayTime + length)
                {
                    m_message.hide();
                }
            }

            TerrainEditor.cleanup();
            m_currentMap.update();

            // Hot load is requested through a static flag and runs once here; the flag is then
            // cleared.
            if (Debug.s_doHotLoad)
            {
                MapEditor.HotLoad();
                Debug.s_doHotLoad = false;
            }

            AudioManager.StaticUpdate();

            m_timer.Start();
        }

        /// <summary>
        /// Callback for a newly created map: refreshes the map values, the thing groups and the map
        /// list.
        /// </summary>
        public override void onNewMap(List<MapEditorData> mapDatas, MapData worldData)
        {
            populateMapValues();
            populateThingGroups();
            PopulateMaps(mapDatas);
        }

        /// <summary>
        /// After a map is opened, the old thing groups are cleaned up before being rebuilt from the
        /// loaded data.
        /// </summary>
        public override void onMapOpened(List<MapEditorData> mapDatas, MapData worldData)
        {
            cleanupThingGroups();
            populateThingGroups();
            PopulateMaps(mapDatas);
        }

        public override void onMapSaved(List<MapEditorData> mapDatas, MapData worldData)
        {
            PopulateMaps(mapDatas);
        }

        /// <summary>
        /// Clears LastOpenedMap when it points at the removed file, so the next startup does not
        /// try to open it.
        /// </summary>
        public override void OnMapRemoved(MapEditorData removed, List<MapEditorData> mapDatas, MapData worldData)
        {
            if (Settings.Default.LastOpenedMap == removed.FilePath)
            {
                Settings.Default.LastOpenedMap = "";
                Settings.Default.Save();
            }

            // Deletes the map's files and project entries, but only when the map lived under the
            // Content folder (checked inside RemoveFromContentProject).
            RemoveFromContentProject(Path.GetDirectoryName(removed.FilePath), removed.Id);

            // With no maps left a new world is created; otherwise the groups and map list are
            // rebuilt from the remaining maps.
            if (mapDatas.Count == 0)
            {
                m_currentMap.NewWorld();
            }
            else
            {
                cleanupThingGroups();
                populateThingGroups();
                PopulateMaps(mapDatas);
            }
        }

        /// <summary>
        /// Returns null until displayMessage has been called at least once.
        /// </summary>
        static public FENRELIX.GUIComponentText getMessage()
        {
            return m_message;
        }

        public void displayMessage(string text)
        {
            displayMessage(text, Color.Red);
        }

        /// <summary>
        /// The text component is created lazily at (32, 400). Color and font are applied only at
        /// creation, so the color passed on later calls does not change the existing component.
        /// </summary>
        public void displayMessage(string text, Color color)
        {
            if (m_message == null)
            {
                m_message = new FENRELIX.GUIComponentText(new Vector2(32f, 400f));
                m_message.setTextColor(color);
                m_message.setFont(FENRELIX.Fonts.Debug);
            }
            m_message.setText(text);
            m_messageDisplayTime = DateTime.Now;
            m_message.show();
        }


        /// <summary>
        /// Sends the preview position of the thing being placed to the render view, or clears the
        /// preview when no name is set.
        /// </summary>
        private void drawThingToBuild()
        {

            if (m_thingToBuildName != null)
            {
                Vector2 point = Vector2.Zero;
                // For area volumes the preview point is snapped to an isometric axis through the
                // last vertex. Vertices are stored relative to the volume's Location, so that
                // Location is added to get the world position.
                if (m_thingToBuildType == GameData.Type.AREA_VOLUME)
                {
                    point = this.getMouseMapLocation();
                    var volume = this.AreaEditor.MapThing;
                    if (volume != null && volume.Points.Count > 0)
                    {

                        var lastPoint = volume.Points[volume.Points.Count - 1] + volume.Location;
                        point = Functions.SnapToIsometricAxis(lastPoint, point);
                    }
                }
                else
                {
                    // Other types use the same offset and snapping steps as hosing in timer_Tick.
                    // This keeps the preview where a click would place the thing.
                    point = getMouseMapLocation();

                    Vector2 offsetSize = Vector2.Zero;
                    Vector2 drawOffset = Vector2.Zero;

                    TextureHandle texture = AssetManager.GetThingTexture(m_thingToBuildType, m_thingToBuildName, ref offsetSize, ref drawOffset);

                    point = Vector2.Add(point, offsetSize);
                    Rectangle rect = Functions.getRectangle(point, texture);

                    if (m_snapMode == SnapMode.ORTHOGONAL)
                    {
                        point = Functions.snapToOrthogonalGridCenter(rect);
                    }
                    else if (m_snapMode == SnapMode.ISOMETRIC)
                    {
                        point = Functions.snapToIsometricGridCenter(point, 256);
                        point = point + TerrainEditor.getIsometricOffset(m_thingToBuildName);
                    }
                }

                this.renderView.setThingOnCursor(m_thingToBuildType, m_thingToBuildName, point);
            }
            else
            {
                this.renderView.clearThingOnCursor();
            }
        }

        /// <summary>
        /// Static, so the thing to place can be chosen from outside this form; drawThingToBuild and
        /// the hosing code pick it up on the next tick.
        /// </summary>
        static public void setThingToPlace(GameData.Type type, String name)
        {
            m_thingToBuildType = type;
            m_thingToBuildName = name;
        }

        /// <summary>
        /// Returns the cached field rather than reading the cursor, so the value is whatever the
        /// tick last stored.
        /// </summary>
        static public Vector2 getLastMouseMapLocation()
        {
            return m_mouseMapLocation;
        }

        public Vector2 getMouseMapLocation()
        {
            // MousePosition is in screen coordinates. It is converted to renderView's client area
            // first, then to world space.
            System.Drawing.Point p = this.renderView.PointToClient(System.Windows.Forms.Control.MousePosition);
            Vector2 screenLocation = new Vector2(p.X, p.Y);
            return Functions.screenToWorldLocation(screenLocation);
        }

        /// <summary>
        /// Despite the name, the result is relative to renderView's client area, not the screen.
        /// The panning code compares it with stored press positions.
        /// </summary>
        public Point getMouseScreenLocation()
        {
            System.Drawing.Point p = this.renderView.PointToClient(System.Windows.Forms.Control.MousePosition);
            return new Point(p.X, p.Y);
        }


        private void FENRELIX_Editor_KeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+F flips horizontally, using the open physical property editor if there is one
            // and the static flip otherwise. All other keys go to the map's hotkey handler, whose
            // result says whether the key was used.
            if (e.KeyData == (Keys.F | Keys.Control))
            {
                if (m_physicalPropertyEditor != null)
                    m_physicalPropertyEditor.flipHorizontal();
                else
                    PhysicalPropertyEditor.FlipHorizontal();
                e.Handled = true;

            }
            else
            {
                e.Handled = m_currentMap.HandleHotKeys(e.KeyData);
            }
            renderView.Invalidate();
        }


        /// <summary>
        /// Moves a control into a borderless, maximized host form and hides the main form. Closing
        /// the host moves the control back and restores every layout property that was saved
        /// beforehand.
        /// </summary>
        public static void ShowFullScreenNewForm(Control ctl, MapEditor currentMap)
        {
            System.Drawing.Point loc = ctl.Location;
            DockStyle dock = ctl.Dock;
            Control parent = ctl.Parent;
            System.Drawing.Size size = ctl.Size;
            AnchorStyles anchor = ctl.Anchor;

            // Climbs the parent chain to the enclosing Form, so the control must sit inside one.
            // The result is then used as an EditorMain without a null check.
            var form = parent;
            while (!(form is Form))
                form = form.Parent;
            var editor = form as EditorMain;

            var host = new FullScreenForm(editor);
            host.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            host.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            host.ShowInTaskbar = false;

            ctl.Parent = host;
            ctl.Location = System.Drawing.Point.Empty;
            ctl.Dock = DockStyle.Fill;

            // Restores the control before the main form is shown again, and resizes the camera to
            // the control's restored size.
            host.FormClosing += (o, args) =>
            {
                ctl.Parent = parent;
                ctl.Dock = dock;
                ctl.Location = loc;
                ctl.Size = size;
                ctl.Anchor = anchor;
                editor.resize(ctl.Width, ctl.Height);
                form.Show();
            };
            // The host has its own key and mouse events, so they are forwarded to the main form's
            // handlers to keep hotkeys, hosing and camera input working while in full screen.
            host.KeyDown += editor.FENRELIX_Editor_KeyDown;
            host.KeyUp += editor.FENRELIX_Editor_KeyUp;
            host.MouseWheel += editor.renderView_MouseWheel;
            host.MouseDown += editor.renderView_MouseDown;
            host.MouseUp += editor.renderView_MouseUp;
            // KeyPreview lets the host see key presses before the focused control does. Both
            // KeyDown handlers run, in the order they were added.
            host.KeyPreview = true;
            host.KeyDown += (s,e) =>
            {
                // Menu shortcuts belong to the hidden main form's menu strip, so matching menu
                // items are clicked by hand.
                ManualShortcutHandling(editor, e);

                if (e.KeyCode == Keys.Escape)
                    host.Close();
                if (e.KeyCode == Keys.F11)
                    host.Close();
            };
            // The host is shown before the main form is hidden, and the camera is resized after
            // the control has been docked to fill the host.
            host.Show();
            form.Hide();
            editor.resize(ctl.Width, ctl.Height);
        }

        /// <summary>
        /// Checks only the direct drop-down entries of each top-level menu, not deeper submenus.
        /// Every entry whose ShortcutKeys equals the pressed KeyData (modifiers included) is
        /// clicked.
        /// </summary>
        public static void ManualShortcutHandling(EditorMain editor, KeyEventArgs e)
        {
            foreach (ToolStripMenuItem menu in editor.menuStrip1.Items)
            {
                foreach (var item in menu.DropDownItems)
                {
                    var tsItem = item as ToolStripMenuItem;
                    if (tsItem != null && tsItem.ShortcutKeys == e.KeyData)
                        tsItem.PerformClick();
                }
            }
        }

        private void FENRELIX_Editor_KeyUp(object sender, KeyEventArgs e)
        {
            // Releasing any key ends hosing mode.
            m_useHose = false;
            renderView.Invalidate();
        }

        /// <summary>
        /// Builds a normalized rectangle from the box start to the current mouse map location.
        /// Example: start (100, 50) and mouse (40, 80) give X 40, Y 50, Width 60, Height 30. An
        /// empty rectangle is returned when no box is being drawn.
        /// </summary>
        private Rectangle getBoundBox()
        {
            Rectangle boundBox = new Rectangle();
            if (m_boundBoxing == false)
            {
                return boundBox;
            }
            boundBox.X = (int)Math.Min(m_boundBoxStart.X, m_mouseMapLocation.X);
            boundBox.Y = (int)Math.Min(m_boundBoxStart.Y, m_mouseMapLocation.Y);
            boundBox.Width = (int)Math.Abs(m_mouseMapLocation.X - m_boundBoxStart.X);
            boundBox.Height = (int)Math.Abs(m_mouseMapLocation.Y - m_boundBoxStart.Y);
            return boundBox;
        }


        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Application.Exit();
        }

        /// <summary>
        /// Saves the open scripts first, then each map in EditorData. A map with a blank Id or no
        /// file on disk asks for a path; any other map is written to its existing path.
        /// </summary>
        public void save()
        {
            if (m_scriptEditor != null)
            {
                m_scriptEditor.SaveAll();
            }

            foreach (var editorData in m_currentMap.EditorData)
            {
                var path = editorData.FilePath;
                var name = editorData.Id;

                if (String.IsNullOrWhiteSpace(name) || !File.Exists(path))
                {
                    // ShowDialog is modal, so one dialog appears per unsaved map, in order. FileOk
                    // fires only when the user confirms, and the save runs from inside that
                    // handler.
                    SaveFileDialog fileDialog = new SaveFileDialog();
                    fileDialog.RestoreDirectory = true;
                    fileDialog.InitialDirectory = CurrentMapPath;
                    fileDialog.Filter = String.Format("Map Files|*{0}", ".map_text");

                    fileDialog.FileName = name;
                    fileDialog.FileOk += (o, args) =>
                    {
                        if (!args.Cancel)
                        {
                            String fullFileName = fileDialog.FileName;
                            // The chosen folder becomes the starting folder for later open and
                            // save dialogs.
                            CurrentMapPath = Path.GetFullPath(Path.GetDirectoryName(fullFileName));
                            save(fullFileName, editorData);
                        }
                    };
                    fileDialog.ShowDialog();
                }
                else
                {
                    save(path, editorData);
                }
            }
        }

        private void saveToolStripMenuItem_Click(object sender, EventArgs e)
        {
            save();
        }

        public static string GetDefaultMapPath()
        {
            // The trailing separator marks the result as a directory path.
            return Path.Combine(Program.WorkingDirectory, "Content", "Maps\\");
        }

        /// <summary>
        /// Pauses the file watcher during the write so the editor's own save does not trigger a
        /// reload prompt.
        /// </summary>
        private void save(String fullFileName, MapEditorData editorData)
        {
            SuspendFileWatch();
            var filename = Path.GetFileNameWithoutExtension(fullFileName);
            MapData.SaveStatus status = m_currentMap.Save(fullFileName, editorData);

            // Any status other than UNSAVED counts as success. Only then are backups copied and
            // the files added to Content.csproj.
            if (status != MapData.SaveStatus.UNSAVED)
            {
                displayMessage(filename + " Saved Successfully.");                

                DoAutoSaveBackup(Path.GetDirectoryName(fullFileName), filename);
                AutoAddToContentProject(Path.GetDirectoryName(fullFileName), filename);
            }
            else
            {
                Dialog.Error(String.Format("{0}: Unable to save.  Check EditorLog.txt for details", filename), "Save Failed!");
            }
            // Pushing _lastLoadTime 5 seconds ahead makes OnOpenedMapChanged ignore changes with
            // write times inside that window. This covers writes that are reported after the
            // watcher resumes.
            _lastLoadTime = DateTime.Now + TimeSpan.FromSeconds(5);
            ResumeFileWatch();
        }

        /// <summary>
        /// Visits only files directly inside the default map folder, and only names ending in
        /// ".map_text" (a case-sensitive match), calling Load on each in turn. The last file loaded
        /// remains in m_currentMap.
        /// </summary>
        private void resaveAllMaps()
        {
            String[] fileNames = Directory.GetFiles(GetDefaultMapPath());
            foreach (String fileName in fileNames)
            {
                if (fileName.EndsWith(".map_text"))
                {
                    m_currentMap.Load(fileName);
                }
            }
        }

        private void openToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Cancel aborts opening; Yes saves first (which may show save dialogs); No opens
            // without saving.
            if (MapEditor.SaveStatus == MapData.SaveStatus.UNSAVED)
            {
                DialogResult dialogResult = MessageBox.Show("Do you want to save the changes?", "Unsaved Changes Detected", MessageBoxButtons.YesNoCancel);
                if (dialogResult == DialogResult.Cancel)
                {
                    return;
                }
                else if (dialogResult == DialogResult.Yes)
                {
                    save();
                }
                else
                {
                    //nothing to do...
                }
            }

            openFileDialog1.InitialDirectory = CurrentMapPath;
            openFileDialog1.Filter = String.Format("Map Files|*{0}|Binary Map Files|*{1}", ".map_text", ".map_text");
            // The actual open happens in openFileDialog1_FileOk, which runs only when a file is
            // confirmed.
            openFileDialog1.ShowDialog();
        }

        private void openFileDialog1_FileOk(object sender, System.ComponentModel.CancelEventArgs e)
        {
            String fileName = openFileDialog1.FileName;
            openMap(fileName);
        }

        public void openMostRecentMap()
        {
            openMap(Settings.Default.LastOpenedMap);
        }

        /// <summary>
        /// _mapWatcher is null until a map has been opened, so both suspend and resume do nothing
        /// before that.
        /// </summary>
        private void SuspendFileWatch()
        {
            if(_mapWatcher != null)
            {
                _mapWatcher.EnableRaisingEvents = false;
            }
        }

        private void ResumeFileWatch()
        {
            if (_mapWatcher != null)
            {
                _mapWatcher.EnableRaisingEvents = true;
            }
        }

        /// <summary>
        /// Applies only to maps in a folder whose path starts with the Content folder path. Removes
        /// the map, thing, editor and script files from disk and from Content.csproj.
        /// </summary>
        private void RemoveFromContentProject(string dir, string mapName)
        {
            var contentRoot = Path.Combine(Program.WorkingDirectory, "Content");
            if (!dir.StartsWith(contentRoot))
                return;

            string fileName = Path.Combine(Program.WorkingDirectory, "Content", "Content.csproj");
            var project = new Project(ProjectRootElement.Open(fileName));

            // Include paths are relative to the Content folder, matching how
            // AutoAddToContentProject writes them, so GetItemsByEvaluatedInclude finds the
            // existing entries.
            var filesToRemove = new List<string>
                {
                    Path.Combine("Maps", String.Format("{0}.map_text", mapName)),
                    Path.Combine("Maps", String.Format("{0}.thing_text", mapName)),
                    Path.Combine("Maps", String.Format("{0}.editor_text", mapName)),
                    Path.Combine("Scripts", String.Format("{0}.scripts", mapName))
                };

            foreach (string include in filesToRemove)
            {
                var abs = Path.Combine(contentRoot, include);
                // File.Delete does nothing when the file is missing, so a map that lacks one of
                // these files still has the rest removed.
                File.Delete(abs);

                var items = project.GetItemsByEvaluatedInclude(include);
                project.RemoveItems(items);
            }

            project.Save();
            // Constructing a Project registers it in the global collection. Unloading it after
            // saving means the next call builds its Project from the file on disk again.
            ProjectCollection.GlobalProjectCollection.UnloadProject(project);
        }

        /// <summary>
        /// Adds the map and thing files, plus every script file under Content/Scripts with an
        /// extension from ScriptManager.Extensions. Each is added as a Content item copied to
        /// output when newer.
        /// </summary>
        private void AutoAddToContentProject(string dir, string mapName)
        {
            var contentRoot = Path.Combine(Program.WorkingDirectory, "Content");
            if (!dir.StartsWith(contentRoot))
                return;

            string fileName = Path.Combine(Program.WorkingDirectory, "Content", "Content.csproj");
            var project = new Project(ProjectRootElement.Open(fileName));

            var filesToAdd = new List<string>
                {
                    Path.Combine("Maps", String.Format("{0}.map_text", mapName)),
                    Path.Combine("Maps", String.Format("{0}.thing_text", mapName)),
                };

            try
            {
                string scriptDir = Path.Combine(contentRoot, "Scripts");
                foreach (string ex in ScriptManager.Extensions)
                {
                    string[] files = Directory.GetFiles(scriptDir, "*" + ex, SearchOption.AllDirectories);
                    // Turns absolute script paths into Content-relative includes by cutting the
                    // root and its separator. Example: …\Content\Scripts\a.scripts becomes
                    // Scripts\a.scripts.
                    filesToAdd.AddRange(files.Select((script) => script.Substring(contentRoot.Length + 1)));
                }
            }
            catch (Exception e)
            {
                FENRELIX.Debug.logError(e.Message);
                FENRELIX.Debug.logError(e.StackTrace);
            }

            var metadata = new Dictionary<string, string> 
                {
                    { "CopyToOutputDirectory", "PreserveNewest" }
                };

            foreach (string f in filesToAdd)
            {
                // Adds only files that exist and are not already in the project, so repeated saves
                // do not duplicate entries.
                if (File.Exists(Path.Combine(contentRoot, f)) && project.GetItemsByEvaluatedInclude(f).Count <= 0)
                {
                    project.Xml.AddItem("Content", f, metadata);
                }
            }

            project.Save();
            ProjectCollection.GlobalProjectCollection.UnloadProject(project);
        }

        /// <summary>
        /// Copies every file in dir whose name starts with fileName followed by a dot into a
        /// per-user LocalApplicationData folder, appending a timestamp to each copy's name. The
        /// same pattern also matches earlier backups there, because each backup keeps the original
        /// name as its prefix.
        /// </summary>
        public static void DoAutoSaveBackup(string dir, string fileName)
        {
            //backup code 
            try
            {
                var backupDir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                backupDir = Path.Combine(backupDir, "FENRELIX_Editor");

                String backupfilePattern = String.Format("{0}.*", fileName);

                Directory.CreateDirectory(backupDir);
                var backupFiles = Directory.GetFiles(backupDir, backupfilePattern);

                // Keeps the 17 newest backups by creation time. Example: with 20 matches, the
                // array is sorted oldest first and the first 3 are deleted. Pruning runs before
                // the new copies are made, so the count can go above 17 until the next save.
                if (backupFiles.Length >= 17)
                {
                    var creationDates = new DateTime[backupFiles.Length];
                    for (int i = 0; i < backupFiles.Length; i++)
                    {
                        creationDates[i] = File.GetCreationTime(backupFiles[i]);
                    }

                    Array.Sort(creationDates, backupFiles);
                    for (int i = 0; i < backupFiles.Length - 17; i++)
                    {
                        File.Delete(backupFiles[i]);
                    }
                }

                var oldFiles = Directory.GetFiles(dir, backupfilePattern);
                // The timestamp starts with a dot, so the backup keeps the original name and
                // extension as its prefix.
                var timeStamp = DateTime.Now.ToString(".MM-dd-H-mm-ss");
                foreach (string oldFile in oldFiles)
                {
                    File.Copy(oldFile, Path.Combine(backupDir, Path.GetFileName(oldFile) + timeStamp), true);
                }
            }
            catch (Exception ex)
            {
                Debug.logError("Autosave failed: " + ex.Message);
                Debug.logError(ex.StackTrace);
            }

        }

        /// <summary>
        /// Runs on the UI thread because openMap sets SynchronizingObject to this form. Script and
        /// text file changes are ignored.
        /// </summary>
        private void OnOpenedMapChanged(object sender, FileSystemEventArgs args)
        {
            var fullPath = args.FullPath;

            string ext = Path.GetExtension(fullPath);
            if (ext == ".scripts" || ext == ".txt" || ext == ".world_scripts")
                return;

            // Matches on the path with its extension removed, so a change to any file sharing the
            // map's base name (for example its .thing_text) counts as a change to that map.
            var editorData = m_currentMap.EditorData.Find(e => Path.ChangeExtension(e.FilePath, null) == Path.ChangeExtension(fullPath, null));
            if (editorData == null)
                return;
            var time = File.GetLastWriteTime(fullPath);

            // Ignores writes older than _lastLoadTime, which save pushes 5 seconds ahead. Also
            // ignores events while a prompt is already open: the modal dialog keeps processing
            // messages, so further watcher events can arrive during it.
            if (time < _lastLoadTime || _reloadPrompt)
            {
                Debug.logMessage("{0} < {1} || {2}", time, _lastLoadTime, _reloadPrompt);
                return;
            }

            _lastLoadTime = DateTime.Now;
            _reloadPrompt = true;
            var text = String.Format("{0}\n\nThe map has been modified outside of the Editor.\nWould you like to reload it?", fullPath);

            DialogResult result = Dialog.YesNo(text, "File modified");
            _reloadPrompt = false;

            if (result == DialogResult.Yes)
            {
                // Reloads from the path that changed, which may be a sibling file of the map
                // rather than its .map_text.
                openMap(fullPath);
            }
        }

        /// <summary>
        /// Detaches and disposes the watcher. _lastLoadTime is reset so that a later watcher starts
        /// from the time set in openMap.
        /// </summary>
        private void StopWatchingMap()
        {
            if(_mapWatcher != null)
            {
                _mapWatcher.EnableRaisingEvents = false;
                _mapWatcher.Changed -= OnOpenedMapChanged;
                _mapWatcher.Dispose();
            }
            _mapWatcher = null;
            _lastLoadTime = DateTime.MinValue;
        }

        /// <summary>
        /// A blank path is ignored. A read-only file only triggers a warning and is still loaded.
        /// </summary>
        private void openMap(String fullFileName)
        {
            if (String.IsNullOrWhiteSpace(fullFileName))
                return;

            String filename = Path.GetFileNameWithoutExtension(fullFileName);
            var dir = Path.GetDirectoryName(fullFileName);

            var fileInfo = new FileInfo(fullFileName);
            if (fileInfo.IsReadOnly)
            {
                Dialog.Warning(string.Format("{0} is read-only.\n\nIf you intend to edit the map, please check that you have the lock.", Path.GetFileName(fullFileName)), "Read-Only Map");
            }
            
            try
            {
                m_currentMap.Load(fullFileName);
                // These steps run only after Load succeeds. If it throws, the catch below logs the
                // error, shows a dialog and replaces the map with a new world, leaving the
                // previous watcher untouched.
                CurrentMapPath = Path.GetFullPath(Path.GetDirectoryName(fullFileName));
                this.mapNameLabel.Text = filename;
                populateMapValues();
                // The groups as the group fix in Load left them.
                populateThingGroups();
                // Remembered so the first timer tick can reopen this map on the next start.
                Settings.Default.LastOpenedMap = fullFileName;
                Settings.Default.Save();

                // Replaces any earlier watcher with one over the map's folder (not subfolders).
                // _lastLoadTime is set to now, so write times before this load are ignored.
                StopWatchingMap();
                _lastLoadTime = DateTime.Now;
                _mapWatcher = new FileSystemWatcher();
                _mapWatcher.Path = dir;
                _mapWatcher.IncludeSubdirectories = false;
                _mapWatcher.Changed += OnOpenedMapChanged;
                _mapWatcher.Filter = "*.*";
                _mapWatcher.SynchronizingObject = this;
                _mapWatcher.EnableRaisingEvents = true;
            }
            catch (Exception ex)
            {
                Debug.logError(ex.Message);
                Debug.logError(ex.StackTrace);

                string error = String.Format("Unable to open {0}", fullFileName);
                Dialog.Error(error, "Unable to open");  
                m_currentMap.NewWorld();
            }
        }

        /// <summary>
        /// Rebuilds the spawn point tree and shows the current map's name.
        /// </summary>
        private void populateMapValues()
        {
            repopulateSpawnPointListBox();
            this.mapNameLabel.Text = m_currentMap.getName();
        }
       
        private void FENRELIX_Editor_Enter(object sender, EventArgs e)
        {
            
        }

        private void FENRELIX_Editor_Activated(object sender, EventArgs e)
        {
        }

        private void FENRELIX_Editor_Load(object sender, EventArgs e)
        {
           
        }

        private void exportToolStripMenuItem_Click(object sender, EventArgs e)
        {
            exportSpawnDataDialog.ShowDialog();
        }


        /// <summary>
        /// Runs only when a path is confirmed in the export dialog.
        /// </summary>
        private void exportSpawnDataDialog_FileOk(object sender, System.ComponentModel.CancelEventArgs e)
        {
            String fileName = exportSpawnDataDialog.FileName;
            SpawnEditor.export(fileName);
        }

        public void onSpawnPointAdded()
        {
            repopulateSpawnPointListBox();
        }

        public void onSpawnPointDeleted()
        {
            repopulateSpawnPointListBox();
        }

        /// <summary>
        /// Rebuilds the spawn point tree from scratch; unnamed spawn points are left out.
        /// </summary>
        private void repopulateSpawnPointListBox()
        {
            m_spawnPointNode.Nodes.Clear();

            List<SpawnPointData> spawnPointData = SpawnEditor.getSpawnPointData();

            foreach (SpawnPointData data in spawnPointData)
            {
                if (data.Name != null)
                {
                    m_spawnPointNode.Nodes.Add(data.Name);
                }
            }
        }

        private void importToolStripMenuItem_Click(object sender, EventArgs e)
        {
            importSpawnDataDialog.ShowDialog();
        }

        /// <summary>
        /// Imports from the chosen file, then refreshes the tree so the imported points appear.
        /// </summary>
        private void importSpawnDataDialog_FileOk(object sender, System.ComponentModel.CancelEventArgs e)
        {
            String fileName = importSpawnDataDialog.FileName;
            SpawnEditor.import(fileName);
            repopulateSpawnPointListBox();
        }

        /// <summary>
        /// Unlike save, asks for a path for every map in EditorData, whether or not it already has
        /// a file, one modal dialog after another.
        /// </summary>
        private void saveAsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            foreach (var editorData in m_currentMap.EditorData)
            {
                var name = editorData.Id;

                SaveFileDialog fileDialog = new SaveFileDialog();
                fileDialog.RestoreDirectory = true;
                fileDialog.InitialDirectory = CurrentMapPath;
                fileDialog.Filter = String.Format("Map Files|*{0}", ".map_text");

                fileDialog.FileName = name;
                fileDialog.FileOk += (o, args) =>
                {
                    if (!args.Cancel)
                    {
                        String fullFileName = fileDialog.FileName;
                        CurrentMapPath = Path.GetFullPath(Path.GetDirectoryName(fullFileName));
                        save(fullFileName, editorData);
                    }
                };
                fileDialog.ShowDialog();
            }
        }

        private void reSaveAllMapsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            resaveAllMaps();
        }

        /// <summary>
        /// Same save prompt as opening. The watcher is stopped before the new world is created, so
        /// edits in the old folder no longer prompt a reload.
        /// </summary>
        private void newWorldMenuItem_Click(object sender, EventArgs e)
        {
            if (MapEditor.SaveStatus == MapData.SaveStatus.UNSAVED)
            {
                DialogResult dialogResult = MessageBox.Show("Do you want to save the changes?", "Unsaved Changes Detected", MessageBoxButtons.YesNoCancel);
                if (dialogResult == DialogResult.Cancel)
                {
                    return;
                }
                else if (dialogResult == DialogResult.Yes)
                {
                    save();
                }
                else
                {
                    //nothing to do...
                }
            }

            CurrentMapPath = GetDefaultMapPath();
            StopWatchingMap();
            m_currentMap.NewWorld();
        }

        private void newToolStripMenuItem_Click(object sender, EventArgs e)
        {
            m_currentMap.NewMap(true);
        }

        private void Editor_Resize(object sender, EventArgs e)
        {
            resize(renderView.Width, renderView.Height);
        }

        /// <summary>
        /// The camera size must be updated before SetLod runs. Called on form resize, after
        /// first-run setup and when entering or leaving full screen.
        /// </summary>
        public void resize(int width, int height)
        {
            Camera.setSize(width, height);
            SetLod();
        }

    }
}
