/*
 * Receives text commands from an external level editor over UDP and applies them to the running
 * game through LiveEditor, World and ConfigOptions. Start creates the sockets, UpdateRecieveSocket
 * polls one pending receive per call and passes each decoded datagram to ReadClientMessage, and
 * SendData sends text back. ReadClientMessage splits the message into tokens and dispatches on its
 * command word. The commands cover group visibility, selectability, freezing, blend mode and
 * membership, selection changes, colour, skew and property edits, spawning, and save, undo and
 * redo. Receiving, handling and sending each return early unless ConfigOptions.EditingMode is on.
 */
using FENRELIX.Code.GUI.Input;
using System;
using Microsoft.Xna.Framework;
using System.Net;
using System.Net.Sockets;
using System.IO;
using Newtonsoft.Json;
using System.Threading.Tasks;
using System.Text;
using System.Linq;
using System.Collections.Generic;
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.Things;

namespace FENRELIX
{
    /// <summary>
    /// Bridges the game and an external level editor over loopback UDP: datagrams arrive on port
    /// 8171 and replies go out to port 8170 on 127.0.0.1. Everything is static and runs only while
    /// ConfigOptions.EditingMode is on.
    /// </summary>
    public static class LiveEditorServer
    {
        /// <summary>
        /// Unbound client used only by SendData. It is null until Start runs.
        /// </summary>
        private static UdpClient _sendSocket;
        /// <summary>
        /// Bound by Start. While it is null, UpdateRecieveSocket returns false at once.
        /// </summary>
        private static UdpClient _recieveSocket;
        /// <summary>
        /// The single outstanding ReceiveAsync, or null when the next update must start a new
        /// receive.
        /// </summary>
        private static Task<UdpReceiveResult> _recieveSocketTask;

        /// <summary>
        /// Set when the editor picks an asset in its swatch, so spawning uses the swatch choice
        /// rather than the last single copy.
        /// </summary>
        public static bool PreferAssetSwatchSelection { get; set; }

        /// <summary>
        /// These three swatch properties are filled from the Name, Type and Group pairs of a Spawn
        /// message.
        /// </summary>
        public static GameDataType AssetSwatchSelectionType { get; set; }
        public static string AssetSwatchSelectionName { get; set; }
        public static string AssetSwatchSeletionGroup { get; set; }

        public static GameDataType LastSingleCopyType { get; set; }
        public static string LastSingleCopyName { get; set; }
        public static string LastSingleCopyGroup { get; set; }

        static LiveEditorServer() { }

        public static void Reset()
        {
        }

        /// <summary>
        /// Binding the receive socket to 8171 fails if another process already holds that port.
        /// UpdateRecieveSocket does nothing until this has run.
        /// </summary>
        public static void Start()
        {
            _sendSocket = new UdpClient();
            // Binding to IPAddress.Loopback means only datagrams sent on this machine reach the
            // socket.
            _recieveSocket = new UdpClient(new IPEndPoint(IPAddress.Loopback, 8171));
        }

