/*
 * Main editor window. The constructor starts the engine subsystems in editor mode: audio, script
 * paths, logging and localization. It then wraps an empty default map in a MapEditor, loads camera
 * settings and id reservations, builds the thing tree from game data, sets up the object pools and
 * starts a UI timer. The maps list box and its two tri-state checkboxes share one protocol:
 * handlers are detached while code changes control state, then reattached. This stops programmatic
 * updates from being applied back to the maps. Static members (CameraMoved,
 * PolygonSelectionPoints, RulerStartPoint, ViewAttachments, ChangingSelection) let other editor
 * code read or signal state without holding this instance.
 */
using System;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Point = Microsoft.Xna.Framework.Point;
using Rectangle = Microsoft.Xna.Framework.Rectangle;

using FENRELIX;
using FENRELIX.Code;
using System.IO;
using FENRELIX.Code.Things;
using Newtonsoft.Json;
using System.Runtime.InteropServices;
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.GUI;
using FENRELIX.Code.Combat;
using System.ComponentModel;
using Valvanix.ToolsUI;


namespace Editor
{
    public partial class EditorMain : EditorForm
    {
        const string NO_SELECTION_STRING = "None";
        private FENRELIX.Code.DataStructures.MapThing m_lastSelectedThing = null;
        private bool m_mouseDown = false;
        private bool m_dragging = false;
        private bool m_hosing = false;
        private bool m_useHose = false;

        /// <summary>
        /// While true, UpdateBoundBox also repaints the render view on each mouse-location update,
        /// so the box follows the cursor live; m_boundBoxStart holds the corner it is drawn from.
        /// </summary>
        private bool m_boundBoxing = false;
        private Vector2 m_boundBoxStart = Vector2.Zero;

        /// <summary>
        /// Created and started at the end of the constructor with a 1 ms interval, which asks for
        /// ticks as often as the message loop allows; as a Windows Forms timer it ticks on the UI
        /// thread, between other form events.
        /// </summary>
        private Timer m_timer;
        /// <summary>
        /// Starts as an empty default map built in the constructor; the same instance is handed to
        /// renderView and UndoManager, so replacing it means updating both.
        /// </summary>
        public MapEditor m_currentMap;
        private DateTime m_messageDisplayTime = DateTime.Now;
        public EditorGame Game { get; set; }
        private bool PolygonSelection { get; set; }
        /// <summary>
        /// Static, so code without a reference to this form can raise it; the constructor
        /// subscribes renderView.Invalidate, so each camera move repaints the view.
        /// </summary>
        public static event CameraEventHandler CameraMoved;
        /// <summary>
        /// Replaced with a new empty list in each constructor run; the private setter keeps other
        /// code from swapping the list, though it can still change its contents.
        /// </summary>
        public static List<Vector2> PolygonSelectionPoints { get; private set; }
        private bool UseRuler { get; set; }
        public static Vector2 RulerStartPoint { get; private set; }
        public static bool ViewAttachments { get; private set; }

        /// <summary>
        /// The left, right and middle mouse-down points are kept separately, so a drag with one
        /// button keeps its own origin while another button is used.
        /// </summary>
        Point m_leftMouseDownLocation;
        Point m_rightMouseDownLocation;
        private Point m_middleMouseDownLocation = Point.Zero;
        
        // This keep track of most recent left click time to avoid MouseDoubleClick events since XNAControl doesn't support them.
        private DateTime m_lastLeftClickTime = DateTime.MinValue;

        private FileSystemWatcher _mapWatcher;
        private DateTime _lastLoadTime;
        private bool _reloadPrompt; //Have we told the user about the changed map file?

        private bool m_initiazlied = false;

        /// <summary>
        /// Set by loadThings to the "Spawn Points" branch, which is added with no children, unlike
        /// the obstacle and unit branches; it stays null until loadThings runs.
        /// </summary>
        private TreeNode m_spawnPointNode = null;

        private bool m_doubleClickOccured = false;

        private bool _thingWasSelected; //To let me know if I should not process a left-up event or not.

