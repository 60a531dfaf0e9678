/*
 * Lets the user reduce a thing's several GroupNames to one. Keep runs from OK or from a
 * double-click on a list entry. It removes the thing from every other named group found in
 * MapEditor's groups, ensures the chosen group holds it, and resets GroupNames to that one name.
 * It then marks the map unsaved and closes with OK. Cancel closes with DialogResult.Cancel and
 * changes nothing.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using FENRELIX.Code.DataStructures;

namespace Editor
{
    /// <summary>
    /// Asks which one group a thing that is in several groups should stay in; OK moves it out of
    /// the others, Cancel leaves it as it is.
    /// </summary>
    public class ThingGroupCorrectorDialog : Form
    {
        private readonly MapThing _thing;
        private readonly ListBox _groupList;

        public ThingGroupCorrectorDialog(MapThing thing)
        {
            _thing = thing;
            Text = "Thing In Several Groups";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(320, 220);

            var label = new Label
            {
                Text = string.Format("{0} ({1}) is in {2} groups. Pick the group to keep it in:", thing.Name, thing.Id, thing.GroupNames.Count),
                Location = new Point(10, 10),
                Size = new Size(300, 32),
            };
            _groupList = new ListBox { Location = new Point(10, 46), Size = new Size(300, 130) };
            _groupList.Items.AddRange(thing.GroupNames.Cast<object>().ToArray());
            // Preselecting the first entry lets OK work without a click, which needs GroupNames to
            // have at least one name.
            _groupList.SelectedIndex = 0;
            _groupList.DoubleClick += (s, e) => Keep();
            var ok = new Button { Text = "OK", Location = new Point(154, 186), Width = 75 };
            // Cancel closes through its DialogResult alone. OK has none, so the dialog stays open
            // until Keep sets DialogResult.
            var cancel = new Button { Text = "Cancel", Location = new Point(235, 186), Width = 75, DialogResult = DialogResult.Cancel };
            ok.Click += (s, e) => Keep();
            Controls.AddRange(new Control[] { label, _groupList, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        private void Keep()
        {
            var keep = _groupList.SelectedItem as string;
            if (keep == null)
            {
                return;
            }
            // Names with no matching group are skipped, and the kept name is left here and handled
            // below.
            foreach (string name in _thing.GroupNames.ToList())
            {
                MapThingGroup group = MapEditor.getThingGroups().Find(g => g.getName() == name);
                if (group != null && name != keep)
                {
                    group.remove(_thing);
                }
            }
            MapThingGroup kept = MapEditor.getGroup(keep);
            // Adds the thing only when the kept group lacks it, so it is never listed there twice.
            if (!kept.Has(_thing))
            {
                kept.add(_thing);
            }
            // Clearing first drops every other name before setGroupName records the kept one.
            _thing.GroupNames.Clear();
            _thing.setGroupName(keep);
            MapEditor.markUnsaved();
            // Setting DialogResult closes the modal dialog and reports OK to its caller.
            DialogResult = DialogResult.OK;
        }
    }
}