        /// <summary>
        /// The message format is fairly haphazardly written and pretty hacky.
        /// 
        /// Functional Format:
        /// [Command] [LISTOFARGUMENTS in Format]
        /// 
        /// Whether or not an argument is in Double or String format is implied by context.
        /// </summary>
        /// <param name="message"></param>
        public static void ReadClientMessage(string message)
        {
            if (!ConfigOptions.EditingMode)
            {
                return;
            }

            // Every command below reads its arguments from this one token list, split on brackets,
            // spaces, commas, '=' and ':'. Empty entries are dropped, so token 0 is the command
            // word even when the message starts with a space. A failed int, float or bool TryParse
            // leaves 0 or false, so bad numbers are applied as zero rather than rejected.
            string[] mysplittedLine = message.Split(new char[] { '[', ' ', ',', '=', ']', ':' }, StringSplitOptions.RemoveEmptyEntries);

            // These commands must equal the whole message, so a trailing space or newline prevents
            // a match.
            if (message.Equals("Save"))
            {
                LiveEditor.SaveLiveEdits();
            }
            else if (message.Equals("Undo"))
            {
                LiveEditor.Undo();
            }
            else if (message.Equals("Redo"))
            {
                LiveEditor.Redo();
            }
            else if (message.Equals("TeleportSelectionToCursor"))
            {
                LiveEditor.TeleportSelectionToCursor();
            }
            else if (message.Contains("ThingGroups"))
            {
                // Any message containing "ThingGroups" is read as JSON MapData. This test belongs
                // to its own if chain, so the StartsWith chain below still runs on the same
                // message.
                using (var strReader = new StringReader(message))
                {
                    using (var reader = new JsonTextReader(strReader))
                    {
                        // The undo point is opened before the map is reloaded so the group state
                        // before the sync can be restored.
                        LiveEditor.OnThingGroupChangesStarted();
                        // Load (sync) Groups
                        var mapData = MapData.Serializer.Deserialize<MapData>(reader);
                        // The reload, the group record and the group sync all use the one
                        // deserialized MapData.
                        World.getMap().LoadData(mapData);
                        LiveEditor.RecordThingGroups(mapData.ThingGroups, false);
                        LiveEditor.SyncMapThingGroups(mapData);
                    }
                }
                // A deserialization exception leaves the method before this line, so the map is
                // then not marked unsaved.
                LiveEditor.MarkUnsaved();
            }

            // The order of these tests matters because StartsWith overlaps: the Equals tests for
            // SelectableAll, SelectableNone and VisibleNone, and the VisibleNoneExcept and
            // SelectIdsAndFocus tests, must stay ahead of the shorter "Selectable", "Visible" and
            // "SelectIds" prefixes.
            if (message.StartsWith("AddNewGroup"))
            {
                // Returns with no change when no name follows the command.
                if (mysplittedLine.Length < 2)
                {
                    return;
                }
                LiveEditor.OnThingGroupChangesStarted();
                // Only the first token after the command is used. A name containing a space,
                // comma, bracket, '=' or ':' is cut off at that character.
                string onlyName = mysplittedLine[1];
                LiveEditor.AddNewThingGroup(onlyName);
                LiveEditor.MarkUnsaved();
            }
            else if (message.Equals("SelectableAll"))
            {
                LiveEditor.SelectableAll();
            }
            else if (message.Equals("SelectableNone"))
            {
                LiveEditor.SelectableNone();
            }
            else if (message.Equals("VisibleAll"))
            {
                LiveEditor.VisibleAll();
            }
            else if (message.Equals("VisibleNone"))
            {
                // null here keeps no group visible, unlike the list that VisibleNoneExcept passes.
                LiveEditor.VisibleNone(null);
            }
            else if (message.StartsWith("VisibleNoneExcept"))
            {
                List<MapThingGroupId> VisibleMapThingGroupIds = new List<MapThingGroupId>();
                // Reads (index, name) pairs from tokens 1-2, 3-4 and so on. An odd final token
                // with no name after it is ignored, because the loop stops at Length - 1. For
                // example, "VisibleNoneExcept 0 Walls 2 Props" gives the ids (0, Walls) and (2,
                // Props).
                for (int i = 1; i < mysplittedLine.Length - 1; i += 2)
                {
                    string indexString = mysplittedLine[i];
                    int.TryParse(indexString, out int groupIndex);
                    string groupName = mysplittedLine[i + 1];
                    var mapThingGroupId = new MapThingGroupId(groupIndex, groupName);
                    VisibleMapThingGroupIds.Add(mapThingGroupId);
                }
                LiveEditor.VisibleNone(VisibleMapThingGroupIds);
            }
            else if (message.StartsWith("SetBlendMode"))
            {
                if (mysplittedLine.Length < 2)
                {
                    return;
                }
                // The group changes are opened before any blend mode is written.
                LiveEditor.OnThingGroupChangesStarted();
                // Token 1 is the blend mode, so the (index, name) pairs start at token 2.
                int.TryParse(mysplittedLine[1], out int blendMode);
                for (int i = 2; i < mysplittedLine.Length - 1; i += 2)
                {
                    string indexString = mysplittedLine[i];
                    int.TryParse(indexString, out int groupIndex);
                    string groupName = mysplittedLine[i + 1];
                    var mapThingGroupId = new MapThingGroupId(groupIndex, groupName);
                    var group = World.GroupManager.Get(mapThingGroupId);
                    if (group != null)
                    {
                        group.BlendMode = blendMode;
                    }
                    LiveEditor.UpdateThingGroup(group);
                }
                LiveEditor.MarkUnsaved();
            }
            else if (message.StartsWith("Frozen"))
            {
                // Needs the command, index, name and bool tokens. Extra tokens are ignored.
                if (mysplittedLine.Length < 4)
                {
                    return;
                }
                int.TryParse(mysplittedLine[1], out int groupIndex);
                string groupName = mysplittedLine[2];
                var mapThingGroupId = new MapThingGroupId(groupIndex, groupName);
                bool.TryParse(mysplittedLine[3], out bool value);
                LiveEditor.SetFrozen(mapThingGroupId, value);
            }
            else if (message.StartsWith("Selectable"))
            {
                // Uses the same layout as Frozen. bool.TryParse ignores case, so "true" and "True"
                // both set the value, and any other word sets false.
                if (mysplittedLine.Length < 4)
                {
                    return;
                }
                int.TryParse(mysplittedLine[1], out int groupIndex);
                string groupName = mysplittedLine[2];
                var mapThingGroupId = new MapThingGroupId(groupIndex, groupName);
                bool.TryParse(mysplittedLine[3], out bool value);
                LiveEditor.SetSelectable(mapThingGroupId, value);
            }
            else if (message.StartsWith("Visible"))
            {
                // Uses the same index, name and bool layout as Frozen and Selectable.
                if (mysplittedLine.Length < 4)
                {
                    return;
                }
                int.TryParse(mysplittedLine[1], out int groupIndex);
                string groupName = mysplittedLine[2];
                var mapThingGroupId = new MapThingGroupId(groupIndex, groupName);
                bool.TryParse(mysplittedLine[3], out bool value);
                LiveEditor.SetVisible(mapThingGroupId, value);
            }
            else if (message.StartsWith("SelectIdsAndFocus"))
            {
                // Clearing first makes the listed ids the whole selection. Ids with no active
                // thing are skipped, and the camera then centres on whatever was selected.
                LiveEditor.ClearSelection(true);
                for (int i = 1; i < mysplittedLine.Length; i++)
                {
                    // A token that is not a number parses as id 0 and is looked up as id 0.
                    _ = int.TryParse(mysplittedLine[i], out var id);
                    var selectedThing = World.GetActiveThing(id);
                    if (selectedThing != null)
                    {
                        LiveEditor.Select(selectedThing);
                    }
                }
                LiveEditor.CenterCameraOnSelection();
            }
            else if (message.StartsWith("SelectIds"))
            {
                // Works like SelectIdsAndFocus but leaves the camera where it is.
                LiveEditor.ClearSelection(true);
                for (int i = 1; i < mysplittedLine.Length; i++)
                {
                    _ = int.TryParse(mysplittedLine[i], out var id);
                    var selectedThing = World.GetActiveThing(id);
                    if (selectedThing != null)
                    {
                        LiveEditor.Select(selectedThing);
                    }
                }
            }
            else if (message.StartsWith("Unselect") || message.StartsWith("SelectOnly"))
            {
                // The flag is true for Unselect, which drops selected things whose names are
                // listed. For SelectOnly it is false, so the things whose names are not listed are
                // dropped instead. Names come from token 1 onward and are compared with GetName.
                var select = mysplittedLine[0] == "Unselect";
                var set = new HashSet<string>();
                for (int i = 1; i < mysplittedLine.Length; i++)
                {
                    set.Add(mysplittedLine[i]);
                }
                // Matches are collected first and removed afterwards, so SelectedThings is not
                // changed while it is being enumerated.
                var selected = new List<Thing>();
                foreach (var selectedThing in LiveEditor.SelectedThings)
                {
                    if (select == set.Contains(selectedThing.GetName()))
                    {
                        selected.Add(selectedThing);
                    }
                }

                if (selected.Count > 0)
                {
                    foreach (var selectedThing in selected)
                    {
                        LiveEditor.SelectedThings.Remove(selectedThing);
                    }
                    // OnSelectionChanged is called only when something was actually removed.
                    LiveEditor.OnSelectionChanged();
                }
            }
            else if (message.StartsWith(" Color "))
            {
                // The prefix starts with a space. After splitting, token 0 is "Color", and red,
                // green, blue and alpha are read from tokens 2, 4, 6 and 8, each after one skipped
                // token. Starting at -1 makes the first step of 3 land on index 2. A colour is
                // applied only when all four values are present, and if several follow, the last
                // complete one is used.
                Color bc = Color.TransparentBlack;
                var success = false;
                var i = -1;
                while (i < mysplittedLine.Length)
                {
                    i += 3;
                    if (i >= mysplittedLine.Length)
                    {
                        break;
                    }
                    _ = int.TryParse(mysplittedLine[i], out var r);
                    i += 2;
                    if (i >= mysplittedLine.Length)
                    {
                        break;
                    }
                    _ = int.TryParse(mysplittedLine[i], out var g);
                    i += 2;
                    if (i >= mysplittedLine.Length)
                    {
                        break;
                    }
                    _ = int.TryParse(mysplittedLine[i], out var b);
                    i += 2;
                    if (i >= mysplittedLine.Length)
                    {
                        break;
                    }
                    _ = int.TryParse(mysplittedLine[i], out var a);
                    bc = new Color(r, g, b, a);
                    success = true;
                }
                if (success)
                {
                    LiveEditor.UpdateSelectedRGB(bc);
                }
            }
            else if (message.StartsWith(" ColorChannel"))
            {
                // Reads (channel, value) pairs at tokens 1 and 3, then 5 and 7, and so on, and
                // applies each pair as soon as it is read. An unknown channel name leaves the
                // enum's default value.
                var i = -1;
                while (i < mysplittedLine.Length)
                {
                    i += 2;
                    if (i >= mysplittedLine.Length)
                    {
                        break;
                    }
                    Enum.TryParse<Functions.ColorChannel>(mysplittedLine[i], out var channel);
                    i += 2;
                    if (i >= mysplittedLine.Length)
                    {
                        break;
                    }
                    float.TryParse(mysplittedLine[i], out var value);
                    LiveEditor.UpdateSelectedColorChannel(channel, value);
                }
            }
            else if (message.StartsWith(" SkewAngle"))
            {
                // The values at tokens 1, 3, 5 and so on are each passed to
                // UpdateSelectedSkewAngle in turn. For " SkewAngle 45", token 1 is "45".
                var i = -1;
                while (i < mysplittedLine.Length)
                {
                    i += 2;
                    if (i >= mysplittedLine.Length)
                    {
                        break;
                    }
                    float.TryParse(mysplittedLine[i], out var angle);
                    LiveEditor.UpdateSelectedSkewAngle(angle);
                }
            }
            else if (message.StartsWith(" SkewScale"))
            {
                // Uses the same stride as SkewAngle: the values at odd tokens are each passed to
                // UpdateSelectedSkewScale.
                var i = -1;
                while (i < mysplittedLine.Length)
                {
                    i += 2;
                    if (i >= mysplittedLine.Length)
                    {
                        break;
                    }
                    float.TryParse(mysplittedLine[i], out var scale);
                    LiveEditor.UpdateSelectedSkewScale(scale);
                }
            }
            else if (message.StartsWith("MaterialName"))
            {
                if (mysplittedLine.Length < 2)
                {
                    return;
                }
                // Only token 1 is used, so a material name is cut at the first separator
                // character.
                string materialName = mysplittedLine[1];
                LiveEditor.SetSelectedMaterialName(materialName);
            }
            else if (message.StartsWith("Spawn"))
            {
                // Reads each token together with the one after it as a key-value pair. Keys other
                // than Name, Type and Group are passed over, and a key that is absent keeps its
                // earlier value.
                for (int i = 0; i < mysplittedLine.Length - 1; i++)
                {
                    var key = mysplittedLine[i];
                    var value = mysplittedLine[i + 1];
                    if (key == "Name")
                    {
                        AssetSwatchSelectionName = value;
                    }
                    else if (key == "Type")
                    {
                        // Enum.Parse ignores case but throws for a name that is not a GameDataType
                        // member. That leaves this method before the swatch flag is set.
                        AssetSwatchSelectionType = (GameDataType)Enum.Parse(typeof(GameDataType), value, true);
                    }
                    else if (key == "Group")
                    {
                        AssetSwatchSeletionGroup = value;
                    }
                }
                PreferAssetSwatchSelection = true;
                LiveEditor.OnSpawnSelected();
            }
            else if (message.StartsWith("SelectionRelative"))
            {
                if (mysplittedLine.Length < 2)
                {
                    return;
                }
                // Convert.ToBoolean throws on any token other than "True" or "False" in any case.
                ConfigOptions.SelectionRelativeEditing = Convert.ToBoolean(mysplittedLine[1]);
            }
            else if (message.StartsWith("ValueRelative"))
            {
                if (mysplittedLine.Length < 2)
                {
                    return;
                }
                // Unlike SelectionRelative, this also calls OnSelectionChanged.
                ConfigOptions.ValueRelativeEditing = Convert.ToBoolean(mysplittedLine[1]);
                LiveEditor.OnSelectionChanged();
            }
            else if (message.StartsWith("FlipHorizontal"))
            {
                LiveEditor.FlipSelectionHorizontal();
                LiveEditor.OnSelectionChanged();
            }
            else if (message.StartsWith("FlipVertical"))
            {
                LiveEditor.FlipSelectionVertical();
                LiveEditor.OnSelectionChanged();
            }
            else if (message.StartsWith(" PropertyChanged "))
            {
                // Reads a property name at token 1 and three floats at tokens 3, 5 and 7, then the
                // next group at 9, 11, 13 and 15. A group that is cut short is not applied.
                var i = -1;
                while (i < mysplittedLine.Length)
                {
                    i += 2;
                    if (i >= mysplittedLine.Length)
                    {
                        break;
                    }
                    var propName = mysplittedLine[i];
                    i += 2;
                    if (i >= mysplittedLine.Length)
                    {
                        break;
                    }
                    float.TryParse(mysplittedLine[i], out float a);
                    i += 2;
                    if (i >= mysplittedLine.Length)
                    {
                        break;
                    }
                    float.TryParse(mysplittedLine[i], out float b);
                    i += 2;
                    if (i >= mysplittedLine.Length)
                    {
                        break;
                    }
                    float.TryParse(mysplittedLine[i], out float c);
                    LiveEditor.UpdateSelectedProperty(propName, a, b, c);
                }
            }
            else if (message.StartsWith(" SetProperty "))
            {
                // Here the value is the token straight after the property name, so the pairs sit
                // at tokens 1-2, 4-5, 7-8 and so on, and tokens 3 and 6 are skipped.
                var i = -1;
                while (i < mysplittedLine.Length)
                {
                    i += 2;
                    if (i >= mysplittedLine.Length)
                    {
                        break;
                    }
                    string property = mysplittedLine[i];
                    i++;
                    if (i >= mysplittedLine.Length)
                    {
                        break;
                    }
                    string value = mysplittedLine[i];
                    LiveEditor.SetSelectedProperty(property, value);
                }
            }
            else if (message.StartsWith("select"))
            {
                // After the old selection is cleared, every active thing that has a MapThing in
                // any listed group is selected.
                LiveEditor.ClearSelection(true);
                for (int i = 1; i < mysplittedLine.Length - 1; i += 2)
                {
                    string indexString = mysplittedLine[i];
                    int.TryParse(indexString, out int groupIndex);
                    string groupName = mysplittedLine[i + 1];
                    var mapThingGroupId = new MapThingGroupId(groupIndex, groupName);
                    foreach (var thing in World.s_activeThings.Values)
                    {
                        if (thing.MapThing != null && thing.hasGroupName(mapThingGroupId))
                        {
                            LiveEditor.Select(thing);
                        }
                    }
                }
            }
            else if (message.StartsWith("deselect"))
            {
                // Collected over all listed groups first and removed afterwards, the same way as
                // Unselect.
                var toDeselect = new List<Thing>();
                for (int i = 1; i < mysplittedLine.Length - 1; i += 2)
                {
                    string indexString = mysplittedLine[i];
                    int.TryParse(indexString, out int groupIndex);
                    string groupName = mysplittedLine[i + 1];
                    var mapThingGroupId = new MapThingGroupId(groupIndex, groupName);
                    foreach (var selectedThing in LiveEditor.SelectedThings)
                    {
                        if (selectedThing.hasGroupName(mapThingGroupId))
                        {
                            toDeselect.Add(selectedThing);
                        }
                    }
                }

                if (toDeselect.Count > 0)
                {
                    foreach (var selectedThing in toDeselect)
                    {
                        LiveEditor.SelectedThings.Remove(selectedThing);
                    }
                    LiveEditor.OnSelectionChanged();
                }
            }
            else if (message.StartsWith("assignToDrawGroup"))
            {
                // OnMapThingChangesStarted receives the selected things before any of them is
                // reassigned.
                LiveEditor.OnMapThingChangesStarted(LiveEditor.SelectedThings);
                for (int i = 1; i < mysplittedLine.Length - 1; i += 2)
                {
                    string indexString = mysplittedLine[i];
                    int.TryParse(indexString, out int groupIndex);
                    string groupName = mysplittedLine[i + 1];
                    var mapThingGroupId = new MapThingGroupId(groupIndex, groupName);
                    foreach (var thing in LiveEditor.SelectedThings)
                    {
                        LiveEditor.AssignThingToDrawGroup(thing, mapThingGroupId);
                    }
                }
                LiveEditor.OnSelectionChanged();
                LiveEditor.MarkUnsaved();
            }
            else if (message.StartsWith("addToLogicGroup"))
            {
                LiveEditor.OnMapThingChangesStarted(LiveEditor.SelectedThings);
                for (int i = 1; i < mysplittedLine.Length - 1; i += 2)
                {
                    string indexString = mysplittedLine[i];
                    int.TryParse(indexString, out int groupIndex);
                    string groupName = mysplittedLine[i + 1];
                    var mapThingGroupId = new MapThingGroupId(groupIndex, groupName);
                    foreach (var thing in LiveEditor.SelectedThings)
                    {
                        // The MapThing changes first, and SyncThingToMapThing then brings the live
                        // Thing in line with it.
                        thing.MapThing.AddToGroup(mapThingGroupId, false);
                        LiveEditor.SyncThingToMapThing(thing);
                    }
                }
                LiveEditor.OnSelectionChanged();
                LiveEditor.MarkUnsaved();
            }
            else if (message.StartsWith("removeFromLogicGroup"))
            {
                LiveEditor.OnMapThingChangesStarted(LiveEditor.SelectedThings);
                for (int i = 1; i < mysplittedLine.Length - 1; i += 2)
                {
                    string indexString = mysplittedLine[i];
                    int.TryParse(indexString, out int groupIndex);
                    string groupName = mysplittedLine[i + 1];
                    var mapThingGroupId = new MapThingGroupId(groupIndex, groupName);

                    foreach (var thing in LiveEditor.SelectedThings)
                    {
                        // As with addToLogicGroup, the MapThing is changed first and the Thing is
                        // synced from it afterwards.
                        thing.MapThing.RemoveFromGroup(mapThingGroupId);
                        LiveEditor.SyncThingToMapThing(thing);
                    }
                }
                LiveEditor.OnSelectionChanged();
                LiveEditor.MarkUnsaved();
            }
            else if (message.StartsWith("delete"))
            {
                // Each (index, name) pair names one group to delete, and the group changes are
                // opened before the first deletion.
                LiveEditor.OnThingGroupChangesStarted();
                for (int i = 1; i < mysplittedLine.Length - 1; i += 2)
                {
                    string indexString = mysplittedLine[i];
                    int.TryParse(indexString, out int groupIndex);
                    string groupName = mysplittedLine[i + 1];
                    var mapThingGroupId = new MapThingGroupId(groupIndex, groupName);
                    LiveEditor.DeleteGroup(mapThingGroupId);
                }
            }
            else if (message.StartsWith("GroupRename"))
            {
                // Needs five tokens: token 1 is the index, token 2 the old name and token 4 the
                // new name, while token 3 is skipped. The index is reused, so a renamed group
                // keeps its index.
                if (mysplittedLine.Length < 5)
                {
                    return;
                }
                LiveEditor.OnThingGroupChangesStarted();
                string oldIndex, oldName, newName;

                oldIndex = mysplittedLine[1];
                int.TryParse(oldIndex, out int oldIndexInt);
                oldName = mysplittedLine[2];
                var oldMapThingGroupId = new MapThingGroupId(oldIndexInt, oldName);
                newName = mysplittedLine[4];
                var newMapThingGroupId = new MapThingGroupId(oldIndexInt, newName);
                LiveEditor.RenameGroup(oldMapThingGroupId, newMapThingGroupId);
            }
            else if (message.Equals("LeftMouseButtonReleased"))
            {
                // Property undo points resume once the editor reports that a drag has ended.
                LiveEditor.BlockPropertyUndoPoints = false;
            }
            else if (message.Equals("ReplaceSelection"))
            {
                LiveEditor.ReplaceSelection();
            }
        }