        private bool m_changingSelection;

        public static bool ChangingSelection { get; set; }

        /// <summary>
        /// Reads the Checked state of the maps menu item each time, so it always matches the menu
        /// and holds no separate state.
        /// </summary>
        public bool MoveMaps
        {
            get
            {
                return mapsToolStripMenuItem.Checked;
            }
        }

        /// <summary>
        /// These tool window references start null; openSavedWindows does not create them and only
        /// sets the matching toggle checkboxes.
        /// </summary>
        private SpawnEditor m_spawnEditor;
        private TerrainEditor m_terrainEditor;
        private ScriptEditor m_scriptEditor;
        private MapPropertiesWindow m_mapPropertiesWindow;
        private GoToBox m_gotoBox;
        private ThingSelectBox _thingSelectBox;

        private AssetSwatchWindow m_assetSwatchWindow;
        private SoundBrowser m_soundBrowserWindow;
        private RenderControls m_renderControlsWindow;
        private PhysicalPropertyEditor m_physicalPropertyEditor;

        public MapAreaEditor AreaEditor;

        /// <summary>
        /// Win32 call that returns the handle of the window now in the foreground; used with
        /// GetWindowThreadProcessId, it can tell which process owns that window.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetForegroundWindow", ExactSpelling = true, CharSet = CharSet.Auto)]
        private static extern IntPtr GetForegroundWindow();

        /// <summary>
        /// Returns the owning thread id and writes the owning process id to processId; SetLastError
        /// lets a failure code be read through Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetWindowThreadProcessId", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern int GetWindowThreadProcessId(IntPtr handle, out int processId);

