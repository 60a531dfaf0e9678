/*
 * Runs an in-game map editor from HandleInput, called each frame: it starts editing on first use,
 * fires bound hotkeys, steps save and screenshot timers, polls the editor socket, and turns mouse
 * and arrow input into selecting, moving, rotating, scaling and elevating SelectedThings. Edits go
 * into each thing's MapThing and are pushed to the live Thing, its groups and the pick quad tree
 * by SyncThingToMapThing. OnMapThingChangesStarted snapshots things into ActionHistory before most
 * edits, and undo callbacks push their own inverse. PristineMapThingGroups, the editor's group
 * list, is swapped into the map data only while saving or sending map JSON through
 * LiveEditorServer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Text;
using FENRELIX.Code;
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.GUI;
using FENRELIX.Code.GUI.Input;
using static FENRELIX.Code.GUI.Input.Controls;
using FENRELIX.Code.Platform;
using FENRELIX.Code.Players;
using FENRELIX.Code.Things;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Newtonsoft.Json;
using NLua;
using Valvanix.ToolsUI;

namespace FENRELIX
{
    /// <summary>
    /// All editor state is static, so there is one editor per process. Reset clears Initialized, so
    /// the next HandleInput call made while EditingMode is on runs StartLiveEditing again before
    /// handling any input.
    /// </summary>
    public static class LiveEditor
    {
        /// <summary>
        /// Pixel size that CreateThumbnail passes to RequestScreenshot for the map thumbnail; the
        /// time-lapse shots use their own 1920 by 1080 size instead.
        /// </summary>
        public const int ThumbnailWidth = 640;
        public const int ThumbnailHeight = 360;

        /// <summary>
        /// Raw text of the edited box at the moment it was picked. SaveLiveEdits searches content
        /// files for this exact string and replaces it with the box's current text, then advances
        /// this baseline so a second save looks for the new text.
        /// </summary>
        public static string s_originalTextBoxText;
        /// <summary>
        /// While non-null, HandleInput sends key presses to this box and returns before the move
        /// code runs. Selecting a thing, clearing the selection or the owner being disposed ends
        /// text editing.
        /// </summary>
        public static GUIComponentTextBox s_editingTextBox;
        /// <summary>
        /// Caret index passed by reference to Debug.HandleTextInput; it is set to the text length
        /// when a box is picked, so typing starts at the end.
        /// </summary>
        public static int s_editingTextBoxCaretPosition;

        /// <summary>
        /// Editor-side group list, filled with new MapThingGroup objects by RecordThingGroups. Its
        /// order is the order SelectionGroupUp and SelectionGroupDown step through, and it is the
        /// list written by DoMapSave and sent by SendMapData.
        /// </summary>
        public static List<MapThingGroup> PristineMapThingGroups = new List<MapThingGroup>();
        /// <summary>
        /// Current selection. Select refuses duplicates and, outside attachment mode, also adds
        /// every obstacle linked through the attachment tree.
        /// </summary>
        public static List<Thing> SelectedThings = new List<Thing>();
        /// <summary>
        /// World-space corners of the box being dragged with B or N held; Vector2.Zero in
        /// BoundBoxStart means no box is in progress.
        /// </summary>
        private static Vector2 BoundBoxStart = Vector2.Zero;
        private static Vector2 BoundBoxEnd = Vector2.Zero;
        /// <summary>
        /// Last id handed out by GetNextId. Keeping it means two ids issued before either thing is
        /// registered in a group still differ; Reset sets it to -1 so only real ids count.
        /// </summary>
        private static int s_lastId;

        // Copy buffer.
        public static List<MapThing> Clipboard = new List<MapThing>();

        /// <summary>
        /// Hover candidate under the cursor, recomputed in HandleInput; it is cleared while
        /// modifiers or spawn mode are active and during captures, so clicks then do not pick it.
        /// </summary>
        public static Thing ClosestPossibleSelection { get; private set; }
        /// <summary>
        /// Set on the first frame a drag or nudge actually moves things, so one undo snapshot
        /// covers the whole drag; cleared when nothing moves and the left button is up.
        /// </summary>
        public static bool Moving { get; private set; }
        /// <summary>
        /// -1 while shift-dragging is not locked to a direction; otherwise one of the four fixed
        /// angles chosen once the cursor has travelled far enough from MovingIsoStartLocation.
        /// </summary>
        public static float MovingIsoAngle { get; private set; }
        /// <summary>
        /// Screen position where the shift-drag began; Vector2.Zero means unset, and the first
        /// shift-drag frame fills it.
        /// </summary>
        public static Vector2 MovingIsoStartLocation { get; set; }
        /// <summary>
        /// Rotating, Scaling and Elevating each guard a single undo snapshot per gesture. The
        /// gesture branches return early while held, so the flags stay true; once the modifier
        /// pattern stops matching, HandleInput reaches the reposition step and clears all three.
        /// </summary>
        public static bool Rotating { get; private set; }
        public static bool Scaling { get; private set; }
        public static bool Elevating { get; private set; }
        /// <summary>
        /// Chosen when the box starts: N sets it, so the finished box removes things from the
        /// selection; B clears it, so the box adds them.
        /// </summary>
        public static bool DeselectBoundBox { get; private set; }
        /// <summary>
        /// Set by OnSpawnSelected; the next left click spawns the chosen asset at the cursor
        /// instead of selecting.
        /// </summary>
        public static bool SpawnSelected { get; private set; }

        /// <summary>
        /// Undo stack for map edits. Entries are callbacks with saved arguments, and each callback
        /// pushes the reverse operation when it runs, which is how undo and redo alternate.
        /// </summary>
        static UndoRedoManager ActionHistory = new UndoRedoManager();
        /// <summary>
        /// Separate history of previous selections as id lists, stepped with Shift+Z and Shift+Y;
        /// map edits do not touch it.
        /// </summary>
        static UndoRedoManager SelectionHistory = new UndoRedoManager();

        /// <summary>
        /// Set after a Ctrl+right-click debug query so that holding the button does not start a
        /// camera drag; cleared once the right button is up.
        /// </summary>
        static bool _rightMouseButtonNeedsRelease;
        /// <summary>
        /// Screen location where the right button went down, used as the anchor of a camera drag
        /// and to spot a click without drag. Vector2.Zero means unset; focus changes reset it so
        /// the next drag re-anchors.
        /// </summary>
        static Vector2 _rightMouseButtonDownLocation;
        /// <summary>
        /// Cursor angle around the selection centre at the last applied rotation step, so the next
        /// step is measured from there.
        /// </summary>
        static float _prevAngleToCursor;
        /// <summary>
        /// Screen location of the last left press, compared on release to decide whether the click
        /// was a click and not a drag.
        /// </summary>
        static Vector2 _leftMouseButtonDownLocation;
        /// <summary>
        /// Set when a plain click lands on an already selected thing; the selection is narrowed to
        /// that thing only if the button is released without moving.
        /// </summary>
        static bool _requestExclusiveSelect;
        /// <summary>
        /// True while A is held in attachment mode; left clicks then attach the selected obstacles
        /// to the hovered obstacle instead of changing the selection.
        /// </summary>
        public static bool _attachmentModePreviewing = false;
        /// <summary>
        /// Countdown in seconds before SendMapData runs; RequestSendMapData resets it to 0.06, so
        /// many requests in a burst produce one send.
        /// </summary>
        public static float _sendMapDataRequested = 0f;
        /// <summary>
        /// Same debounce as the map data timer, for SendSelectionData.
        /// </summary>
        public static float _sendSelectionDataRequested = 0f;
        /// <summary>
        /// Camera state saved by PrepCreateThumbnail and put back by EndThumbnailCapture.
        /// </summary>
        static Vector2 _preThumbnailCameraLocation;
        static float _preThumbnailCameraZoom;
        /// <summary>
        /// Camera state saved by PrepTimeLapseScreenshot and put back after the time-lapse shot.
        /// </summary>
        static Vector2 _preTimeLapseScreenshotCameraLocation;
        static float _preTimeLapseScreenshotCameraZoom;
        /// <summary>
        /// Debug display flags saved before a capture turns them off. PrepCreateThumbnail and
        /// PrepTimeLapseScreenshot both write these same fields.
        /// </summary>
        static bool _preThumbnailDebugMessages;
        static bool _preThumbnailDebugDraw;
        static bool _preThumbnailPerfDashWarnings;
        /// <summary>
        /// Extents drawing state saved by PrepTimeLapseScreenshot; the time-lapse restore toggles
        /// extents back only if the current state differs from this.
        /// </summary>
        static bool _preThumbnailDrawExtents;
        /// <summary>
        /// Seconds until the next backup save; it counts down in HandleInput and restarts from the
        /// configured interval each time a backup is written.
        /// </summary>
        static float _nextAutoSaveTime;
        /// <summary>
        /// Seconds until the next time-lapse capture, counted down only while time-lapse is
        /// enabled.
        /// </summary>
        static float _nextTimeLapseSaveTime;

        /// <summary>
        /// Name of the map Copy ran on; Paste reattaches pasted things to parents outside the
        /// clipboard only when pasting into the same map.
        /// </summary>
        private static string ClipboardMapName { get; set; }
        /// <summary>
        /// Counts down from 0.1 seconds after a save; while positive, HandleInput consumes all
        /// input, and when it expires CreateThumbnail requests the screenshot and ThumbnailTimer
        /// starts.
        /// </summary>
        public static float SaveTimer { get; private set; }
        /// <summary>
        /// Counts down after the thumbnail request; when it expires EndThumbnailCapture gives the
        /// view back.
        /// </summary>
        public static float ThumbnailTimer { get; private set; }
        /// <summary>
        /// Counts down before the time-lapse screenshot is requested; TimeLapseCameraResetTimer
        /// then triggers the camera restore.
        /// </summary>
        public static float TimeLapseTimer { get; private set; }
        public static float TimeLapseCameraResetTimer { get; private set; }
        /// <summary>
        /// While true, the continuous property setters skip taking a new undo snapshot; the first
        /// call takes one and sets it. It is public so the caller can clear it when a property drag
        /// ends, and Reset clears it.
        /// </summary>
        public static bool BlockPropertyUndoPoints { get; set; }
        /// <summary>
        /// World point where the ruler was started; Vector2.Zero means the ruler is off.
        /// </summary>
        public static Vector2 RulerStartPoint { get; private set; }
        /// <summary>
        /// Set by MarkUnsaved after any recorded edit; cleared only by a non-backup save or Reset.
        /// AttemptLeave asks for confirmation while it is true.
        /// </summary>
        public static bool UnsavedChanges { get; private set; }

        // Debug Keys
        public static Dictionary<Debug.KeyModifier, Dictionary<Keys, DebugAction>> DebugKeyMap = new Dictionary<Debug.KeyModifier, Dictionary<Keys, DebugAction>>(Debug.KeyModifierEqualityComparer.Default);

        /// <summary>
        /// Runs once, the first time the class is used, registering every editor hotkey and
        /// mouse-button action with the Debug key system.
        /// </summary>
        static LiveEditor()
        {
            #region Debug Key Bindings
            // Each binding pairs a modifier combination and a key with a method of this class; the
            // ones given DebugKeyMap are dispatched from HandleInput only while editing.
            Debug.RegisterDebugKey(Debug.KeyModifier.Control, Keys.S, LiveEditor.SaveLiveEdits, null, DebugAction.Source.Code, LiveEditor.DebugKeyMap);
            Debug.RegisterDebugKey(Debug.KeyModifier.None, Keys.Delete, LiveEditor.DeleteSelection, null, DebugAction.Source.Code, LiveEditor.DebugKeyMap);
            Debug.RegisterDebugKey(Debug.KeyModifier.Control, Keys.R, LiveEditor.ReplaceSelection, null, DebugAction.Source.Code, LiveEditor.DebugKeyMap);
            Debug.RegisterDebugKey(Debug.KeyModifier.Control, Keys.N, LiveEditor.SpawnNewThing, null, DebugAction.Source.Code, LiveEditor.DebugKeyMap);
            Debug.RegisterDebugKey(Debug.KeyModifier.Control, Keys.C, LiveEditor.Copy, null, DebugAction.Source.Code, LiveEditor.DebugKeyMap);
            Debug.RegisterDebugKey(Debug.KeyModifier.Control, Keys.X, LiveEditor.Cut, null, DebugAction.Source.Code, LiveEditor.DebugKeyMap);
            Debug.RegisterDebugKey(Debug.KeyModifier.Control, Keys.V, LiveEditor.Paste, null, DebugAction.Source.Code, LiveEditor.DebugKeyMap);
            Debug.RegisterDebugKey(Debug.KeyModifier.Control, Keys.Z, LiveEditor.Undo, null, DebugAction.Source.Code, LiveEditor.DebugKeyMap, true);
            Debug.RegisterDebugKey(Debug.KeyModifier.Control, Keys.Y, LiveEditor.Redo, null, DebugAction.Source.Code, LiveEditor.DebugKeyMap, true);
            Debug.RegisterDebugKey(Debug.KeyModifier.Shift, Keys.Z, LiveEditor.UndoSelectionHistory, null, DebugAction.Source.Code, LiveEditor.DebugKeyMap);
            Debug.RegisterDebugKey(Debug.KeyModifier.Shift, Keys.Y, LiveEditor.RedoSelectionHistory, null, DebugAction.Source.Code, LiveEditor.DebugKeyMap);
            Debug.RegisterDebugKey(Debug.KeyModifier.Control, Keys.A, LiveEditor.SelectAll, null, DebugAction.Source.Code, LiveEditor.DebugKeyMap);
            Debug.RegisterDebugKey(Debug.KeyModifier.ControlShift, Keys.A, LiveEditor.SelectAllBySelectedType, null, DebugAction.Source.Code, LiveEditor.DebugKeyMap);
            Debug.RegisterDebugKey(Debug.KeyModifier.ControlShift, Keys.S, LiveEditor.DeselectOffCamera, null, DebugAction.Source.Code, LiveEditor.DebugKeyMap);
            Debug.RegisterDebugKey(Debug.KeyModifier.ShiftAlt, Keys.V, LiveEditor.VisibleAll, null, DebugAction.Source.Code, LiveEditor.DebugKeyMap);
            Debug.RegisterDebugKey(Debug.KeyModifier.ShiftAlt, Keys.S, LiveEditor.SelectableAll, null, DebugAction.Source.Code, LiveEditor.DebugKeyMap);
            Debug.RegisterDebugKey(Debug.KeyModifier.Shift, Keys.V, LiveEditor.ToggleVisible, null, DebugAction.Source.Code, LiveEditor.DebugKeyMap);
            Debug.RegisterDebugKey(Debug.KeyModifier.Shift, Keys.S, LiveEditor.ToggleSelectable, null, DebugAction.Source.Code, LiveEditor.DebugKeyMap);
            Debug.RegisterDebugKey(Debug.KeyModifier.Shift, Keys.F, LiveEditor.ToggleFrozen, null, DebugAction.Source.Code, LiveEditor.DebugKeyMap);
            Debug.RegisterDebugKey(Debug.KeyModifier.Alt, Keys.A, LiveEditor.ToggleAttachmentMode, null, DebugAction.Source.Code, LiveEditor.DebugKeyMap);
            Debug.RegisterDebugKey(Debug.KeyModifier.ShiftAlt, Keys.A, LiveEditor.DetachSelection, null, DebugAction.Source.Code, LiveEditor.DebugKeyMap);
            Debug.RegisterDebugKey(Debug.KeyModifier.Shift, Keys.Up, LiveEditor.SelectChildren, null, DebugAction.Source.Code, LiveEditor.DebugKeyMap);
            Debug.RegisterDebugKey(Debug.KeyModifier.Shift, Keys.Down, LiveEditor.SelectParents, null, DebugAction.Source.Code, LiveEditor.DebugKeyMap);
            Debug.RegisterDebugKey(Debug.KeyModifier.None, Keys.PageUp, LiveEditor.SelectDirectParent, null, DebugAction.Source.Code, LiveEditor.DebugKeyMap);
            Debug.RegisterDebugKey(Debug.KeyModifier.None, Keys.G, LiveEditor.TeleportSelectionToCursor, null, DebugAction.Source.Code, LiveEditor.DebugKeyMap, true);
            Debug.RegisterDebugKey(Debug.KeyModifier.Control, Keys.F, LiveEditor.FlipSelectionHorizontal, null, DebugAction.Source.Code, LiveEditor.DebugKeyMap, false);
            Debug.RegisterDebugKey(Debug.KeyModifier.ControlShift, Keys.F, LiveEditor.FlipSelectionVertical, null, DebugAction.Source.Code, LiveEditor.DebugKeyMap, false);
            Debug.RegisterDebugKey(Debug.KeyModifier.ControlAlt, Keys.H, LiveEditor.AlignHorizontal, null, DebugAction.Source.Code, LiveEditor.DebugKeyMap, false);
            Debug.RegisterDebugKey(Debug.KeyModifier.ControlAlt, Keys.V, LiveEditor.AlignVertical, null, DebugAction.Source.Code, LiveEditor.DebugKeyMap, false);
            Debug.RegisterDebugKey(Debug.KeyModifier.ControlAlt, Keys.I, LiveEditor.AlignIsometric, null, DebugAction.Source.Code, LiveEditor.DebugKeyMap, false);
            Debug.RegisterDebugKey(Debug.KeyModifier.Control, Keys.W, LiveEditor.TogglePhysicalEditor, null, DebugAction.Source.Code, LiveEditor.DebugKeyMap, false);
            Debug.RegisterDebugKey(Debug.KeyModifier.Control, Keys.G, LiveEditor.OpenGoToBox, null, DebugAction.Source.Code, LiveEditor.DebugKeyMap, false);
            Debug.RegisterDebugKey(Debug.KeyModifier.Control, Keys.Q, LiveEditor.GrabTemplate, null, DebugAction.Source.Code, LiveEditor.DebugKeyMap, false);
            Debug.RegisterDebugKey(Debug.KeyModifier.Shift, Keys.Q, LiveEditor.ApplyTemplate, null, DebugAction.Source.Code, LiveEditor.DebugKeyMap, false);
            Debug.RegisterDebugKey(Debug.KeyModifier.ControlShift, Keys.G, LiveEditor.GoToClipboard, null, DebugAction.Source.Code, LiveEditor.DebugKeyMap, false);
            Debug.RegisterDebugKey(Debug.KeyModifier.None, Keys.F, LiveEditor.CenterCameraOnSelection, null, DebugAction.Source.Code, LiveEditor.DebugKeyMap, false);
            Debug.RegisterDebugKey(Debug.KeyModifier.Alt, Keys.G, LiveEditor.CycleDrawGrid, null, DebugAction.Source.Code, LiveEditor.DebugKeyMap, false);
            Debug.RegisterDebugKey(Debug.KeyModifier.Alt, Keys.S, LiveEditorDrawing.ToogleDrawSortingIssues, null, DebugAction.Source.Code, LiveEditor.DebugKeyMap, false);
            Debug.RegisterDebugKey(Debug.KeyModifier.Alt, Keys.E, LiveEditor.LaunchEditor, null, DebugAction.Source.Code, LiveEditor.DebugKeyMap, false);
            Debug.RegisterDebugKey(Debug.KeyModifier.None, Keys.R, LiveEditor.ToggleRuler, null, DebugAction.Source.Code, LiveEditor.DebugKeyMap);
            Debug.RegisterDebugKey(Debug.KeyModifier.Control, Keys.F7, LiveEditor.SetTimeLapseCameraSettings, null, DebugAction.Source.Code, LiveEditor.DebugKeyMap, false);
            Debug.RegisterDebugKey(Debug.KeyModifier.Control, Keys.F12, LiveEditor.GotoDataDefinition, null, DebugAction.Source.Code, LiveEditor.DebugKeyMap, false);
            Debug.RegisterDebugKey(Debug.KeyModifier.ControlShift, Keys.F7, LiveEditor.RestoreTimeLapseCameraSettings, null, DebugAction.Source.Code, LiveEditor.DebugKeyMap, false);
            
            // Registered without the DebugKeyMap argument, unlike the keyboard bindings above it.
            Debug.RegisterDebugKey(Debug.KeyModifier.ControlShift, Keys.R, LiveEditor.InvalidateTextures, null, DebugAction.Source.Code);

            // The mouse-button bindings below are also registered without DebugKeyMap; wheel steps
            // and middle clicks with Ctrl, Alt or Shift adjust scale, draw group, color, parallax
            // and angle of the selection.
            Debug.RegisterDebugMouseButton(Debug.KeyModifier.Control, MouseButtons.Middle, LiveEditor.ResetSelectionScale, null, null, DebugAction.Source.Code);
            Debug.RegisterDebugMouseButton(Debug.KeyModifier.ControlShift, MouseButtons.WheelDown, LiveEditor.SelectionGroupDown, null, null, DebugAction.Source.Code);
            Debug.RegisterDebugMouseButton(Debug.KeyModifier.ControlShift, MouseButtons.WheelUp, LiveEditor.SelectionGroupUp, null, null, DebugAction.Source.Code);
            Debug.RegisterDebugMouseButton(Debug.KeyModifier.ControlShift, MouseButtons.Middle, LiveEditor.SelectionGroupStanding, null, null, DebugAction.Source.Code);
            Debug.RegisterDebugMouseButton(Debug.KeyModifier.Alt, MouseButtons.WheelDown, LiveEditor.ColorSelectionDown, null, null, DebugAction.Source.Code);
            Debug.RegisterDebugMouseButton(Debug.KeyModifier.Alt, MouseButtons.WheelUp, LiveEditor.ColorSelectionUp, null, null, DebugAction.Source.Code);
            Debug.RegisterDebugMouseButton(Debug.KeyModifier.Alt, MouseButtons.Middle, LiveEditor.ResetSelectionColor, null, null, DebugAction.Source.Code);
            Debug.RegisterDebugMouseButton(Debug.KeyModifier.ShiftAlt, MouseButtons.WheelDown, LiveEditor.SelectionParallaxDown, null, null, DebugAction.Source.Code);
            Debug.RegisterDebugMouseButton(Debug.KeyModifier.ShiftAlt, MouseButtons.WheelUp, LiveEditor.SelectionParallaxUp, null, null, DebugAction.Source.Code);
            Debug.RegisterDebugMouseButton(Debug.KeyModifier.ShiftAlt, MouseButtons.Middle, LiveEditor.SelectionParallaxReset, null, null, DebugAction.Source.Code);
            Debug.RegisterDebugMouseButton(Debug.KeyModifier.ControlAlt, MouseButtons.Middle, LiveEditor.SelectionAngleReset, null, null, DebugAction.Source.Code);
            #endregion
        }

        /// <summary>
        /// Keeps one entry per thing id, holding the property name and value of that thing's latest
        /// change; later calls overwrite earlier ones. ClearSelection, Undo and Redo empty it.
        /// </summary>
        public static void RecordLastValueChanged(Thing thing, string valueName, object value)
        {
            LastValueChanged[thing.Id] = new Tuple<string, object>(valueName, value);
        }

        /// <summary>
        /// Replaces the pristine list with a newly constructed MapThingGroup for each group passed
        /// in, in the same order; calling it with an empty list leaves the pristine list empty.
        /// </summary>
        public static void RecordThingGroups(List<MapThingGroup> originalGroups, bool loadVisibility = false)
        {
            PristineMapThingGroups.Clear();

            foreach (MapThingGroup originalGroup in originalGroups)
            {
                MapThingGroup newGroup = new MapThingGroup(originalGroup);
                PristineMapThingGroups.Add(newGroup);
            }
        }

        /// <summary>
        /// Puts back the Visible flags captured by RecordVisibility, but only while editing and
        /// only if the loaded map has the same name as the one recorded. Things whose ids were not
        /// recorded keep their current visibility.
        /// </summary>
        public static void RestoreVisibility()
        {
            if (!ConfigOptions.EditingMode)
            {
                return;
            }

            // A different map name means the saved flags belong to another map, so nothing is
            // applied.
            if (World.getMap().Data.Name != _prevVisibleMap)
            {
                return;
            }

            List<MapThing> activeThings = World.GroupManager.GetAllThings();
            if (activeThings != null)
            {
                foreach (MapThing thing in activeThings)
                {
                    bool value;
                    if (_prevVisibleValues.TryGetValue(thing.Id, out value))
                    {
                        thing.Visible = value;

                        // The map record is updated even when no live Thing exists for the id;
                        // only live things need SyncThingToMapThing to show the change.
                        Thing activeThing = World.GetActiveThing(thing.Id);
                        if (activeThing != null)
                        {
                            SyncThingToMapThing(activeThing);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Replaces every pristine entry with the same id by a new group built from the one passed
        /// in; when no id matches, nothing is added.
        /// </summary>
        public static void UpdateThingGroup(MapThingGroup group)
        {
            for (int i = 0; i < PristineMapThingGroups.Count; i++)
            {
                MapThingGroup candidate = PristineMapThingGroups[i];
                if (candidate.Id == group.Id)
                {
                    PristineMapThingGroups[i] = new MapThingGroup(group);
                }
            }
        }

        /// <summary>
        /// Creates the group in the world's group manager and adds that same returned object to the
        /// pristine list, unlike RecordThingGroups, which stores newly constructed groups.
        /// </summary>
        public static MapThingGroup AddNewThingGroup(string groupName)
        {
            MapThingGroup newGroup = World.GroupManager.Add(groupName);
            PristineMapThingGroups.Add(newGroup);

            // The tool's group view is refreshed on the next debounced send.
            RequestSendMapData();
            
            return newGroup;
        }

        /// <summary>
        /// Linear search by id; -1 when the group is not in the pristine list. SelectionGroupUp
        /// adds one to this, so a thing in an unknown group moves to index 0.
        /// </summary>
        public static int GetPristineGroupIndex(MapThingGroupId groupId)
        {
            for (int i = 0; i < PristineMapThingGroups.Count; i++)
            {
                MapThingGroup checkGroup = PristineMapThingGroups[i];
                if (checkGroup.Id == groupId)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Stores the map name and each thing's Visible flag by id. With no things at all the old
        /// flag table is kept while the map name is still updated, so a later RestoreVisibility can
        /// apply stale flags by id.
        /// </summary>
        public static void RecordVisibility()
        {
            _prevVisibleMap = World.getMap().Data.Name;
            List<MapThing> activeThings = World.GroupManager.GetAllThings();
            if (activeThings != null && activeThings.Count > 0)
            {
                _prevVisibleValues.Clear();
                foreach (MapThing thing in activeThings)
                {
                    _prevVisibleValues[thing.Id] = thing.Visible;
                }
            }
        }

        /// <summary>
        /// Returns the editor to its state before editing started; ToggleEditingMode calls it when
        /// editing is switched off.
        /// </summary>
        public static void Reset()
        {
            Initialized = false;
            s_originalTextBoxText = null;
            s_editingTextBox = null;
            s_editingTextBoxCaretPosition = 0;
            // Forces the pick quad tree to be rebuilt on the next selection query, since the
            // things it indexed may be gone.
            s_shouldRebuildQuadTree = true;
            SelectedThings.Clear();
            Moving = false;
            // -1 marks the shift-drag direction as unlocked.
            MovingIsoAngle = -1f;
            MovingIsoStartLocation = Vector2.Zero;
            Rotating = false;
            Scaling = false;
            Elevating = false;
            // With -1, GetNextId relies on the group manager's highest id and the clipboard alone.
            s_lastId = -1;
            SpawnSelected = false;
            RulerStartPoint = Vector2.Zero;
            BlockPropertyUndoPoints = false;
            UnsavedChanges = false;
            // Leaving while a save's capture is pending ends it, so the game gets its view back.
            if (SaveTimer > 0f || ThumbnailTimer > 0f)
                EndThumbnailCapture();

            // Resets the editor link; action history is cleared below while selection history only
            // gets its cap set.
            LiveEditorServer.Reset();
            ActionHistory.Clear();
            // Caps both histories at 999 entries.
            ActionHistory.MaxItems = 999;
            SelectionHistory.MaxItems = 999;

            // Autosave and time-lapse countdowns restart from the configured intervals, so a fresh
            // session does not save at once.
            _nextAutoSaveTime = ConfigOptions.EditorAutoSaveInterval;
            _nextTimeLapseSaveTime = ConfigOptions.EditorTimeLapseInterval;
        }

        /// <summary>
        /// Called by HandleInput on the first editing frame after Initialized was cleared; it
        /// prepares the camera, player and world for editing and tells the tool editing has begun.
        /// </summary>
        static private void StartLiveEditing()
        {
            // Camera setup
            ConfigOptions.UseMouse = true;
            // The first player unit, if it has a life component, is made invulnerable so gameplay
            // cannot interrupt editing.
            PlayerUnit playerUnit = PlayerManager.GetFirstPlayerUnit();
            if (playerUnit != null && playerUnit.Life != null)
            {
                playerUnit.Life.SetInvulnerable();
            }
            // The camera's goal is read before ClearTether so the camera can be sent there again
            // once it no longer follows the player.
            Vector2 currentGoal = Camera.GetMoveGoalLocation();
            Camera.ClearTether(true);
            Camera.moveTo(currentGoal);
            // The world keeps updating while the game window is not focused, which lets the
            // external tool drive edits.
            ConfigOptions.RequireFocusToUpdate = false;

            // Gameplay management
            World.unpause();
            
            // Map Data
            RequestSendMapData();
            // The map data request above is debounced, so this start message is sent before the
            // map JSON.
            LiveEditorServer.SendData("LiveEditingStarted");

            // Map saving
            string filePath = Map.getFullName(World.getMap().Data.Name);
            FileInfo mapFileInfo = new FileInfo(filePath);
            bool isReadOnly = mapFileInfo.IsReadOnly;

            // Activate All Things
            World.ActivateAllInactiveMapThings();

            // Set last, after setup, so HandleInput runs setup only once per editing session.
            Initialized = true;
        }

        /// <summary>
        /// False until StartLiveEditing finishes and again after Reset.
        /// </summary>
        static public bool Initialized
        {
            get;
            private set;
        }

        /// <summary>
        /// Per-thing record of the latest property change, keyed by thing id and filled by
        /// RecordLastValueChanged.
        /// </summary>
        static public Dictionary<int, Tuple<string, object>> LastValueChanged = new Dictionary<int, Tuple<string, object>>();
        /// <summary>
        /// Map name and per-id visibility flags captured by RecordVisibility for RestoreVisibility.
        /// </summary>
        static private string _prevVisibleMap = null;
        static private Dictionary<int, bool> _prevVisibleValues = new Dictionary<int, bool>();

        /// <summary>
        /// Flips editing mode; turning it off resets all editor state, so turning it on again
        /// starts a new editing session on the next HandleInput.
        /// </summary>
        public static void ToggleEditingMode()
        {
            ConfigOptions.EditingMode = !ConfigOptions.EditingMode;
            // Leaving resets the editor so the next toggle starts live editing again.
            if (!ConfigOptions.EditingMode)
                Reset();
        }

        /// <summary>
        /// Flips the markup setting and makes every text box of every text thing re-read its text
        /// so the change shows at once.
        /// </summary>
        public static void ToggleParseTextMarkup()
        {
            ConfigOptions.ParseTextMarkup = !ConfigOptions.ParseTextMarkup;

            foreach (Thing thing in World.GetSystem(World.System.Text).Things)
            {
                List<GUIComponentTextBox> textBoxes = thing.Text.TextBoxes;
                foreach (GUIComponentTextBox textBox in textBoxes)
                {
                    textBox.ReReadText();
                }
            }
        }

        /// <summary>
        /// Runs leaveAction directly when nothing is unsaved; otherwise shows a confirm dialog, and
        /// leaveAction runs only if the user confirms.
        /// </summary>
        public static void AttemptLeave(Action leaveAction)
        {
            if (!UnsavedChanges)
            {
                leaveAction();
                return;
            }

            ExitConfirmDialog confirmDialog = new ExitConfirmDialog(App.GetScreenManager(), "Are you sure you wish to leave this map?");
            confirmDialog.Title = "Unsaved Changes!";
            confirmDialog.OnConfirmButton += () => leaveAction();
            App.GetScreenManager().AddScreen(confirmDialog);
        }

        /// <summary>
        /// Ctrl+S. When a text box is being edited, this saves only that text into content files
        /// and returns without saving the map; otherwise it saves the map if there are unsaved
        /// changes and starts the thumbnail capture.
        /// </summary>
        public static void SaveLiveEdits()
        {
            if (s_editingTextBox != null)
            {
                // Nothing is written when the text has not changed since it was picked or last
                // saved.
                if (s_originalTextBoxText != s_editingTextBox.RawText)
                {
                    bool textOverwritten = false;

                    // Searches every Lua script under the content Scripts folder and then every
                    // game data file under Game; OverwriteText changes at most the first file in
                    // each list that contains the original text.
                    string[] scriptFiles = Directory.GetFiles(GameDataManager.ContentDirectory + "\\Scripts", "*.lua", SearchOption.AllDirectories);
                    if (OverwriteText(scriptFiles, s_originalTextBoxText, s_editingTextBox.RawText))
                    {
                        textOverwritten = true;
                    }

                    string[] gameFiles = Directory.GetFiles(GameDataManager.ContentDirectory + "\\Game", "*.sjson", SearchOption.AllDirectories);
                    if (OverwriteText(gameFiles, s_originalTextBoxText, s_editingTextBox.RawText))
                    {
                        textOverwritten = true;
                    }

                    // The baseline only advances when a file was written; if the original text was
                    // not found anywhere, the next save searches for it again.
                    if (textOverwritten)
                    {
                        s_originalTextBoxText = s_editingTextBox.RawText;
                    }
                }
                return;
            }

            // A map save happens only with unsaved changes. The thumbnail capture is prepared even
            // when AttemptMapSave only opens the lock dialog.
            if (UnsavedChanges)
            {
                AttemptMapSave(null, null, true, true);
                PrepCreateThumbnail();
                // HandleInput counts this down before taking the thumbnail, with all other input
                // blocked meanwhile.
                SaveTimer = .1f;
            }
        }

        /// <summary>
        /// Saves to filePath, or to the loaded map's default path when none is given. With
        /// checkForLock set and either the map file or its thing text file read-only, it shows a
        /// lock dialog and returns without saving; the save then happens from the dialog's buttons.
        /// </summary>
        static private void AttemptMapSave(string filePath = null, string extraExtension = null, bool markSaved = true, bool checkForLock = true)
        {
            MapData mapData = World.getMap().Data;
            if (string.IsNullOrEmpty(filePath))
            {
                filePath = Map.getFullName(mapData.Name);
            }

            if (checkForLock)
            {
                FileInfo mapTextInfo = new FileInfo(filePath);
                // The thing text file sits next to the map file with the extension swapped, for
                // example a map file named Town.map_text pairs with Town.thing_text.
                string thingTextFilePath = Path.ChangeExtension(filePath, ".thing_text");
                FileInfo thingTextInfo = new FileInfo(thingTextFilePath);

                if (mapTextInfo.IsReadOnly || thingTextInfo.IsReadOnly)
                {
                    ExitConfirmDialog dialog = new ExitConfirmDialog(App.GetScreenManager(), "SVN Lock needed to save map.  Try to get it?");
                    dialog.Title = "Missing SVN Lock!";

                    // Tries to lock one file, optionally taking an existing lock from another
                    // holder. On a failure that allows retrying it opens HandleLockFailure; any
                    // failure returns false and the save stops.
                    bool TryGetLock(string lockFilePath, bool stealLock)
                    {
                        string lockMessage;
                        PlatformService.SVNLockResult lockResult = PlatformService.TryGetSVNLock(lockFilePath, out lockMessage, stealLock);
                        if (lockResult == PlatformService.SVNLockResult.Success)
                        {
                            return true;
                        }

                        if (lockResult == PlatformService.SVNLockResult.FailureWithRetryPrompt)
                        {
                            HandleLockFailure(filePath, extraExtension, markSaved, checkForLock, lockMessage);
                        }
                        return false;
                    }

                    // Closes the dialog first, then locks only the files that were read-only at
                    // check time, stopping at the first failed lock; the save runs only after
                    // every needed lock succeeds.
                    void LockAndSave(bool stealLock)
                    {
                        dialog.ExitScreen();

                        if (mapTextInfo.IsReadOnly && !TryGetLock(filePath, stealLock))
                        {
                            return;
                        }

                        if (thingTextInfo.IsReadOnly && !TryGetLock(thingTextFilePath, stealLock))
                        {
                            return;
                        }

                        DoMapSave(filePath, extraExtension, markSaved);
                    }

                    // Confirm tries a normal lock; the option button, relabelled Steal Lock and
                    // laid out from the dialog file, takes the lock from another holder.
                    dialog.OnConfirmButton += () => LockAndSave(false);
                    dialog.setOptionText("Steal Lock");
                    dialog.Load("Content\\Game\\GUI\\SVNLockDialog.sjson");
                    dialog.OnOptionButton += () => LockAndSave(true);
                    App.GetScreenManager().AddScreen(dialog);
                    return;
                }
            }

            DoMapSave(filePath, extraExtension, markSaved);
        }

        /// <summary>
        /// Shows the lock failure message; retry closes the dialog and runs AttemptMapSave again
        /// with the same arguments, which repeats the read-only check and may show the lock dialog
        /// again.
        /// </summary>
        static private void HandleLockFailure(string filePath, string extraExtension, bool markSaved, bool checkForLock, string lockMessage)
        {
            ExitConfirmDialog retryDialog = new ExitConfirmDialog(App.GetScreenManager(), lockMessage);
            retryDialog.Title = "Locking Failed";
            retryDialog.OnConfirmButton += () =>
            {
                retryDialog.ExitScreen();
                AttemptMapSave(filePath, extraExtension, markSaved, checkForLock);
            };
            retryDialog.OnCancelButton += () =>
            {
                retryDialog.ExitScreen();
            };
            App.GetScreenManager().AddScreen(retryDialog);
        }

        /// <summary>
        /// Writes the thing file and then the map file. The pristine groups are attached only for
        /// the map write, and the loaded map's groups are put back afterwards, so the live map
        /// data never keeps them and a restart still builds its groups.
        /// </summary>
        static private void DoMapSave(string filePath = null, string extraExtension = null, bool markSaved = true)
        {
            // Writes the thing text from every MapThing the group manager knows, then the map
            // text, using the shared serializer for both.
            MapData mapData = World.getMap().Data;
            List<MapThing> allMapThings = World.GroupManager.GetAllThings();
            mapData.SaveThingText(MapData.Serializer, allMapThings, filePath, extraExtension);

            // The loaded group list is held so it can be put back after writing the pristine
            // groups.
            List<MapThingGroup> loadedGroups = mapData.ThingGroups;
            mapData.ThingGroups = PristineMapThingGroups;
            foreach (MapThingGroup group in mapData.ThingGroups)
            {
                // Counts are zeroed on the pristine groups themselves, so the saved file holds
                // zeros; SendMapData recomputes them each time it sends.
                group.NumThings = 0;
                group.NumThingsSelectable = 0;
                group.NumThingsVisible = 0;
                group.NumThingsFrozen = 0;
                group.NumSelectedAsLogic = 0;
                group.NumSelectedAsDraw = 0;
            }

            mapData.SaveMapText(MapData.Serializer, filePath, extraExtension);
            mapData.ThingGroups = loadedGroups;

            // Backups pass false, so an autosave never clears UnsavedChanges.
            if (markSaved)
            {
                UnsavedChanges = false;
            }
        }

        /// <summary>
        /// Writes a timestamped backup into a Backups folder under the default map path without
        /// lock checks and without marking the map saved, then deletes the oldest backup files
        /// beyond the configured count.
        /// </summary>
        static private void DoMapAutoSave()
        {
            MapData mapData = World.getMap().Data;
            string backupFilePath = Path.Combine(MapData.getDefaultMapPath(), "Backups", mapData.Name + ".map_text");
            string backupDirectory = Path.GetDirectoryName(backupFilePath);
            // Month, day, hour, minute and second go into an extra extension, so backups made in
            // different seconds do not overwrite each other.
            string timeStamp = DateTime.Now.ToString("MM-dd-H-mm-ss");

            // The Backups folder is created on first use.
            if (!Directory.Exists(backupDirectory))
            {
                Directory.CreateDirectory(backupDirectory);
            }

            AttemptMapSave(backupFilePath, "." + timeStamp, false, false);

            try
            {
                // Each backup writes a map and a thing file
                int maxBackupFiles = 2 * ConfigOptions.EditorAutoSaveBackups;
                string[] backupFiles = Directory.GetFiles(backupDirectory);
                // Pruning starts once the folder holds at least the limit; for example 23 files
                // with a limit of 20 deletes the 3 oldest, and exactly 20 deletes none.
                if (backupFiles.Length >= maxBackupFiles)
                {
                    DateTime[] creationTimes = new DateTime[backupFiles.Length];
                    for (int i = 0; i < backupFiles.Length; i++)
                    {
                        creationTimes[i] = File.GetCreationTime(backupFiles[i]);
                    }

                    // Oldest first
                    Array.Sort(creationTimes, backupFiles);
                    for (int i = 0; i < backupFiles.Length - maxBackupFiles; i++)
                    {
                        File.Delete(backupFiles[i]);
                    }
                }
            }
            catch (Exception e)
            {
                // Errors while pruning are logged and not rethrown; the backup itself was already
                // written before this block.
                Log.Error("Autosave failed: " + e.Message);
                Log.Error(e.StackTrace);
            }
        }

        /// <summary>
        /// Frames the camera on the map's main play area for the thumbnail and hides overlays. Only
        /// visible, world-space, root things with collision, parallax exactly 1 and first group
        /// named Standing count, and the camera is fitted to the union of their draw bounds.
        /// </summary>
        static private void PrepCreateThumbnail()
        {
            float minX = float.MaxValue;
            float minY = float.MaxValue;
            float maxX = float.MinValue;
            float maxY = float.MinValue;

            foreach (Thing thing in World.s_activeThings.Values)
            {
                // A thing at exactly Vector2.Zero, an attached thing, or one on a parallax layer
                // is left out of the framing bounds.
                if (thing.isVisible() && thing.IsPhysicallyVisible() && !thing.UseScreenLocation && thing.Location != Vector2.Zero
                    && thing.MapThing != null && thing.MapThing.AttachToID <= 0 && thing.MapThing.Collision
                    && thing.MapThing.ParallaxAmount == 1f && thing.getFirstGroupName() == "Standing")
                {
                    Rectangle thingBounds = thing.Anim.GetDrawBounds(thing.Location, 0f, 1f);
                    if (thingBounds.Left < minX)
                    {
                        minX = thingBounds.Left;
                    }
                    if (thingBounds.Right > maxX)
                    {
                        maxX = thingBounds.Right;
                    }
                    if (thingBounds.Top < minY)
                    {
                        minY = thingBounds.Top;
                    }
                    if (thingBounds.Bottom > maxY)
                    {
                        maxY = thingBounds.Bottom;
                    }
                }
            }

            // The current camera is saved so EndThumbnailCapture can return to it.
            _preThumbnailCameraLocation = Camera.getLocation();
            _preThumbnailCameraZoom = Camera.Zoom;

            Rectangle mapBounds = new Rectangle((int)minX, (int)minY, (int)(maxX - minX), (int)(maxY - minY));
            // The smaller of the two ratios makes the whole box fit. For a 1920 by 1080 screen and
            // bounds 3840 by 1080, zoomX is 0.5 and zoomY is 1, so zoom 0.5 is used.
            float zoomX = (float)Camera.WIDTH / (float)mapBounds.Width;
            float zoomY = (float)Camera.HEIGHT / (float)mapBounds.Height;
            Camera.setZoom(MathHelper.Min(zoomX, zoomY));
            Camera.moveTo(Functions.getVector2(mapBounds.Center));

            ConfigOptions.ShowUIAnimations = false;
            // Forces debug drawing off in the capture, marking obstacles and units for update if
            // that changed.
            EnableBlockDebugDraw();
            _preThumbnailDebugMessages = ConfigOptions.DebugMessages;
            ConfigOptions.DebugMessages = false;
            _preThumbnailDebugDraw = ConfigOptions.DebugDraw;
            ConfigOptions.DebugDraw = false;
            _preThumbnailPerfDashWarnings = ConfigOptions.PerfDashWarnings;
            ConfigOptions.PerfDashWarnings = false;
            // The hover candidate is dropped during the capture.
            ClosestPossibleSelection = null;
        }

        /// <summary>
        /// Gives back the view and the displays PrepCreateThumbnail took for the capture.
        /// </summary>
        static private void EndThumbnailCapture()
        {
            // Both timers are cleared, so HandleInput stops treating input as a capture; Reset
            // also calls this when editing ends mid-capture. UI animations are turned on rather
            // than restored to an earlier value.
            SaveTimer = 0f;
            ThumbnailTimer = 0f;
            ConfigOptions.ShowUIAnimations = true;
            ConfigOptions.PerfDashWarnings = _preThumbnailPerfDashWarnings;
            ConfigOptions.DebugMessages = _preThumbnailDebugMessages;
            ConfigOptions.DebugDraw = _preThumbnailDebugDraw;
            Camera.moveTo(_preThumbnailCameraLocation);
            Camera.setZoom(_preThumbnailCameraZoom);
        }

        /// <summary>
        /// Requests a 640 by 360 screenshot saved as the map name plus _Thumbnail in the default
        /// map folder.
        /// </summary>
        static private void CreateThumbnail()
        {
            MapData mapData = World.getMap().Data;
            string thumbnailName = mapData.Name + "_Thumbnail";
            string thumbnailPath = MapData.getDefaultMapPath();
            thumbnailPath = Path.Combine(thumbnailPath, thumbnailName);
            // The cached thumbnail texture, keyed by the path without extension, is invalidated
            // first so it reloads from the new file.
            AssetManager.InvalidateTexture(thumbnailPath);
            thumbnailPath += ".png";
            App.Instance.RequestScreenshot(thumbnailPath, false, ThumbnailWidth, ThumbnailHeight, false);
        }

        /// <summary>
        /// Requests a 1920 by 1080 screenshot under the user data folder, in MapTimeLapse and then
        /// a folder per map, when time-lapse is enabled.
        /// </summary>
        static private void CreateTimeLapseScreenshot()
        {
            if (ConfigOptions.EnableEditorTimeLapse)
            {
                MapData mapData = World.getMap().Data;
                // Slashes from the local date become dashes and colons from the local time become
                // underscores, so the name is a valid file name; two-digit seconds separate shots
                // taken in the same minute.
                string fileName = mapData.Name + "_" + DateTime.Now.ToShortDateString().Replace('/', '-') + "_" + DateTime.Now.ToShortTimeString().Replace(':', '_') + "_" + DateTime.Now.Second.ToString("D2") + ".png";
                string filePath = Path.Combine(PlatformService.GetUserDataPath(), "MapTimeLapse", mapData.Name, fileName);
                App.Instance.RequestScreenshot(filePath, false, 1920, 1080, false);
            }
        }

        /// <summary>
        /// Stores the current camera position and zoom in the map data as the time-lapse viewpoint;
        /// the map is marked unsaved because these values are saved with it.
        /// </summary>
        static private void SetTimeLapseCameraSettings()
        {
            MapData mapData = World.getMap().Data;
            Vector2 cameraLocation = Camera.getLocation();
            mapData.TimeLapseCameraZoom = Camera.Zoom;
            mapData.TimeLapseCameraLocation = cameraLocation;
            MarkUnsaved();
        }

        /// <summary>
        /// Moves the camera to the stored time-lapse viewpoint.
        /// </summary>
        static private void RestoreTimeLapseCameraSettings()
        {
            MapData mapData = World.getMap().Data;
            Camera.setZoom(mapData.TimeLapseCameraZoom);
            Camera.moveTo(mapData.TimeLapseCameraLocation);
        }

        /// <summary>
        /// Moves the camera to the stored viewpoint, hides overlays and starts TimeLapseTimer;
        /// HandleInput then takes the shot and restores everything.
        /// </summary>
        static private void PrepTimeLapseScreenshot()
        {
            if (ConfigOptions.EnableEditorTimeLapse)
            {
                _preTimeLapseScreenshotCameraLocation = Camera.getLocation();
                _preTimeLapseScreenshotCameraZoom = Camera.Zoom;
                TimeLapseTimer = .1f;

                MapData mapData = World.getMap().Data;
                Camera.moveTo(mapData.TimeLapseCameraLocation);
                Camera.setZoom(mapData.TimeLapseCameraZoom);

                ConfigOptions.ShowUIAnimations = false;
                EnableBlockDebugDraw();
                _preThumbnailDebugMessages = ConfigOptions.DebugMessages;
                ConfigOptions.DebugMessages = false;
                _preThumbnailDebugDraw = ConfigOptions.DebugDraw;
                ConfigOptions.DebugDraw = false;
                _preThumbnailPerfDashWarnings = ConfigOptions.PerfDashWarnings;
                ConfigOptions.PerfDashWarnings = false;
                _preThumbnailDrawExtents = ConfigOptions.DrawExtents;
                // Extents are switched off through ToggleExtents only when they are on, and the
                // prior state is kept so the restore can switch them back.
                if (ConfigOptions.DrawExtents)
                {
                    DebugFunctions.ToggleExtents();
                }
            }
        }

        /// <summary>
        /// Per-frame editor input. Returns false at once when editing is off, no map is loaded, or
        /// a non-gameplay screen is open. Otherwise returns true when a hotkey fired, a capture is
        /// running, a box select, gesture or debug query took the input, or a text box consumed
        /// keys; moves and most selection changes return false.
        /// </summary>
        public static bool HandleInput(InputHandler input, float elapsedSeconds)
        {
            #region Early Out
            if (!ConfigOptions.EditingMode)
            {
                // Leaving editing mode also ends any debug-drawing block.
                LiveEditorDrawing.BlockDebugDrawing = false;
                return false;
            }

            if (World.getMap() == null)
            {
                return false;
            }

            // The first editing frame runs setup before any input is processed.
            if (!Initialized)
            {
                StartLiveEditing();
            }
            #endregion

            // The light overlay shows only while L is held, read from both the game input and the
            // platform key state.
            LiveEditorDrawing.DrawLightOverlay = input.IsKeyDown(Keys.L) || PlatformService.IsKeyDown(Keys.L.ToString());

            bool previousBlockDebugDrawing = LiveEditorDrawing.BlockDebugDrawing;
            
            // Holding Space hides debug drawing; during a capture the captures keep it forced on,
            // so Space is not read.
            if (SaveTimer <= 0f && ThumbnailTimer <= 0f && TimeLapseTimer <= 0f)
            {
                LiveEditorDrawing.BlockDebugDrawing = input.IsKeyDown(Keys.Space) || PlatformService.IsKeyDown(Keys.Space.ToString());
            }

            // Obstacles and units are marked for update whenever the block toggles, since their
            // debug visuals change.
            if(LiveEditorDrawing.BlockDebugDrawing != previousBlockDebugDrawing)
            {
                ObstacleManager.MarkAllForUpdate();
                UnitManager.MarkAllForUpdate();
            }

            // The L and Space checks above still run while another screen is open; everything
            // below is skipped.
            if (App.GetScreenManager().HasNonGameplayScreen())
            {
                return false;
            }

            #region Debug Key Bindings
            // Hotkeys come before the capture steps, so hotkeys still fire during a pending
            // capture.
            if (Debug.HandleDebugKeys(input, elapsedSeconds, LiveEditor.DebugKeyMap, true))
            {
                return true;
            }
            #endregion

            #region Screen Capture
            // Save capture: once SaveTimer crosses zero the thumbnail screenshot is requested and
            // ThumbnailTimer starts.
            if (SaveTimer > 0)
            {
                SaveTimer -= elapsedSeconds;
                if (SaveTimer <= 0)
                {
                    CreateThumbnail();
                    ThumbnailTimer = .1f;
                }
                return true;
            }

            // Time-lapse capture: first the delay before the shot, then the camera and display
            // restore.
            if (ConfigOptions.EnableEditorTimeLapse)
            {
                if (TimeLapseTimer > 0)
                {
                    TimeLapseTimer -= elapsedSeconds;
                    if (TimeLapseTimer <= 0)
                    {
                        // Extents are set off directly here in addition to the toggle in
                        // PrepTimeLapseScreenshot.
                        ConfigOptions.DrawExtents = false;
                        CreateTimeLapseScreenshot();
                        TimeLapseCameraResetTimer = .1f;
                    }
                    return true;
                }
                else if (TimeLapseCameraResetTimer > 0)
                {
                    // The reset timer is zeroed at once, so the restore always runs on the first
                    // frame after the screenshot request.
                    TimeLapseCameraResetTimer = 0;
                    if (TimeLapseCameraResetTimer <= 0)
                    {
                        // Extents are toggled back only if they differ from the state saved before
                        // the shot.
                        if (ConfigOptions.DrawExtents != _preThumbnailDrawExtents)
                        {
                            DebugFunctions.ToggleExtents();
                        }

                        Camera.moveTo(_preTimeLapseScreenshotCameraLocation);
                        Camera.setZoom(_preTimeLapseScreenshotCameraZoom);
                        ConfigOptions.ShowUIAnimations = true;
                        ConfigOptions.PerfDashWarnings = _preThumbnailPerfDashWarnings;
                        ConfigOptions.DebugMessages = _preThumbnailDebugMessages;
                        ConfigOptions.DebugDraw = _preThumbnailDebugDraw;
                    }
                    return true;
                }
            }

            // After the thumbnail request, the view stays framed until ThumbnailTimer runs out.
            if (ThumbnailTimer > 0)
            {
                ThumbnailTimer -= elapsedSeconds;
                if (ThumbnailTimer <= 0)
                {
                    EndThumbnailCapture();
                }
                return true;
            }
            #endregion

            #region Changes Requested
            // The debounced sends fire once their 0.06 second countdown crosses zero.
            if (_sendSelectionDataRequested > 0)
            {
                _sendSelectionDataRequested -= elapsedSeconds;
                if (_sendSelectionDataRequested <= 0)
                {
                    SendSelectionData();
                }
            }
            if (_sendMapDataRequested > 0)
            {
                _sendMapDataRequested -= elapsedSeconds;
                if (_sendMapDataRequested <= 0)
                {
                    SendMapData();
                }
            }
            #endregion

            #region Recieve
            // The editor socket is polled three times per frame.
            for (int i = 0; i < 3; ++i)
            {
                LiveEditorServer.UpdateRecieveSocket();
            }
            #endregion

            #region Save
            // The autosave interval is read from config again after each backup, so a changed
            // setting applies from the next cycle.
            _nextAutoSaveTime -= elapsedSeconds;
            if (_nextAutoSaveTime < 0f)
            {
                DoMapAutoSave();
                _nextAutoSaveTime = ConfigOptions.EditorAutoSaveInterval;
            }
            
            if (ConfigOptions.EnableEditorTimeLapse)
            {
                _nextTimeLapseSaveTime -= elapsedSeconds;
                if (_nextTimeLapseSaveTime < 0f)
                {
                    PrepTimeLapseScreenshot();
                    _nextTimeLapseSaveTime = ConfigOptions.EditorTimeLapseInterval;
                }
            }
            // Attachment preview is tied to holding A, and only in attachment mode.
            if (ConfigOptions.AttachmentMode)
            {
                _attachmentModePreviewing = input.IsKeyDown(Keys.A) || PlatformService.IsKeyDown(Keys.A.ToString());
            }
            else
            {
                _attachmentModePreviewing = false;
            }
            #endregion

            #region Right-Click Debug Info
            // Right press: with Ctrl, sends the id, name and first group of every thing under the
            // cursor and blocks camera dragging until release; with Z, resets the selection's
            // elevation; otherwise closes the tool's thing-select box.
            if (input.WasMouseButtonPressed(MouseButtons.Right))
            {
                if (input.IsCtrlDown())
                {
                    string debugMessage = "PossibleSelections";
                    List<Thing> possibleSelections = GetPossibleSelections(input);
                    foreach (Thing thing in possibleSelections)
                    {
                        debugMessage += " " + thing.Id + " " + thing.GetName() + " " + thing.getFirstGroupName();
                    }

                    LiveEditorServer.SendData(debugMessage);
                    _rightMouseButtonNeedsRelease = true;
                    return true;
                }
                else if (input.IsKeyDown(Keys.Z))
                {
                    ResetSelectionElevation();
                }
                else
                {
                    LiveEditorServer.SendData("CloseThingSelectBox");
                }
            }
            #endregion

            #region Right-Click Camera Movement
            // Right-drag pans the camera by the cursor's offset from the press point, not from the
            // last frame, so panning speeds up the farther the cursor is dragged.
            Vector2 cameraDragChange = Vector2.Zero;
            if (_rightMouseButtonNeedsRelease)
            {
                // Wait for release
                if (input.IsMouseButtonDown(MouseButtons.Right) == false)
                {
                    _rightMouseButtonNeedsRelease = false;
                }
            }
            else if(input.IsMouseButtonDown(MouseButtons.Right))
            {
                // The anchor is set on press, or when a focus change cleared it while the button
                // was held.
                if(input.WasMouseButtonPressed(MouseButtons.Right) || _rightMouseButtonDownLocation == Vector2.Zero)
                {
                    _rightMouseButtonDownLocation = input.Cursor.Location;
                }

                cameraDragChange = new Vector2(input.Cursor.Location.X - _rightMouseButtonDownLocation.X, input.Cursor.Location.Y - _rightMouseButtonDownLocation.Y);
                // The offset is scaled by the configured speed and divided by zoom; at zoom 2 a
                // 100 pixel offset at speed 1 moves the camera 50 world units that frame.
                cameraDragChange *= ConfigOptions.EditorCameraScrollSpeed;
                cameraDragChange *= 1f / Camera.Zoom;
                Camera.move(cameraDragChange);
            }
            else if(input.WasMouseButtonReleased(MouseButtons.Right))
            {
                // Releasing at exactly the press location counts as a click on empty space and
                // clears the selection and spawn mode.
                if(input.Cursor.Location == _rightMouseButtonDownLocation)
                {
                    ActiveClearSelection();
                }
            }
            #endregion

            #region Changing Selection Bound Box (Left-Mouse + B/N)
            // Start drawing the Bound Box?
            if (input.WasMouseButtonPressed(MouseButtons.Left) && BoundBoxStart == Vector2.Zero)
            {
                // Left press while holding B starts a selecting box and N a deselecting box;
                // nothing else is processed that frame.
                if (input.IsKeyDown(Keys.B))
                {
                    ClosestPossibleSelection = null;
                    BoundBoxStart = input.Cursor.GetWorldLocation();
                    BoundBoxEnd = BoundBoxStart;
                    DeselectBoundBox = false;
                    return true;
                }
                else if (input.IsKeyDown(Keys.N))
                {
                    ClosestPossibleSelection = null;
                    BoundBoxStart = input.Cursor.GetWorldLocation();
                    BoundBoxEnd = BoundBoxStart;
                    DeselectBoundBox = true;
                    return true;
                }
            }

            // While a box is active the end follows the cursor each frame, and on release the box
            // is applied and both corners reset to zero.
            if (BoundBoxStart != Vector2.Zero)  // We were previously in Bound Box Mode
            {
                ClosestPossibleSelection = null;    // No thing is selected ... we are selecting many things
                BoundBoxEnd = input.Cursor.GetWorldLocation();

                if (!input.IsMouseButtonDown(MouseButtons.Left))
                {
                    // GetBoundBox gives fewer than three points for a zero-size box, and both
                    // apply methods then do nothing beyond the clear done by SelectInPolygon.
                    List<Vector2> polygonPoints = GetBoundBox();
                    if (DeselectBoundBox)
                    {
                        DeselectInPolygon(input, polygonPoints);
                    }
                    else
                    {
                        SelectInPolygon(input, polygonPoints);
                    }
                    BoundBoxStart = Vector2.Zero;
                    BoundBoxEnd = Vector2.Zero;
                }
                return true;
            }
            #endregion

            // Left-drag gestures are tested in order: Ctrl+Shift snaps, Ctrl+Alt rotates, Ctrl
            // alone scales, Z elevates. Ctrl appears in the first three, so this order decides
            // which one a combination triggers.
            if (input.IsMouseButtonDown(MouseButtons.Left))
            {
                #region Change Selection Location (Left-Shift)
                if (input.IsCtrlDown() && input.IsShiftDown())
                {
                    // Moving Selection onto nearby Geometric edges
                    ClosestPossibleSelection = null;
                    // The snap target is computed from the cursor; Vector2.Zero means no vertex to
                    // snap to, and nothing moves.
                    Vector2 mouseLocation = CursorManager.GetActiveCursor().GetWorldLocation();
                    Vector2 snapToLocation = GetSnapToLocation(mouseLocation, SelectedThings);
                    if (snapToLocation != Vector2.Zero)
                    {
                        // The average is taken once before moving, so every unfrozen thing shifts
                        // by the same amount and the selection keeps its shape; frozen things stay
                        // put.
                        Vector2 averageSelectedLocation = GetAverageSelectedLocation();
                        if (!Moving)
                        {
                            OnMapThingChangesStarted(SelectedThings);
                            Moving = true;
                        }
                        foreach (Thing selectedThing in SelectedThings)
                        {
                            if (!selectedThing.MapThing.Frozen)
                            {
                                Vector2 shift = snapToLocation - averageSelectedLocation;
                                selectedThing.MapThing.ShiftLocation(shift);
                                SyncThingToMapThing(selectedThing);
                            }
                        }
                    }

                    return true;
                }
                #endregion

                #region Change Selection Angle (Left-Ctrl + Alt)
                if (input.IsCtrlDown() && input.IsAltDown())
                {
                    // Rotate Thing
                    ClosestPossibleSelection = null;
                    // Rotation follows the cursor's angle around the selection's average location.
                    float angleToCursor = Functions.GetAngle(GetAverageSelectedLocation(), input.Cursor.GetWorldLocation());
                    if (!Rotating)
                    {
                        OnMapThingChangesStarted(SelectedThings);
                        _prevAngleToCursor = angleToCursor;
                        Rotating = true;
                    }

                    // A step is applied only once the cursor has swept more than the snapping
                    // angle. With snapping at 15 degrees and a 20 degree sweep, exactly 15 degrees
                    // is applied and the remaining 5 are dropped because the reference jumps to
                    // the cursor's angle; with snapping at 0 the whole sweep is applied.
                    float angleDiff = angleToCursor - _prevAngleToCursor;
                    if (Math.Abs(angleDiff) > MathHelper.ToRadians(ConfigOptions.EditorAngleSnapping))
                    {
                        if (ConfigOptions.EditorAngleSnapping > 0f)
                        {
                            if (angleDiff > 0)
                            {
                                angleDiff = MathHelper.ToRadians(ConfigOptions.EditorAngleSnapping);
                            }
                            else
                            {
                                angleDiff = -MathHelper.ToRadians(ConfigOptions.EditorAngleSnapping);
                            }
                        }

                        RotateSelection(angleDiff);

                        _prevAngleToCursor = angleToCursor;
                    }

                    return true;
                }
                #endregion

                #region Change Selection Scale (Left-Ctrl)
                if (input.IsCtrlDown())
                {
                    // Scale Thing
                    ClosestPossibleSelection = null;
                    // Scale follows vertical mouse movement since the last frame: the factor is 1
                    // minus the pixel change divided by 500, so moving up 10 pixels gives 1.02 and
                    // down 10 gives 0.98.
                    Vector2 yMouseDiff = input.Cursor.Location - input.Cursor.PrevLocation;
                    if (!Scaling)
                    {
                        OnMapThingChangesStarted(SelectedThings);
                        Scaling = true;
                    }
                    float scaleScalar = 1 + -yMouseDiff.Y / 500;
                    // Passes false because the snapshot was already taken when the gesture
                    // started.
                    ScaleSelection(scaleScalar, false);

                    return true;
                }
                #endregion

                #region Change Selection Elevation (Left-Z)
                if (input.IsKeyDown(Keys.Z))
                {
                    // Elevate Thing
                    ClosestPossibleSelection = null;
                    // Moving the mouse up by 10 pixels raises OffsetZ by 10; the snapshot is taken
                    // once at the start of the gesture.
                    Vector2 yMouseDiff = input.Cursor.Location - input.Cursor.PrevLocation;
                    if (!Elevating)
                    {
                        OnMapThingChangesStarted(SelectedThings);
                        Elevating = true;
                    }
                    float elevateDistance = -yMouseDiff.Y;
                    ElevateSelection(elevateDistance, false);

                    return true;
                }
                #endregion
            }

            // The hover candidate is found each frame and kept only under the conditions below.
            Thing closestThing = GetClosestPossibleSelection(input);

            // Selection matches hover
            if (SpawnSelected || input.IsCtrlDown() || input.IsAltDown() || input.IsKeyDown(Keys.B) || input.IsKeyDown(Keys.N))
            {
                // No hover target while spawning, with Ctrl or Alt held, or with the box keys
                // held.
                ClosestPossibleSelection = null;
            }
            else if (input.WasMouseButtonPressed(MouseButtons.Left) || Vector2.DistanceSquared(input.Cursor.Location, input.Cursor.PrevLocation) < 64f || ClosestPossibleSelection == closestThing)
            {
                // Hover is kept on a press, when the cursor moved less than 8 pixels since last
                // frame (64 is the squared distance), or when the candidate did not change; faster
                // movement onto a new thing clears it.
                ClosestPossibleSelection = closestThing;
            }
            else
            {
                ClosestPossibleSelection = null;
            }

            // Every left press closes the tool's thing-select box first.
            if (input.WasMouseButtonPressed(MouseButtons.Left))
            {
                LiveEditorServer.SendData("CloseThingSelectBox");
                // In spawn mode the click places the chosen asset at the cursor instead of
                // selecting.
                if (SpawnSelected)
                {
                    // Second Left Mouse button Click (selection)
                    SpawnNewThing();
                    return true;
                }

                // Stored so the release can tell a click from a drag for exclusive selection.
                _leftMouseButtonDownLocation = input.Cursor.Location;

                // Select Text Box
                foreach (Thing textThing in World.GetSystem(World.System.Text).Things)
                {
                    // Text boxes are checked before things: a visible box with text under the
                    // cursor, other than the one already being edited, becomes the edited box and
                    // the selection is cleared.
                    List<GUIComponentTextBox> textBoxes = textThing.Text.TextBoxes;
                    foreach (GUIComponentTextBox textBox in textBoxes)
                    {
                        if (!string.IsNullOrEmpty(textBox.RawText) && textBox != s_editingTextBox && textBox != null && textBox.IsPhysicallyVisible() && textBox.isUnderCursor())
                        {
                            s_editingTextBox = textBox;
                            s_originalTextBoxText = textBox.RawText;
                            s_editingTextBoxCaretPosition = s_editingTextBox.RawText.Length;
                            ClearSelection(true);
                            return false;
                        }
                    }
                }

                // Select Things
                if (ClosestPossibleSelection != null)
                {
                    // In attachment preview each selected obstacle is attached to the hovered
                    // obstacle; the selection itself is not changed.
                    if (_attachmentModePreviewing)
                    {
                        Obstacle attachTo = ClosestPossibleSelection as Obstacle;
                        if (attachTo != null)
                        {
                            foreach (Thing selectedThing in SelectedThings)
                            {
                                Obstacle selectedObstacle = selectedThing as Obstacle;
                                if (selectedObstacle != null)
                                {
                                    // Clicking a selected obstacle's own hover entry detaches it,
                                    // making it a root.
                                    if (attachTo == selectedObstacle)   // Tethering to self clears attachment (becomes root)
                                    {
                                        Detach(selectedObstacle.MapThing);
                                    }
                                    else if (!CheckCircularAttachment(selectedObstacle, attachTo.Id))
                                    {
                                        // The old attachment is removed first so the former
                                        // parent's child list drops this id; the circular check
                                        // refuses a parent that already descends from this
                                        // obstacle.
                                        Detach(selectedObstacle.MapThing);
                                        Attach(selectedObstacle.MapThing, attachTo.MapThing);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Exclusive Selection (Unless Shift is held)
                        if (SelectedThings.Contains(ClosestPossibleSelection))
                        {
                            // Shift-clicking a selected thing removes it, and outside attachment
                            // mode also removes its selected attachment tree.
                            if (input.IsShiftDown())
                            {
                                SelectedThings.Remove(ClosestPossibleSelection);

                                if (!ConfigOptions.AttachmentMode)
                                {
                                    Obstacle closestObstacle = ClosestPossibleSelection as Obstacle;
                                    if (closestObstacle != null)
                                    {
                                        RemoveAttachmentTree(closestObstacle);
                                    }
                                }

                                OnSelectionChanged();
                            }
                            else
                            {
                                // A plain click on a selected thing keeps the whole selection so
                                // it can be dragged; it is narrowed to that thing only if the
                                // button is released without moving.
                                _requestExclusiveSelect = true;
                            }
                        }
                        else
                        {
                            // Without Shift the new thing replaces the selection; with Shift it is
                            // added.
                            if (!input.IsShiftDown())
                            {
                                ClearSelection(true);
                            }

                            Select(ClosestPossibleSelection);

                            OnSelectionChanged();
                        }
                    }

                    // default to block editing page when you select something.
                    s_editingTextBox = null;
                    // Returns false after a selection change, so the frame ends here.
                    return false;
                }

                // No target, no textbox, clear selection
                ClearSelection(true);
            }
            else if (input.WasMouseButtonReleased(MouseButtons.Left))
            {
                // Exclusive select on a click without drag
                if (_requestExclusiveSelect && Vector2.Distance(_leftMouseButtonDownLocation, input.Cursor.Location) < 1f)
                {
                    // A release within 1 pixel of the press narrows the selection to the hover
                    // candidate.
                    ClearSelection(true);
                    Select(ClosestPossibleSelection);
                }

                _leftMouseButtonDownLocation = Vector2.Zero;
                _requestExclusiveSelect = false;
            }

            #region If Text Editing
            // While a text box is edited, key input goes to the box and the move code below is
            // skipped.
            if (s_editingTextBox != null)
            {
                // Editing stops if the box's owner is gone or disposed.
                if (s_editingTextBox.AttachedTo == null || s_editingTextBox.AttachedTo.IsDisposed == true)
                {
                    s_editingTextBox = null;
                    s_originalTextBoxText = null;
                    return false;
                }

                // Text is compared before and after input so only real changes are recorded.
                string prevText = s_editingTextBox.RawText;
                Debug.HandleTextInput(input, elapsedSeconds, s_editingTextBox, ref s_editingTextBoxCaretPosition);
                string curText = s_editingTextBox.RawText;
                if (prevText != curText)
                {
                    // Each change pushes SetText with the previous text, so undo steps back one
                    // change at a time.
                    ActionHistory.Push<string>(SetText, prevText, "TextChanged");
                    MarkUnsaved();
                    return false;// return false so other stuff doesn't process.
                }

                // return true because we're editing text so we don't want anything other stuff to process
                return true;
            }
            #endregion

            // Reposition
            Vector2 moveDist = Vector2.Zero;
            // Left-drag moves the selection: with Shift along one of four fixed directions,
            // otherwise freely with the cursor.
            if (input.IsMouseButtonDown(MouseButtons.Left))
            {
                // Shift-drag direction is chosen from the first movement and then locked.
                if (input.IsShiftDown())
                {
                    // The shift-drag start is the cursor location on its first frame.
                    if (MovingIsoStartLocation == Vector2.Zero)
                    {
                        MovingIsoStartLocation = input.Cursor.Location;
                    }

                    // Trying to move in an Isometric Direction
                    Vector2 startLoc = Camera.screenToWorldLocation(input.Cursor.PrevLocation);

                    // Movement starts only after the cursor has left the press point and, until a
                    // direction is locked, moved more than 50 pixels from the start.
                    if (_leftMouseButtonDownLocation != input.Cursor.Location && (Vector2.Distance(input.Cursor.Location, MovingIsoStartLocation) > 50f || MovingIsoAngle > 0f))
                    {
                        Vector2 isoDest = Vector2.Zero;
                        float angle;
                        // Once locked, the locked angle is kept while the cursor heads within 90
                        // degrees of it; otherwise the opposite direction is used, so the drag can
                        // go back along the same line.
                        if (MovingIsoAngle >= 0f)
                        {
                            // Locked on a specific angle
                            angle = Functions.GetAngle(startLoc, input.Cursor.GetWorldLocation());
                            // arcDistance compares angles around the circle; under a quarter turn
                            // means the same general direction.
                            if (Functions.arcDistance(angle, MovingIsoAngle) < MathHelper.PiOver2)
                            {
                                angle = MovingIsoAngle;
                            }
                            else
                            {
                                // The opposite direction is the locked angle plus a half turn,
                                // passed through ClampAngle.
                                angle = Functions.ClampAngle(MovingIsoAngle + MathHelper.Pi);
                            }
                        }
                        else
                        {
                            // Not locked on a specific angle
                            angle = Functions.GetAngle(MovingIsoStartLocation, input.Cursor.Location);
                        }
                        // The angle's quadrant picks one of four fixed directions, and the first
                        // pick becomes the lock.
                        if (angle < MathHelper.PiOver2)
                        {
                            isoDest = Functions.shift(startLoc, 0.463647616f, 99999f);
                            if (MovingIsoAngle < 0)
                            {
                                MovingIsoAngle = 0.463647616f;
                            }
                        }
                        else if (angle < MathHelper.Pi)
                        {
                            isoDest = Functions.shift(startLoc, 2.67794514f, 99999f);
                            if (MovingIsoAngle < 0)
                            {
                                MovingIsoAngle = 2.67794514f;
                            }
                        }
                        else if (angle < 3f * MathHelper.PiOver2)
                        {
                            isoDest = Functions.shift(startLoc, 3.60524035f, 99999f);
                            if (MovingIsoAngle < 0)
                            {
                                MovingIsoAngle = 3.60524035f;
                            }
                        }
                        else
                        {
                            isoDest = Functions.shift(startLoc, 5.81953812f, 99999f);
                            if (MovingIsoAngle < 0)
                            {
                                MovingIsoAngle = 5.81953812f;
                            }
                        }

                        // The cursor is projected onto the line from the previous cursor point
                        // toward the chosen direction; the move then points along that projection
                        // with the full length of the cursor's movement, so a 10 unit cursor move
                        // shifts the selection 10 units along the line.
                        Vector2 isoEnd = Functions.PointLineIntersection(input.Cursor.GetWorldLocation(), startLoc, isoDest);
                        moveDist = isoEnd - startLoc;
                        if (moveDist != Vector2.Zero)
                        {
                            // A zero projection is left as zero rather than normalized.
                            moveDist.Normalize();
                            moveDist *= Vector2.Distance(input.Cursor.GetWorldLocation(), startLoc);
                        }
                    }
                }
                else 
                {
                    // A drag without Shift drops any direction lock.
                    MovingIsoAngle = -1f;
                    MovingIsoStartLocation = Vector2.Zero;
                    // The move is the world-space change of the cursor since the last frame.
                    moveDist = Camera.screenToWorldLocation(input.Cursor.Location) - Camera.screenToWorldLocation(input.Cursor.PrevLocation);
                
                    // While also panning with the right button, the camera's move is added so the
                    // selection stays under the cursor.
                    if (input.IsMouseButtonDown(MouseButtons.Right))
                    {
                        moveDist += cameraDragChange;
                    }
                }
            }

            // Reaching this point means no rotate, scale or elevate gesture ran this frame, so
            // each gesture's next use takes a fresh undo snapshot.
            Rotating = false;
            Scaling = false;
            Elevating = false;
            // Arrow keys nudge the selection, 2 units sideways and 1 unit vertically per frame
            // divided by zoom; at zoom 2 Left moves 1 unit. Shift disables the nudge.
            if (!input.IsShiftDown())
            {
                if (input.IsKeyDown(Keys.Left))
                {
                    moveDist += new Vector2(-2f / Camera.Zoom, 0f);
                }
                else if (input.IsKeyDown(Keys.Right))
                {
                    moveDist += new Vector2(2f / Camera.Zoom, 0f);
                }
                if (input.IsKeyDown(Keys.Up))
                {
                    moveDist += new Vector2(0f, -1f / Camera.Zoom);
                }
                else if (input.IsKeyDown(Keys.Down))
                {
                    moveDist += new Vector2(0f, 1f / Camera.Zoom);
                }
            }
          

            // The first moving frame takes one undo snapshot; every frame shifts each unfrozen
            // selected thing and syncs it.
            if (moveDist != Vector2.Zero)
            {
                if (!Moving)
                {
                    OnMapThingChangesStarted(SelectedThings);
                    Moving = true;
                }
                foreach (Thing selectedThing in SelectedThings)
                {
                    if (!selectedThing.MapThing.Frozen)
                    {
                        selectedThing.MapThing.ShiftLocation(moveDist);
                        SyncThingToMapThing(selectedThing);
                    }
                }

                return false;
            }
            else if (!input.IsMouseButtonDown(MouseButtons.Left))
            {
                // With no movement and the left button up, the move gesture ends and the direction
                // lock is dropped.
                Moving = false;
                MovingIsoAngle = -1f;
                MovingIsoStartLocation = Vector2.Zero;
            }
            
            return false;
        }
        
        /// <summary>
        /// Pick filter used while extents are drawn: light things are excluded, invisible things
        /// count unless they carry a visual effect, things with interactions count, obstacles count
        /// only if they stop units or projectiles, units count, and anything else is excluded.
        /// </summary>
        private static bool IsPossibleSelectionWithExtents(Thing thing)
        {
            if (thing.m_thingData.Light != null)
                return false;
            else if (thing.m_thingData.Invisible)
            {
                if (thing.Anim.Data.VisualFx != null /* Combat Effect */)
                {
                    // Select Nothing
                    return false;
                }
                else
                {
                    // Select Cameras, Roifx, Lights, etc...
                    return true;
                }
            }
            else if (thing.Interaction != null)
                // Doors/Walkzones/etc
                return true;
            else if (thing as Obstacle != null)
            {
                // An obstacle stopping neither units nor projectiles falls through to the final
                // false.
                if ((thing as Obstacle).StopsUnits() || (thing as Obstacle).StopsProjectiles())
                {
                    // Walls/Roadblocks/Cover/etc
                    return true;
                }
            }
            else if (thing as Unit != null)
                return true;

            return false;
        }

        /// <summary>
        /// Pick filter used without extents: every visible thing counts; an invisible thing counts
        /// only if it is a light or carries a visual effect.
        /// </summary>
        private static bool IsPossibleSelectionWithoutExtents(Thing thing)
        {
            if (thing.m_thingData.Invisible)
            {
                // Select Lights
                if (thing.m_thingData.Light != null)
                {
                    return true;
                }

                if (thing.Anim.Data.VisualFx != null /* Combat Effect */)
                {
                    // Select Combat Effects
                    return true;
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds the world-space outline of an animation and its chain of child animations: each
        /// link's draw rectangle is computed and unioned, then the result is flipped and rotated
        /// around the root's pivot. Points come back in the order the polygon gives them.
        /// </summary>
        public static List<Vector2> GetDrawBoundsPolygonWithChildren(Animation root)
        {
            // The walk follows ChildAnimation links until null.
            Animation scanThrough = root;
            Rectangle unionBounds = Rectangle.Empty;
            while (scanThrough != null)
            {
                // Adjust for follow-zlocation
                Vector2 drawLocation = scanThrough.GetDrawLocation(scanThrough.GetLocation());

                float zLocation = scanThrough.GetZLocation();
                float parallaxAmount = scanThrough.GetParallaxAmount();

                // The draw location is lifted by the z-shift of the animation's height, scaled by
                // its parallax amount.
                drawLocation.Y -= Functions.CalcZShift(zLocation) * parallaxAmount;

                float scale = scanThrough.GetDrawScale();
                // Subtracting origin times scale moves from the anchor point to the sprite's
                // top-left.
                drawLocation -= scanThrough.Origin * scale;

                TextureHandle tex = scanThrough.GetTexture();

                // The atlas origin, rectangle size and scale ratio map the trimmed atlas region
                // back to draw size; a 100 by 50 region at ratio 1 and scale 2 yields a 200 by 100
                // rectangle.
                Rectangle bounds = new Rectangle(
                    (int)(drawLocation.X + tex.Atlas.Origin.X * tex.Atlas.ScaleRatio.X * scale),
                    (int)(drawLocation.Y + tex.Atlas.Origin.Y * tex.Atlas.ScaleRatio.Y * scale),
                    (int)(tex.Atlas.Rect.Width * tex.Atlas.ScaleRatio.X * scale),
                    (int)(tex.Atlas.Rect.Height * tex.Atlas.ScaleRatio.Y * scale)
                    );

                float squashStretchScale = scanThrough.GetSquashStretchScale();
                // Squash and stretch only widens the bounds when its scale is above 1.
                if (squashStretchScale > 1f)
                {
                    bounds = Functions.SquashAndStretchRectangle(squashStretchScale, scanThrough.GetSquashStretchAngle(), scanThrough.GetDrawLocRelOffsetY(), ref bounds);
                }

                // The root's bounds start the union, so the empty start rectangle at 0,0 is not
                // part of it.
                if (scanThrough == root)
                    unionBounds = bounds;
                else
                    Rectangle.Union(ref unionBounds, ref bounds, out unionBounds);

                // The next link in the chain is processed with its own location, scale and
                // texture.
                scanThrough = scanThrough.ChildAnimation;
            }

            // The union is turned into a polygon so it can be flipped and rotated; the using block
            // disposes it after its points are returned.
            using (Polygon boundsPoly = Polygon.Create(unionBounds))
            {
                float rotAngle = root.GetDrawAngle();
                SpriteEffects spriteEffects = root.GetDrawSpriteEffects();
                Vector2 loc = root.GetDrawLocation(root.GetLocation());

                // Only a flag exactly equal to one flip is handled; a value holding both flips
                // matches neither branch.
                if (spriteEffects == SpriteEffects.FlipHorizontally)
                {
                    boundsPoly.FlipHorizontal(loc);
                }
                else if (spriteEffects == SpriteEffects.FlipVertically)
                {
                    boundsPoly.FlipVertical(loc);
                }

                // Adjust for follow-zlocation
                float zLocation = root.GetZLocation();
                float parallaxAmount = root.GetParallaxAmount();
                loc.Y -= Functions.CalcZShift(zLocation) * parallaxAmount;
                
                float scale = root.GetDrawScale();
                loc -= root.Origin * scale;

                // The pivot is the z-shifted draw location, since origin times scale is subtracted
                // and then added back; rotation uses the root's draw angle.
                boundsPoly.Rotate(loc + root.Origin * scale, rotAngle);

                return boundsPoly.Points;
            }
        }

        /// <summary>
        /// Box-select candidates: builds the quad tree if needed, then collects unselected,
        /// selectable, visible things whose outline centre lies inside the polygon.
        /// </summary>
        public static List<Thing> GetPossibleSelections(List<Vector2> polygonPoints)
        {
            // This is only used for box select right now.
            List<Thing> possibleSelections = new List<Thing>();

            // The tree is built lazily from every live thing with a MapThing: a placeholder 10 by
            // 10 rectangle is expanded to fit them and then subdivided; the rebuild flag is
            // cleared afterwards.
            if (s_thingQuadTree == null || s_shouldRebuildQuadTree)
            {
                HashSet<Thing> activeThings = new HashSet<Thing>();
                foreach (Thing thing in World.s_activeThings.Values)
                {
                    if (thing.MapThing == null)
                        continue;
                    activeThings.Add(thing);
                }

                s_thingQuadTree = new QuadTreeNode(new Rectangle(0, 0, 10, 10), activeThings);
                s_thingQuadTree.ExpandToFitThings();
                s_thingQuadTree.SubdivideRecursively();
                s_shouldRebuildQuadTree = false;
            }

            // The polygon test also applies the extents-based filters.
            s_thingQuadTree.TestPoints(polygonPoints, possibleSelections);

            return possibleSelections;
        }

        /// <summary>
        /// Cursor candidates: builds the tree on demand as above, then lists things whose on-screen
        /// draw bounds contain the cursor.
        /// </summary>
        public static List<Thing> GetPossibleSelections(InputHandler input)
        {
            // Gather all the things that might be selected
            List<Thing> possibleSelections = new List<Thing>();

            if (s_thingQuadTree == null || s_shouldRebuildQuadTree)
            {
                HashSet<Thing> activeThings = new HashSet<Thing>();
                foreach (Thing thing in World.s_activeThings.Values)
                {
                    if (thing.MapThing == null)
                        continue;
                    activeThings.Add(thing);
                }

                s_thingQuadTree = new QuadTreeNode(new Rectangle(0, 0, 10, 10), activeThings);
                s_thingQuadTree.ExpandToFitThings();
                s_thingQuadTree.SubdivideRecursively();
                s_shouldRebuildQuadTree = false;
            }

            s_thingQuadTree.TestPoint(input, possibleSelections);

            return possibleSelections;
        }

        /// <summary>
        /// Horizontal extent of a thing's outline including child animations; a rotated thing
        /// reports the width of its rotated outline.
        /// </summary>
        public static float GetWidth(Thing thing)
        {
            float minX = float.MaxValue;
            float maxX = float.MinValue;
            List<Vector2> thingBounds = GetDrawBoundsPolygonWithChildren(thing.Anim);
            foreach (Vector2 thing_bound in thingBounds)
            {
                minX = Math.Min(minX, thing_bound.X);
                maxX = Math.Max(maxX, thing_bound.X);
            }
            float width = maxX - minX;

            return width;
        }

        /// <summary>
        /// Turns the dragged box corners into a four-point parallelogram whose sides run along the
        /// fixed directions used for shift-dragging. Returns an empty list while no box is active
        /// or when both corners coincide.
        /// </summary>
        public static List<Vector2> GetBoundBox()
        {
            List<Vector2> polygonPoints = new List<Vector2>();

            if (BoundBoxStart == Vector2.Zero || BoundBoxEnd == Vector2.Zero || BoundBoxStart == BoundBoxEnd)
            {
                return polygonPoints;
            }

            Vector2 topLeft, topRight, bottomRight, bottomLeft;

            Vector2 leastX, mostX;
            // The corner with the smaller X is the left end of the drag.
            if (BoundBoxStart.X < BoundBoxEnd.X)
            {
                leastX = BoundBoxStart;
                mostX = BoundBoxEnd;
            }
            else
            {
                leastX = BoundBoxEnd;
                mostX = BoundBoxStart;
            }

            // The drag's angle decides which two of the four corners the drag endpoints are.
            float angle = Functions.GetAngle(leastX, mostX);
            // Between the half turn and the largest fixed angle the drag runs from bottom-left to
            // top-right.
            if (angle > MathHelper.Pi && angle < 5.81953812f)
            {
                bottomLeft = leastX;
                topRight = mostX;
                // Each missing corner is where lines drawn from the known corners along two fixed
                // directions cross; 99999 only places a far second point on each line.
                topLeft = Functions.LineLineIntersection(bottomLeft, Functions.shift(bottomLeft, 3.60524035f, 99999f), topRight, Functions.shift(topRight, 2.67794514f, 99999f));
                bottomRight = Functions.LineLineIntersection(bottomLeft, Functions.shift(bottomLeft, 5.81953812f, 99999f), topRight, Functions.shift(topRight, 0.463647616f, 99999f));
            }
            else if (angle < MathHelper.Pi && angle > 0.463647616f)
            {
                // In this range the right end is bottom-left and the left end top-right.
                bottomLeft = mostX;
                topRight = leastX;
                topLeft = Functions.LineLineIntersection(bottomLeft, Functions.shift(bottomLeft, 3.60524035f, 99999f), topRight, Functions.shift(topRight, 2.67794514f, 99999f));
                bottomRight = Functions.LineLineIntersection(bottomLeft, Functions.shift(bottomLeft, 5.81953812f, 99999f), topRight, Functions.shift(topRight, 0.463647616f, 99999f));
            }
            else
            {
                // Otherwise the drag runs from top-left to bottom-right.
                topLeft = leastX;
                bottomRight = mostX;
                topRight = Functions.LineLineIntersection(topLeft, Functions.shift(topLeft, 5.81953812f, 99999f), bottomRight, Functions.shift(bottomRight, 3.60524035f, 99999f));
                bottomLeft = Functions.LineLineIntersection(topLeft, Functions.shift(topLeft, 0.463647616f, 99999f), bottomRight, Functions.shift(bottomRight, 2.67794514f, 99999f));
            }

            // Make into polygon to check points
            polygonPoints.Add(topLeft);
            // The points are stored clockwise from top-left, matching the polygon test's input.
            polygonPoints.Add(topRight);
            polygonPoints.Add(bottomRight);
            polygonPoints.Add(bottomLeft);

            return polygonPoints;
        }

        /// <summary>
        /// Among the cursor candidates, returns the one whose outline centre, projected to screen
        /// with its parallax, is nearest the cursor; null when there are none. Squared distances
        /// are compared.
        /// </summary>
        static public Thing GetClosestPossibleSelection(InputHandler input)
        {
            using (Profile.Zone())
            {
                List<Thing> possibleSelections = GetPossibleSelections(input);
                
                Thing closestThing = null;
                float closestDist = float.MaxValue;
                foreach (Thing thing in possibleSelections)
                {
                    Vector2 selectionLocation = GetSelectionLocation(thing);

                    float curDist = Vector2.DistanceSquared(Camera.WorldToScreenParallax(selectionLocation, thing.GetParallaxAmount()), input.Cursor.Location);
                    if (curDist < closestDist)
                    {
                        closestThing = thing;
                        closestDist = curDist;
                    }
                }

                return closestThing;
            }
        }

        /// <summary>
        /// Picking and pasting anchor: the mean of the outline points, or Location for a thing
        /// without animation. Corners (0,0), (10,0), (10,20), (0,20) give (5,10).
        /// </summary>
        static public Vector2 GetSelectionLocation(Thing thing)
        {
            if (thing.Anim == null)
            {
                return thing.Location;
            }

            List<Vector2> polygonPoints = GetDrawBoundsPolygonWithChildren(thing.Anim);
            Vector2 averagePos = Vector2.Zero;
            foreach (Vector2 polygonPoint in polygonPoints)
            {
                averagePos += polygonPoint;
            }

            return averagePos / polygonPoints.Count;
        }

        /// <summary>
        /// Shortest distance from a point to any edge of the thing's geometry; the modulo closes
        /// the shape, so four points give edges 0-1, 1-2, 2-3 and 3-0. With no points the result
        /// stays at float.MaxValue.
        /// </summary>
        static private float GetDistanceToClosestGeometryEdge(Vector2 fromLocation, Thing thing)
        {
            float closestDistance = float.MaxValue;
            for (int i = 0; i < thing.Geometry.Points.Count; i++)
            {
                Vector2 fromEdge = thing.Geometry.Points[i];
                Vector2 toEdge = thing.Geometry.Points[(i + 1) % thing.Geometry.Points.Count];
                float distance = Functions.PtDistToLineSeg(fromLocation, fromEdge, toEdge);
                if (distance < closestDistance)
                {
                    closestDistance = distance;
                }
            }

            return closestDistance;
        }

        /// <summary>
        /// Sets RGB on every selected thing while keeping each one's own alpha; an alpha of 128 is
        /// passed on as 128/255. One undo snapshot covers a continuous edit until
        /// BlockPropertyUndoPoints is cleared.
        /// </summary>
        public static void UpdateSelectedRGB(Color color)
        {
            if (!BlockPropertyUndoPoints)
            {
                OnMapThingChangesStarted(SelectedThings);
                BlockPropertyUndoPoints = true;
            }

            foreach (Thing selectedThing in SelectedThings)
            {
                selectedThing.MapThing.Color = Functions.setOpacity(color, selectedThing.MapThing.Color.A / 255f);
                SyncThingToMapThing(selectedThing);
            }
        }

        /// <summary>
        /// Changes one color channel on each selected thing, in 0 to 1 units. In relative mode the
        /// value is added to each thing's channel and clamped, so 0.9 plus 0.2 gives 1; otherwise
        /// every thing gets the clamped value.
        /// </summary>
        public static void UpdateSelectedColorChannel(Functions.ColorChannel colorChannel, float newValue)
        {
            if (!BlockPropertyUndoPoints)
            {
                OnMapThingChangesStarted(SelectedThings);
                BlockPropertyUndoPoints = true;
            }

            foreach (Thing selectedThing in SelectedThings)
            {
                Color thingColor = selectedThing.MapThing.Color;
                if (ConfigOptions.ValueRelativeEditing)
                {
                    float value = Functions.getChannelValue(thingColor, colorChannel) + newValue;
                    value = Functions.clamp(value, 0f, 1f);
                    selectedThing.MapThing.Color = Functions.setChannel(thingColor, value, colorChannel);
                    RecordLastValueChanged(selectedThing, colorChannel.ToString(), value);
                }
                else
                {
                    newValue = Functions.clamp(newValue, 0f, 1f);
                    selectedThing.MapThing.Color = Functions.setChannel(thingColor, newValue, colorChannel);
                    RecordLastValueChanged(selectedThing, colorChannel.ToString(), newValue);
                }

                SyncThingToMapThing(selectedThing);
            }
        }

        /// <summary>
        /// Sets skew angle within 0 to 180. Relative mode adds to each thing's own angle, so 170
        /// plus 20 becomes 180.
        /// </summary>
        public static void UpdateSelectedSkewAngle(float newValue)
        {
            if (!BlockPropertyUndoPoints)
            {
                OnMapThingChangesStarted(SelectedThings);
                BlockPropertyUndoPoints = true;
            }

            foreach (Thing selectedThing in SelectedThings)
            {
                if (ConfigOptions.ValueRelativeEditing)
                {
                    float ammendedValue = selectedThing.MapThing.SkewAngle + newValue;
                    ammendedValue = MathHelper.Clamp(ammendedValue, 0f, 180f);
                    selectedThing.MapThing.SkewAngle = ammendedValue;
                    RecordLastValueChanged(selectedThing, "SkewAngle", ammendedValue);
                }
                else
                {
                    newValue = MathHelper.Clamp(newValue, 0f, 180f);
                    selectedThing.MapThing.SkewAngle = newValue;
                    RecordLastValueChanged(selectedThing, "SkewAngle", newValue);
                }

                SyncThingToMapThing(selectedThing);
            }
        }

        /// <summary>
        /// Sets skew scale within 1 to 3; relative mode adds to each thing's own value before
        /// clamping.
        /// </summary>
        public static void UpdateSelectedSkewScale(float newValue)
        {
            if (!BlockPropertyUndoPoints)
            {
                OnMapThingChangesStarted(SelectedThings);
                BlockPropertyUndoPoints = true;
            }

            foreach (Thing selectedThing in SelectedThings)
            {
                if(ConfigOptions.ValueRelativeEditing)
                {
                    float ammendedValue = selectedThing.MapThing.SkewScale + newValue;
                    ammendedValue = MathHelper.Clamp(ammendedValue, 1f, 3f);
                    selectedThing.MapThing.SkewScale = ammendedValue;
                    RecordLastValueChanged(selectedThing, "SkewScale", ammendedValue);
                }
                else
                {
                    newValue = MathHelper.Clamp(newValue, 1f, 3f);
                    selectedThing.MapThing.SkewScale = newValue;
                    RecordLastValueChanged(selectedThing, "SkewScale", newValue);
                }

                SyncThingToMapThing(selectedThing);
            }
        }

        /// <summary>
        /// Sets a MapThing property by name from text through reflection on every selected thing.
        /// It always takes a new undo snapshot, ignoring BlockPropertyUndoPoints.
        /// </summary>
        public static void SetSelectedProperty(string propertyName, string newValue)
        {
            OnMapThingChangesStarted(SelectedThings);

            foreach (Thing selectedThing in SelectedThings)
            {
                object mapThingObject = selectedThing.MapThing;
                ReflectionHelper.SetProperty(mapThingObject, propertyName, newValue);
                RecordLastValueChanged(selectedThing, propertyName, newValue);

                if (propertyName == "ParallaxAmount")
                {
                    // Changing ParallaxAmount also moves the thing so it stays at the same screen
                    // position for the current camera.
                    ParallaxFixup(selectedThing, selectedThing.MapThing.GetPrevParallaxAmount());
                }

                SyncThingToMapThing(selectedThing);
            }
        }

        /// <summary>
        /// Generic numeric property edit with clamping to the given range. In relative mode a value
        /// of 5 plus a change of 2 with a maximum of 6 ends at 6.
        /// </summary>
        public static void UpdateSelectedProperty(string propertyChange, float newValue, float minValue, float maxValue)
        {
            if (!BlockPropertyUndoPoints)
            {
                OnMapThingChangesStarted(SelectedThings);
                BlockPropertyUndoPoints = true;
            }

            foreach (Thing selectedThing in SelectedThings)
            {
                object mapThingObject = selectedThing.MapThing;
                string changedProperty = propertyChange;
                if (ConfigOptions.ValueRelativeEditing)
                {
                    // GetValue falls back to 0 when the value cannot be read, so relative edits
                    // then start from 0.
                    float thingValue = ReflectionHelper.GetValue(selectedThing.MapThing, propertyChange, 0f);
                    float changedValue = thingValue + newValue;
                    changedValue = MathHelper.Clamp(changedValue, minValue, maxValue);
                    ReflectionHelper.SetProperty(mapThingObject, changedProperty, changedValue, ReflectionHelper.ValueChangeType.Absolute, true);
                    RecordLastValueChanged(selectedThing, changedProperty, changedValue);
                }
                else
                {
                    float changedValue = MathHelper.Clamp(newValue, minValue, maxValue);
                    ReflectionHelper.SetProperty(mapThingObject, changedProperty, changedValue, ReflectionHelper.ValueChangeType.Absolute, true);
                    RecordLastValueChanged(selectedThing, changedProperty, changedValue);
                }

                SyncThingToMapThing(selectedThing);
            }
        }

        /// <summary>
        /// Applies the named material's Ambient value to every selected MapThing after one undo
        /// snapshot.
        /// </summary>
        public static void SetSelectedMaterialName(string materialName)
        {
            OnMapThingChangesStarted(SelectedThings);
            foreach (Thing selectedThing in SelectedThings)
            {
                float newAmbient = MaterialManager.FromName(materialName).Ambient;
                foreach (Thing thing in SelectedThings)
                {
                    thing.MapThing.Ambient = newAmbient;
                    SyncThingToMapThing(thing);
                }
            }
        }

        /// <summary>
        /// Clears the selection and also leaves spawn mode.
        /// </summary>
        static public void ActiveClearSelection()
        {
            SpawnSelected = false;
            ClearSelection(true);
        }

        /// <summary>
        /// Empties the selection; with recordHistory and a non-empty selection, the previous ids go
        /// into SelectionHistory first so Shift+Z can bring them back. The tool is told the
        /// selection was cleared, and recorded value changes are dropped.
        /// </summary>
        static public void ClearSelection(bool recordHistory = true)
        {
            if (recordHistory && SelectedThings.Count > 0)
            {
                List<int> selectedIds = new List<int>();
                foreach (Thing thing in SelectedThings)
                {
                    selectedIds.Add(thing.Id);
                }

                SelectionHistory.Push<List<int>>(SelectIds, selectedIds, "PrevSelection");
            }

            SelectedThings.Clear();

            LiveEditorServer.SendData("SelectionCleared");

            OnSelectionChanged();

            LastValueChanged.Clear();
        }

        /// <summary>
        /// Counts selected things whose first group, their draw group, equals the given id.
        /// </summary>
        static private int GetNumDrawSelections(MapThingGroupId groupId)
        {
            int num = 0;

            foreach (Thing thing in SelectedThings)
            {
                if (thing.MapThing.GetFirstGroupName() == groupId)
                {
                    num++;
                }
            }

            return num;
        }

        /// <summary>
        /// Counts selected things that belong to the given group in any position.
        /// </summary>
        static private int GetNumLogicSelections(MapThingGroupId groupId)
        {
            int num = 0;

            foreach (Thing thing in SelectedThings)
            {
                if (thing.MapThing.HasGroup(groupId))
                {
                    num++;
                }
            }

            return num;
        }

        /// <summary>
        /// Attaches and records Detach as the undo step; either argument null does nothing.
        /// </summary>
        static public void Attach(MapThing mapThing, MapThing attachToMapThing)
        {
            if (mapThing == null || attachToMapThing == null)
                return;

            AttachNoUndo(mapThing, attachToMapThing);
            
            // Allow re-attach with Action History
            ActionHistory.Push<MapThing>(Detach, mapThing, "Attach");
            // Attaching is a map change, so the map is marked unsaved.
            MarkUnsaved();
        }

        /// <summary>
        /// Sets the child's parent id and adds the child id to the parent's list without
        /// duplicates, then links the live obstacles, if both are live obstacles, and makes the
        /// tree's root recompute its sort score.
        /// </summary>
        static public void AttachNoUndo(MapThing mapThing, MapThing attachToMapThing)
        {
            if (mapThing == null || attachToMapThing == null)
                return;

            mapThing.AttachToID = attachToMapThing.Id;
            if (attachToMapThing.AttachedIDs.Contains(mapThing.Id) == false)
            {
                attachToMapThing.AttachedIDs.Add(mapThing.Id);
            }

            Obstacle child = World.GetActiveThing(mapThing.Id) as Obstacle;
            if (child != null)
            {
                Obstacle parent = World.GetActiveThing(attachToMapThing.Id) as Obstacle;
                if (parent != null)
                {
                    // The parent and child ids are set on the records even when either live thing
                    // is missing or not an obstacle.
                    parent.AddChild(child.Handle);
                    child.OnParentAdded();

                    Handle rootHandle = ObstacleManager.GetRoot(parent.Handle);
                    Obstacle root = ObstacleManager.Get(rootHandle);
                    if (root != null)
                    {
                        root.MarkSortScoreChanged();
                    }
                }
            }
        }

        /// <summary>
        /// Detaches every child of the given record; each detach is recorded for undo.
        /// </summary>
        static public void DetachChildren(MapThing mapThing)
        {
            List<int> detachIds = new List<int>();
            // The ids are copied first because Detach removes entries from AttachedIDs while this
            // loop runs.
            detachIds.AddRange(mapThing.AttachedIDs);

            foreach (int detachId in detachIds)
            {
                Thing child = World.GetActiveThing(detachId);
                // Children without a live Thing are skipped and keep their id in the list.
                if (child != null)
                {
                    Detach(child.MapThing);
                }
            }
        }

        /// <summary>
        /// Clears the record's parent id, removes it from the parent's child list, unlinks live
        /// obstacles, and records Attach as the undo step when a live parent existed.
        /// </summary>
        static public void Detach(MapThing mapThing)
        {
            if (mapThing == null)
                return;

            Thing thing = World.GetActiveThing(mapThing.Id);
            Thing attachTo = World.GetActiveThing(mapThing.AttachToID);

            // The parent is looked up before this reset because the reset loses the id.
            mapThing.AttachToID = 0;

            if (attachTo != null)
            {
                attachTo.MapThing.AttachedIDs.Remove(mapThing.Id);
            }

            Obstacle child = thing as Obstacle;
            if (child != null)
            {
                child.RemoveFromParent();

                Obstacle parent = attachTo as Obstacle;
                if (parent != null)
                {
                    parent.Children.Remove(child.Handle);
                }
            }
            
            // Without a live parent nothing is recorded and the map is not marked unsaved.
            if (attachTo != null)
            {
                // Allow Re-Attach
                ActionHistory.Push<MapThing, MapThing>(Attach, mapThing, attachTo.MapThing, "Detach");
                MarkUnsaved();
            }
        }

        /// <summary>
        /// Selection history callback: replaces the selection with the things whose ids are still
        /// live; ids of deleted things are skipped.
        /// </summary>
        static public void SelectIds(List<int> ids)
        {
            ClearSelection(true);

            foreach (int thingId in ids)
            {
                Thing thing = World.GetActiveThing(thingId);
                if (thing != null)
                {
                    Select(thing);
                }
            }
        }

        /// <summary>
        /// Replaces the selection with the given things; an empty list leaves the selection
        /// unchanged.
        /// </summary>
        static public void Select(List<Thing> things)
        {
            if (things.Count <= 0)
                return;

            ClearSelection(true);

            foreach (Thing thing in things)
            {
                Select(thing);                
            }
        }

        /// <summary>
        /// Adds one thing, ignoring null, things without a map record and things already selected.
        /// Outside attachment mode the whole attachment tree of an obstacle is added too. It does
        /// not notify the tool; callers call OnSelectionChanged when needed.
        /// </summary>
        static public void Select(Thing thing)
        {
            if (thing == null) return;
            if (thing.MapThing == null) return;
            if (SelectedThings.Contains(thing)) return;

            SelectedThings.Add(thing);

            if (!ConfigOptions.AttachmentMode)
            {
                Obstacle closestObstacle = thing as Obstacle;
                if (closestObstacle != null)
                {
                    SelectAttachmentTree(closestObstacle);
                }
            }
        }

        /// <summary>
        /// Multiplies every selected thing's scale by scalar. In relative mode with two or more
        /// things, each thing also moves so its offset from the selection centre grows by the same
        /// ratio.
        /// </summary>
        static private void ScaleSelection(float scalar, bool recordUndo = true)
        {
            Vector2 averageSelectedLocation = GetAverageSelectedLocation();

            if (recordUndo)
            {
                OnMapThingChangesStarted(SelectedThings);
            }
            foreach (Thing selectedThing in SelectedThings)
            {
                float prevScale = selectedThing.MapThing.Scale;
                // The ratio below uses the scale stored after MultiplyScale rather than scalar
                // itself.
                selectedThing.MapThing.MultiplyScale(scalar);

                // If there's multiple things, should they scale relative to each other?
                if (ConfigOptions.SelectionRelativeEditing && SelectedThings.Count >= 2)
                {
                    float scaleChange = selectedThing.MapThing.Scale / prevScale;
                    Vector2 selectAA = selectedThing.MapThing.Location;
                    // The offset is measured from the z-shifted position, lifted by height times
                    // parallax, matching where the thing is drawn.
                    float aaZShift = Functions.CalcZShift(selectedThing.MapThing.OffsetZ) * selectedThing.MapThing.ParallaxAmount;
                    Vector2 selectAAZShifted = selectAA;
                    selectAAZShifted.Y -= aaZShift;
                    Vector2 averageOffset = selectAAZShifted - averageSelectedLocation;
                    // With the centre at (0,0) and a thing at (10,0), a scale change from 1 to 1.2
                    // moves it by (2,0) to (12,0).
                    Vector2 newOffset = averageOffset * scaleChange;
                    Vector2 offsetChange = newOffset - averageOffset;
                    Vector2 newSelectAA = selectedThing.MapThing.Location + offsetChange;
                    selectedThing.MapThing.SetLocation(newSelectAA);
                }

                RecordLastValueChanged(selectedThing, "Scale", selectedThing.MapThing.Scale);

                SyncThingToMapThing(selectedThing);
            }
        }

        // This function cannot be undone.
        static private void RotateSelection(float angleChange)
        {
            // A zero step returns before computing the selection centre.
            if (angleChange == 0f)
            {
                return;
            }

            Vector2 averageSelectedLocation = GetAverageSelectedLocation();
            foreach (Thing selectedThing in SelectedThings)
            {
                // Frozen things keep both their angle and their position.
                if (!selectedThing.MapThing.Frozen)
                {
                    // Angle is stored in degrees: it is converted to radians, the step added,
                    // converted back and passed through clampAngleDegrees.
                    selectedThing.MapThing.Angle = Functions.clampAngleDegrees(MathHelper.ToDegrees(MathHelper.ToRadians(selectedThing.MapThing.Angle) + angleChange));

                    // If there's multiple things, should they arc around each other?
                    if (ConfigOptions.SelectionRelativeEditing && SelectedThings.Count >= 2)
                    {
                        Vector2 selectAA = selectedThing.Location;
                        float aaZShift = Functions.CalcZShift(selectedThing.MapThing.OffsetZ) * selectedThing.MapThing.ParallaxAmount;
                        Vector2 selectAAZShifted = selectAA;
                        selectAAZShifted.Y -= aaZShift;
                        Vector2 offsetFromAverage = selectAAZShifted - averageSelectedLocation;
                        // The offset from the centre is rotated by the negative step so positions
                        // orbit the centre along with each thing's turn.
                        Vector2 rotatedOffset = Functions.rotate(offsetFromAverage, -angleChange);
                        Vector2 offsetChange = rotatedOffset - offsetFromAverage;
                        Vector2 newSelectAA = selectAA + offsetChange;
                        selectedThing.MapThing.SetLocation(newSelectAA);
                    }

                    RecordLastValueChanged(selectedThing, "Angle", selectedThing.MapThing.Angle);

                    SyncThingToMapThing(selectedThing);
                }
            }
        }

        /// <summary>
        /// Adds distance to every selected thing's OffsetZ, the height used for z-shift.
        /// </summary>
        static private void ElevateSelection(float distance, bool recordUndo = true)
        {
            if (recordUndo)
            {
                OnMapThingChangesStarted(SelectedThings);
            }

            foreach (Thing selectedThing in SelectedThings)
            {
                selectedThing.MapThing.OffsetZ += distance;
                RecordLastValueChanged(selectedThing, "OffsetZ", selectedThing.MapThing.OffsetZ);

                SyncThingToMapThing(selectedThing);
            }
        }

        /// <summary>
        /// Sets every selected thing's height to 0 after one undo snapshot.
        /// </summary>
        static private void ResetSelectionElevation()
        {
            OnMapThingChangesStarted(SelectedThings);
            foreach (Thing selectedThing in SelectedThings)
            {
                selectedThing.MapThing.OffsetZ = 0f;
                RecordLastValueChanged(selectedThing, "OffsetZ", selectedThing.MapThing.OffsetZ);

                SyncThingToMapThing(selectedThing);
            }
        }

        /// <summary>
        /// Sets every selected thing's map scale back to 1; the data scale still applies on top in
        /// SyncThingToMapThing.
        /// </summary>
        static private void ResetSelectionScale()
        {
            OnMapThingChangesStarted(SelectedThings);
            foreach (Thing selectedThing in SelectedThings)
            {
                selectedThing.MapThing.SetScale(1f);
                RecordLastValueChanged(selectedThing, "Scale", selectedThing.MapThing.Scale);

                SyncThingToMapThing(selectedThing);
            }
        }

        /// <summary>
        /// Readable color text for the change record, for example (Red: 255 Green: 255 Blue: 255
        /// Alpha: 255).
        /// </summary>
        static private string GetColorString(Color color)
        {
            string colorMessage = "(Red: " + color.R + " Green: " + color.G + " Blue: " + color.B + " Alpha: " + color.A + ")";

            return colorMessage;
        }
        
        /// <summary>
        /// Each wheel step saturates every selected thing's color by 5/255 after an undo snapshot.
        /// </summary>
        static private void ColorSelectionUp()
        {
            OnMapThingChangesStarted(SelectedThings);
            foreach (Thing selectedThing in SelectedThings)
            {
                float prevScale = selectedThing.MapThing.Scale;
                selectedThing.MapThing.Color = Functions.saturateColor(selectedThing.MapThing.Color, 5 / 255f);

                RecordLastValueChanged(selectedThing, "Color", GetColorString(selectedThing.MapThing.Color));

                SyncThingToMapThing(selectedThing);
            }
            OnSelectionChanged();
        }

        /// <summary>
        /// Each wheel step desaturates by 5/255, mirroring ColorSelectionUp.
        /// </summary>
        static private void ColorSelectionDown()
        {
            OnMapThingChangesStarted(SelectedThings);
            foreach (Thing selectedThing in SelectedThings)
            {
                float prevScale = selectedThing.MapThing.Scale;
                selectedThing.MapThing.Color = Functions.desaturateColor(selectedThing.MapThing.Color, 5 / 255f);

                RecordLastValueChanged(selectedThing, "Color", GetColorString(selectedThing.MapThing.Color));

                SyncThingToMapThing(selectedThing);
            }
            OnSelectionChanged();
        }

        /// <summary>
        /// Moves each selected thing's draw group one step later in the pristine order; a thing
        /// already in the last group stays put, and one in an unknown group, index -1, moves to
        /// index 0.
        /// </summary>
        static private void SelectionGroupUp()
        {
            OnMapThingChangesStarted(SelectedThings);
            foreach (Thing selectedThing in SelectedThings)
            {
                int prevDrawGroupIndex = GetPristineGroupIndex(selectedThing.getFirstGroupName());

                prevDrawGroupIndex++;
                if (prevDrawGroupIndex < PristineMapThingGroups.Count)
                {
                    MapThingGroup group = PristineMapThingGroups[prevDrawGroupIndex];
                    AssignThingToDrawGroup(selectedThing, group.Id);
                }
            }
            OnSelectionChanged();
            MarkUnsaved();
        }

        /// <summary>
        /// Puts every selected thing into the first pristine group named Standing; with no such
        /// group nothing moves, though an undo snapshot is still taken.
        /// </summary>
        static private void SelectionGroupStanding()
        {
            OnMapThingChangesStarted(SelectedThings);
            foreach (MapThingGroup pristineGroup in PristineMapThingGroups)
            {
                if (pristineGroup.Id.Name == "Standing")
                {
                    foreach (Thing selectedThing in SelectedThings)
                    {
                        AssignThingToDrawGroup(selectedThing, pristineGroup.Id);
                    }
                    break;
                }
            }

            OnSelectionChanged();
            MarkUnsaved();
        }

        /// <summary>
        /// Replaces the thing's current draw group with the new one and syncs, which rebuilds its
        /// group membership.
        /// </summary>
        static public void AssignThingToDrawGroup(Thing thing, MapThingGroupId newGroupId)
        {
            thing.MapThing.RemoveFromGroup(thing.DrawGroup);
            thing.MapThing.AddToGroup(newGroupId, true);
            SyncThingToMapThing(thing);
            RecordLastValueChanged(thing, "Group", thing.getFirstGroupName());
        }

        /// <summary>
        /// Moves each selected thing's draw group one step earlier; a thing at index 0 stays, and
        /// one in an unknown group goes to -2 and stays.
        /// </summary>
        static private void SelectionGroupDown()
        {
            OnMapThingChangesStarted(SelectedThings);
            foreach (Thing selectedThing in SelectedThings)
            {
                int prevDrawGroupIndex = GetPristineGroupIndex(selectedThing.getFirstGroupName());

                prevDrawGroupIndex--;
                if (prevDrawGroupIndex >= 0)
                {
                    MapThingGroup group = PristineMapThingGroups[prevDrawGroupIndex];
                    AssignThingToDrawGroup(selectedThing, group.Id);
                }
            }
            OnSelectionChanged();
            MarkUnsaved();
        }

        /// <summary>
        /// Resets tint to white and hue, saturation and value shifts to 0 on every selected thing.
        /// </summary>
        static private void ResetSelectionColor()
        {
            OnMapThingChangesStarted(SelectedThings);
            foreach (Thing thing in SelectedThings)
            {
                thing.MapThing.Color = Color.White;
                thing.MapThing.Hue = 0f;
                thing.MapThing.Saturation = 0f;
                thing.MapThing.Value = 0f;

                RecordLastValueChanged(thing, "Color", GetColorString(thing.MapThing.Color));

                SyncThingToMapThing(thing);
            }
            OnSelectionChanged();
        }

        /// <summary>
        /// Projects the location to screen with the old parallax and back to world with the new
        /// one, so the thing stays in place on screen for the current camera.
        /// </summary>
        static public void ParallaxFixup(Thing thing, float oldParallax)
        {
            Vector2 loc = Camera.WorldToScreenParallax(thing.MapThing.Location, oldParallax);
            Vector2 worldLoc = Camera.ScreenToWorldParallax(loc, thing.MapThing.ParallaxAmount);
            thing.MapThing.SetLocation(worldLoc);
        }

        /// <summary>
        /// Each step raises parallax by 0.01 and repositions through ParallaxFixup using the amount
        /// before the change.
        /// </summary>
        static private void SelectionParallaxUp()
        {
            OnMapThingChangesStarted(SelectedThings);
            foreach (Thing thing in SelectedThings)
            {
                thing.MapThing.ParallaxAmount += .01f;
                ParallaxFixup(thing, thing.MapThing.GetPrevParallaxAmount());

                RecordLastValueChanged(thing, "Parallax", thing.MapThing.ParallaxAmount);

                SyncThingToMapThing(thing);
            }
        }

        /// <summary>
        /// Mirror of SelectionParallaxUp, lowering parallax by 0.01.
        /// </summary>
        static private void SelectionParallaxDown()
        {
            OnMapThingChangesStarted(SelectedThings);
            foreach (Thing thing in SelectedThings)
            {
                thing.MapThing.ParallaxAmount -= .01f;
                ParallaxFixup(thing, thing.MapThing.GetPrevParallaxAmount());

                RecordLastValueChanged(thing, "Parallax", thing.MapThing.ParallaxAmount);

                SyncThingToMapThing(thing);
            }
        }

        /// <summary>
        /// Sets parallax back to 1, the plain world layer that the quad tree indexes by position.
        /// </summary>
        static private void SelectionParallaxReset()
        {
            OnMapThingChangesStarted(SelectedThings);
            foreach (Thing thing in SelectedThings)
            {
                thing.MapThing.ParallaxAmount = 1f;
                ParallaxFixup(thing, thing.MapThing.GetPrevParallaxAmount());

                RecordLastValueChanged(thing, "Parallax", thing.MapThing.ParallaxAmount);

                SyncThingToMapThing(thing);
            }
        }

        /// <summary>
        /// Sets every selected thing's map angle to 0; the data start angle still applies in
        /// SyncThingToMapThing.
        /// </summary>
        static private void SelectionAngleReset()
        {
            OnMapThingChangesStarted(SelectedThings);
            foreach (Thing thing in SelectedThings)
            {
                thing.MapThing.Angle = 0f;

                RecordLastValueChanged(thing, "Angle", thing.MapThing.Angle);

                SyncThingToMapThing(thing);
            }
        }

        /// <summary>
        /// Ctrl+F: in relative mode the selection is mirrored as a group; otherwise each thing
        /// flips in place.
        /// </summary>
        static public void FlipSelectionHorizontal()
        {
            if (ConfigOptions.SelectionRelativeEditing)
            {
                FlipHorizontalGroup(true, true);
            }
            else
            {
                FlipHorizontalIndividual(true, true);
            }
        }

        /// <summary>
        /// Toggles each thing's horizontal flip when relative is true, otherwise sets it to
        /// newValue.
        /// </summary>
        static public void FlipHorizontalIndividual(bool newValue, bool relative)
        {
            OnMapThingChangesStarted(SelectedThings);
            foreach (Thing thing in SelectedThings)
            {
                MapThing mapThing = thing.MapThing;
                bool prevFlipHorizontal = mapThing.FlipHorizontal;

                if (relative)
                {
                    mapThing.FlipHorizontal = !mapThing.FlipHorizontal;
                }
                else
                {
                    mapThing.FlipHorizontal = newValue;
                }

                // When the flag actually changes, angle and skew are mirrored too: angle 30
                // becomes 330 and skew 60 becomes 120.
                if (mapThing.FlipHorizontal != prevFlipHorizontal)
                {
                    // Change angle
                    mapThing.Angle = Functions.clampAngleDegrees(360f - mapThing.Angle);

                    // Change skew
                    mapThing.SkewAngle = 180 - mapThing.SkewAngle;
                }

                SyncThingToMapThing(thing);
            }
        }

        /// <summary>
        /// Like the individual flip, and each thing's X is also mirrored about the selection
        /// centre: with the centre at x 100, a thing at 130 moves to 70. The centre is computed
        /// before any thing moves.
        /// </summary>
        static private void FlipHorizontalGroup(bool newValue, bool relative)
        {
            Vector2 averageLocation = GetAverageSelectedLocation();
            OnMapThingChangesStarted(SelectedThings);
            foreach (Thing thing in SelectedThings)
            {
                MapThing mapThing = thing.MapThing;
                bool prevFlipHorizontal = mapThing.FlipHorizontal;

                if (relative)
                {
                    mapThing.FlipHorizontal = !mapThing.FlipHorizontal;
                }
                else
                {
                    mapThing.FlipHorizontal = newValue;
                }

                if (mapThing.FlipHorizontal != prevFlipHorizontal)
                {
                    // Change angle
                    mapThing.Angle = Functions.clampAngleDegrees(360f - mapThing.Angle);

                    // Change skew
                    // The middle of selection should be 90 degrees
                    // The extremes remain in the same degree limits
                    mapThing.SkewAngle = 180 - mapThing.SkewAngle;
                }
                // The mirror is applied whether or not the flip flag changed.
                Vector2 offset = mapThing.Location - averageLocation;
                Vector2 offsetNew = offset * new Vector2(-1, 1);
                Vector2 newLocation = averageLocation + offsetNew;
                Vector2 offsetChange = newLocation - mapThing.Location;
                mapThing.SetLocation(newLocation);

                SyncThingToMapThing(thing);
            }            
        }

        /// <summary>
        /// Toggles vertical flip; in relative mode Y is also mirrored about the selection centre.
        /// Angle and skew are left unchanged.
        /// </summary>
        static public void FlipSelectionVertical()
        {
            if (ConfigOptions.SelectionRelativeEditing)
            {
                Vector2 averageLocation = GetAverageSelectedLocation();
                OnMapThingChangesStarted(SelectedThings);
                foreach (Thing thing in SelectedThings)
                {
                    // Need to flip around the group and change the angle
                    MapThing mapThing = thing.MapThing;
                    bool prevFlipHorizontal = mapThing.FlipHorizontal;
                    mapThing.FlipVertical = !mapThing.FlipVertical;

                    Vector2 offset = mapThing.Location - averageLocation;
                    Vector2 offsetNew = offset * new Vector2(1, -1);
                    Vector2 newLocation = averageLocation + offsetNew;
                    Vector2 offsetChange = newLocation - mapThing.Location;
                    mapThing.SetLocation(newLocation);

                    SyncThingToMapThing(thing);
                }
            }
            else
            {
                OnMapThingChangesStarted(SelectedThings);
                foreach (Thing thing in SelectedThings)
                {
                    thing.MapThing.FlipVertical = !thing.MapThing.FlipVertical;
                    SyncThingToMapThing(thing);
                }
            }
        }

        /// <summary>
        /// Gives every selected thing the mean Y, lining them up in a horizontal row; needs at
        /// least two things.
        /// </summary>
        static private void AlignHorizontal()
        {
            if (SelectedThings.Count <= 1)
            {
                return;
            }

            float average = 0f;
            foreach (Thing thing in SelectedThings)
            {
                average += thing.MapThing.Location.Y;
            }

            float newValue = average / SelectedThings.Count;
            OnMapThingChangesStarted(SelectedThings);
            foreach (Thing thing in SelectedThings)
            {
                thing.MapThing.SetLocationY(newValue);

                SyncThingToMapThing(thing);
            }
        }

        /// <summary>
        /// Gives every selected thing the mean X, lining them up in a vertical column; needs at
        /// least two things.
        /// </summary>
        static private void AlignVertical()
        {
            if (SelectedThings.Count <= 1)
            {
                return;
            }

            float average = 0f;
            foreach (Thing thing in SelectedThings)
            {
                average += thing.MapThing.Location.X;
            }

            float newValue = average / SelectedThings.Count;
            OnMapThingChangesStarted(SelectedThings);
            foreach (Thing thing in SelectedThings)
            {
                thing.MapThing.SetLocationX(newValue);

                SyncThingToMapThing(thing);
            }
        }


        /// <summary>
        /// Lines the selection up along one of two diagonal slopes through its centre. The fitted
        /// line's slope only decides the sign; the slope becomes 0.5 or -0.5.
        /// </summary>
        static private void AlignIsometric()
        {
            if (SelectedThings.Count <= 1)
            {
                return;
            }

            // Decide which of the two isometric angles is closer
            Vector2[] points = new Vector2[SelectedThings.Count];
            for (int i = 0; i < points.Length; i++)
            {
                points[i] = SelectedThings[i].Location;
            }

            double rSq, a, b;
            // LinearRegression fills rSq, a and b from the locations; only b's sign is used here.
            Functions.LinearRegression(points, 0, SelectedThings.Count, out rSq, out a, out b);

            Vector2 middle = GetAverageSelectedLocation();
            if (b > 0)
            {
                b = .5f;
            }
            else
            {
                b = -.5f;
            }
            // The line is forced through the centre; with the centre at (100,50) and slope 0.5, a
            // is 0, so a thing at x 120 goes to y 60.
            a = middle.Y - (float)b * middle.X;

            OnMapThingChangesStarted(SelectedThings);
            foreach (Thing thing in SelectedThings)
            {
                // Adjust the y-coord (or fit a line and derive the new position)
                float newValue = (float)(thing.Location.X * b + a);
                // Only Y changes; X stays as it was.
                thing.MapThing.SetLocationY(newValue);

                SyncThingToMapThing(thing);
            }
        }

        /// <summary>
        /// Fits a least-squares line to the locations and moves each thing's Y onto it, keeping X.
        /// </summary>
        static private void AlignRegression()
        {
            if (SelectedThings.Count <= 1)
            {
                return;
            }

            float minY = float.MaxValue;
            float minX = float.MaxValue;
            float maxX = float.MinValue;
            Vector2[] points = new Vector2[SelectedThings.Count];
            for (int i = 0; i < points.Length; i++)
            {
                points[i] = SelectedThings[i].Location;
                minX = Math.Min(minX, points[i].X);
                maxX = Math.Max(maxX, points[i].X);
                minY = Math.Min(minY, points[i].Y);
            }

            double rSq, a, b;
            Functions.LinearRegression(points, 0, SelectedThings.Count, out rSq, out a, out b);
            OnMapThingChangesStarted(SelectedThings);
            foreach (Thing thing in SelectedThings)
            {
                // Adjust the y-coord (or fit a line and derive the new position)
                float newValue = (float)(thing.Location.X * b + a);
                thing.MapThing.SetLocationY(newValue);

                SyncThingToMapThing(thing);
            }
        }

        /// <summary>
        /// Sends a command string the tool acts on; nothing changes locally.
        /// </summary>
        static private void TogglePhysicalEditor()
        {
            LiveEditorServer.SendData("TogglePhysicalEditor");
        }

        static private void OpenGoToBox()
        {
            LiveEditorServer.SendData("OpenGoToBox");
        }

        /// <summary>
        /// Ctrl+Shift+G: reads ids from the system clipboard, selects every live thing they name,
        /// and centres the camera on them.
        /// </summary>
        static private void GoToClipboard()
        {
            string clipboardString = PlatformService.GetClipboardText();
            // These separators accept the { 1, 2, } text Copy writes, and also bracketed or
            // key:value lists.
            string[] delimiters = new string[] { "[", " ", ",", "=", "]", ":", "{", "}" };
            string[] substrings = clipboardString.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
            ClearSelection(true);
            for (int i = 0; i < substrings.Length; i++)
            {
                int thingId;
                // Pieces that do not parse give 0, which is then looked up like any other id.
                int.TryParse(substrings[i], out thingId);
                Thing newSelection = World.GetActiveThing(thingId);
                if (newSelection != null)
                {
                    Select(newSelection); // This is additive.. you can select multiple things at once.
                }
            }
            // The camera returns early without moving if nothing was selected.
            CenterCameraOnSelection();
        }

        static private void GrabTemplate()
        {
            LiveEditorServer.SendData("GrabTemplate");
        }

        static private void ApplyTemplate()
        {
            LiveEditorServer.SendData("ApplyTemplate");
        }

        /// <summary>
        /// Alt+G cycles which group the draw grid is drawn before: none, Background, the terrain
        /// effects group, Overlay, then none again.
        /// </summary>
        static private void CycleDrawGrid()
        {
            List<string> drawModes = new List<string>()
            {
                null,
                "Background",
                ConfigOptions.TerrainFxGroup,
                "Overlay"
            };

            // A value not in the list gives -1, so the next press starts at none.
            int prevIndex = drawModes.IndexOf(ConfigOptions.EditorDrawGridBeforeGroup);
            int newIndex = Functions.wrap(prevIndex + 1, 0, drawModes.Count - 1);
            ConfigOptions.EditorDrawGridBeforeGroup = drawModes[newIndex];
        }

        /// <summary>
        /// Starts LaunchEditor.cmd from a Builds folder two levels above the asset root; a start
        /// failure is logged and otherwise ignored.
        /// </summary>
        static private void LaunchEditor()
        {
            string appPath = Path.GetFullPath(Path.Combine(AssetManager.RootDirectory, "..", "..", "Builds"));
            try
            {
                System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo();
                startInfo.FileName = "LaunchEditor.cmd";
                startInfo.WorkingDirectory = appPath;

                System.Diagnostics.Process.Start(startInfo);
            }
            catch (Exception e)
            {
                Log.Error("Could not LaunchEditor from LiveEditor. Exception: {0}", e.ToString());
                return;
            }
        }

        /// <summary>
        /// Ctrl+F12: opens the data definition of the first selected thing, only if it is an
        /// obstacle.
        /// </summary>
        static public void GotoDataDefinition()
        {
            if (SelectedThings.Count > 0)
            {
                Thing selectedThing = SelectedThings[0];

                if (selectedThing is Obstacle)
                {
                    GotoDataDefinition(GameDataManager.LocateDataDefinition((selectedThing as Obstacle).Data));
                }
            }
        }

        /// <summary>
        /// Opens the definition's file at its line in an editor executable at a fixed Program Files
        /// path; if that file is missing, or starting it fails, nothing happens.
        /// </summary>
        static public void GotoDataDefinition(Tuple<string, int> definition)
        {
            if (definition == null)
            {
                return;
            }

            try
            {
                string exeLoc = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Sublime Text 3", "subl.exe");
                if (!File.Exists(exeLoc))
                {
                    return;
                }

                System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo();
                startInfo.FileName = exeLoc;
                // The argument is the path, a colon and the line number.
                startInfo.Arguments = string.Format("{0}:{1}", definition.Item1, definition.Item2);
                startInfo.CreateNoWindow = true;
                startInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;

                System.Diagnostics.Process.Start(startInfo);
            }
            catch (Exception)
            {
                // No biggie, you don't have Sublime Text!
            }
        }

        /// <summary>
        /// R starts the ruler at the cursor's world location, or turns it off when it is already
        /// running.
        /// </summary>
        static private void ToggleRuler()
        {
            if (RulerStartPoint == Vector2.Zero)
            {
                RulerStartPoint = CursorManager.GetActiveCursor().GetWorldLocation();
            }
            else
            {
                RulerStartPoint = Vector2.Zero;
            }
        }

        /// <summary>
        /// Reloads the textures of selected things: the cached texture for the animation's file, or
        /// for a dataless animation's texture path, is dropped, then the animation reloads.
        /// </summary>
        static private void InvalidateTextures()
        {
            foreach (Thing selectedThing in LiveEditor.SelectedThings)
            {
                if (selectedThing.Anim != null && selectedThing.Anim.Data != null)
                {
                    if (selectedThing.Anim.Data.FilePath != null)
                    {
                        AssetManager.InvalidateTexture(selectedThing.Anim.Data.FilePath);
                    }
                    else if (selectedThing.Anim as DatalessAnimation != null)
                    {
                        AssetManager.InvalidateTexture((selectedThing.Anim as DatalessAnimation).TexturePath);
                    }

                    selectedThing.Anim.LoadContent();
                }
            }
        }

        /// <summary>
        /// Moves the camera to the centre of the union of the selected things' draw bounds; nothing
        /// happens with an empty selection.
        /// </summary>
        static public void CenterCameraOnSelection()
        {
            if (SelectedThings.Count <= 0)
            {
                return;
            }

            Rectangle selectionBounds = Rectangle.Empty;
            foreach (Thing selectedThing in LiveEditor.SelectedThings)
            {
                Rectangle thingBounds = selectedThing.Anim.GetDrawBounds(selectedThing.Location);
                selectionBounds = Rectangle.Union(selectionBounds, thingBounds);
            }

            Camera.moveTo(selectionBounds.Center.ToVector2());
        }

        /// <summary>
        /// G: moves the selection so the average of its outline centres lands on the cursor; frozen
        /// things stay.
        /// </summary>
        static public void TeleportSelectionToCursor()
        {
            if (SelectedThings.Count <= 0)
            {
                return;
            }

            Vector2 selectedCenter = Vector2.Zero;
            foreach (Thing thing in SelectedThings)
            {
                selectedCenter += GetSelectionLocation(thing);
            }

            // Dividing by the count is safe because an empty selection returned above.
            Vector2 averageSelectedCenter = selectedCenter / SelectedThings.Count;

            OnMapThingChangesStarted(SelectedThings);
            foreach (Thing thing in SelectedThings)
            {
                if (!thing.MapThing.Frozen)
                {
                    // Every unfrozen thing moves by the same offset, so the selection keeps its
                    // shape.
                    Vector2 moveDiff = CursorManager.GetActiveCursor().GetWorldLocation() - averageSelectedCenter;
                    thing.MapThing.ShiftLocation(moveDiff);
                    SyncThingToMapThing(thing);
                }
            }
        }

        /// <summary>
        /// Mean of the selected things' live Location values, used as the pivot for rotating,
        /// scaling, flipping and snapping.
        /// </summary>
        private static Vector2 GetAverageSelectedLocation()
        {
            Vector2 averageSelectedLocation = Vector2.Zero;
            foreach (Thing selectedThing in SelectedThings)
            {
                averageSelectedLocation += selectedThing.Location;
            }
            averageSelectedLocation = averageSelectedLocation / SelectedThings.Count;

            return averageSelectedLocation;
        }

        /// <summary>
        /// Runs the latest action history entry, which pushes its own inverse as redo; with nothing
        /// to undo the system beep plays instead.
        /// </summary>
        static public void Undo()
        {
            if (ActionHistory.HasUndo)
            {
                ActionHistory.Undo();
                LastValueChanged.Clear();
                OnSelectionChanged();
            }
            else
            {
                // The beep is the only feedback for an empty history.
                System.Media.SystemSounds.Beep.Play();
            }
        }

        static public void Redo()
        {
            if (ActionHistory.HasRedo)
            {
                ActionHistory.Redo();
                LastValueChanged.Clear();
                OnSelectionChanged();
            }
            else
            {
                System.Media.SystemSounds.Beep.Play();
            }
        }

        /// <summary>
        /// Steps back to the previous selection in SelectionHistory; does nothing when there is
        /// none.
        /// </summary>
        static public void UndoSelectionHistory()
        {
            if (SelectionHistory.HasUndo)
            {
                SelectionHistory.Undo();
            }
        }

        static public void RedoSelectionHistory()
        {
            if (SelectionHistory.HasRedo)
            {
                SelectionHistory.Redo();
            }
        }

        /// <summary>
        /// Ctrl+N, or a click in spawn mode: spawns the asset swatch choice when the swatch is
        /// preferred, otherwise the last single copied thing, then leaves spawn mode.
        /// </summary>
        static private void SpawnNewThing()
        {   
            GameDataType thingType;
            string thingName;
            string groupName;
            if (LiveEditorServer.PreferAssetSwatchSelection == true)
            {
                thingType = LiveEditorServer.AssetSwatchSelectionType;
                thingName = LiveEditorServer.AssetSwatchSelectionName;
                groupName = LiveEditorServer.AssetSwatchSeletionGroup;
            }
            else
            {
                thingType = LiveEditorServer.LastSingleCopyType;
                thingName = LiveEditorServer.LastSingleCopyName;
                groupName = LiveEditorServer.LastSingleCopyGroup;
            }
            // With no asset chosen yet nothing spawns and spawn mode stays as it was.
            if (thingName == null)
            {
                return;
            }
            SpawnNewThing(thingType, thingName, groupName);
            SpawnSelected = false;
        }

        /// <summary>
        /// Creates a new map record at the cursor with a fresh id, registers it in its group, makes
        /// the live Thing, centres it on the cursor, selects only it, and records its deletion as
        /// the undo step.
        /// </summary>
        static private void SpawnNewThing(GameDataType type, string name, string groupName)
        {
            if (name == null)
                return;

            // The new id is one above every known id.
            int newId = GetNextId();

            // The group is created if no group with that name exists yet.
            MapThingGroupId groupThingId = World.CreateOrGetGroup(groupName);

            MapThing newMapThing = new MapThing(
                type,
                name,
                CursorManager.GetActiveCursor().GetWorldLocation(),
                groupThingId,
                newId);

            MapThingGroup group = World.GroupManager.Get(newMapThing.GetFirstGroupName());
            group.Add(newMapThing);

            Thing newThing = World.CreateThing(newMapThing, false, true);

            // Get our anchor to the center
            Vector2 shift = newThing.Location - GetSelectionLocation(newThing);
            // Spawning uses the cursor as the location, but the outline centre may differ, so the
            // thing is shifted until its centre sits on the cursor.
            newThing.MapThing.ShiftLocation(shift);
            SyncThingToMapThing(newThing);

            ClearSelection(true);
            Select(newThing);

            List<MapThing> spawnedThings = new List<MapThing>();
            spawnedThings.Add(newThing.MapThing);
            // Undo deletes the spawned record; DeleteThings then pushes CreateThings, so redo
            // brings back the same record.
            ActionHistory.Push<List<MapThing>>(DeleteThings, spawnedThings, "Unspawn");

            MarkUnsaved();
        }

        /// <summary>
        /// Delete key: deletes the unfrozen selected things. The whole selection is cleared without
        /// history, so frozen things end up deselected as well.
        /// </summary>
        static private void DeleteSelection()
        {
            List<MapThing> deleteThings = new List<MapThing>();
            foreach (Thing selectedThing in SelectedThings)
            {
                if (!selectedThing.MapThing.Frozen)
                {
                    deleteThings.Add(selectedThing.MapThing);   
                }
            }

            ClearSelection(false);
            DeleteThings(deleteThings);
        }

        /// <summary>
        /// Returns one more than the largest of the group manager's highest id, the last id handed
        /// out, every clipboard id and every id in extraIdSpace. With a high id of 120, a last id
        /// of 125 and a clipboard maximum of 130, it returns 131.
        /// </summary>
        static private int GetNextId(List<MapThing> extraIdSpace = null)
        {
            int maxId = (int)MathHelper.Max(World.GroupManager.GetHighId(), s_lastId);
            foreach (MapThing clipboardThing in Clipboard)
            {
                maxId = (int)MathHelper.Max(maxId, clipboardThing.Id);
            }
            if (extraIdSpace != null)
            {
                foreach (MapThing extraThing in extraIdSpace)
                {
                    maxId = (int)MathHelper.Max(maxId, extraThing.Id);
                }
            }

            // The new id is remembered so the next call is higher even before this one is
            // registered.
            int newId = maxId + 1;
            s_lastId = newId;

            return newId;
        }

        /// <summary>
        /// Called from outside to start spawn mode; the next left click places the asset.
        /// </summary>
        static public void OnSpawnSelected()
        {
            SpawnSelected = true;
        }

        /// <summary>
        /// Ctrl+R: replaces each unfrozen selected thing with the chosen asset, keeping its
        /// attributes and attachments. Delete and spawn share one undo transaction.
        /// </summary>
        static public void ReplaceSelection()
        {
            bool replaceWithOriginal = false;
            foreach (Thing selectedThing in SelectedThings)
            {
                // If any selected thing already has the last copied name, the swatch choice is
                // used even when the last copy is preferred.
                if (selectedThing.MapThing.Name == LiveEditorServer.LastSingleCopyName)
                {
                    replaceWithOriginal = true;
                    break;
                }
            }

            GameDataType thingType;
            string thingName;
            if (LiveEditorServer.PreferAssetSwatchSelection || replaceWithOriginal)
            {
                thingType = LiveEditorServer.AssetSwatchSelectionType;
                thingName = LiveEditorServer.AssetSwatchSelectionName;
            }
            else
            {
                thingType = LiveEditorServer.LastSingleCopyType;
                thingName = LiveEditorServer.LastSingleCopyName;
            }

            if (thingName == null)
            {
                return;
            }

            // First, I need to remember the current attachment hierarchy around the selection
            Dictionary<int, int> newToOldId = new Dictionary<int, int>();
            // Parent ids and child id lists are saved by old id before the things are deleted.
            Dictionary<int, int> oldToNewParent = new Dictionary<int, int>();
            Dictionary<int, List<int>> oldToNewChildren = new Dictionary<int, List<int>>();
            List<Thing> replacedThings = new List<Thing>();
            List<MapThing> spawnedThings = new List<MapThing>();

            foreach (Thing selectedThing in SelectedThings)
            {
                if (!selectedThing.MapThing.Frozen)
                {
                    // Things already of the target name are skipped.
                    if (selectedThing.MapThing.Name == thingName)
                    {
                        continue;
                    }

                    oldToNewParent[selectedThing.Id] = selectedThing.MapThing.AttachToID;
                    oldToNewChildren[selectedThing.Id] = new List<int>(selectedThing.MapThing.AttachedIDs);
                    replacedThings.Add(selectedThing);
                    spawnedThings.Add(selectedThing.MapThing);
                }
            }
            // Nothing to replace means no transaction and no undo entry.
            if (replacedThings.Count <= 0)
            {
                return;
            }

            // Second, delete the things we're replacing (This creates a single undo state for both Delete and Spawn
            using (new Valvanix.ToolsUI.UndoTransaction(ActionHistory, "UndoReplaceSelection"))
            {
                // Deleting detaches parents and children first, which is why the links were saved
                // above.
                DeleteThings(spawnedThings);
                ClearSelection();

                // Third, create the new selection
                List<Thing> newSpawnedThings = new List<Thing>();
                List<MapThing> newSpawnedMapThings = new List<MapThing>();
                foreach (Thing replacedThing in replacedThings)
                {
                    // The deleted records are passed in so their ids are also avoided.
                    int newId = GetNextId(spawnedThings);
                    newToOldId[newId] = replacedThing.Id;

                    // The new record starts from a copy of the old one with a new id, then takes
                    // the new type and name.
                    MapThing newMapThing = new MapThing(replacedThing.MapThing, newId);
                    newMapThing.DataType = GameData.ToThingType(thingType);
                    newMapThing.Name = thingName;

                    MapThingGroup group = World.GroupManager.Get(newMapThing.GetFirstGroupName());
                    group.Add(newMapThing);

                    Thing newSpawnedThing = World.CreateThing(newMapThing, false, true);
                    newSpawnedThings.Add(newSpawnedThing);
                    newSpawnedMapThings.Add(newMapThing);

                    // Each new thing is added to the selection as it is created.
                    Select(newSpawnedThing);

                    SyncThingToMapThing(newSpawnedThing);
                    RecordLastValueChanged(newSpawnedThing, "Name", newSpawnedThing.MapThing.Name);
                }

                // Fourth, restore all those attachments (every attach is recorded for undo)
                foreach (Thing newSpawnedThing in newSpawnedThings)
                {
                    // Old links are restored using the id map built above.
                    Obstacle obstacle = newSpawnedThing as Obstacle;
                    MapThing mapThing = newSpawnedThing.MapThing;

                    int oldId = newToOldId[mapThing.Id];

                    // Reattach to our parent (if we have one)
                    int oldParentId = 0;
                    // A parent that is no longer live, for example one replaced in the same
                    // operation, is not reattached.
                    if (oldToNewParent.TryGetValue(oldId, out oldParentId))
                    {
                        Obstacle parent = World.GetActiveThing(oldParentId) as Obstacle;
                        if (parent != null)
                        {
                            Attach(mapThing, parent.MapThing );
                        }
                    }

                    // Reattach our children
                    List<int> oldChildrenIds = null;
                    // Each saved child that is still live is attached to the new thing.
                    if (oldToNewChildren.TryGetValue(oldId, out oldChildrenIds))
                    {
                        foreach (int oldChildId in oldChildrenIds)
                        {
                            Thing child = World.GetActiveThing(oldChildId);
                            if (child != null)
                            {
                                Attach(child.MapThing, mapThing );
                            }
                        }
                    }
                }

                // Inside the transaction, so one undo reverses the spawn and the delete together.
                ActionHistory.Push<List<MapThing>>(DeleteThings, newSpawnedMapThings, "Unspawn");
                MarkUnsaved();
            }
        }

        /// <summary>
        /// Undo callback for DeleteThings: recreates live things from the given records, puts them
        /// back in their groups and the quad tree, and records their deletion as the next undo
        /// step.
        /// </summary>
        public static void CreateThings(List<MapThing> things)
        {
            foreach (MapThing thing in things)
            {
                Thing createdThing = World.CreateThing(thing, true, true);

                // The group is found from the created thing's first group.
                MapThingGroup group = World.GroupManager.Get(createdThing.getFirstGroupName());
                group.Add(thing);

                // Reinsertion keeps picking up to date without a rebuild, unless the tree is
                // already flagged for one.
                if (s_thingQuadTree != null)
                {
                    s_thingQuadTree.ReInsertThing(createdThing);
                }
            }

            ActionHistory.Push<List<MapThing>>(DeleteThings, things, "DeleteThings");
            MarkUnsaved();
        }

        /// <summary>
        /// Detaches, unregisters and destroys the given records inside one undo transaction, and
        /// records CreateThings with the same records so undo restores them. An empty list does
        /// nothing.
        /// </summary>
        public static void DeleteThings(List<MapThing> mapThings)
        {
            if (mapThings.Count <= 0)
            {
                return;
            }

            using (new Valvanix.ToolsUI.UndoTransaction(ActionHistory, "UndoDeleteThings"))
            {
                List<MapThing> unspawnedThings = new List<MapThing>();
                foreach (MapThing mapThing in mapThings)
                {
                    // Both the parent link and every child link are removed, each recording its
                    // reverse inside the transaction.
                    Detach(mapThing);

                    DetachChildren(mapThing);

                    unspawnedThings.Add(mapThing);

                    MapThingGroup group = World.GroupManager.Get(mapThing.GetFirstGroupName());
                    if (group != null)
                    {
                        group.Remove(mapThing);
                    }

                    Thing activeThing = World.GetActiveThing(mapThing.Id);
                    if (activeThing != null)
                    {
                        // Things without a live instance are only removed from their group.
                        activeThing.Destroy();
                    }
                }

                ActionHistory.Push<List<MapThing>>(CreateThings, unspawnedThings, "UndoDeleteThings");
                MarkUnsaved();
            }
        }

        /// <summary>
        /// Ctrl+X: copies, then deletes the unfrozen selected things.
        /// </summary>
        static private void Cut()
        {
            Copy();
            DeleteSelection();
        }

        /// <summary>
        /// Ctrl+C: fills the clipboard with copies of the unfrozen selected things and puts their
        /// ids on the system clipboard as text.
        /// </summary>
        static private void Copy()
        {
            // The source map name lets Paste decide whether outside parents can be reattached.
            ClipboardMapName = World.getMap().Data.Name;
            Clipboard.Clear();
            foreach (Thing selectedThing in SelectedThings)
            {
                if (!selectedThing.MapThing.Frozen)
                {
                    MapThing mapThing = new MapThing(selectedThing.MapThing);
                    Clipboard.Add(mapThing);
                }
            }

            // A single thing's id goes out as plain text and it becomes the last single copy used
            // by spawn and replace; the asset swatch stops being preferred.
            if (SelectedThings.Count == 1)
            {
                Thing single = SelectedThings[0];
                string copyStr = single.Id.ToString();
                PlatformService.CopyToClipboard(copyStr);

                LiveEditorServer.LastSingleCopyName = single.MapThing.Name;
                LiveEditorServer.LastSingleCopyType = GameData.ToDataType(single.MapThing.DataType);
                LiveEditorServer.LastSingleCopyGroup = single.MapThing.GetFirstGroupName().Name;
                LiveEditorServer.PreferAssetSwatchSelection = false;
            }
            else
            {
                // Several ids are written as { 7, 9, } with a trailing comma, which GoToClipboard
                // splits back into ids.
                string copyStr = "{ ";
                foreach (Thing selectedThing in SelectedThings)
                {
                    copyStr += selectedThing.Id.ToString() + ", ";
                }
                copyStr += "}";

                PlatformService.CopyToClipboard(copyStr);
            }
        }

        /// <summary>
        /// Reference point for pasting: the outline centre of the first clipboard thing that is
        /// still live and a root. Otherwise the first clipboard entry's live centre, or its stored
        /// location if it is no longer live, is used.
        /// </summary>
        static private Vector2 GetRelativePasteLocation()
        {
            Vector2 averageSelectedLocation = Vector2.Zero;
            foreach (MapThing clipboardThing in Clipboard)
            {
                // To allow for multiple attachment heirarchies, we need to paste relative to something in this heirarchy
                Thing clipboardWorldThing = World.GetActiveThing(clipboardThing.Id);
                // A root is preferred so attached pieces keep their offsets from the same anchor.
                if (clipboardWorldThing != null && clipboardWorldThing.MapThing.AttachToID == 0)
                {
                    return GetSelectionLocation(clipboardWorldThing);
                }

                // Make sure we always have a valid center point to fall back to.
                if (averageSelectedLocation == Vector2.Zero)
                {
                    // The fallback is taken from the first entry only, since later entries find it
                    // already set.
                    if (clipboardWorldThing != null)
                    {
                        averageSelectedLocation = GetSelectionLocation(clipboardWorldThing);
                    }
                    else
                    {
                        averageSelectedLocation = clipboardThing.Location;
                    }
                }
            }
            return averageSelectedLocation;
        }

        /// <summary>
        /// Ctrl+V: creates a copy of every clipboard record at the cursor with new ids, resolves
        /// groups by name, selects the copies and rebuilds attachments among them. All of it is one
        /// undo transaction.
        /// </summary>
        static private void Paste()
        {
            // Mouse-relative paste
            ClearSelection(true);

            using (var transaction = new Valvanix.ToolsUI.UndoTransaction(ActionHistory, "UndoPaste"))
            {
                // Every copy shifts by the same offset from this point to the cursor, so the
                // pasted set keeps its layout.
                Vector2 averageSelectedLocation = GetRelativePasteLocation();

                // Dictionary of Old to New
                Dictionary<int, int> copyToPasteIds = new Dictionary<int, int>();
                Dictionary<int, int> pasteToCopyIds = new Dictionary<int, int>();
                List<Thing> pastedThings = new List<Thing>();
                List<MapThing> syntheticThings = new List<MapThing>();
                
                // Spawn Things
                foreach (MapThing clipboardThing in Clipboard)
                {
                    // Generate incremental Id
                    int newId = GetNextId();

                    // Create new Map Thing
                    MapThing newMapThing = new MapThing(clipboardThing, newId);

                    // Move Map Thing to Mouse
                    Vector2 shift = CursorManager.GetActiveCursor().GetWorldLocation() - averageSelectedLocation;
                    // The offset is the cursor location minus the reference point, read again for
                    // each copy.
                    newMapThing.ShiftLocation(shift);

                    // Resolve Group Names    (Old + New Detach/Re-Attach = Wrong Group Every Time!)
                    for (int groupIndex = 0; groupIndex < newMapThing.GroupNames.Count; ++groupIndex)
                    {
                        // Copied group ids may come from another map, so each is replaced by the
                        // existing group of the same name, created if missing.
                        MapThingGroupId groupId = newMapThing.GroupNames[groupIndex];
                        MapThingGroup pristineGroup = World.GroupManager.GetByName(groupId.Name);

                        if (pristineGroup == null)
                        {
                            // Create
                            pristineGroup = AddNewThingGroup(groupId.Name);
                        }

                        // Use Existing MapThingGroupId
                        newMapThing.GroupNames[groupIndex] = pristineGroup.Id;
                    }

                    // Add Map Thing
                    MapThingGroup group = World.GroupManager.Get(newMapThing.GetFirstGroupName());
                    // The record is added to the group of its first, resolved group.
                    group.Add(newMapThing);

                    // Both directions are kept: old to new to remap links, new to old to tell
                    // which parents were pasted.
                    pasteToCopyIds[newMapThing.Id] = clipboardThing.Id;
                    copyToPasteIds[clipboardThing.Id] = newMapThing.Id;

                    // Create Game Thing
                    Thing createdThing = World.CreateThing(newMapThing, true, true);

                    // Selection support
                    Select(createdThing);

                    // Undo/Redo support
                    syntheticThings.Add(newMapThing);

                    // Attachment support
                    pastedThings.Add(createdThing);

                    // New things enter the existing quad tree directly instead of forcing a
                    // rebuild.
                    if (s_thingQuadTree != null)
                    {
                        s_thingQuadTree.ReInsertThing(createdThing);
                    }
                }

                // Restore Attachment Tree
                List<int> newChildrenIds = new List<int>();
                // First pass: each pasted parent's child list still holds the copied ids; those
                // that were pasted become their new ids, and the rest are dropped.
                foreach (Thing pastedThing in pastedThings)
                {
                    MapThing mapThing = pastedThing.MapThing;

                    // Resolve our children
                    newChildrenIds.Clear();
                    // Children that were not pasted do not appear in the remapped list.
                    foreach (int oldChildId in mapThing.AttachedIDs)
                    {
                        int newChildId = 0;
                        if (copyToPasteIds.TryGetValue(oldChildId, out newChildId))
                        {
                            newChildrenIds.Add(newChildId);
                        }
                    }

                    // Setup new child refs
                    mapThing.AttachedIDs.Clear();
                    // Attach adds each new child id back to the cleared list and sets the child's
                    // parent id to the new parent.
                    foreach (int newChildId in newChildrenIds)
                    {
                        Thing child = World.GetActiveThing(newChildId);
                        // The child came from the paste, so it is live.
                        Attach(child.MapThing, mapThing);
                    }
                }

                // Restore Attach Tree from outside the selection
                bool pastedToSameMap = ClipboardMapName == World.getMap().Data.Name;
                // Second pass handles each pasted thing's own parent link.
                foreach (Thing createdThing in pastedThings)
                {
                    MapThing mapThing = createdThing.MapThing;

                    // A parent id of 0 marks a root with nothing to restore.
                    if (mapThing.AttachToID == 0)
                    {
                        // Is a root
                        continue;
                    }

                    int newAttachTo;
                    // A parent id still holding a copied id is remapped to the pasted parent.
                    if (copyToPasteIds.TryGetValue(mapThing.AttachToID, out newAttachTo))
                    {
                        // We copied a full hierarchy, attach to the copied parent
                        Obstacle newAttachToThing = World.GetActiveThing(newAttachTo) as Obstacle;
                        // The first pass has already set children of pasted parents to new ids
                        // found in pasteToCopyIds, and the check below skips them.
                        Attach(mapThing, newAttachToThing.MapThing );
                    }
                    else if (pastedToSameMap && !pasteToCopyIds.ContainsKey(mapThing.AttachToID))
                    {
                        // We copied a leaf with an external parent on the same map
                        Thing attachToThing = World.GetActiveThing(mapThing.AttachToID);
                        // On the same map the original external parent is reattached if it is
                        // still live; on another map the link is left as it is.
                        if (attachToThing != null)
                        {
                            Attach(mapThing, attachToThing.MapThing );
                        }
                    }
                }

                // Undo deletes everything pasted.
                ActionHistory.Push<List<MapThing>>(DeleteThings, syntheticThings, "DeleteThings");
                MarkUnsaved();
            }
        }

        /// <summary>
        /// Alt+A switches attachment mode, which stops selection from spreading through attachment
        /// trees and enables the attach preview.
        /// </summary>
        public static void ToggleAttachmentMode()
        {
            ConfigOptions.AttachmentMode = !ConfigOptions.AttachmentMode;
        }

        /// <summary>
        /// Shift+Alt+A: detaches every selected thing from its parent in one undo transaction;
        /// children stay attached.
        /// </summary>
        static private void DetachSelection()
        {
            using (new Valvanix.ToolsUI.UndoTransaction(ActionHistory, "UndoDetachSelection"))
            {
                foreach (Thing selectedThing in SelectedThings)
                {
                    Detach(selectedThing.MapThing);
                }
            }
        }

        /// <summary>
        /// Adds every obstacle linked to the given one, through children and parent recursively, to
        /// the selection. The Contains check stops revisits; linked obstacles without a map record
        /// are walked through but not added.
        /// </summary>
        static private void SelectAttachmentTree(Obstacle closestObstacle)
        {
            foreach (Handle childHandle in closestObstacle.Children)
            {
                Obstacle child = ObstacleManager.Get(childHandle);
                if (child != null && !SelectedThings.Contains(child))
                {
                    if (child.MapThing != null)
                    {
                        SelectedThings.Add(child);
                    }
                    SelectAttachmentTree(child);
                }
            }

            // The parent is walked as well, so selecting any node pulls in the whole tree.
            Obstacle parent = ObstacleManager.Get(closestObstacle.Parent);
            if (parent != null && !SelectedThings.Contains(parent))
            {
                if (parent.MapThing != null)
                {
                    SelectedThings.Add(parent);
                }
                SelectAttachmentTree(parent);
            }
        }

        /// <summary>
        /// Shift+Up: replaces the selection with all descendants of the selected things, found
        /// through AttachedIDs. The originals drop out unless Select pulls them back through the
        /// attachment tree; with no descendants the selection is kept.
        /// </summary>
        static public void SelectChildren()
        {
            List<Thing> thingsToSelect = new List<Thing>();

            foreach (Thing selectedThing in SelectedThings)
            {
                SelectChildrenRecursive(selectedThing.MapThing, thingsToSelect);
            }

            Select(thingsToSelect);
        }

        /// <summary>
        /// Depth-first through child ids; ids without a live thing end that branch.
        /// </summary>
        private static void SelectChildrenRecursive(MapThing mapThing, List<Thing> thingsToSelect)
        {
            foreach (int attachedId in mapThing.AttachedIDs)
            {
                Thing attachedThing = World.GetActiveThing(attachedId);
                if (attachedThing != null)
                {
                    thingsToSelect.Add(attachedThing);
                    SelectChildrenRecursive(attachedThing.MapThing, thingsToSelect);
                }
            }
        }

        /// <summary>
        /// Shift+Down: replaces the selection with every ancestor of the selected things.
        /// </summary>
        static public void SelectParents()
        {
            List<Thing> thingsToSelect = new List<Thing>();

            foreach (Thing selectedThing in SelectedThings)
            {
                SelectParentsRecursive(selectedThing.MapThing, thingsToSelect);
            }

            Select(thingsToSelect);
        }

        /// <summary>
        /// Follows parent ids upward until one has no live thing; a root's parent id of 0 ends the
        /// walk.
        /// </summary>
        private static void SelectParentsRecursive(MapThing mapThing, List<Thing> thingsToSelect)
        {
            Thing attachedThing = World.GetActiveThing(mapThing.AttachToID);
            if (attachedThing != null)
            {
                thingsToSelect.Add(attachedThing);
                SelectParentsRecursive(attachedThing.MapThing, thingsToSelect);
            }
        }

        /// <summary>
        /// PageUp: selects only the first live parent found among the selected things, in selection
        /// order; nothing changes if none has one.
        /// </summary>
        static public void SelectDirectParent()
        {
            Thing parent = null;
            foreach (Thing selectedThing in SelectedThings)
            {
                parent = World.GetActiveThing(selectedThing.MapThing.AttachToID);
                if (parent != null)
                {
                    break;
                }
            }

            if (parent != null)
            {
                ClearSelection();
                Select(parent);
            }
        }

        /// <summary>
        /// Removes linked obstacles from the selection recursively, stopping at any that are not
        /// selected; removal before recursing keeps the walk from cycling.
        /// </summary>
        static private void RemoveAttachmentTree(Obstacle closestObstacle)
        {
            foreach (Handle childHandle in closestObstacle.Children)
            {
                Obstacle child = ObstacleManager.Get(childHandle);
                if (child != null && SelectedThings.Contains(child))
                {
                    SelectedThings.Remove(child);
                    RemoveAttachmentTree(child);
                }
            }

            Obstacle parent = ObstacleManager.Get(closestObstacle.Parent);
            if (parent != null && SelectedThings.Contains(parent))
            {
                SelectedThings.Remove(parent);
                RemoveAttachmentTree(parent);
            }
        }

        /// <summary>
        /// Marks every obstacle linked to the start, other than the start itself, for sort-score
        /// recalculation; the visited list keeps cycles from recursing forever.
        /// </summary>
        static private void MarkObstacleTreeChanged(Obstacle closestObstacle, List<Obstacle> visited)
        {
            if (closestObstacle == null)
                return;

            if (visited.Contains(closestObstacle))
            {
                return;
            }

            visited.Add(closestObstacle);

            // Children are walked before the parent.
            foreach (Handle childHandle in closestObstacle.Children)
            {
                Obstacle child = ObstacleManager.Get(childHandle);
                if (child != null)
                {
                    World.MarkSortScoreChanged(child);
                    MarkObstacleTreeChanged(child, visited);
                }
            }

            Obstacle parent = ObstacleManager.Get(closestObstacle.Parent);
            if (parent != null)
            {
                World.MarkSortScoreChanged(parent);
                MarkObstacleTreeChanged(parent, visited);
            }
        }

        /// <summary>
        /// Undo callback for text edits: sets the edited box's text and records the replaced text,
        /// so undo and redo alternate.
        /// </summary>
        static private void SetText(string newText)
        {
            // Applies to whichever box is being edited now; with none it does nothing and records
            // nothing.
            if (s_editingTextBox == null)
            {
                return;
            }

            string prevText = s_editingTextBox.RawText;
            s_editingTextBox.SetText(newText);
            ActionHistory.Push<string>(SetText, prevText, "TextChanged");
            MarkUnsaved();
        }

        /// <summary>
        /// Called after every recorded edit; only saving or Reset clears the flag.
        /// </summary>
        static public void MarkUnsaved()
        {
            UnsavedChanges = true;
        }

        /// <summary>
        /// One undo entry item: a copy of a thing's map record plus the id used to find the live
        /// thing later.
        /// </summary>
        struct MapThingChange
        {
            public MapThing Original;
            public int CurrentId;
        }

        /// <summary>
        /// Snapshot taken before an edit: copies each thing's map record and records
        /// ChangeMapThings with them, so undo puts the attributes back.
        /// </summary>
        static public void OnMapThingChangesStarted(List<Thing> things)
        {
            List<MapThingChange> originalThings = new List<MapThingChange>();
            foreach (Thing thing in things)
            {
                MapThing mapThing = new MapThing(thing.MapThing);
                MapThingChange change = new MapThingChange() { Original = mapThing, CurrentId = thing.Id };
                originalThings.Add(change);
            }

            // The map is marked unsaved even before the edit itself happens.
            ActionHistory.Push<List<MapThingChange>>(ChangeMapThings, originalThings, "MapThingChanged");
            MarkUnsaved();
        }

        /// <summary>
        /// Applies stored attributes to the live things and records their attributes from just
        /// before, so the next undo or redo reverses this one.
        /// </summary>
        static private void ChangeMapThings(List<MapThingChange> changes)
        {
            List<MapThingChange> originalThings = new List<MapThingChange>();
            foreach (MapThingChange change in changes)
            {
                // Things deleted since the snapshot are skipped and drop out of the reverse entry.
                Thing thing = World.GetActiveThing(change.CurrentId);
                if (thing != null)
                {
                    MapThing mapThing = new MapThing(thing.MapThing);

                    // CopyAttributes writes the snapshot into the existing record, so the id and
                    // object stay the same.
                    thing.MapThing.CopyAttributes(change.Original);
                    SyncThingToMapThing(thing);
                    MapThingChange newChange = new MapThingChange() { Original = mapThing, CurrentId = change.CurrentId };
                    originalThings.Add(newChange);
                }
            }

            ActionHistory.Push<List<MapThingChange>>(ChangeMapThings, originalThings, "MapThingsChanged");
            MarkUnsaved();
        }

        /// <summary>
        /// Snapshot of the pristine groups taken before group changes, for undo.
        /// </summary>
        static public void OnThingGroupChangesStarted()
        {
            List<MapThingGroup> originalGroups = new List<MapThingGroup>();
            foreach (MapThingGroup mapThingGroup in PristineMapThingGroups)
            {
                MapThingGroup copyGroup = new MapThingGroup(mapThingGroup);
                originalGroups.Add(copyGroup);
            }

            ActionHistory.Push<List<MapThingGroup>>(ChangeThingGroups, originalGroups, "ThingGroupChanged");
            MarkUnsaved();
        }

        /// <summary>
        /// Undo callback for group changes: installs the saved groups as the map's group list and
        /// as the pristine list, rebuilds the live group manager, and records the groups from just
        /// before as the reverse step.
        /// </summary>
        static private void ChangeThingGroups(List<MapThingGroup> originalGroups)
        {
            List<MapThingGroup> undoGroups = new List<MapThingGroup>();
            foreach (MapThingGroup mapThingGroup in PristineMapThingGroups)
            {
                MapThingGroup copyGroup = new MapThingGroup(mapThingGroup);
                undoGroups.Add(copyGroup);
            }

            // The saved group objects become the map's list, and RecordThingGroups builds new
            // pristine entries from them.
            World.getMap().Data.ThingGroups = originalGroups;
            RecordThingGroups(originalGroups);
            // Syncing fills these groups with their things from the live manager before
            // reinitializing it.
            SyncMapThingGroups(World.getMap().Data);

            ActionHistory.Push<List<MapThingGroup>>(ChangeThingGroups, undoGroups, "ThingGroupChanged");

            RequestSendMapData();
            MarkUnsaved();
        }

        /// <summary>
        /// Removes an empty group from the pristine list and from every pristine group's child
        /// list; a group that is missing or has things is left alone. Nothing is recorded for undo.
        /// </summary>
        public static void DeleteGroup(MapThingGroupId groupToDeleteId)
        {
            MapThingGroup groupToDelete = World.GroupManager.Get(groupToDeleteId);
            if (groupToDelete == null)
                return;

            // Can only delete empty groups
            if (groupToDelete.Things.Count > 0)
                return;

            // Child references are removed from every group during the search, not only from the
            // matching one.
            MapThingGroup groupDelete = null;
            foreach (MapThingGroup pristineGroup in PristineMapThingGroups)
            {
                if (pristineGroup.Id == groupToDeleteId)
                {
                    groupDelete = pristineGroup;
                }

                pristineGroup.ChildGroups.Remove(groupToDeleteId);
            }
            if (groupDelete != null)
            {
                PristineMapThingGroups.Remove(groupDelete);
            }

            OnSelectionChanged();
            MarkUnsaved();
        }

        /// <summary>
        /// Renames a group everywhere: ids, parent and child references in both the live and
        /// pristine lists, the manager's lookup, and every record's group list. The reverse rename
        /// is recorded as the undo step.
        /// </summary>
        public static void RenameGroup(MapThingGroupId oldGroupId, MapThingGroupId newGroupId)
        {
            // Update in master and pristine versions
            SwapGroupReferences(World.GroupManager.Groups, oldGroupId, newGroupId);
            // The live list is updated before the lookup is recomputed, so lookups use the new id.
            SwapGroupReferences(PristineMapThingGroups, oldGroupId, newGroupId);
            World.GroupManager.ComputeLookup();

            // Iterate through all things and update their group names
            List<MapThing> things = World.GroupManager.GetAllThings();
            foreach (MapThing mapThing in things)
            {
                // Only records that actually held the old id are synced.
                if (mapThing.RenameGroup(oldGroupId, newGroupId))
                {
                    Thing thing = World.GetActiveThing(mapThing.Id);
                    if (thing != null)
                    {
                        SyncThingToMapThing(thing);
                    }
                }
            }

            ActionHistory.Push<MapThingGroupId, MapThingGroupId>(RenameGroup, newGroupId, oldGroupId, "RenameGroup");

            OnSelectionChanged();
            MarkUnsaved();
        }

        /// <summary>
        /// Replaces old with new as a group's own id, its parent reference and entries in its child
        /// list.
        /// </summary>
        private static void SwapGroupReferences(List<MapThingGroup> thingGroups, MapThingGroupId oldGroupId, MapThingGroupId newGroupId)
        {
            foreach (MapThingGroup pristineGroup in thingGroups)
            {
                // Swap id
                if (pristineGroup.Id == oldGroupId)
                {
                    pristineGroup.Id = newGroupId;
                }

                // Swap parent
                if (pristineGroup.ParentGroup == oldGroupId)
                {
                    pristineGroup.ParentGroup = newGroupId;
                }

                // Swap children
                for (int i = 0; i < pristineGroup.ChildGroups.Count; ++i)
                {
                    MapThingGroupId child = pristineGroup.ChildGroups[i];
                    if (child == oldGroupId)
                    {
                        pristineGroup.ChildGroups[i] = newGroupId;
                    }
                }
            }
        }


        /// <summary>
        /// Makes the map's group list match the live manager: existing groups take the live thing
        /// lists, live groups missing from the map are appended, the manager is reinitialized from
        /// the result, and the map script's SetupMap runs if defined.
        /// </summary>
        public static void SyncMapThingGroups(MapData mapData)
        {
            foreach (MapThingGroup thingGroup in mapData.ThingGroups)
            {
                MapThingGroup activeGroup = World.GroupManager.Get(thingGroup.Id);
                if (activeGroup != null)
                {
                    // The thing list object itself is shared, not copied.
                    thingGroup.Things = activeGroup.Things;
                }
            }

            foreach (MapThingGroup checkGroup in World.GroupManager.Groups)
            {
                if (!mapData.HasGroup(checkGroup.Id))
                {
                    mapData.ThingGroups.Add(checkGroup);
                }
            }

            // Reinitializing from the merged list means groups created during editing survive the
            // undo.
            World.GroupManager.Init(mapData.ThingGroups);

            // The Lua function runs again after group changes so map scripts see the current
            // groups.
            LuaFunction func = ScriptManager.LuaInterface.GetFunction("SetupMap");
            if (func != null)
            {
                func.Call();
            }
        }

        /// <summary>
        /// Shared pick index, null until the first query builds it.
        /// </summary>
        static internal QuadTreeNode s_thingQuadTree;
        /// <summary>
        /// When true, the next query rebuilds the tree and ReInsertThing does nothing; set by
        /// Reset, by things leaving the root's bounds, and at startup.
        /// </summary>
        internal static bool s_shouldRebuildQuadTree = true;

        /// <summary>
        /// Pushes a thing's map record onto its live instance: light occluder, location, height,
        /// scale, colors, look, angle, flips, visibility, group membership, draw grid, obstacle
        /// sort order and quad tree position. Disposed things are skipped.
        /// </summary>
        static public void SyncThingToMapThing(Thing thing)
        {
            if (thing.IsDisposed)
            {
                return;
            }

            thing.InitLightOccluder(thing.m_thingData, thing.MapThing);
            thing.Location = thing.MapThing.Location;
            thing.m_zLocation = thing.MapThing.OffsetZ;
            // Final scale is data scale times map scale; 2 and 1.5 give 3.
            thing.SetScale(thing.m_thingData.Scale * thing.MapThing.Scale, true);
            thing.InitTallness();
            // Body color starts from the data color and is multiplied by the map color, so white
            // in the map leaves the data color as is.
            thing.Body.SetColor(thing.m_thingData.Color);
            thing.Body.MultiplyColor(thing.MapThing.Color);
            thing.SetBodyLookFromMapThing();

            // Set Angle (complex for unit because the angle is stored in combat object)
            float completeAngle = thing.m_thingData.StartAngle + MathHelper.ToRadians(thing.MapThing.Angle);
            Unit unit = thing as Unit;
            if (unit != null)
            {
                unit.SetCompleteAngle(completeAngle);
            }
            else
            {
                thing.setAngle(completeAngle);
            }

            // The body exposes flip toggles, so each flip is toggled only when its state differs
            // from the record.
            bool isFlippedHorizontally = thing.Body.Flips.HasFlag(SpriteEffects.FlipHorizontally);
            if (isFlippedHorizontally != thing.MapThing.FlipHorizontal)
            {
                thing.Body.FlipHorizontally();
            }

            bool isFlippedVertically = thing.Body.Flips.HasFlag(SpriteEffects.FlipVertically);
            if (isFlippedVertically != thing.MapThing.FlipVertical)
            {
                thing.Body.FlipVertically();
            }

            // Visibility comes from the record only; group visibility is applied elsewhere.
            thing.Visible = thing.MapThing.Visible;

            // The record is removed from every group first so a changed draw group does not leave
            // it in the old one.
            foreach (MapThingGroup group in World.GroupManager.Groups)
            {
                group.Remove(thing.MapThing);
            }

            thing.ResetGroups(thing.MapThing.GroupNames);

            // It is added back to its first group only.
            MapThingGroup thingGroup = World.GroupManager.Get(thing.getFirstGroupName());
            if (thingGroup != null)
            {
                thingGroup.Add(thing.MapThing);
            }

            // Draw grid and obstacle sorting are told about the change.
            DrawGridManager.MarkGroupChanged(thing);

            Obstacle obstacle = thing as Obstacle;
            if (obstacle != null)
            {
                List<Obstacle> visited = new List<Obstacle>();
                MarkObstacleTreeChanged(obstacle, visited);
            }

            // The thing moves to its new node without a full rebuild when possible.
            if (s_thingQuadTree != null)
            {
                s_thingQuadTree.ReInsertThing(thing);
            }
        }

        /// <summary>
        /// Both sends are debounced, so several changes in one frame cause one send each.
        /// </summary>
        public static void OnSelectionChanged()
        {
            RequestSendSelectionData();
            RequestSendMapData();
        }

        /// <summary>
        /// Sends the tool the selection's average color, HSV, ambient and skew, a JSON pair of
        /// records describing common attributes, and a name-to-ids breakdown. An empty selection
        /// sends nothing.
        /// </summary>
        static private void SendSelectionData()
        {
            if (SelectedThings.Count <= 0)
            {
                return;
            }

            // Selection Platform Data
            MapThing selectedMapThing = null;
            // The first selected record and a working copy start equal; after the loop, a property
            // differs between the two exactly when some selected thing differs from the first on
            // it.
            MapThing intersectedMapThing = null;
            // Name to ids, for the breakdown message.
            Dictionary<string, List<int>> selectedNameCounts = new Dictionary<string, List<int>>();
            Vector3 averageHsv = new Vector3();
            Vector4 averageColor = new Vector4();
            float averageAmbient = 0f;
            float averageSkewAngle = 0f;
            float averageSkewScale = 0f;

            foreach (Thing selectedThing in SelectedThings)
            {
                List<int> selectedNameIds;
                if (selectedNameCounts.TryGetValue(selectedThing.MapThing.Name, out selectedNameIds))
                {
                    selectedNameIds.Add(selectedThing.MapThing.Id);
                }
                else
                {
                    selectedNameIds = new List<int>();
                    selectedNameIds.Add(selectedThing.MapThing.Id);
                    selectedNameCounts[selectedThing.MapThing.Name] = selectedNameIds;
                }

                // Initialize the two things to be intersected
                if (selectedMapThing == null)
                {
                    // Both copies keep the first thing's id.
                    selectedMapThing = new MapThing(selectedThing.MapThing, selectedThing.MapThing.Id);
                    intersectedMapThing = new MapThing(selectedThing.MapThing, selectedThing.MapThing.Id);
                }

                // Only intersect properties that can actually be applied
                Type mapThingType = intersectedMapThing.GetType();
                // Public instance properties are compared, except those marked Browsable(false).
                PropertyInfo[] properties = mapThingType.GetProperties(BindingFlags.Instance | BindingFlags.Public);
                foreach (PropertyInfo property in properties)
                {
                    bool processProperty = true;
                    object[] customAttributes = property.GetCustomAttributes(typeof(BrowsableAttribute), false);
                    foreach (object customAttribute in customAttributes)
                    {
                        BrowsableAttribute browsableAttribute = customAttribute as BrowsableAttribute;
                        if (browsableAttribute != null && !browsableAttribute.Browsable)
                        {
                            processProperty = false;
                            break;
                        }
                    }

                    if (processProperty)
                    {
                        // The first thing's value is read from its copy and compared with
                        // object.Equals.
                        object checkMapThing = mapThingType.GetProperty(property.Name).GetValue(selectedMapThing, null);
                        object checkThing = mapThingType.GetProperty(property.Name).GetValue(selectedThing.MapThing, null);
                        if (!object.Equals(checkMapThing, checkThing))
                        {
                            // Any differing value is written into the working copy, which ends
                            // holding the last differing value seen.
                            ReflectionHelper.SetProperty(intersectedMapThing, property.Name, checkThing, ReflectionHelper.ValueChangeType.Absolute, true);
                        }
                    }
                }

                // Run average calculations
                averageColor += selectedThing.Body.BaseColor.ToVector4();

                // HSV values are summed for the average.
                averageHsv += selectedThing.Body.Hsv;

                // A negative ambient counts as 1 in the average.
                if (selectedThing.Body.Ambient >= 0f)
                {
                    averageAmbient += selectedThing.Body.Ambient;
                }
                else
                {
                    averageAmbient += 1f;
                }

                // Skew
                averageSkewAngle += selectedThing.MapThing.SkewAngle;
                // Skew values are summed per thing.
                averageSkewScale += selectedThing.MapThing.SkewScale;
            }

            // Sums are divided by the count; colors are averaged as 0 to 1 vectors.
            Color avgColor = new Color(averageColor / SelectedThings.Count);
            Vector3 avgHsv = averageHsv / SelectedThings.Count;
            float avgAmbient = averageAmbient / SelectedThings.Count;
            float skewAngle = averageSkewAngle / SelectedThings.Count;
            float skewScale = averageSkewScale / SelectedThings.Count;

            // Each average goes out as its own message, the color as the color's text form and the
            // others behind a label.
            string colorStr = avgColor.ToString();
            LiveEditorServer.SendData(colorStr);

            string hsvString = "HSV " + avgHsv;
            LiveEditorServer.SendData(hsvString);

            string ambientString = "Ambient " + avgAmbient;
            LiveEditorServer.SendData(ambientString);

            string skewAngleString = "SkewAngle " + skewAngle;
            LiveEditorServer.SendData(skewAngleString);

            string skewScaleString = "SkewScale " + skewScale;
            LiveEditorServer.SendData(skewScaleString);

            // Send the Common Attributes
            StringBuilder textBuilder = new StringBuilder();
            // The two records are serialized as one JSON array, first the first selected record
            // and then the working copy.
            using (StringWriter sw = new StringWriter(textBuilder))
            using (JsonTextWriter writer = new JsonTextWriter(sw))
            {
                List<MapThing> attributeSources = new List<MapThing>();
                attributeSources.Add(selectedMapThing);
                attributeSources.Add(intersectedMapThing);

                MapData.Serializer.Serialize(writer, attributeSources);
                LiveEditorServer.SendData(textBuilder.ToString());
            }

            // Send the Name Breakdown
            string selectedNameData = "SelectionCountMap";
            // The breakdown reads like SelectionCountMap Crate 4 9 Barrel 12: each name followed
            // by the ids selected under it.
            foreach (KeyValuePair<string, List<int>> selectedName in selectedNameCounts)
            {
                selectedNameData += " " + selectedName.Key;
                foreach (int mapThingId in selectedName.Value)
                {
                    selectedNameData += " " + mapThingId;
                }
            }
            LiveEditorServer.SendData(selectedNameData);
        }

        public static void RequestSendSelectionData()
        {
            _sendSelectionDataRequested = 0.06f;
        }

        public static void RequestSendMapData()
        {
            _sendMapDataRequested = 0.06f;
        }

        /// <summary>
        /// Sends the pristine groups with fresh counts of things and selections, then puts the
        /// loaded map's groups back as in DoMapSave.
        /// </summary>
        static private void SendMapData()
        {
            // The map name is sent first, then the map data as JSON.
            MapData mapData = World.getMap().Data;

            LiveEditorServer.SendData("MapName " + mapData.Name);

            // As in DoMapSave, the pristine groups are serialized in place of the loaded ones and
            // the loaded list is put back afterwards.
            List<MapThingGroup> loadedGroups = mapData.ThingGroups;
            mapData.ThingGroups = PristineMapThingGroups;    // We have more up-to-date group information here
            // Counts are rebuilt by scanning every record for each group, so the cost is groups
            // times things.
            List<MapThing> allMapThings = World.GroupManager.GetAllThings();
            foreach (MapThingGroup group in mapData.ThingGroups)
            {
                group.NumThings = 0;
                group.NumThingsSelectable = 0;
                group.NumThingsVisible = 0;
                group.NumThingsFrozen = 0;
                // A record counts toward every group it belongs to, not only its first.
                foreach (MapThing mapThing in allMapThings)
                {
                    if (mapThing.HasGroup(group.Id))
                    {
                        group.NumThings++;
                        if (mapThing.Selectable)
                        {
                            group.NumThingsSelectable++;
                        }

                        if (mapThing.Visible)
                        {
                            group.NumThingsVisible++;
                        }

                        if (mapThing.Frozen)
                        {
                            group.NumThingsFrozen++;
                        }
                    }
                }

                // Selection counts split into membership in any position and draw-group
                // membership.
                group.NumSelectedAsLogic = GetNumLogicSelections(group.Id);
                group.NumSelectedAsDraw = GetNumDrawSelections(group.Id);
            }

            // The serializer writes the whole map data, including the swapped-in groups.
            StringBuilder textBuilder = new StringBuilder();
            using (StringWriter sw = new StringWriter(textBuilder))
            using (JsonTextWriter writer = new JsonTextWriter(sw))
            {
                MapData.Serializer.Serialize(writer, mapData);
                LiveEditorServer.SendData(textBuilder.ToString());
            }

            // The loaded groups go back so live map data does not keep the pristine list.
            mapData.ThingGroups = loadedGroups;
        }

        /// <summary>
        /// Replaces every occurrence of originalText in the first listed file that contains it and
        /// returns true, leaving later files untouched; returns false if no file contains it. Each
        /// file is read and written whole.
        /// </summary>
        static public bool OverwriteText(string[] filePaths, string originalText, string newText)
        {
            foreach (string filePath in filePaths)
            {
                string fileText = File.ReadAllText(filePath);
                if (fileText.Contains(originalText))
                {
                    fileText = fileText.Replace(originalText, newText);
                    File.WriteAllText(filePath, fileText);
                    return true;
                }
            }

            return false;
        }

        #region Selection Methods
        /// <summary>
        /// Ctrl+A: replaces the selection with every selectable live thing in a visible draw group;
        /// invisible non-light things count only while extents are drawn.
        /// </summary>
        static private void SelectAll()
        {
            ClearSelection(true);

            // Don't Select create blocks!
            foreach (Thing thing in World.s_activeThings.Values)
            {
                if (thing.MapThing == null)
                    continue;

                // Invisible things without a light are the creation-only blocks; they are skipped
                // unless extents show them.
                if ((thing.m_thingData.Light == null && thing.m_thingData.Invisible) && !ConfigOptions.DrawExtents)
                {
                    continue;
                }

                // The first group is looked up for its visibility flag.
                MapThingGroup group = World.GroupManager.Get(thing.getFirstGroupName());
                if (group.Visible == false)
                {
                    continue;
                }
                if (thing.MapThing.Selectable == false)
                {
                    continue;
                }
                if (SelectedThings.Contains(thing))
                {
                    continue;
                }

                Select(thing);
            }
        }

        /// <summary>
        /// Ctrl+Shift+A: adds every visible, selectable thing whose name matches a selected thing's
        /// name and whose draw group is visible. With nothing selected the name list is empty and
        /// nothing is added.
        /// </summary>
        static private void SelectAllBySelectedType()
        {
            List<string> selectedNames = new List<string>();
            foreach (Thing thing in SelectedThings)
            {
                selectedNames.Add(thing.GetName());
            }

            // Don't Select create blocks!
            foreach (Thing thing in World.s_activeThings.Values)
            {
                if (thing.MapThing == null)
                    continue;

                if (thing.MapThing.Visible == false)
                {
                    continue;
                }
                if (thing.MapThing.Selectable == false)
                {
                    continue;
                }

                MapThingGroup group = World.GroupManager.Get(thing.getFirstGroupName());
                if (group != null && group.Visible == false)
                {
                    continue;
                }
                // Names come from GetName, so things match by name, not by type.
                if (selectedNames != null && !selectedNames.Contains(thing.GetName()))
                {
                    continue;
                }
                if (SelectedThings.Contains(thing))
                {
                    continue;
                }

                Select(thing);
            }
            OnSelectionChanged();
        }

        /// <summary>
        /// Applies a finished selecting box: without Shift the selection is cleared first, even if
        /// the box is too small to select anything. Candidates must be visible, alive, pass the
        /// extents filter, be in a visible group, not already selected, and have their outline
        /// centre inside the polygon.
        /// </summary>
        static private void SelectInPolygon(InputHandler input, List<Vector2> polygonPoints)
        {
            if (!input.IsShiftDown())
            {
                ClearSelection(true);
            }

            // Fewer than three points means a zero-size box.
            if (polygonPoints.Count < 3)
            {
                // Pinpoint Select?
                return;
            }

            foreach (Thing possibleTarget in World.s_activeThings.Values)
            {
                if (possibleTarget.MapThing == null)
                    continue;

                if (possibleTarget.MapThing.Visible == false)
                {
                    continue;
                }
                if (possibleTarget.isAlive() == false)
                {
                    continue;
                }

                if (ConfigOptions.DrawExtents)
                {
                    if (!IsPossibleSelectionWithExtents(possibleTarget))
                    {
                        continue;
                    }
                }
                else if (!IsPossibleSelectionWithoutExtents(possibleTarget))
                {
                    continue;
                }

                MapThingGroup group = World.GroupManager.Get(possibleTarget.getFirstGroupName());
                if(group == null || group.Visible == false)
                {
                    continue;
                }

                if (SelectedThings.Contains(possibleTarget))
                {
                    continue;
                }
                // Holding Alt lets unselectable things be boxed too.
                if (possibleTarget.MapThing.Selectable == false && !input.IsAltDown())
                {
                    continue;
                }

                Vector2 selectionLocation = GetSelectionLocation(possibleTarget);
                // Only the outline centre is tested, so a thing partly inside the box is selected
                // only if its centre is.
                if (PolygonHelpers.PointInPolygon(polygonPoints, selectionLocation))
                {
                    Select(possibleTarget);
                }
            }
        }

        /// <summary>
        /// Applies a finished deselecting box: selected things with outline centres inside it are
        /// removed, with their attachment trees outside attachment mode. Nothing goes into
        /// selection history.
        /// </summary>
        static private void DeselectInPolygon(InputHandler input, List<Vector2> polygonPoints)
        {
            if (polygonPoints.Count < 3)
            {
                // Pinpoint Select?
                return;
            }

            // Removals are gathered first because SelectedThings cannot change while it is being
            // enumerated.
            List<Thing> deselectThings = new List<Thing>();

            foreach (Thing selectedThing in SelectedThings)
            {
                Vector2 selectionLocation = GetSelectionLocation(selectedThing);
                if (PolygonHelpers.PointInPolygon(polygonPoints, selectionLocation))
                {
                    deselectThings.Add(selectedThing);
                }
            }
            
            foreach (Thing deselectThing in deselectThings)
            {
                SelectedThings.Remove(deselectThing);

                if (!ConfigOptions.AttachmentMode)
                {
                    Obstacle closestObstacle = deselectThing as Obstacle;
                    if (closestObstacle != null)
                    {
                        RemoveAttachmentTree(closestObstacle);
                    }
                }
            }
        }

        /// <summary>
        /// A thing counts as on camera if any outline corner or the outline's centre is on screen,
        /// or, outside attachment mode, if any obstacle linked to it counts. Things without
        /// animation use IsOnCamera.
        /// </summary>
        private static bool IsConsideredOnCamera(Thing thing, List<Thing> visited)
        {
            if (thing.Anim == null)
            {
                return thing.IsOnCamera();
            }
            else
            {
                List<Vector2> polygonPoints = GetDrawBoundsPolygonWithChildren(thing.Anim);
                Vector2 averagePos = Vector2.Zero;
                foreach (Vector2 polygonPoint in polygonPoints)
                {
                    // Points are projected with the thing's parallax, so layered things are tested
                    // where they appear.
                    Vector2 screenPoint = Camera.WorldToScreenParallax(polygonPoint, thing.GetParallaxAmount());
                    if (Camera.ContainsScreenLocationExact(screenPoint))
                    {
                        return true;
                    }
                    averagePos += screenPoint;
                }

                Vector2 centerPos = averagePos / polygonPoints.Count;
                if (Camera.ContainsScreenLocationExact(centerPos))
                {
                    return true;
                }                

                // The visited list stops a cycle of attachments from recursing forever.
                if (!ConfigOptions.AttachmentMode && !visited.Contains(thing))
                {
                    visited.Add(thing);

                    Obstacle thingAsObstacle = thing as Obstacle;
                    if (thingAsObstacle != null)
                    {
                        foreach (Handle childHandle in thingAsObstacle.Children)
                        {
                            Obstacle child = ObstacleManager.Get(childHandle);
                            if (child != null && IsConsideredOnCamera(child, visited))
                            {
                                return true;
                            }
                        }
                        Obstacle parent = ObstacleManager.Get(thingAsObstacle.Parent);
                        if (parent != null && IsConsideredOnCamera(parent, visited))
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Ctrl+Shift+S: removes selected things that are not on screen, counting attachment trees
        /// as one. The previous selection is saved to selection history only if something is
        /// removed.
        /// </summary>
        static private void DeselectOffCamera()
        {
            if (SelectedThings.Count <= 0)
            {
                return;
            }

            List<Thing> deselectThings = new List<Thing>();

            foreach (Thing selectedThing in SelectedThings)
            {
                // A new visited list per thing, so one tree's walk does not hide another's result.
                List<Thing> visited = new List<Thing>();
                if (!IsConsideredOnCamera(selectedThing, visited))
                {
                    deselectThings.Add(selectedThing);
                }
            }

            if (deselectThings.Count > 0)
            {
                List<int> selectedIds = new List<int>();
                foreach (Thing selectedThing in SelectedThings)
                {
                    selectedIds.Add(selectedThing.Id);
                }

                SelectionHistory.Push<List<int>>(SelectIds, selectedIds, "PrevSelection");
            }
            
            // Removal also drops the removed thing's attachment tree outside attachment mode.
            foreach (Thing deselectThing in deselectThings)
            {
                SelectedThings.Remove(deselectThing);

                if (!ConfigOptions.AttachmentMode)
                {
                    Obstacle closestObstacle = deselectThing as Obstacle;
                    if (closestObstacle != null)
                    {
                        RemoveAttachmentTree(closestObstacle);
                    }
                }
            }

            OnSelectionChanged();
        }
        #endregion

        /// <summary>
        /// Snap target for a Ctrl+Shift drag: finds the nearest on-camera unselected thing sharing
        /// a group with the selection, takes its geometry vertex nearest the cursor, and returns
        /// where a selected thing's location must go so one of its vertices lands on that vertex.
        /// Returns Vector2.Zero when no snap is found.
        /// </summary>
        static private Vector2 GetSnapToLocation(Vector2 fromLocation, List<Thing> selectedThings)
        {
            // look for things that match, then start checking edge-to-edge distances
            List<MapThingGroupId> matchGroups = new List<MapThingGroupId>();
            // Every group of every selected thing is a match group, duplicates included.
            foreach (Thing thing in selectedThings)
            {
                foreach (MapThingGroupId thingGroup in thing.getGroupNames())
                {
                    matchGroups.Add(thingGroup);
                }
            }

            HashSet<Thing> matchThings = new HashSet<Thing>();
            List<MapThing> mapThings = World.GroupManager.GetAllThings();
            foreach (MapThing mapThing in mapThings)
            {
                Thing checkThing = World.GetActiveThing(mapThing.Id);
                if (checkThing != null)
                {
                    if (selectedThings.Contains(checkThing))
                    {
                        continue;
                    }
                    // Things with fewer than two geometry points have no edges to snap to.
                    if (checkThing.Geometry.Points.Count <= 1)
                    {
                        continue;
                    }
                    if (checkThing.hasGroupName(matchGroups))
                    {
                        matchThings.Add(checkThing);
                    }
                }
            }

            // No candidates means no snap.
            if (matchThings.Count <= 0)
            {
                return Vector2.Zero;
            }

            // Find the thing with the closest edge.. and use that.
            Thing closestThing = null;
            float closestDistance = float.MaxValue;
            foreach (Thing thing in matchThings)
            {
                // Only candidates whose location is on camera are considered.
                if (!Camera.contains(thing.Location))
                {
                    continue;
                }

                // The candidate with the edge nearest the cursor is the snap target.
                float distance = GetDistanceToClosestGeometryEdge(fromLocation, thing);
                if (distance < closestDistance)
                {
                    closestDistance = distance;
                    closestThing = thing;
                }
            }

            if (closestThing == null)
            {
                return Vector2.Zero;
            }

            // Find closest vertex on that thing
            Vector2 closestThingVertex = Vector2.Zero;
            // The target's vertex nearest the cursor is where a selected vertex should land.
            float closestThingVertexDistanceSquared = float.MaxValue;
            foreach (Vector2 geometryLocation in closestThing.Geometry.Points)
            {
                float checkDist = Vector2.DistanceSquared(geometryLocation, fromLocation);
                if (checkDist < closestThingVertexDistanceSquared)
                {
                    closestThingVertex = geometryLocation;
                    closestThingVertexDistanceSquared = checkDist;
                }
            }

            // Find closest vertex on my stuff geometry
            Thing matchThing = null;
            Vector2 matchVertex = Vector2.Zero;
            float minimalDistance = float.MaxValue;
            // Each selected vertex is tried: its offset from its thing's location is placed at the
            // cursor, and the one landing nearest the target vertex wins.
            foreach (Thing thing in selectedThings)
            {
                foreach (Vector2 geometryLocation in thing.Geometry.Points)
                {
                    Vector2 fromOffset = geometryLocation - thing.Location;
                    
                    Vector2 attemptedMovedTo = fromLocation + fromOffset;
                    float curDist = Vector2.DistanceSquared(attemptedMovedTo, closestThingVertex);

                    if (curDist < minimalDistance)
                    {
                        // Not allowed to overlap
                        Vector2 attemptedMovedFrom = closestThingVertex - fromOffset;
                        // A placement is rejected if the thing's location moved to target minus
                        // offset would lie inside the target's geometry.
                        if (!PolygonHelpers.PointInPolygon(closestThing.Geometry, attemptedMovedFrom))
                        {
                            matchThing = thing;
                            matchVertex = geometryLocation;
                            minimalDistance = curDist;
                        }
                    }
                }
            }

            // A chosen vertex at exactly the origin is treated the same as no match.
            if (matchVertex == Vector2.Zero)
            {
                return Vector2.Zero;
            }

            Vector2 centerOffset = matchThing.Location - matchVertex;
            // The result puts the matched thing's location at the target vertex plus its own
            // location-to-vertex offset; HandleInput moves the selection's average there.
            Vector2 thingSnapLocation = closestThingVertex + centerOffset;

            return thingSnapLocation;
        }

        /// <summary>
        /// Shift+Alt+S: makes every record selectable. Nothing is synced or marked unsaved; only
        /// the tool view is refreshed.
        /// </summary>
        static public void SelectableAll()
        {
            List<MapThing> things = World.GroupManager.GetAllThings();
            foreach (MapThing thing in things)
            {
                thing.Selectable = true;

                Thing activeThing = World.GetActiveThing(thing.Id);
                if (activeThing != null)
                {
                    RecordLastValueChanged(activeThing, "Selectable", thing.Selectable);
                }
            }
            RequestSendMapData();
        }

        /// <summary>
        /// Makes every record unselectable, mirroring SelectableAll.
        /// </summary>
        static public void SelectableNone()
        {
            List<MapThing> things = World.GroupManager.GetAllThings();
            foreach (MapThing thing in things)
            {
                thing.Selectable = false;

                Thing activeThing = World.GetActiveThing(thing.Id);
                if (activeThing != null)
                {
                    RecordLastValueChanged(activeThing, "Selectable", thing.Selectable);
                }
            }
            RequestSendMapData();
        }

        /// <summary>
        /// Shift+V: flips each selected thing's visibility and syncs it so the change shows.
        /// </summary>
        static public void ToggleVisible()
        {
            foreach (Thing thing in SelectedThings)
            {
                thing.MapThing.Visible = !thing.MapThing.Visible;
                SyncThingToMapThing(thing);
                RecordLastValueChanged(thing, "Visible", thing.MapThing.Visible);
            }
            RequestSendMapData();
        }

        /// <summary>
        /// Shift+S: flips each selected thing's selectable flag; nothing is synced because picking
        /// reads the record directly.
        /// </summary>
        static public void ToggleSelectable()
        {
            foreach (Thing thing in SelectedThings)
            {
                thing.MapThing.Selectable = !thing.MapThing.Selectable;

                RecordLastValueChanged(thing, "Selectable", thing.MapThing.Selectable);
            }
            RequestSendMapData();
        }

        /// <summary>
        /// Shift+F: flips each selected thing's frozen flag. Frozen things are skipped by moves,
        /// rotation, delete, copy and replace; this toggle marks the map unsaved.
        /// </summary>
        static public void ToggleFrozen()
        {
            foreach (Thing thing in SelectedThings)
            {
                thing.MapThing.Frozen = !thing.MapThing.Frozen;

                RecordLastValueChanged(thing, "Frozen", thing.MapThing.Frozen);
            }
            RequestSendMapData();
            MarkUnsaved();
        }

        /// <summary>
        /// Shift+Alt+V: makes every record visible and syncs the live ones.
        /// </summary>
        static public void VisibleAll()
        {
            List<MapThing> things = World.GroupManager.GetAllThings();
            foreach (MapThing thing in things)
            {
                thing.Visible = true;

                Thing activeThing = World.GetActiveThing(thing.Id);
                if (activeThing != null)
                {
                    SyncThingToMapThing(activeThing);
                    RecordLastValueChanged(activeThing, "Visible", thing.Visible);
                }
            }
            RequestSendMapData();
        }
        /// <summary>
        /// Hides every record except those in any of the listed groups, syncing live ones.
        /// </summary>
        static public void VisibleNone(List<MapThingGroupId> groupExceptions = null)
        {
            List<MapThing> things = World.GroupManager.GetAllThings();
            foreach (MapThing thing in things)
            {
                if (groupExceptions != null && thing.HasGroup(groupExceptions))
                {
                    continue;
                }

                thing.Visible = false;

                Thing activeThing = World.GetActiveThing(thing.Id);
                if (activeThing != null)
                {
                    SyncThingToMapThing(activeThing);
                    RecordLastValueChanged(activeThing, "Visible", thing.Visible);
                }
            }
            RequestSendMapData();
        }

        /// <summary>
        /// Sets visibility for every record in the group, then for each child group recursively; a
        /// missing group ends that branch.
        /// </summary>
        static public void SetVisible(MapThingGroupId groupId, bool value)
        {
            MapThingGroup mapGroup = World.GroupManager.Get(groupId);
            if (mapGroup == null)
                return;

            List<MapThing> things = World.GroupManager.GetAllThings();
            if (things != null)
            {
                foreach (MapThing thing in things)
                {
                    if (thing.HasGroup(groupId))
                    {
                        thing.Visible = value;

                        Thing activeThing = World.GetActiveThing(thing.Id);
                        if (activeThing != null)
                        {
                            SyncThingToMapThing(activeThing);
                            RecordLastValueChanged(activeThing, "Visible", thing.Visible);
                        }
                    }
                }
            }

            foreach (MapThingGroupId childGroupId in mapGroup.ChildGroups)
            {
                SetVisible(childGroupId, value);
            }

            RequestSendMapData();
        }

        /// <summary>
        /// Sets selectable for every record in the group and its child groups recursively, without
        /// syncing.
        /// </summary>
        static public void SetSelectable(MapThingGroupId groupId, bool value)
        {
            MapThingGroup mapGroup = World.GroupManager.Get(groupId);
            if (mapGroup == null)
                return;

            List<MapThing> things = World.GroupManager.GetAllThings();
            if (things != null)
            {
                foreach (MapThing thing in things)
                {
                    if (thing.HasGroup(groupId))
                    {
                        thing.Selectable = value;

                        Thing activeThing = World.GetActiveThing(thing.Id);
                        if (activeThing != null)
                        {
                            RecordLastValueChanged(activeThing, "Selectable", thing.Selectable);
                        }
                    }
                }
            }

            foreach (MapThingGroupId childGroupId in mapGroup.ChildGroups)
            {
                SetSelectable(childGroupId, value);
            }

            RequestSendMapData();
        }

        /// <summary>
        /// Sets frozen for every record in the group and its child groups recursively, and marks
        /// the map unsaved.
        /// </summary>
        static public void SetFrozen(MapThingGroupId groupId, bool value)
        {
            MapThingGroup mapGroup = World.GroupManager.Get(groupId);
            if (mapGroup == null)
                return;

            List<MapThing> things = World.GroupManager.GetAllThings();
            if (things != null)
            {
                foreach (MapThing thing in things)
                {
                    if (thing.HasGroup(groupId))
                    {
                        thing.Frozen = value;

                        Thing activeThing = World.GetActiveThing(thing.Id);
                        if (activeThing != null)
                        {
                            RecordLastValueChanged(activeThing, "Frozen", thing.Frozen);
                        }
                    }
                }
            }

            foreach (MapThingGroupId childGroupId in mapGroup.ChildGroups)
            {
                SetFrozen(childGroupId, value);
            }

            RequestSendMapData();
            MarkUnsaved();
        }

        /// <summary>
        /// Returns true if attaching thing to newAttachToId would make a loop, that is if thing is
        /// already among the proposed parent's ancestors. With A parent of B, attaching A to B
        /// walks A, then B, then B's parent A, which was seen, so it returns true.
        /// </summary>
        static public bool CheckCircularAttachment(Thing thing, int newAttachToId)
        {
            List<Thing> visited = new List<Thing>();

            return CheckCircularAttachmentRecursive(thing, newAttachToId, visited);
        }

        static private bool CheckCircularAttachmentRecursive(Thing child, int newAttachToId, List<Thing> visited)
        {
            // Seeing any thing twice means a loop.
            if (visited.Contains(child))
            {
                return true;
            }

            visited.Add(child);

            // A parent id of 0 or below ends the chain with no loop.
            if (newAttachToId > 0)
            {
                Thing parent = World.GetActiveThing(newAttachToId);
                if (parent != null)
                {
                    // Walk up through the parent chain
                    return CheckCircularAttachmentRecursive(parent, parent.MapThing.AttachToID, visited);
                }
            }

            return false;
        }

        /// <summary>
        /// Clears the right-drag anchor. If the window regains focus with the left button held, the
        /// hover candidate, when not already selected, becomes the only selection.
        /// </summary>
        public static void OnAppGainedFocus(bool leftMouseButtonDown)
        {
            _rightMouseButtonDownLocation = Vector2.Zero;

            if (leftMouseButtonDown)
            {
                // Force select whatever was the target
                if (ClosestPossibleSelection != null && !SelectedThings.Contains(ClosestPossibleSelection))
                {
                    ClearSelection(true);
                    Select(ClosestPossibleSelection);
                }
            }
        }

        /// <summary>
        /// Clears the right-drag anchor so a drag started outside the window does not jump the
        /// camera.
        /// </summary>
        public static void OnAppLostFocus()
        {
            _rightMouseButtonDownLocation = Vector2.Zero;
        }

        /// <summary>
        /// Forces debug drawing off for a capture and marks obstacles and units for update only if
        /// that changed.
        /// </summary>
        public static void EnableBlockDebugDraw()
        {
            bool previousBlockDebugDrawing = LiveEditorDrawing.BlockDebugDrawing;
            LiveEditorDrawing.BlockDebugDrawing = true;

            if (LiveEditorDrawing.BlockDebugDrawing != previousBlockDebugDrawing)
            {
                ObstacleManager.MarkAllForUpdate();
                UnitManager.MarkAllForUpdate();
            }
        }

        #region QuadTreeNode
        /// <summary>
        /// Spatial index over live things by draw bounds. A node's Things holds parallax-1 things
        /// whose bounds fit the node but no single child; things on other parallax layers go into
        /// ParallaxThings, in practice on the root, and are checked on every query.
        /// </summary>
        public class QuadTreeNode
        {
            /// <summary>
            /// World rectangle covered by this node; children split it into four equal quarters.
            /// </summary>
            public Rectangle NodeBounds;
            public QuadTreeNode TopLeft;
            public QuadTreeNode TopRight;
            public QuadTreeNode BottomLeft;
            public QuadTreeNode BottomRight;

            /// <summary>
            /// Things stored at this node, tested only when a query reaches the node.
            /// </summary>
            public HashSet<Thing> Things;
            /// <summary>
            /// Things not on parallax 1, whose on-screen position does not match their world
            /// bounds; they are tested without position pruning.
            /// </summary>
            public HashSet<Thing> ParallaxThings;

            /// <summary>
            /// A node narrower or shorter than 10, or holding 15 or fewer things, stays a leaf.
            /// </summary>
            private const int TOO_SMALL_TO_SUBDIVIDE = 10;
            private const int TOO_FEW_TO_SUBDIVIDE = 15;

            /// <summary>
            /// Root constructor; it takes over the given set instead of copying it.
            /// </summary>
            public QuadTreeNode(Rectangle bounds, HashSet<Thing> things)
            {
                NodeBounds = bounds;
                Things = things;
                ParallaxThings = new HashSet<Thing>();
            }

            /// <summary>
            /// Child constructor with empty sets.
            /// </summary>
            public QuadTreeNode(Rectangle bounds)
            {
                NodeBounds = bounds;
                Things = new HashSet<Thing>();
                ParallaxThings = new HashSet<Thing>();
            }

            /// <summary>
            /// Subdivide creates all four children at once, so any one being set means all are.
            /// </summary>
            public bool HasChildren()
            {
                return TopLeft != null || TopRight != null || BottomLeft != null || BottomRight != null;
            }

            /// <summary>
            /// Box query: adds unselected candidates whose outline centre is inside the polygon.
            /// The root checks its own parallax things; each recursive call checks its children's
            /// parallax sets instead.
            /// </summary>
            public void TestPoints(List<Vector2> polygonPoints, List<Thing> possibleSelections, bool testMyParallaxThings = true)
            {
                // Shared filter: needs a map record and animation, alive, passes the extents
                // filter, visible, not already selected, selectable, and centre inside the
                // polygon. Unlike the cursor query it ignores group visibility and Alt.
                void CheckThingForSelection(Thing thing)
                {
                    if (thing.MapThing == null)
                        return;
                    if (thing.Anim == null)
                        return;

                    if (!thing.isAlive())
                        return;

                    // Which selection filter applies depends on whether extents are drawn.
                    if (ConfigOptions.DrawExtents)
                    {
                        if (!LiveEditor.IsPossibleSelectionWithExtents(thing))
                            return;
                    }
                    else if (!LiveEditor.IsPossibleSelectionWithoutExtents(thing))
                        return;

                    if (!thing.MapThing.Visible)
                        return;

                    if (LiveEditor.SelectedThings.Contains(thing))
                        return;

                    if (!thing.MapThing.Selectable)
                        return;

                    Vector2 selectionLocation = LiveEditor.GetSelectionLocation(thing);
                    if (!PolygonHelpers.PointInPolygon(polygonPoints, selectionLocation))
                        return;

                    possibleSelections.Add(thing);
                }

                // The root passes true, so its parallax things are tested once per query.
                if(testMyParallaxThings)
                {
                    foreach (Thing thing in ParallaxThings)
                    {
                        CheckThingForSelection(thing);
                    }
                }
                else if (HasChildren())
                {
                    // Child parallax sets are read here, one level ahead of recursion.
                    foreach (Thing thing in TopLeft.ParallaxThings)
                    {
                        CheckThingForSelection(thing);
                    }
                    foreach(Thing thing in BottomLeft.ParallaxThings)
                    {
                        CheckThingForSelection(thing);
                    }
                    foreach(Thing thing in TopRight.ParallaxThings)
                    {
                        CheckThingForSelection(thing);
                    }
                    foreach(Thing thing in BottomRight.ParallaxThings)
                    {
                        CheckThingForSelection(thing);
                    }
                }

                // A node is searched only if at least one polygon corner lies inside its bounds.
                bool intersects = false;
                foreach (Vector2 point in polygonPoints)
                {
                    if (NodeBounds.Contains(point))
                    {
                        intersects = true;
                    }
                }

                if (!intersects)
                {
                    return;
                }

                // Things at this level are tested before the children.
                foreach (var thing in Things)
                {
                    CheckThingForSelection(thing);
                }

                if (HasChildren())
                {
                    // Each child is visited with false, so it tests its own children's parallax
                    // sets.
                    TopLeft.TestPoints(polygonPoints, possibleSelections, false);
                    BottomLeft.TestPoints(polygonPoints, possibleSelections, false);
                    BottomRight.TestPoints(polygonPoints, possibleSelections, false);
                    TopRight.TestPoints(polygonPoints, possibleSelections, false);
                }
            }

            /// <summary>
            /// Cursor query: adds things whose on-screen draw bounds contain the cursor. While
            /// walking, parallax-1 things that have grown out of their node are moved: from a child
            /// node they are reinserted from the root, and at the root the whole tree is flagged
            /// for rebuild.
            /// </summary>
            public void TestPoint(InputHandler input, List<Thing> possibleSelections)
            {
                Vector2 cursorLocation = input.Cursor.Location;

                // Filter used by the cursor query; Alt lets unselectable things be picked, and
                // things in hidden groups are skipped.
                void CheckThingForSelection(Thing thing, List<Thing> reinsertList)
                {
                    if (thing.MapThing == null)
                        return;
                    if (thing.Anim == null)
                        return;

                    if (!thing.isAlive())
                        return;
                    if (ConfigOptions.DrawExtents)
                    {
                        if (!LiveEditor.IsPossibleSelectionWithExtents(thing))
                            return;
                    }
                    else if (!LiveEditor.IsPossibleSelectionWithoutExtents(thing))
                        return;

                    if (!thing.MapThing.Visible)
                    {
                        return;
                    }
                    if (!thing.MapThing.Selectable && !input.IsAltDown())
                    {
                        return;
                    }

                    MapThingGroup group = World.GroupManager.Get(thing.getFirstGroupName());
                    if (group != null && !group.Visible)
                    {
                        return;
                    }

                    Rectangle bounds = thing.GetDrawBoundsWithParallax(false);
                    float parallaxAmount = thing.GetParallaxAmount();
                    // World bounds are shifted for parallax and converted to screen space before
                    // the cursor test.
                    RectangleF bounds_screen = Camera.worldToScreenArea(Camera.ParallaxWorldArea(bounds.ToRectangleF(), parallaxAmount));
                    if (bounds_screen.Contains(cursorLocation))
                    {
                        possibleSelections.Add(thing);
                    }

                    // Only parallax-1 things are kept in position-based nodes, so others need no
                    // housekeeping.
                    if (parallaxAmount != 1)
                        return;

                    // Once a rebuild is pending, reinsertion is pointless.
                    if (LiveEditor.s_shouldRebuildQuadTree)
                        return;

                    // A thing no longer inside its node is queued for reinsertion; the root cannot
                    // hand it to a parent, so it flags a rebuild.
                    if (!NodeBounds.Contains(bounds))
                    {
                        if(this != LiveEditor.s_thingQuadTree)
                        {
                            reinsertList.Add(thing);
                        }
                        else
                        {
                            LiveEditor.s_shouldRebuildQuadTree = true;
                        }
                    }
                }

                // The cursor's world location decides which nodes are descended.
                Vector2 boundsCheckPos = Camera.screenToWorldLocation(cursorLocation);
                // Parallax things are passed no reinsert list, since they return before it would
                // be used.
                foreach (Thing thing in ParallaxThings)
                {
                    CheckThingForSelection(thing, null);
                }

                // A node whose bounds do not contain the cursor's world location is not searched
                // further.
                if (!NodeBounds.Contains(boundsCheckPos))
                {
                    return;
                }

                // Moves are applied after the loop because Things cannot change while being
                // enumerated.
                List<Thing> reinsertList = new List<Thing>();
                foreach (Thing thing in Things)
                {
                    CheckThingForSelection(thing, reinsertList);
                }
                
                // Each moved thing leaves this node and is placed again from the root.
                foreach (var reinsertThing in reinsertList)
                {
                    Things.Remove(reinsertThing);
                    LiveEditor.s_thingQuadTree.ReInsertThing(reinsertThing);
                }

                // Children are visited in the same order as the box query.
                if (HasChildren())
                {
                    TopLeft.TestPoint(input, possibleSelections);
                    BottomLeft.TestPoint(input, possibleSelections);
                    BottomRight.TestPoint(input, possibleSelections);
                    TopRight.TestPoint(input, possibleSelections);
                }
            }

            /// <summary>
            /// Moves a thing to the deepest node that wholly contains its bounds, removing it from
            /// where it was. Things not on parallax 1 go to this node's parallax set, and bounds
            /// outside this node flag a rebuild.
            /// </summary>
            public void ReInsertThing(Thing thing)
            {
                // Nothing is kept in order while a rebuild is pending.
                if (LiveEditor.s_shouldRebuildQuadTree)
                    return;

                float parallaxAmount = thing.GetParallaxAmount();
                // Parallax things are kept apart, since their world bounds do not match where they
                // appear.
                if (parallaxAmount != 1)
                {
                    if (!ParallaxThings.Contains(thing))
                    {
                        ParallaxThings.Add(thing);
                    }
                    return;
                }

                // Things without animation have no bounds and are not indexed.
                if (thing.Anim == null)
                    return;
                Rectangle bounds = thing.GetDrawBoundsWithParallax(false);
                // A thing outside the root's bounds cannot be placed, so the tree is rebuilt on
                // the next query.
                if (!NodeBounds.Contains(bounds))
                {
                    LiveEditor.s_shouldRebuildQuadTree = true;
                    return;
                }

                // Remove the thing from any children (for instance if the dirty pair is much larger than it used to be)
                // This could be optimized by checking whether a DrawableThing is going to remain within the child quadTree after expanding to fit new dirty pair
                Stack<QuadTreeNode> nodes = new Stack<QuadTreeNode>();
                // Depth-first walk over candidate nodes.
                nodes.Push(this);
                // Records whether the thing has already been found and removed.
                bool thingReInserted = false;
                while (nodes.Count > 0)
                {
                    QuadTreeNode node = nodes.Pop();
                    // A node that contains the bounds either passes the thing down to the one
                    // child that also contains it or keeps it.
                    if (node.NodeBounds.Contains(bounds))
                    {
                        // Quadrant bits: 1 top-left, 2 top-right, 4 bottom-left, 8 bottom-right;
                        // bounds fully in the top-left quarter give 1.
                        int quadrants = 0;
                        if (node.HasChildren())
                        {
                            if (node.TopLeft.NodeBounds.Contains(bounds))
                                quadrants |= (1 << 0);
                            if (node.TopRight.NodeBounds.Contains(bounds))
                                quadrants |= (1 << 1);
                            if (node.BottomLeft.NodeBounds.Contains(bounds))
                                quadrants |= (1 << 2);
                            if (node.BottomRight.NodeBounds.Contains(bounds))
                                quadrants |= (1 << 3);
                        }

                        switch (quadrants)
                        {
                            case (1 << 0):
                                nodes.Push(node.TopLeft);
                                // Descending removes the thing from the Things set of the node
                                // ReInsertThing was called on.
                                thingReInserted = thingReInserted || Things.Remove(thing);
                                break;
                            case (1 << 1):
                                nodes.Push(node.TopRight);
                                thingReInserted = thingReInserted || Things.Remove(thing);
                                break;
                            case (1 << 2):
                                nodes.Push(node.BottomLeft);
                                thingReInserted = thingReInserted || Things.Remove(thing);
                                break;
                            case (1 << 3):
                                nodes.Push(node.BottomRight);
                                thingReInserted = thingReInserted || Things.Remove(thing);
                                break;
                            // No single child fits: the thing belongs here; if it is already here
                            // the walk ends, otherwise it is added.
                            default:
                                if (node.Things.Contains(thing))
                                {
                                    nodes.Clear();
                                }
                                else
                                {
                                    // Added here while other branches may still be walked to
                                    // remove an old copy.
                                    node.Things.Add(thing);
                                }
                                break;
                        }
                    }
                    else if (node.HasChildren())
                    {
                        // Nodes that no longer contain the bounds lose the thing; their children
                        // are searched only until a removal has happened.
                        thingReInserted = thingReInserted || node.Things.Remove(thing);
                        if (!thingReInserted)
                        {
                            nodes.Push(node.TopLeft);
                            nodes.Push(node.TopRight);
                            nodes.Push(node.BottomLeft);
                            nodes.Push(node.BottomRight);
                        }
                    }
                }
            }

            /// <summary>
            /// Sets the root's bounds to the union of every animated thing's draw bounds plus 1000
            /// on each side, and moves things not on parallax 1 into ParallaxThings. Things
            /// spanning x 0 to 500 give a left edge of -1000 and a width of 2500.
            /// </summary>
            public void ExpandToFitThings()
            {
                int minX = int.MaxValue;
                int maxX = int.MinValue;
                int minY = int.MaxValue;
                int maxY = int.MinValue;
                // The padding lets things move a little before falling outside the root and
                // forcing a rebuild.
                var paddingBuffer = 1000;

                // Removals are collected first because the set cannot change while being
                // enumerated.
                List<Thing> removeList = new List<Thing>();
                foreach (var drawableThing in Things)
                {
                    if (drawableThing.Anim != null)
                    {
                        Rectangle bounds = drawableThing.GetDrawBoundsWithParallax(false);
                        minX = Math.Min(minX, bounds.Left);
                        minY = Math.Min(minY, bounds.Top);
                        maxX = Math.Max(maxX, bounds.Right);
                        maxY = Math.Max(maxY, bounds.Bottom);
                    }

                    // Parallax things still widen the bounds before being moved out.
                    if (drawableThing.GetParallaxAmount() != 1f)
                    {
                        removeList.Add(drawableThing);
                    }
                }
                foreach (Thing removeItem in removeList)
                {
                    Things.Remove(removeItem);
                    ParallaxThings.Add(removeItem);
                }

                // The padding is added on both sides of each axis.
                NodeBounds.X = minX - paddingBuffer;
                NodeBounds.Y = minY - paddingBuffer;
                NodeBounds.Width = maxX - minX + paddingBuffer * 2;
                NodeBounds.Height = maxY - minY + paddingBuffer * 2;
            }

            /// <summary>
            /// Splits a large enough, busy enough leaf into four equal quarters, using integer
            /// halving, and moves down each thing that fits wholly in one quarter. Things spanning
            /// quarters stay here.
            /// </summary>
            public void Subdivide()
            {
                int width = NodeBounds.Width;
                int height = NodeBounds.Height;

                // Thresholds stop splitting small or lightly filled nodes.
                if (width < TOO_SMALL_TO_SUBDIVIDE
                    || height < TOO_SMALL_TO_SUBDIVIDE
                    || Things.Count <= TOO_FEW_TO_SUBDIVIDE)
                    return;

                // A node is split only once.
                if (HasChildren())
                    return;

                TopLeft = new QuadTreeNode(
                    new Rectangle(NodeBounds.X, NodeBounds.Y, NodeBounds.Width / 2, NodeBounds.Height / 2));

                TopRight = new QuadTreeNode(
                    new Rectangle(NodeBounds.X + NodeBounds.Width / 2, NodeBounds.Y, NodeBounds.Width / 2, NodeBounds.Height / 2));

                BottomLeft = new QuadTreeNode(
                    new Rectangle(NodeBounds.X, NodeBounds.Y + NodeBounds.Height / 2, NodeBounds.Width / 2, NodeBounds.Height / 2));

                BottomRight = new QuadTreeNode(
                    new Rectangle(NodeBounds.X + NodeBounds.Width / 2, NodeBounds.Y + NodeBounds.Height / 2, NodeBounds.Width / 2, NodeBounds.Height / 2));

                // Removals are collected and applied after the loop.
                List<Thing> removeThings = new List<Thing>(Things.Count);
                foreach (Thing drawableThing in Things)
                {
                    // Things without a map record are dropped from the tree entirely.
                    if (drawableThing.MapThing == null)
                    {
                        removeThings.Add(drawableThing);
                        continue;
                    }
                    else if (drawableThing.Anim != null)
                    {
                        // Things without animation have no bounds and stay at this node.
                        Rectangle bounds = drawableThing.GetDrawBoundsWithParallax(false);
                        int quadrants = 0;

                        if (TopLeft.NodeBounds.Contains(bounds))
                            quadrants |= (1 << 0);
                        if (TopRight.NodeBounds.Contains(bounds))
                            quadrants |= (1 << 1);
                        if (BottomLeft.NodeBounds.Contains(bounds))
                            quadrants |= (1 << 2);
                        if (BottomRight.NodeBounds.Contains(bounds))
                            quadrants |= (1 << 3);

                        // Masks with two or four quarters mean the bounds span a boundary, so the
                        // thing stays here.
                        switch (quadrants)
                        {
                            case (1 << 1 | 1 << 0):
                            case (1 << 3 | 1 << 2):
                            case (1 << 0 | 1 << 2):
                            case (1 << 1 | 1 << 3):
                            case (1 << 0 | 1 << 1 | 1 << 2 | 1 << 3):
                                continue;
                            // A single quarter bit moves the thing into that child.
                            case (1 << 0):
                                TopLeft.Things.Add(drawableThing);
                                removeThings.Add(drawableThing);
                                break;
                            case (1 << 1):
                                TopRight.Things.Add(drawableThing);
                                removeThings.Add(drawableThing);
                                break;
                            case (1 << 2):
                                BottomLeft.Things.Add(drawableThing);
                                removeThings.Add(drawableThing);
                                break;
                            case (1 << 3):
                                BottomRight.Things.Add(drawableThing);
                                removeThings.Add(drawableThing);
                                break;
                            // Any other mask, including none, keeps the thing here.
                            default:
                                continue;
                        }
                    }
                }

                foreach (var removeItem in removeThings)
                {
                    Things.Remove(removeItem);
                }
            }

            /// <summary>
            /// Splits this node and then each child in turn until nodes are small or sparse enough.
            /// </summary>
            public void SubdivideRecursively()
            {
                Subdivide();

                if (HasChildren())
                {
                    TopLeft.SubdivideRecursively();
                    BottomLeft.SubdivideRecursively();
                    BottomRight.SubdivideRecursively();
                    TopRight.SubdivideRecursively();
                }
            }

            /// <summary>
            /// Debug view: outlines every node in screen space, children first, with the node
            /// containing the cursor's world location in yellow and thicker.
            /// </summary>
            internal void DebugDraw()
            {
                // Outline rect
                RectangleF rectF = Camera.worldToScreenAreaF(NodeBounds);

                // Local helper that draws four screen-space lines for the node's rectangle.
                void DrawOutlineRect(RectangleF rf, Color color, int w)
                {
                    bool isScreenSpace = true;
                    Vector2 topLeft = new Vector2 { X = rectF.Left, Y = rectF.Top };
                    DrawManager.DrawLine(topLeft, new Vector2 { X = rectF.Right, Y = rectF.Top }, w, color, isScreenSpace, 1f, 0f);
                    Vector2 bottomLeft = new Vector2 { X = rectF.Left, Y = rectF.Bottom };
                    DrawManager.DrawLine(bottomLeft, new Vector2 { X = rectF.Right, Y = rectF.Bottom }, w, color, isScreenSpace, 1f, 0f);
                    Vector2 topLeft2 = new Vector2 { X = rectF.Left, Y = rectF.Top };
                    DrawManager.DrawLine(topLeft2, new Vector2 { X = rectF.Left, Y = rectF.Bottom }, w, color, isScreenSpace, 1f, 0f);
                    Vector2 topRight = new Vector2 { X = rectF.Right, Y = rectF.Top };
                    DrawManager.DrawLine(topRight, new Vector2 { X = rectF.Right, Y = rectF.Bottom }, w, color, isScreenSpace, 1f, 0f);
                }

                Cursor cursor = CursorManager.GetActiveCursor();
                ControllerIndex playerCIndex = PlayerManager.Players[0].ControllerIndex;
                Vector2 mouseLocation = PlayerManager.Inputs[(int)playerCIndex].Cursor.Location;

                // Our bounds
                Color color = Color.Purple;
                int width = 3;
                if (this.NodeBounds.Contains(cursor.GetWorldLocation()))
                {
                    color = Color.Yellow;
                    // The small-size threshold, 10, doubles as the highlight line width.
                    width = TOO_SMALL_TO_SUBDIVIDE;
                }
                // Children are drawn before this node's own outline, so the parent outline is
                // drawn on top.
                if (HasChildren())
                {
                    // Recursive debug drawing
                    TopLeft.DebugDraw();
                    BottomLeft.DebugDraw();
                    BottomRight.DebugDraw();
                    TopRight.DebugDraw();

                    DrawOutlineRect(rectF, color, width);
                }
                else
                {
                    DrawOutlineRect(rectF, color, width);
                }
            }
        }
        #endregion
    }
}
