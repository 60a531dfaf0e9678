/*
 * Lists conflicting map edits, lets the user keep one side of each, and writes that side back into
 * the live editor objects. AddConflicts wraps each conflict in a ConflictItem inside a BindingList
 * that feeds the list box. Selecting an entry shows Left under "Theirs" and Right under "Mine",
 * and centers on the thing when the key starts with a numeric ID. A button press sends the chosen
 * dictionary to ApplyChanges, which serializes the target to JSON, edits it along the dotted key
 * paths and populates the object from the result. The item is then marked resolved and selection
 * jumps to the next open one. Closing may delete the conflict files and then calls
 * MapEditor.Validate.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using FENRELIX.Code.DataStructures;
using System.IO;
using System.Text;
using Valvanix.ToolsUI;

namespace Editor
{
    /// <summary>
    /// Form for resolving conflicts between two sets of map changes.
    /// </summary>
    public partial class ConflictResolver : Form
    {
        /// <summary>
        /// One list entry per conflict; it raises PropertyChanged so the BindingList that holds it
        /// refreshes the list box text when the item is resolved.
        /// </summary>
        private class ConflictItem : INotifyPropertyChanged
        {
            public Conflict Conflict { get; private set; }
            public string MapName { get; private set; }
            public string DisplayText { get; private set; }
            public string Key { get; private set; }
            public bool IsResolved { get; private set; }

            public event PropertyChangedEventHandler PropertyChanged;

            public ConflictItem(Conflict conflict, string mapName)
            {
                Conflict = conflict;
                MapName = mapName;
                // The shortest key on either side stands for the whole conflict; on equal lengths
                // the later key wins. Aggregate without a seed needs at least one key, so a
                // conflict with both sides empty throws here. Example: "12.Location" and
                // "12.Location.X" give "12.Location".
                Key = Conflict.Left.Keys.Union(Conflict.Right.Keys).
                    Aggregate((min, cur) => min.Length < cur.Length ? min : cur);

                var keyContext = Key;
                var dotIndex = keyContext.IndexOf('.');
                if (dotIndex >= 0)
                    keyContext = Key.Substring(0, dotIndex);

                int id;
                // A numeric first segment marks a map thing; e.g. "12.Location" shows as "Thing
                // ID: 12.Location". Any other key is a map property and is shown after the map
                // name.
                if (Int32.TryParse(keyContext, out id))
                {
                    DisplayText = "Thing ID: " + Key;
                }
                else
                {
                    DisplayText = MapName + "." + Key;
                }

                IsResolved = false;
            }

            /// <summary>
            /// Idempotent: a second call neither prefixes the text again nor raises the event.
            /// </summary>
            public void Resolve()
            {
                if (IsResolved)
                    return;
                IsResolved = true;
                DisplayText = "(Resolved) " + DisplayText;
                OnPropertyChanged("Resolved");
            }

            private void OnPropertyChanged(string name)
            {
                var handler = PropertyChanged;
                if (handler != null)
                {
                    handler(this, new PropertyChangedEventArgs(name));
                }
            }
        }

        private readonly BindingList<ConflictItem> _conflicts;
        private readonly MapEditor _mapEditor;
        /// <summary>
        /// JSON of map things deleted through this form, keyed by game ID, so that a later change
        /// to the same ID can recreate the thing.
        /// </summary>
        private Dictionary<int, JToken> _removedMapThings;
        private List<string> _conflictFiles;

        public ConflictResolver(MapEditor mapEditor, List<string> conflictFiles)
        {
            InitializeComponent();
            Text = "Conflict Resolver";
            _mapEditor = mapEditor;
            _conflicts = new BindingList<ConflictItem>();
            _conflictFiles = new List<string>(conflictFiles);
            // DisplayText is read through data binding, which is why ConflictItem exposes it as a
            // property.
            conflictListBox.DataSource = _conflicts;
            conflictListBox.DisplayMember = "DisplayText";
            _removedMapThings = new Dictionary<int, JToken>();
            StartPosition = FormStartPosition.CenterParent;
        }

        /// <summary>
        /// Adds conflicts for the specified map.
        /// </summary>
        /// <param name="mapName"></param>
        /// <param name="conflicts"></param>
        public void AddConflicts(string mapName, List<Conflict> conflicts)
        {
            foreach (var conflict in conflicts)
            {
                _conflicts.Add(new ConflictItem(conflict, mapName));
            }
        }

        /// <summary>
        /// Populate the change text box with changes.
        /// </summary>
        /// <param name="textBox"></param>
        /// <param name="changes"></param>
        private void PopulateChangeTextBox(RichTextBox textBox, Dictionary<string, object> changes)
        {
            // Renders each dotted key as an indented tree: a numeric segment becomes "[n]" on the
            // current line, any other segment starts a new line padded by 4 spaces per earlier
            // segment. Example: "12.Components.0.Name" = "Door" gives "[12]", then "
            // Components[0]", then "Name" padded by 12 spaces followed by " = Door". A null value
            // means the path was deleted and prints as "REMOVED key".
            var text = new StringBuilder();
            textBox.Clear();
            foreach (var change in changes)
            {
                if (change.Value == null)
                {
                    textBox.AppendText(string.Format("REMOVED {0}\n", change.Key));
                    continue;
                }
                
                text.Clear();
                var parts = change.Key.Split('.');
                var indentLevel = 0;
                foreach (var part in parts)
                {
                    int index = -1;
                    var isArray = Int32.TryParse(part, out index);
                    
                    if (isArray)
                    {
                        text.AppendFormat("[{0}]", part);
                    }
                    else
                    {
                        if (indentLevel > 0)
                            text.AppendLine();
                        text.Append("".PadLeft(indentLevel*4));
                        text.AppendFormat("{0}", part);
                    }
                    indentLevel++;
                }
                text.AppendFormat(" = {0}\n\n", change.Value);
                textBox.AppendText(text.ToString());
            }
        }

        /// <summary>
        /// Selects and centers the map thing that the selected conflict refers to.
        /// </summary>
        /// <param name="key"></param>
        private void CenterOnConflict(string key)
        {
            var keyParts = key.Split('.');
            int id;
            // Only keys led by a numeric game ID can be centered; map property keys leave the view
            // as is.
            if (Int32.TryParse(keyParts[0], out id))
            {
                MapEditor.SelectAndCenter(id);
            }
        }

        /// <summary>
        /// Main function for edit GO. This finds the gameObject that needs to be changed and edits the json.
        /// </summary>
        /// <param name="mapName"></param>
        /// <param name="changes"></param>
        private void ApplyChanges(string mapName, Dictionary<string, object> changes)
        {
            // The first key decides the target for the whole dictionary: a numeric first segment
            // selects a map thing by ID, anything else selects the map's own data. An empty
            // dictionary throws at First().
            var name = mapName;
            var pair = changes.Keys.First().Split('.');
            var id = pair[0];
            int gameId;
            MapEditorData thingContainer;
            object thing = null;
            JToken token;

            if (Int32.TryParse(id, out gameId))
            {
                // Setting name to the ID lets the path walk below skip that leading segment.
                name = id;
                thing = MapEditor.WorldData.getMapThing(gameId);

                if (thing != null)
                {
                    // The token is taken before the clearing below, so it still holds the groups,
                    // terrain layers, hint texts and spawn points that PopulateObject later writes
                    // back.
                    token = JToken.FromObject(thing, MapData.Serializer);
                }
                else
                {
                    // We need to create it!
                    token = _removedMapThings[gameId];
                    var newThing = token.ToObject<MapThing>();
                    newThing.setupEditorHelpers(true);
                    MapEditor.addThing(newThing, false, true);
                    thing = newThing;
                }

                var morph = thing as MapThing;
                morph.GroupNames.Clear(); // Groups aren't serialized directly, so let's flush that, and rebuild.
                thingContainer = _mapEditor.GetEditorData(thing as MapThing);
            }
            else
            {
                // It's a world property
                thingContainer = _mapEditor.EditorData.Find(d => d.Id == mapName);
                thing = thingContainer.Data;
                token = JToken.FromObject(thing, MapData.Serializer);
                var mapData = thing as MapData;
                // PopulateObject appends to existing lists, so without these clears every entry
                // would be doubled.
                mapData.TerrainLayerData.Clear(); // Terrain data needs to be written completely, so flush it and re-add it.
                mapData.HintTextData.Clear();
                mapData.SpawnPointData.Clear();
            }
            

            // Set when any change touches a location coordinate; the origin offset is then applied
            // once after populating.
            var needsXFix = false;
            var needsYFix = false;
            foreach (var change in changes)
            {
                needsXFix |= change.Key.EndsWith("Location.X");
                needsYFix |= change.Key.EndsWith("Location.Y");
                var parts = change.Key.Split('.');
                var curToken = token;

                // Skip game ID or map name
                for (var i = parts[0] == name ? 1 : 0; i < parts.Length; ++i)
                {
                    var part = parts[i];
                    if (curToken is JArray)
                    {
                        List<JToken> matchingTokens;
                        var tokenArray = curToken as JArray;

                        var arrayIndex = -1;
                        if (Int32.TryParse(part, out arrayIndex))
                        {
                            if (arrayIndex < tokenArray.Count)
                                curToken = tokenArray[arrayIndex];
                        }
                        else
                        {
                            //Find tokens by name
                            matchingTokens = new List<JToken>();

                            foreach (var tokenInArray in tokenArray)
                            {
                                if (tokenInArray.HasValues)
                                {
                                    if (tokenInArray["Name"] != null)
                                    {
                                        if (tokenInArray["Name"].Value<string>() == part)
                                        {
                                            matchingTokens.Add(tokenInArray);
                                        }
                                    }
                                }
                                else
                                {
                                    if (tokenInArray.Value<string>() == part)
                                    {
                                        matchingTokens.Add(tokenInArray);
                                    }
                                }
                            }

                            if (matchingTokens.Count > 0)
                            {
                                curToken = matchingTokens[0];
                            }
                        }
                    }
                    else
                    {
                        curToken = curToken[part];
                    }
                }

                var value = change.Value;
                if (value == null)
                {
                    // A null value that reached the root token deletes the whole map thing and
                    // stores its JSON so a later "Use" on the same ID can restore it.
                    if (curToken == token) // deleted something with a root node. MapThing?
                    {
                        var t = thing as MapThing;
                        SelectionManager.clear();
                        MapEditor.deleteThings(new List<MapThing> {t}, true);
                        _removedMapThings[gameId] = token;
                    }
                    else if (curToken is JArray)
                    {
                        var tokenArray = curToken as JArray;
                        tokenArray.Remove(change.Key);
                    }
                    else
                    {
                        curToken.Remove();
                    }
                }
                else
                {
                    // Reaching an array means the new value is added as a new entry; otherwise the
                    // value at the path is replaced.
                    if (curToken is JArray)
                    {
                        var tokenArray = curToken as JArray;
                        tokenArray.Add(value);
                    }
                    else
                    {
                        var tv = new JValue(value);
                        curToken.Replace(tv);
                    }
                }
            }
            // Finally, serialize the JSON object into a new map thing.

            var tempJson = token.ToString();
            var settings = new JsonSerializerSettings { PreserveReferencesHandling = PreserveReferencesHandling.All };
            // Writes the edited JSON back into the existing object in place rather than building a
            // new one, so editor references to it stay valid.
            JsonConvert.PopulateObject(tempJson, thing, settings);

            if (thing is MapData)
            {
                var mapData = thing as MapData;
                // Replaces world terrain layers by matching Name with the populated ones;
                // populated layers whose name matches no existing layer are not added.
                var curLayers = MapEditor.WorldData.TerrainLayerData;
                foreach (var terrainLayer in mapData.TerrainLayerData)
                {
                    var index = curLayers.FindIndex(t => t.Name == terrainLayer.Name);
                    if (index >= 0)
                        curLayers[index] = terrainLayer;
                }
            }
            else if (thing is MapThing)
            {
                var newThing = (MapThing) thing;

                //If we don't go through setLocation, the editor helper isn't updated.
                if (needsXFix) 
                    newThing.setLocation(newThing.Location.X + thingContainer.Origin.X, newThing.Location.Y);
                if (needsYFix)
                    newThing.setLocation(newThing.Location.X, newThing.Location.Y + thingContainer.Origin.Y);
            }
        }

        /// <summary>
        /// Increments the conflict index (wrapping around), and select the next conflict that has not been resolved yet.
        /// </summary>
        /// <param name="currentIndex"></param>
        /// <returns></returns>
        private bool SelectNextUnresolved(int currentIndex)
        {
            var listCount = _conflicts.Count;
            for (var i = 0; i < listCount; i++)
            {
                var newIndex = (i + currentIndex)%listCount;
                if (_conflicts[newIndex].IsResolved)
                    continue;
                conflictListBox.SelectedIndex = newIndex;
                return true;
            }
            return false;
        }

        private void useMineButton_Click(object sender, EventArgs e)
        {
            var item = conflictListBox.SelectedItem as ConflictItem;
            if (item == null) return;

            // "Mine" applies the Right side, which is also what fills the "Mine" text box.
            ApplyChanges(item.MapName, item.Conflict.Right);
            item.Resolve();
            SelectNextUnresolved(conflictListBox.SelectedIndex);
        }

        private void useTheirsButton_Click(object sender, EventArgs e)
        {
            var item = conflictListBox.SelectedItem as ConflictItem;
            if (item == null) return;

            ApplyChanges(item.MapName, item.Conflict.Left);
            item.Resolve();
            SelectNextUnresolved(conflictListBox.SelectedIndex);
        }

        private void ConflictResolver_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Cancel keeps the form open, No closes it but keeps the conflict files, and Yes or no
            // open conflicts deletes every file given to the constructor.
            var unresolvedCount = _conflicts.Where(c => !c.IsResolved).Count();
            if (unresolvedCount > 0)
            {
                var result =
                    Dialog.YesNoCancel(
                        "There are still unresolved conflicts.  Would you like to mark them all as resolved (this will delete any .conflict files)?",
                        "Unresolved Conflicts");
                switch (result)
                {
                    case DialogResult.Cancel:
                        e.Cancel = true;
                        return;
                    case DialogResult.No:
                        return;
                }
            }

            foreach (var file in _conflictFiles)
            {
                try
                {
                    File.Delete(file);
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        private void conflictListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            var item = conflictListBox.SelectedItem as ConflictItem;
            if (item == null)
            {
                return;
            }

            PopulateChangeTextBox(theirChangesText, item.Conflict.Left);
            PopulateChangeTextBox(myChangesText, item.Conflict.Right);
            CenterOnConflict(item.Key);
        }

        private void ConflictResolver_FormClosed(object sender, FormClosedEventArgs e)
        {
            MapEditor.Validate();
        }
    }
}