        public EditorMain(string logFile)
        {
            // Set before EditorGame, the audio system and the pools are created, so any of the
            // setup below that checks it sees editor mode.
            World.IN_EDITOR = true;
            Game = new EditorGame();
            ReflectionHelper.Init(64);
            // Must follow the creation of Game, because that instance is passed in.
            AudioManager.Initialize(Game, "Content\\Audio\\AudenFMOD\\Build\\Desktop\\", "Content\\", false, true);
            AudioManager.Preload();
            AudioManager.fadeIn(0f);
            AudioManager.FocusFadeIn(0f, SoundCue.InvalidCue);
            AudioManager.RealTimeFadeIn(0f);
            AudioManager.AmbienceFadeIn(0f);
            AudioManager.MusicFadeIn(0f);
            // Combine gives W\Content\Scripts for a working directory W, and the appended
            // separator makes it W\Content\Scripts\, so a file name added to it as plain text
            // lands inside the folder.
            ScriptManager.RootPath = Path.Combine(Program.WorkingDirectory, "Content", "Scripts") + Path.DirectorySeparatorChar;

            // Creates every designer control; all control access below depends on it, including
            // the saved window geometry applied on the next line.
            InitializeComponent();
            EditorHelpers.GeometryFromString(Properties.Settings.Default.WindowGeometry, this);

            FENRELIX.Debug.initLog(logFile);
            Localization.Init();

            // Each construction replaces the static list, so points left over from an earlier form
            // instance are dropped.
            PolygonSelectionPoints = new List<Vector2>();
            // Wheel input on the form itself is routed to the render view's wheel handler.
            this.MouseWheel += renderView_MouseWheel;
            groupNameComboBox.MouseWheel += groupNameComboBox_MouseWheel;

            // Builds a placeholder map so the editor has something to render before any file is
            // opened: one terrain layer named "Default", origin at zero and bounds equal to the
            // GUI screen size.
            MapBackground background = new MapBackground();
            MapData mapData = new MapData();
            mapData.TerrainLayerData.Add(new TerrainLayerData("Default"));
            FENRELIX.Map map = new FENRELIX.Map(mapData, background, new Vector2(0f, 0f), new Rectangle(0, 0, GUIConstants.SCREEN_WIDTH, GUIConstants.SCREEN_HEIGHT));
            m_currentMap = new MapEditor(map, this);

            // Gives %LocalAppData%\FENRELIX_Editor\camera.txt; CreateDirectory does nothing if the
            // folder already exists, so this is safe to repeat on each start.
            string settingsPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            settingsPath = Path.Combine(settingsPath, "FENRELIX_Editor");
            Directory.CreateDirectory(settingsPath);
            settingsPath = Path.Combine(settingsPath, "camera.txt");
            m_currentMap.LoadMapSettings(settingsPath);

            // A false result only brings up a warning; startup goes on either way.
            if (!m_currentMap.LoadIdReservations(Path.Combine(Program.WorkingDirectory, "Content", "reservations.txt")))
            {
                Dialog.Warning("You're running the Editor on a new machine.\n\nCheck in Content/reservations.txt RIGHT NOW or much pain will come to you later on.", "Check in reservations.txt");
            }

            // Wired only after m_currentMap exists, so the view never holds a null editor.
            renderView.MapEditor = m_currentMap;
            renderView.ParentEditor = this;
            CurrentMapPath = GetDefaultMapPath();

            // loadThings calls GameDataManager.readGameData, so game data is loaded before the
            // player manager, terrain and pools below are set up.
            loadThings();

            FENRELIX.Code.Players.PlayerManager.init();
            // Receives the same MapData as the placeholder map, so terrain state starts out tied
            // to it.
            TerrainEditor.StaticInit(mapData);
            GridManager.initPools();
            VisualFxFactory.initPool();
            TextVisualFx.initPool();
            Decal.initPool();
            FlasherFactory.init();
            DamageFieldManager.init();
            PersistentGameEvent.initPool();
            DelayedGameEvent.initPool();
            TriggeredGameEvent.initPool();
            EffectFactory.initPool();
            ProjectileManager.initPool();
            AnimationManager.Initialize(0);
            GunWeapon.initPool();
            BlinkWeapon.initPool();
            JetpackWeapon.initPool();
            JumpWeapon.initPool();
            NovaWeapon.initNovaPool();
            SelfWeapon.initPool();
            SpawnWeapon.initPool();
            TeamMateBuffWeapon.initPool();
            OffsetHelper.initPool();
            // Runs last in the pool sequence and is tied to m_currentMap as it is at this point.
            UndoManager.init(m_currentMap);

            mapNameLabel.Text = "New Map (Unsaved)";
            renderView.Focus();

            // Ratios of one make scaled and native coordinates the same in the editor.
            GUIConstants.SCALED_TO_NATIVE_RATIO = Vector2.One;
            GUIConstants.NATIVE_TO_SCALED_RATIO = Vector2.One;
            // Copies the menu check into the static flag once at startup; later changes need the
            // menu handler to update it again.
            MapBackground.DrawBackdrop = drawBackdropToolStripMenuItem.Checked;

            MapEditor.onFormOpened(this);

            m_timer = new Timer();
            m_timer.Tick += timer_Tick;
            // The timer is wired and configured before Enabled is set, so the first tick already
            // reaches timer_Tick.
            m_timer.Interval = 1;
            m_timer.Enabled = true;

            drawLayerComboBox.Items.Add(DrawLayer.BACKGROUND.ToString());
            drawLayerComboBox.Items.Add(DrawLayer.GROUND.ToString());
            drawLayerComboBox.Items.Add(DrawLayer.FLYING.ToString());
            // The selection is found through IndexOf on the name, so the default stays GROUND even
            // if the item order above changes.
            drawLayerComboBox.SelectedIndex = drawLayerComboBox.Items.IndexOf(DrawLayer.GROUND.ToString());

            attachmentModeLabel.Text = string.Empty;
            spacerLabel.Text = string.Empty;

            // Clamps the stored LOD to 0..100 before the spinner sees it; for example, a saved 150
            // becomes 100, -5 becomes 0 and 40 stays 40.
            lodSpinner.Value = (decimal)Math.Min(Math.Max(Properties.Settings.Default.EditorLod, 0), 100);
            // The grid gets a back reference to this form.
            groupsGrid.editor = this;

            // Runs after InitializeComponent because it sets toggle checkboxes; setting Checked
            // raises CheckedChanged whenever the value changes, so each toggle's own handler runs
            // here.
            openSavedWindows();

            shiftTypeSelectOption.Checked = Properties.Settings.Default.ShiftTypeSelect;
            selectionPreviewToggle.Checked = Properties.Settings.Default.SelectionPreview;
            showCommentsToolStripMenuItem.Checked = Properties.Settings.Default.ShowEditorComments;

            dataGridViewSelection.CellMouseDown += dataGridViewMakeRightClickGood_CellMouseDown;
            PhysicalPropertyEditor.s_groupRelative = Properties.Settings.Default.SelectionRelative;
            // Each paste calls populateThingGroups.
            Clipboard.Pasted += populateThingGroups;
            FENRELIX.Debug.SetupContentWatcher();
            // Hooks the static camera event to repaint this form's render view.
            CameraMoved += renderView.Invalidate;
        }

