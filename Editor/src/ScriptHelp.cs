/*
 * Builds a read-only tree once, in the constructor, from the script enums and the given map data;
 * nothing refreshes it later. Actions and conditions are sorted by name and shown as their call
 * signature, or as the bare name when GetSignature returns null. Triggers keep enum order. Map
 * things sit under their group, with groups sorted by name and things by id.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using FENRELIX;
using FENRELIX.Code.DataStructures;

namespace Editor
{
    /// <summary>
    /// Reference for script writers: the triggers, the actions and conditions with their
    /// parameters, and the map's things by group (id and name). Double-clicking an entry copies
    /// its text.
    /// </summary>
    public class ScriptHelp : Form
    {
        public ScriptHelp(MapData mapData)
        {
            Text = "Script Help";
            ClientSize = new Size(460, 560);
            ShowInTaskbar = false;

            var tree = new TreeView { Dock = DockStyle.Fill, HideSelection = false };
            // BeginUpdate and EndUpdate keep the tree from redrawing after every added node.
            tree.BeginUpdate();
            TreeNode triggers = tree.Nodes.Add("Triggers");
            foreach (string name in Enum.GetNames(typeof(Script.Trigger)))
            {
                triggers.Nodes.Add(name);
            }
            TreeNode actions = tree.Nodes.Add("Actions");
            foreach (string name in Enum.GetNames(typeof(ScriptAction.Action)).OrderBy(n => n))
            {
                actions.Nodes.Add(ScriptCallTip.GetSignature(name) ?? name);
            }
            TreeNode conditions = tree.Nodes.Add("Conditions");
            foreach (string name in Enum.GetNames(typeof(ScriptCondition.Condition)).OrderBy(n => n))
            {
                conditions.Nodes.Add(ScriptCallTip.GetSignature(name) ?? name);
            }
            TreeNode things = tree.Nodes.Add("Map things: " + mapData.Name);
            foreach (MapThingGroup group in mapData.ThingGroups.OrderBy(g => g.getName()))
            {
                TreeNode groupNode = things.Nodes.Add(group.getName());
                foreach (MapThing thing in group.getThings().OrderBy(t => t.Id))
                {
                    groupNode.Nodes.Add(thing.Id + " " + thing.Name);
                }
            }
            tree.EndUpdate();
            tree.NodeMouseDoubleClick += (s, e) =>
            {
                // Only nodes without children copy their text, so double-clicking a filled heading
                // or group copies nothing. The copied text is the whole label, such as a bracketed
                // signature or "id name" for a thing.
                if (e.Node.Nodes.Count == 0)
                {
                    System.Windows.Forms.Clipboard.SetText(e.Node.Text);
                }
            };
            Controls.Add(tree);
        }
    }
}