        /// <summary>
        /// Call this once per frame. At most one receive is outstanding and at most one datagram is
        /// handled per call. A faulted or cancelled receive is dropped and re-armed on the next
        /// call. Returns true whenever the pending receive finished.
        /// </summary>
        public static bool UpdateRecieveSocket()
        {
            if (!ConfigOptions.EditingMode)
            {
                return false;
            }

            if (_recieveSocket == null)
            {
                return false;
            }

            if (_recieveSocketTask == null)
            {
                // A new receive starts only when none is pending, so at most one datagram is
                // waiting at a time.
                _recieveSocketTask = _recieveSocket.ReceiveAsync();
            }

            if (_recieveSocketTask.IsCompleted)
            {
                // A faulted or cancelled task throws when its Result is read, so only a task that
                // ran to completion is read.
                if (_recieveSocketTask.Status == TaskStatus.RanToCompletion)
                {
                    var result = _recieveSocketTask.Result;
                    // Messages are decoded as ASCII, so non-ASCII characters sent by the editor
                    // turn into '?'.
                    var message = Encoding.ASCII.GetString(result.Buffer);
                    // ReadClientMessage runs inside this call, on whichever thread calls
                    // UpdateRecieveSocket, not on the socket's task.
                    ReadClientMessage(message);
                }

                // Clearing the task lets the next call start a fresh receive, after success and
                // failure alike.
                _recieveSocketTask = null;
                return true;
            }

            return false;
        }

        public static void SendData(string dataString)
        {
            if (!ConfigOptions.EditingMode)
            {
                return;
            }

            // Replies go to loopback port 8170, not the 8171 this process receives on.
            var endpoint = new IPEndPoint(IPAddress.Parse("127.0.0.1"), 8170);
            var data = Encoding.ASCII.GetBytes(dataString);
            // _sendSocket exists only after Start, so calling SendData in editing mode needs Start
            // to have run first.
            _sendSocket.Send(data, data.Length, endpoint);
        }
    }
}