        /// <summary>
        /// Marks the wheel event handled while the list is closed, so scrolling over the closed
        /// combo box does not step through group names by accident. Once the list is dropped down,
        /// the wheel scrolls it normally. The cast relies on Windows Forms passing
        /// HandledMouseEventArgs for MouseWheel.
        /// </summary>
        private void groupNameComboBox_MouseWheel(object sender, MouseEventArgs e)
        {
            ComboBox comboBox = (ComboBox)sender;
            if (!comboBox.DroppedDown)
            {
                ((HandledMouseEventArgs)e).Handled = true;
            }
        }

        /// <summary>
        /// Restores which tool windows were open by splitting the saved setting on '|':
        /// "ScriptEditor|SoundBrowser" ticks scriptEditorToggle and soundBrowserToggle. Names are
        /// compared with the window class names, so unknown names and the single empty element from
        /// an empty setting match nothing. Toggles are only ever checked here, never cleared.
        /// </summary>
        private void openSavedWindows()
        {
            string[] windowNames = Properties.Settings.Default.OpenWindows.Split('|');
            foreach (string windowName in windowNames)
            {
                if (windowName == typeof(AssetSwatchWindow).Name)
                {
                    assetSwatchToggle.Checked = true;
                }
                else if (windowName == typeof(MapPropertiesWindow).Name)
                {
                    mapPropertiesToggle.Checked = true;
                }
                else if (windowName == typeof(PhysicalPropertyEditor).Name)
                {
                    physicalPropertyToggle.Checked = true;
                }
                else if (windowName == typeof(ScriptEditor).Name)
                {
                    scriptEditorToggle.Checked = true;
                }
                else if (windowName == typeof(SoundBrowser).Name)
                {
                    soundBrowserToggle.Checked = true;
                }
                else if (windowName == typeof(RenderControls).Name)
                {
                    renderControlsToggle.Checked = true;
                }
                else if (windowName == typeof(TerrainEditor).Name)
                {
                    terrainEditorToggle.Checked = true;
                }
            }
        }

        /// <summary>
        /// Builds the thing palette: a "Things" root with Obstacles, Units and Spawn Points
        /// branches. Entries are grouped under one child node per Organization, and the tree is
        /// then sorted by node text.
        /// </summary>
        private void loadThings()
        {
            GameDataManager.readGameData();

            _rootNode = new TreeNode("Things");
            thingTreeView.Nodes.Add(_rootNode);

            TreeNode obstaclesNode = new TreeNode("Obstacles");
            _rootNode.Nodes.Add(obstaclesNode);
            foreach (ObstacleData obstacle in GameDataManager.getObstacleData())
            {
                if (!obstacle.DisplayInEditor)
                {
                    continue;
                }

                // The organization node is added with its name as both key and text, so
                // ContainsKey and the Find below look it up by that key and each organization gets
                // one node.
                if (!obstaclesNode.Nodes.ContainsKey(obstacle.Organization))
                {
                    obstaclesNode.Nodes.Add(obstacle.Organization, obstacle.Organization);
                }

                // A false second argument limits Find to direct children of the branch.
                TreeNode[] orgNodes = obstaclesNode.Nodes.Find(obstacle.Organization, false);
                if (orgNodes.Length > 0)
                {
                    string displayName = obstacle.m_name;
                    // Strips the organization prefix only from the shown text: organization "Rock"
                    // with name "RockBig" shows as "Big". node.Name keeps "RockBig" for lookup,
                    // and Tag marks the entry's kind.
                    if (obstacle.m_name.StartsWith(obstacle.Organization))
                    {
                        displayName = obstacle.m_name.Remove(0, obstacle.Organization.Length);
                    }

                    TreeNode node = new TreeNode(displayName);
                    node.Name = obstacle.m_name;
                    node.Tag = "OBSTACLE";
                    orgNodes[0].Nodes.Add(node);
                }
            }

            TreeNode unitsNode = new TreeNode("Units");
            _rootNode.Nodes.Add(unitsNode);
            foreach (UnitData unit in GameDataManager.getUnitData())
            {
                // Units with no graphic name are left out as well as hidden ones; unlike
                // obstacles, unit names are shown in full.
                if (!unit.DisplayInEditor || unit.getGraphicName() == null)
                {
                    continue;
                }

                if (!unitsNode.Nodes.ContainsKey(unit.Organization))
                {
                    unitsNode.Nodes.Add(unit.Organization, unit.Organization);
                }

                TreeNode[] orgNodes = unitsNode.Nodes.Find(unit.Organization, false);
                if (orgNodes.Length > 0)
                {
                    TreeNode node = new TreeNode(unit.m_name);
                    node.Name = unit.m_name;
                    node.Tag = "UNIT";
                    orgNodes[0].Nodes.Add(node);
                }
            }

            m_spawnPointNode = new TreeNode("Spawn Points");
            _rootNode.Nodes.Add(m_spawnPointNode);

            thingTreeView.Sort();
            _rootNode.Expand();
        }

        /// <summary>
        /// Returns null when the map has no editor data, or else the entries whose Id is among the
        /// selected list items. The list is empty if nothing is selected. Some callers check only
        /// for null, so with nothing selected they go on with an empty list. ToList copies the
        /// matches at once, so later changes to the selection do not affect the result.
        /// </summary>
        private List<MapEditorData> GetSelectedMaps()
        {
            if (m_currentMap.EditorData.Count == 0)
            {
                return null;
            }

            var selectedNames = mapsListBox.SelectedItems;
            var selectedMaps = m_currentMap.EditorData.Where(e => selectedNames.Contains(e.Id));
            return selectedMaps.ToList();
        }

        /// <summary>
        /// The handler is detached before Clear so emptying the list does not fire it. With an
        /// empty list it returns with the handler still detached, so selection changes do nothing
        /// until a later call with maps reattaches it.
        /// </summary>
        private void PopulateMaps(List<MapEditorData> mapDatas)
        {
            mapsListBox.SelectedIndexChanged -= MapsListBox_SelectedIndexChanged;
            mapsListBox.Items.Clear();
            if (mapDatas.Count == 0)
            {
                return;
            }

            foreach (var data in mapDatas)
            {
                mapsListBox.Items.Add(data.Id);
            }

            // Reattached before SelectedIndex is set, so selecting the first item fires the
            // handler and syncs the checkboxes to that map. The earlier -= also keeps repeated
            // calls from stacking subscriptions.
            mapsListBox.SelectedIndexChanged += MapsListBox_SelectedIndexChanged;
            mapsListBox.SelectedIndex = 0;
        }

        /// <summary>
        /// Shows the shared state of the selected maps in the two checkboxes. ToggleMap_Checked is
        /// detached meanwhile, because setting CheckState raises CheckedChanged and would otherwise
        /// push these states back to the maps.
        /// </summary>
        private void MapsListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            var maps = GetSelectedMaps();
            if(maps == null || maps.Count == 0)
            {
                return;
            }
            toggleMapSelectable.CheckedChanged -= ToggleMap_Checked;
            toggleMapVisible.CheckedChanged -= ToggleMap_Checked;

            // Distinct gives one value when all selected maps agree and two when they differ:
            // three maps with visibility true, true, false give {true, false}, so that box shows
            // Indeterminate.
            List<bool> selectableStates = maps.Select(d => m_currentMap.GetMapSelectable(d)).Distinct().ToList();
            List<bool> visibleStates = maps.Select(d => m_currentMap.GetMapVisible(d)).Distinct().ToList();

            if (selectableStates.Count > 1)
            {
                toggleMapSelectable.CheckState = CheckState.Indeterminate;
            }
            else
            {
                toggleMapSelectable.CheckState = selectableStates[0] ? CheckState.Checked : CheckState.Unchecked;
            }

            if (visibleStates.Count > 1)
            {
                toggleMapVisible.CheckState = CheckState.Indeterminate;
            }
            else
            {
                toggleMapVisible.CheckState = visibleStates[0] ? CheckState.Checked : CheckState.Unchecked;
            }

            toggleMapSelectable.CheckedChanged += ToggleMap_Checked;
            toggleMapVisible.CheckedChanged += ToggleMap_Checked;
        }

        /// <summary>
        /// A change to either checkbox applies both boxes' states to every selected map.
        /// CheckBox.Checked is true for Indeterminate, so if the selectable box shows mixed states
        /// when the visible box is clicked, all selected maps are made selectable.
        /// </summary>
        private void ToggleMap_Checked(object sender, EventArgs e)
        {
            var maps = GetSelectedMaps();
            if(maps == null)
            {
                return;
            }

            foreach (var mapData in maps)
            {
                if (toggleMapSelectable.Checked)
                {
                    m_currentMap.SetMapSelectable(mapData);
                }
                else
                {
                    m_currentMap.SetMapUnselectable(mapData);
                }

                if (toggleMapVisible.Checked)
                {
                    m_currentMap.ShowMap(mapData);
                }
                else
                {
                    m_currentMap.HideMap(mapData);
                }
            }
        }

        /// <summary>
        /// Replaces the selection with every thing of the selected maps. A null result leaves the
        /// selection as it was, while an empty selection in the list clears it and adds nothing.
        /// </summary>
        private void SelectMapButton_Click(object sender, EventArgs e)
        {
            List<MapEditorData> mapDatas = GetSelectedMaps();
            if(mapDatas == null)
            {
                return;
            }

            SelectionManager.clear();
            foreach (var mapData in mapDatas)
            {
                SelectionManager.addThings(m_currentMap.GetThings(mapData));
            }
        }

        private void MapsListBox_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // IndexFromPoint gives -1 for a click on empty space below the items, which is
            // ignored.
            var mouseIndex = mapsListBox.IndexFromPoint(e.Location);
            if (mouseIndex != -1)
            {
                string selectedName = mapsListBox.Items[mouseIndex] as string;
                // Items hold map Ids, so this finds the first editor entry with that Id and
                // centres the camera on it.
                var selectedMap = m_currentMap.EditorData.Find(d => d.Id == selectedName);
                if (selectedMap != null)
                {
                    CameraMoveTo(selectedMap.Center.ToVector2());
                }
            }
        }

        /// <summary>
        /// m_mouseMapLocation is refreshed before UpdateBoundBox runs.
        /// </summary>
        private void UpdateMouseLocation()
        {
            m_mouseMapLocation = getMouseMapLocation();
            UpdateBoundBox();
        }

        /// <summary>
        /// The view always gets the current box, but it is repainted only while a box drag is in
        /// progress, so plain mouse moves trigger no extra redraws.
        /// </summary>
        private void UpdateBoundBox()
        {
            renderView.setBoundBox(getBoundBox());

            if (m_boundBoxing)
            {
                InvalidateRenderView();
            }
        }

        /// <summary>
        /// Set to GetDefaultMapPath in the constructor; the private setter keeps changes within
        /// this form.
        /// </summary>
        public string CurrentMapPath
        {
            get;
            private set;
        }

        private TreeNode _rootNode;
        private SettingsWindow _settingsWindow;

        /// <summary>
        /// Designer container for components that need disposal along with the form.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label mapNameLabel;
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.SaveFileDialog saveFileDialog1;
        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private System.Windows.Forms.SaveFileDialog exportSpawnDataDialog;
        private System.Windows.Forms.OpenFileDialog importSpawnDataDialog;
        private System.Windows.Forms.Label idLabel;
        private System.Windows.Forms.ToolStripMenuItem viewToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem showGridToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem showVisionToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem windowsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem spawnEditorToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem showIDsToolStripMenuItem;
        private System.Windows.Forms.TreeView thingTreeView;
        private System.Windows.Forms.Label nameLabel;
        private System.Windows.Forms.ToolStripMenuItem showNamesToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem showExtentsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem showCollisionToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem editToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem undoToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem redoToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem copyToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem pasteToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem replaceSelectionToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem floodFillToolStripMenuItem;
        private System.Windows.Forms.ComboBox groupNameComboBox;
        private System.Windows.Forms.Label currentSelectionLabel;
        private System.Windows.Forms.ToolStripMenuItem terrainEditorToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator6;
        private System.Windows.Forms.ToolStripMenuItem snapOrthogonalToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem snapIsometricToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem scripToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem newToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem openToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
        private System.Windows.Forms.ToolStripMenuItem saveToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem saveAsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem reSaveAllMapsToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripMenuItem importToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem exportToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem backdropEditorToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem mapProperitesToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem drawBackdropToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem drawOutlinesOnTopToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator7;
        private System.Windows.Forms.ToolStripMenuItem findToolStripMenuItem;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.NumericUpDown rotationSpeedNumBox;
        private System.Windows.Forms.Label label8;
        /// <summary>
        /// Filled by the constructor with BACKGROUND, GROUND and FLYING, with GROUND selected.
        /// </summary>
        private System.Windows.Forms.ComboBox drawLayerComboBox;
        private System.Windows.Forms.CheckBox useAsFxCheckBox;
        private System.Windows.Forms.NumericUpDown attachToIdNumBox;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.RadioButton activeRadioButton;
        private System.Windows.Forms.RadioButton activateAtRangeRadioButton;
        private System.Windows.Forms.RadioButton inactiveRadioButton;
        private System.Windows.Forms.NumericUpDown activationRangeNumBox;
        private System.Windows.Forms.ToolStripMenuItem polygonSelectionToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem showInactiveToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem showFallInToolStripMenuItem;
        private System.Windows.Forms.CheckBox terrainEditorToggle;
        private System.Windows.Forms.CheckBox scriptEditorToggle;
        private System.Windows.Forms.CheckBox mapPropertiesToggle;
        private System.Windows.Forms.ToolStripMenuItem rulerToolStripMenuItem;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel numObjectsSelectedLabel;
        private System.Windows.Forms.CheckBox frozenCheckBox;
        private System.Windows.Forms.ToolStripMenuItem selectionPreviewToggle;
        private System.Windows.Forms.ToolStripMenuItem alignHorizontalToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem alignVerticalToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem alignHorizontalToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem alignVerticalToolStripMenuItem1;
        private System.Windows.Forms.CheckBox assetSwatchToggle;
        private System.Windows.Forms.ToolStripMenuItem snapSelfToolStripMenuItem;
        private System.Windows.Forms.CheckBox physicalPropertyToggle;
        private System.Windows.Forms.ToolStripMenuItem physicalEditorToolStripMenuItem;
        private System.Windows.Forms.PropertyGrid thingPropertyGrid;
        private System.Windows.Forms.CheckBox selectableCheckBox;
        private System.Windows.Forms.HelpProvider helpProvider1;
        private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem attachLinesToolStripMenuItem;
        private System.Windows.Forms.ToolStripStatusLabel attachmentModeLabel;
        private System.Windows.Forms.ToolStripStatusLabel spacerLabel;
        private System.Windows.Forms.CheckBox soundBrowserToggle;
        /// <summary>
        /// Drawing surface; the constructor gives it the map editor and this form as parent, and
        /// camera moves invalidate it.
        /// </summary>
        private EditorMVC.ModelViewerControl renderView;
        private System.Windows.Forms.TextBox _assetSearchBox;
        private System.Windows.Forms.ToolStripMenuItem newWorldMenuItem;
        /// <summary>
        /// Its Checked state is what MoveMaps reports.
        /// </summary>
        private System.Windows.Forms.ToolStripMenuItem mapsToolStripMenuItem;
        private System.Windows.Forms.GroupBox mapsBox;
        private System.Windows.Forms.Button addGroupButton;
        private System.Windows.Forms.Button selectGroupButton;
        private System.Windows.Forms.TextBox groupNameTextBox;
        /// <summary>
        /// Along with toggleMapVisible, this shows Indeterminate when the selected maps disagree;
        /// both share the ToggleMap_Checked handler.
        /// </summary>
        private System.Windows.Forms.CheckBox toggleMapSelectable;
        private System.Windows.Forms.CheckBox toggleMapVisible;
        /// <summary>
        /// Items are map Ids as strings; GetSelectedMaps and the double-click handler match them
        /// against editor data by Id.
        /// </summary>
        private System.Windows.Forms.ListBox mapsListBox;
        private System.Windows.Forms.Button selectMapButton;
        private System.Windows.Forms.Label lodLabel;
        /// <summary>
        /// Starts from the saved EditorLod, clamped to 0..100 in the constructor.
        /// </summary>
        private System.Windows.Forms.NumericUpDown lodSpinner;
        private System.Windows.Forms.ToolStripMenuItem reloadShadersToolStripMenuItem;
        private System.Windows.Forms.Button selectableNoneButton;
        private System.Windows.Forms.Button selectableAllButton;
        private System.Windows.Forms.Button hideAllButton;
        private System.Windows.Forms.Button showAllButton;
        private System.Windows.Forms.ToolStripMenuItem recalcAttachmentZsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem fullScreenToolStripMenuItem;
        private System.Windows.Forms.CheckBox visibleCheckBox;
        private System.Windows.Forms.ToolStripMenuItem showDebugZToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem shiftTypeSelectOption;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator8;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem1;
        private System.Windows.Forms.CheckBox _drawAreaToggle;
        private System.Windows.Forms.Button detachButton;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.CheckBox renderControlsToggle;
        private System.Windows.Forms.ToolStripMenuItem settingsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem lockSelectionToggle;
        private System.Windows.Forms.TableLayoutPanel thingPropertiesPanel;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.Panel panel4;
        private System.Windows.Forms.Panel panel5;
        private System.Windows.Forms.Panel panel6;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel2;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox commentsTextBox;
        private System.Windows.Forms.ToolStripMenuItem showCommentsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem limitSelectionToScreenToolStripMenuItem;
        /// <summary>
        /// The constructor adds a CellMouseDown handler to this grid.
        /// </summary>
        private System.Windows.Forms.DataGridView dataGridViewSelection;
        private System.Windows.Forms.ContextMenuStrip contextMenuStripSelected;
        private System.Windows.Forms.ToolStripMenuItem Unselect;
        private System.Windows.Forms.ToolStripMenuItem selectOnly;
        private System.Windows.Forms.ToolStripMenuItem greenBackdropToolStripMenuItem;
        private System.Windows.Forms.ContextMenuStrip contextMenuStripRenderView;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem2;
        /// <summary>
        /// Given a reference to this form in the constructor.
        /// </summary>
        private GroupsGrid groupsGrid;
        private System.Windows.Forms.TextBox groupSearchBox;
        private System.Windows.Forms.ToolStripMenuItem dumpSortScoreToolStripMenuItem;
        private System.Windows.Forms.DataGridViewTextBoxColumn selectionCountsColumnAsset;
        private System.Windows.Forms.DataGridViewTextBoxColumn selectionCountsColumnCount;
        private System.Windows.Forms.ToolStripMenuItem fixSelectionZToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem countObjectsToolStripMenuItem;
    }
}
