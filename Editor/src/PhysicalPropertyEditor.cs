/*
 * Edits the physical and lighting properties of every selected map thing from one tool window:
 * scale, angle, flips, Z offset, tint and light colour, light radius, intensity and Z, and the
 * material's lighting terms. Each control handler turns the control's reading into a value for the
 * selection. In absolute mode that is the reading itself. In value-relative mode it is a delta, or
 * for scale a ratio, from a per-control baseline field. The handler applies it through
 * SelectionManager, marks terrain dirty where needed and redraws the render view. After an edit,
 * populateValues rewrites the controls from the active thing with m_populatingValues set, so the
 * ValueChanged and Scroll events this raises return early instead of applying the edit again.
 * Group-relative mode moves things about the selection's average location when flipping, scaling
 * or rotating. Static copies of the mode flags and scale state let the static FlipHorizontal and
 * ScaleRelative entry points act without a form instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using FENRELIX;
using FENRELIX.Rendering;
using FENRELIX.Code.DataStructures;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Drawing.Drawing2D;
using FENRELIX.Code;
using Color = Microsoft.Xna.Framework.Color;

namespace Editor
{
    public partial class PhysicalPropertyEditor : EditorForm
    {
        /// <summary>
        /// Thing whose values the controls show; set on selection and passed to populateValues
        /// after every edit.
        /// </summary>
        private MapThing m_activeThing;
        /// <summary>
        /// True while code writes the controls; change handlers check it and return, so
        /// programmatic writes don't reapply an edit to the selection.
        /// </summary>
        private bool m_populatingValues;
        /// <summary>
        /// Baselines for value-relative mode: each holds the last reading of its control, so a new
        /// reading minus its baseline is the delta applied to every selected thing.
        /// onSelectionCleared resets all of them.
        /// </summary>
        private float m_relativeAngleValue;
        private float m_relativeZValue;
        private float m_relativeOpacityValue;
        private float m_relativeRedValue;
        private float m_relativeGreenValue;
        private float m_relativeBlueValue;
        private float m_relativeLightRadius;
        private float m_relativeLightIntensity;
        private float m_relativeLightRedValue;
        private float m_relativeLightGreenValue;
        private float m_relativeLightBlueValue;
        private float _relativeLightZ;
        private float _relativeAmbient;
        private float _relativeDiffuse;
        private float _relativeDirection;

        /// <summary>
        /// Multiplicative baseline for scale in relative mode. It starts at 1, so the first reading
        /// is itself the ratio: 1.5 scales things by 1.5, then a reading of 3 scales them by 3 /
        /// 1.5 = 2.
        /// </summary>
        private static float s_relativeScaleValue = 1;
        /// <summary>
        /// Static mirrors of the checkbox state, read by static entry points such as FlipHorizontal
        /// and ScaleRelative. s_scaleValue is the running scale that ScaleWithDirection and
        /// ScaleRelative multiply.
        /// </summary>
        private static bool s_flipHorizontal = true;
        public static float s_scaleValue = 1;
        private static bool s_valueRelative = true;
        public static bool s_groupRelative = true;

        public PhysicalPropertyEditor()
        {
            InitializeComponent();

            // Create window where it was last left
            EditorHelpers.GeometryFromString(Editor.Properties.Settings.Default.PhysicalWindowGeometry, this);

            // Mode checkboxes restore the saved choices before any values are populated.
            groupRelativeCheckBox.Checked = Editor.Properties.Settings.Default.SelectionRelative;
            valueRelativeCheckBox.Checked = Editor.Properties.Settings.Default.ValueRelative;

            // The preset list is filled before the first thing is populated, so SetPreset can find
            // a matching key; two fixed labels come first, then the predefined material names.
            _presetComboBox.Items.Clear();
            _presetComboBox.Items.Add("Custom");
            _presetComboBox.Items.Add("Reset");
            foreach (var key in MaterialManager.Predefined.Keys)
            {
                _presetComboBox.Items.Add(key);
            }

            // Registration with the map editor, paired with the onFormClosed calls in the closed
            // handlers.
            MapEditor.onFormOpened(this);

            // Baselines are reset first, so a thing already selected when the window opens is
            // shown against fresh baselines.
            onSelectionCleared();
            MapThing firstThing = SelectionManager.getFirstSelectedMapThing();
            if (firstThing != null)
                onThingSelected(firstThing);

        }

        public override void onThingSelected(MapThing mapThing)
        {
            base.onThingSelected(mapThing);
            m_activeThing = mapThing;
            populateValues(m_activeThing);
        }

        public override void onSelectionCleared()
        {
            // Colour channels and material terms start at 0.5, the middle of their 0–1 range, so
            // their controls can move either way. Angle, Z and light Z start at 0 and scale at 1,
            // the neutral values for a delta and a ratio.
            s_relativeScaleValue = 1;
            m_relativeAngleValue = 0;
            m_relativeZValue = 0;
            m_relativeOpacityValue = .5f;
            m_relativeRedValue = 0.5f;
            m_relativeGreenValue = 0.5f;
            m_relativeBlueValue = 0.5f;
            m_relativeLightIntensity = 0.5f;
            m_relativeLightRadius = 1000;
            m_relativeLightRedValue = 0.5f;
            m_relativeLightGreenValue = 0.5f;
            m_relativeLightBlueValue = 0.5f;
            _relativeLightZ = 0;
            _relativeAmbient = 0.5f;
            _relativeDiffuse = 0.5f;
            _relativeDirection = 0.5f;
        }

        /// <summary>
        /// Selects the combo entry whose predefined material compares equal with == to the given
        /// one, falling back to Custom when none does. It runs inside populateValues, so the
        /// SelectedIndexChanged event it raises is ignored.
        /// </summary>
        private void SetPreset(Material material)
        {
            foreach (var kvp in MaterialManager.Predefined)
            {
                Material mat = kvp.Value;
                if (material == mat)
                {
                    _presetComboBox.SelectedItem = kvp.Key;
                    return;
                }
            }
            _presetComboBox.SelectedItem = "Custom";
        }

        /// <summary>
        /// Writes either the active thing's values or the relative baselines into every control.
        /// Colour bytes are shown as fractions of 255, e.g. R 204 shows 0.8 and track position 80.
        /// A null thing leaves the controls untouched.
        /// </summary>
        private void populateValues(MapThing thing)
        {
            if (thing == null)
                return;

            m_populatingValues = true;
            syncControls(scaleNumBox, scaleTrackBar, thing.Scale, s_relativeScaleValue, 100);
            syncControls(angleNumBox, angleTrackBar, thing.Angle, m_relativeAngleValue, 1);
            syncControls(opacityNumBox, opacityTrackBar, thing.Color.A / 255f, m_relativeOpacityValue, 100);
            syncControls(redNumBox, redTrackBar, thing.Color.R / 255f, m_relativeRedValue, 100);
            syncControls(greenNumBox, greenTrackBar, thing.Color.G / 255f, m_relativeGreenValue, 100);
            syncControls(blueNumBox, blueTrackBar, thing.Color.B / 255f, m_relativeBlueValue, 100);
            syncControls(lightRadiusNumBox, lightRadiusBar, thing.LightRadius, m_relativeLightRadius, 100);
            syncControls(lightIntensityNumBox, lightIntensityBar, thing.LightIntensity, m_relativeLightIntensity, 100);
            syncControls(_lightZNumBox, _lightZTrackBar, thing.LightZ, _relativeLightZ, 100);
            syncControls(lightRedNumBox, lightRedTrackBar, thing.LightColor.R / 255f, m_relativeLightRedValue, 100);
            syncControls(lightGreenNumBox, lightGreenTrackBar, thing.LightColor.G / 255f, m_relativeLightGreenValue, 100);
            syncControls(lightBlueNumBox, lightBlueTrackBar, thing.LightColor.B / 255f, m_relativeLightBlueValue, 100);

            Material mat = thing.GetMaterial();
            SetPreset(mat);
            syncControls(_ambientNumBox, _ambientTrackBar, mat.Ambient, _relativeAmbient, 100);
            syncControls(_diffuseNumBox, _diffuseTrackBar, mat.Diffuse, _relativeDiffuse, 100);
            syncControls(_directionNumBox, _directionTrackBar, mat.Directionality, _relativeDirection, 100);

            // In relative mode the flip boxes and Z offset keep whatever they last showed.
            if (!valueRelativeCheckBox.Checked)
            {
                flipHorizontalCheckBox.Checked = thing.FlipHorizontal;
                flipVerticalCheckBox.Checked = thing.FlipVertical;

                // Check offset the boundaries
                decimal value = (decimal) thing.OffsetZ;
                // NumericUpDown throws when Value is set outside Minimum..Maximum, so the offset
                // is pinned to the nearer bound first.
                if (value < offsetZNumBox.Minimum)
                    offsetZNumBox.Value = offsetZNumBox.Minimum;
                else if (value > offsetZNumBox.Maximum)
                    offsetZNumBox.Value = offsetZNumBox.Maximum;
                else
                    offsetZNumBox.Value = value;
            }

            m_populatingValues = false;
        }

        /// <summary>
        /// Shows value in absolute mode, or relativeValue in relative mode, in a numeric box and
        /// its track bar. The box value is clamped to the box's range. The track bar gets the value
        /// times trackBarScalar, truncated to int, e.g. scale 1.257 × 100 → 125. When that falls
        /// outside the bar's range the bar is hidden rather than clamped, so it never shows a wrong
        /// position.
        /// </summary>
        private void syncControls(NumericUpDown numBox, TrackBar trackBar, float value, float relativeValue, float trackBarScalar)
        {
            if (!valueRelativeCheckBox.Checked)
            {
                numBox.Value = Math.Max(numBox.Minimum, Math.Min(numBox.Maximum, (decimal)value));

                // So this is weird but trackbars only support ints. So we want to up the value significantly to make it more precise
                int trackValue = (int)(value * trackBarScalar);
                if (inAllowedRange(trackBar, trackValue))
                {
                    trackBar.Value = trackValue;
                    trackBar.Show(); // The trackbar may have been hidden previously because of a bad value
                }
                else
                {
                    // The trackbar cannot show the correct value.
                    trackBar.Hide();
                }
            }
            else
            {
                numBox.Value = Math.Max(numBox.Minimum, Math.Min(numBox.Maximum, (decimal)relativeValue));

                // So this is weird but trackbars only support ints. So we want to up the value significantly to make it more precise
                int trackValue = (int)(relativeValue * trackBarScalar);
                if (inAllowedRange(trackBar, trackValue))
                {
                    trackBar.Value = trackValue;
                    trackBar.Show(); // The trackbar may have been hidden previously because of a bad value
                }
                else
                {
                    // The trackbar cannot show the correct value.
                    trackBar.Hide();
                }
            }
        }

        private bool inAllowedRange(NumericUpDown control, float value)
        {
            if (value < (float)control.Minimum)
            {
                return false;
            }
            if (value > (float)control.Maximum)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Inclusive range test against the track bar's limits; syncControls uses it to decide
        /// whether the bar can be shown.
        /// </summary>
        private bool inAllowedRange(TrackBar control, int value)
        {
            if (value < control.Minimum)
            {
                return false;
            }
            if (value > control.Maximum)
            {
                return false;
            }

            return true;
        }

        private void AnimationEditor_FormClosed(object sender, FormClosedEventArgs e)
        {
            MapEditor.onFormClosed(this);
        }

        /// <summary>
        /// Applies a horizontal flip to the selection as one undo step. The guard flag stays set
        /// during the edit, so checkbox changes made while flipping can't reenter this handler.
        /// </summary>
        private void flipHorizontalCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (m_populatingValues)
                return;

            // Remembered for the static FlipHorizontal entry point.
            s_flipHorizontal = flipHorizontalCheckBox.Checked;

            #region Undo step=1
            m_populatingValues = true;
            // The undo snapshot opens before any thing changes and closes after all have, so one
            // undo reverts the whole selection.
            UndoManager.registerThingChangeStart(SelectionManager.getSelectedThings());

            if (groupRelativeCheckBox.Checked)
                flipHorizontalGroup(flipHorizontalCheckBox.Checked, valueRelativeCheckBox.Checked);
            else
                flipHorizontalIndividual(flipHorizontalCheckBox.Checked, valueRelativeCheckBox.Checked);

            UndoManager.registerThingChangeEnd();

            m_populatingValues = false;
            populateValues(m_activeThing);
            #endregion
        }

        /// <summary>
        /// Vertical counterpart of the horizontal handler, with the same guard and undo span.
        /// </summary>
        private void flipVerticalCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (m_populatingValues)
                return;

            #region Undo step=2
            m_populatingValues = true;
            UndoManager.registerThingChangeStart(SelectionManager.getSelectedThings());

            if (groupRelativeCheckBox.Checked)
                flipVerticalGroup(flipVerticalCheckBox.Checked, valueRelativeCheckBox.Checked);
            else
                flipVerticalIndividual(flipVerticalCheckBox.Checked, valueRelativeCheckBox.Checked);

            UndoManager.registerThingChangeEnd();

            m_populatingValues = false;
            populateValues(m_activeThing);
            #endregion
        }

        /// <summary>
        /// Static counterpart of the checkbox handler for callers without a form instance. It uses
        /// the static mode flags and wraps the flip in its own undo step, but doesn't refresh any
        /// window's controls.
        /// </summary>
        public static void FlipHorizontal()
        {

            UndoManager.registerThingChangeStart(SelectionManager.getSelectedThings());
            if (s_groupRelative)
                flipHorizontalGroup(s_flipHorizontal, s_valueRelative);
            else
                flipHorizontalIndividual(s_flipHorizontal, s_valueRelative);

            UndoManager.registerThingChangeEnd();

        }

        /// <summary>
        /// Mirrors each selected thing in place. When its flip state changes, the angle becomes 360
        /// minus itself, wrapped by clampAngleDegrees, e.g. 30° → 330°. Terrain is marked dirty
        /// when the thing or its top parent draws with terrain, and the view is invalidated once
        /// after the loop.
        /// </summary>
        private static void flipHorizontalIndividual(bool newValue, bool relative)
        {
            relative = true;
            foreach (SelectedThing thing in SelectionManager.getSelectedThings())
            {
                MapThing mapThing = thing.getThing();
                bool oldflip = mapThing.FlipHorizontal;
                if (relative)
                {
                    mapThing.FlipHorizontal = !mapThing.FlipHorizontal;
                }
                else
                    mapThing.FlipHorizontal = newValue;

                // Flip the angle if the states are different
                if (mapThing.FlipHorizontal != oldflip)
                    mapThing.Angle = Functions.clampAngleDegrees(360 - mapThing.Angle);

                if (mapThing.drawWithTerrain() || MapEditor.GetTopParent(mapThing).drawWithTerrain())
                    TerrainEditor.markDirty();
            }
            Program.getEditor().InvalidateRenderView();
        }

        /// <summary>
        /// Same per-thing flip and angle mirroring, plus each thing's X is mirrored about the
        /// selection's average location. Example: center (5, 0), thing at (8, 2): offset (3, 2)
        /// becomes (-3, 2), new location (2, 2).
        /// </summary>
        private static void flipHorizontalGroup(bool newValue, bool relative)
        {
            relative = true;
            // Taken once before the loop; recomputing it per thing would mix moved and unmoved
            // locations.
            Vector2 center = SelectionManager.getAverageLocation();
            foreach (SelectedThing thing in SelectionManager.getSelectedThings())
            {
                MapThing mapThing = thing.getThing();

                bool oldflip = mapThing.FlipHorizontal;
                if(relative)
                    mapThing.FlipHorizontal = !mapThing.FlipHorizontal;
                else
                    mapThing.FlipHorizontal = newValue;

                // Flip the angle if the states are different
                if (mapThing.FlipHorizontal != oldflip)
                    mapThing.Angle = Functions.clampAngleDegrees(360 - mapThing.Angle);

                Vector2 thingVec = mapThing.getLocation() - center;
                Vector2 newOffset = thingVec * new Vector2(-1, 1);
                Vector2 newLoc = center + newOffset;

                mapThing.setLocation(newLoc);

                if (mapThing.drawWithTerrain() || MapEditor.GetTopParent(mapThing).drawWithTerrain())
                    TerrainEditor.markDirty();
            }
            Program.getEditor().InvalidateRenderView();
        }

        /// <summary>
        /// Vertical counterpart of flipHorizontalIndividual, with the same angle mirroring and
        /// terrain handling.
        /// </summary>
        private static void flipVerticalIndividual(bool newValue, bool relative)
        {
            relative = true;
            foreach (SelectedThing thing in SelectionManager.getSelectedThings())
            {
                MapThing mapThing = thing.getThing();

                bool oldflip = mapThing.FlipVertical;
                if (relative)
                {
                    mapThing.FlipVertical = !mapThing.FlipVertical;
                }
                else
                    mapThing.FlipVertical = newValue;

                // Flip the angle if the states are different
                if (mapThing.FlipVertical != oldflip)
                    mapThing.Angle = Functions.clampAngleDegrees(360 - mapThing.Angle);

                if (mapThing.drawWithTerrain() || MapEditor.GetTopParent(mapThing).drawWithTerrain())
                    TerrainEditor.markDirty();
            }
            Program.getEditor().InvalidateRenderView();
        }

        /// <summary>
        /// Mirrors each thing's Y about the selection's average location and negates its OffsetZ,
        /// e.g. 12 becomes -12, besides the angle mirroring. Example: center (0, 4), thing at (3,
        /// 6): offset (3, 2) becomes (3, -2), new location (3, 2).
        /// </summary>
        private void flipVerticalGroup(bool newValue, bool relative)
        {
            relative = true;
            Vector2 center = SelectionManager.getAverageLocation();
            foreach (SelectedThing thing in SelectionManager.getSelectedThings())
            {
                MapThing mapThing = thing.getThing();

                bool oldflip = mapThing.FlipVertical;
                if (relative)
                {
                    mapThing.FlipVertical = !mapThing.FlipVertical;
                }
                else
                    mapThing.FlipVertical = newValue;

                // Flip the angle if the states are different
                if (mapThing.FlipVertical != oldflip)
                    mapThing.Angle = Functions.clampAngleDegrees(360 - mapThing.Angle);

                Vector2 thingVec = mapThing.getLocation() - center;
                Vector2 newOffset = thingVec * new Vector2(1, -1);
                Vector2 newLoc = center + newOffset;

                mapThing.setLocation(newLoc);
                mapThing.OffsetZ *= -1; // Flip the offset Z as well.

                if (mapThing.drawWithTerrain() || MapEditor.GetTopParent(mapThing).drawWithTerrain())
                    TerrainEditor.markDirty();
            }
            Program.getEditor().InvalidateRenderView();
        }

        /// <summary>
        /// Each colour channel's numeric box and track bar forward to a shared handler with their
        /// own baseline field and channel. Tint handlers write Color; light handlers write
        /// LightColor.
        /// </summary>
        private void opacityNumBox_ValueChanged(object sender, EventArgs e)
        {
            tintColorControlChanged(sender, ref m_relativeOpacityValue, Functions.ColorChannel.A);
        }

        private void redNumBox_ValueChanged(object sender, EventArgs e)
        {
            tintColorControlChanged(sender, ref m_relativeRedValue, Functions.ColorChannel.R);
        }

        private void greenNumBox_ValueChanged(object sender, EventArgs e)
        {
            tintColorControlChanged(sender, ref m_relativeGreenValue, Functions.ColorChannel.G);
        }

        private void blueNumBox_ValueChanged(object sender, EventArgs e)
        {
            tintColorControlChanged(sender, ref m_relativeBlueValue, Functions.ColorChannel.B);
        }

        private void lightRedNumBox_ValueChanged(object sender, EventArgs e)
        {
            lightColorControlChanged(sender, ref m_relativeLightRedValue, Functions.ColorChannel.R);
        }

        private void lightGreenNumBox_ValueChanged(object sender, EventArgs e)
        {
            lightColorControlChanged(sender, ref m_relativeLightGreenValue, Functions.ColorChannel.G);
        }

        private void lightBlueNumBox_ValueChanged(object sender, EventArgs e)
        {
            lightColorControlChanged(sender, ref m_relativeLightBlueValue, Functions.ColorChannel.B);
        }

        /// <summary>
        /// In relative mode the reading becomes a delta from the baseline, which then takes the
        /// reading. Example: baseline 0.5, reading 0.7 adds 0.2 to the channel of every selected
        /// thing, since colorIndividual walks the whole selection. The controls are refreshed
        /// afterwards.
        /// </summary>
        private void changeColorValue(float newValue, ref float relativeMemberValue, Functions.ColorChannel colorChannel, Action<MapThing, Color> colorSetter, Func<MapThing, Color> colorGetter)
        {
            float value = newValue;
            if (valueRelativeCheckBox.Checked)
            {
                float change = newValue - relativeMemberValue;
                value = change; // Value is the change value
                relativeMemberValue = newValue;
            }

            // We are modifying a single memeber
            colorIndividual(value, valueRelativeCheckBox.Checked, colorChannel, colorSetter, colorGetter);
            populateValues(m_activeThing);
        }

        /// <summary>
        /// Dispatches on the sender type. Numeric boxes give their value directly; track bars give
        /// their integer position divided by 100, e.g. 35 → 0.35. Senders of any other type are
        /// ignored.
        /// </summary>
        private void colorControlChanged(object sender, ref float relativeMember, Functions.ColorChannel colorChannel, Action<MapThing, Color> colorSetter, Func<MapThing, Color> colorGetter)
        {
            if (m_populatingValues)
                return;

            NumericUpDown numBox = sender as NumericUpDown;
            if (numBox != null)
            {
                changeColorValue((float)numBox.Value, ref relativeMember, colorChannel, colorSetter, colorGetter);
                return;
            }

            TrackBar trackBar = sender as TrackBar;
            if (trackBar != null)
            {
                float newValue = (float)trackBar.Value / 100;
                changeColorValue(newValue, ref relativeMember, colorChannel, colorSetter, colorGetter);
            }
        }

        /// <summary>
        /// Binds the shared colour handler to a thing's tint Color through setter and getter
        /// lambdas.
        /// </summary>
        private void tintColorControlChanged(object sender, ref float relativeMember, Functions.ColorChannel colorChannel)
        {
            colorControlChanged(sender,
                                ref relativeMember,
                                colorChannel,
                                (m, c) => { m.Color = c; },
                                (m) => { return m.Color; });
        }

        /// <summary>
        /// Same binding for a thing's LightColor.
        /// </summary>
        private void lightColorControlChanged(object sender, ref float relativeMember, Functions.ColorChannel colorChannel)
        {
            colorControlChanged(sender,
                                ref relativeMember,
                                colorChannel,
                                (m, c) => { m.LightColor = c; },
                                (m) => { return m.LightColor; });
        }

        private void opacityTrackBar_Scroll(object sender, EventArgs e)
        {
            tintColorControlChanged(sender, ref m_relativeOpacityValue, Functions.ColorChannel.A);
        }

        private void redTrackBar_Scroll(object sender, EventArgs e)
        {
            tintColorControlChanged(sender, ref m_relativeRedValue, Functions.ColorChannel.R);
        }

        private void greenTrackBar_Scroll(object sender, EventArgs e)
        {
            tintColorControlChanged(sender, ref m_relativeGreenValue, Functions.ColorChannel.G);
        }

        private void blueTrackBar_Scroll(object sender, EventArgs e)
        {
            tintColorControlChanged(sender, ref m_relativeBlueValue, Functions.ColorChannel.B);
        }

        private void lightRedTrackBar_Scroll(object sender, EventArgs e)
        {
            lightColorControlChanged(sender, ref m_relativeLightRedValue, Functions.ColorChannel.R);
        }

        private void lightGreenTrackBar_Scroll(object sender, EventArgs e)
        {
            lightColorControlChanged(sender, ref m_relativeLightGreenValue, Functions.ColorChannel.G);
        }

        private void lightBlueTrackBar_Scroll(object sender, EventArgs e)
        {
            lightColorControlChanged(sender, ref m_relativeLightBlueValue, Functions.ColorChannel.B);
        }

        /// <summary>
        /// Light intensity, radius and Z share generic_ValueChanged, each with its own baseline and
        /// property lambdas.
        /// </summary>
        private void lightIntensityBar_Scroll(object sender, EventArgs e)
        {
            generic_ValueChanged(sender, ref m_relativeLightIntensity, (m, v) => { m.LightIntensity = v; }, (m) => { return m.LightIntensity; });
        }

        private void lightRadiusBar_Scroll(object sender, EventArgs e)
        {
            generic_ValueChanged(sender, ref m_relativeLightRadius, (m, v) => { m.LightRadius = v; }, (m) => { return m.LightRadius; });
        }

        private void lightZTrackBar_Scroll(object sender, EventArgs e)
        {
            generic_ValueChanged(sender, ref _relativeLightZ, (m, v) => { m.LightZ = v; }, (m) => { return m.LightZ; });
        }

        /// <summary>
        /// Rotates the selection by the box's reading. In relative mode only the change since the
        /// last reading is applied: 10 after 0 rotates 10°, then 25 rotates a further 15°. Group
        /// mode pivots about the selection's center; otherwise each thing turns in place.
        /// </summary>
        private void angleNumBox_ValueChanged(object sender, EventArgs e)
        {
            if (m_populatingValues)
                return;

            float value = (float)angleNumBox.Value;

            float newValue = value;
            if (valueRelativeCheckBox.Checked)
            {
                float change = value - m_relativeAngleValue;
                newValue = change; // Value is the change value
                m_relativeAngleValue = value;
            }

            if (groupRelativeCheckBox.Checked)
            {
                // We are force rotating all things around a single pivot
                angleGroup(newValue, valueRelativeCheckBox.Checked);
            }
            else
            {
                // We are modifying a single memeber
                angleIndividual(newValue, valueRelativeCheckBox.Checked);
            }
            populateValues(m_activeThing);
        }

        /// <summary>
        /// Applies one float property to the whole selection as a single undo step. In relative
        /// mode the delta is added to each thing's current value and clamped to minValue..maxValue,
        /// e.g. 0.9 plus a delta of 0.3 with a maximum of 1 gives 1. In absolute mode the value is
        /// set as given. Each thing is marked dirty in the terrain editor, then the controls are
        /// refreshed and the view redrawn.
        /// </summary>
        private void changeGenericValue(float newValue, ref float relativeMemberValue, float minValue, float maxValue, Action<MapThing, float> valueSetter, Func<MapThing, float> valueGetter)
        {
            float value = newValue;
            bool relative = valueRelativeCheckBox.Checked;
            if (relative)
            {
                float change = newValue - relativeMemberValue;
                value = change; // Value is the change value
                relativeMemberValue = newValue;
            }

            List<SelectedThing> selection = SelectionManager.getSelectedThings();
            UndoManager.registerThingChangeStart(selection);
            foreach (SelectedThing selectedThing in selection)
            {
                MapThing thing = selectedThing.getThing();
                if (relative)
                {
                    float currentValue = valueGetter(thing);
                    float set = MathHelper.Clamp(currentValue + value, minValue, maxValue);
                    valueSetter(thing, set);
                }
                else
                    valueSetter(thing, value);

                TerrainEditor.markDirty(thing);
            }

            UndoManager.registerThingChangeEnd();
            populateValues(m_activeThing);
            Program.getEditor().InvalidateRenderView();
        }

        /// <summary>
        /// Reads the value and its bounds from the sender. Track bar positions and limits are
        /// divided by 100 to undo the ×100 used by syncControls, e.g. position 250 → 2.5. The
        /// bounds only matter for the clamp in relative mode. Senders of other types change
        /// nothing.
        /// </summary>
        private void generic_ValueChanged(object sender, ref float relativeMemberValue, Action<MapThing, float> valueSetter, Func<MapThing, float> valueGetter)
        {
            if (m_populatingValues)
                return;

            float minValue = 0;
            float maxValue = float.MaxValue;
            float value = 0;
            NumericUpDown numBox = sender as NumericUpDown;
            TrackBar trackBar = sender as TrackBar;
            if (numBox != null)
            {
                minValue = (float)numBox.Minimum;
                maxValue = (float)numBox.Maximum;
                value = (float)numBox.Value;
            }
            else if (trackBar != null)
            {
                minValue = trackBar.Minimum / 100.0f;
                maxValue = trackBar.Maximum / 100.0f;
                value = (float)trackBar.Value / 100.0f;
            }
            else
            {
                return;
            }

            changeGenericValue(value, ref relativeMemberValue, minValue, maxValue, valueSetter, valueGetter);
            populateValues(m_activeThing);
        }

        private void lightIntensityNumBox_ValueChanged(object sender, EventArgs e)
        {
            generic_ValueChanged(sender, ref m_relativeLightIntensity, (m, v) => { m.LightIntensity = v; }, (m) => { return m.LightIntensity; });
        }

        private void lightRadiusNumBox_ValueChanged(object sender, EventArgs e)
        {
            generic_ValueChanged(sender, ref m_relativeLightRadius, (m, v) => { m.LightRadius = v; }, (m) => { return m.LightRadius; });
        }

        private void lightZNumBox_ValueChanged(object sender, EventArgs e)
        {
            generic_ValueChanged(sender, ref _relativeLightZ, (m, v) => { m.LightZ = v; }, (m) => { return m.LightZ; });
        }

        /// <summary>
        /// Relative mode adds the change since the last reading to every selected thing's OffsetZ:
        /// readings 0, then 5, then 3 move them by +5 and then -2. Absolute mode sets every
        /// selected thing to the reading.
        /// </summary>
        private void offsetZNumBox_ValueChanged(object sender, EventArgs e)
        {
            if (m_populatingValues)
                return;

            float value = (float)offsetZNumBox.Value;

            float newValue = value;
            if (valueRelativeCheckBox.Checked)
            {
                float change = value - m_relativeZValue;
                newValue = change; // Value is the change value
                m_relativeZValue = value;

                // We are modifying a offset multiple places.
                foreach (SelectedThing thing in SelectionManager.getSelectedThings())
                {
                    MapThing mapThing = thing.getThing();
                    mapThing.OffsetZ += newValue;
                }
            }
            else
            {
                // We are modifying a single memeber
                foreach (SelectedThing thing in SelectionManager.getSelectedThings())
                {
                    MapThing mapThing = thing.getThing();
                    mapThing.OffsetZ = value;
                }
            }
        }

        /// <summary>
        /// Resets the static scale state for a newly selected thing. In relative mode the running
        /// scale and the baseline both return to 1, so the next ratio starts from unity; in
        /// absolute mode both take the thing's scale.
        /// </summary>
        public static void StaticOnThingSelected(MapThing mapThing)
        {
            if (s_valueRelative)
            {
                s_scaleValue = 1;
                s_relativeScaleValue = 1;
            }
            else
            {
                s_scaleValue = mapThing.Scale;
                s_relativeScaleValue = mapThing.Scale;
            }
        }

        private void scaleNumBox_ValueChanged(object sender, EventArgs e)
        {
            if (m_populatingValues)
                return;

            // Tracked so ScaleWithDirection continues from the typed scale.
            s_scaleValue = (float)scaleNumBox.Value;
            float value = (float)scaleNumBox.Value;
            ScaleWithValue(value);
        }

        /// <summary>
        /// The track bar position is scale × 100, so 150 means 1.5.
        /// </summary>
        private void scaleTrackBar_Scroll(object sender, EventArgs e)
        {
            if (m_populatingValues)
                return;

            // The track bar needs to be scaled down by the track bar scalar.
            float value = (float)scaleTrackBar.Value / 100f;
            ScaleWithValue(value);
        }

        /// <summary>
        /// In relative mode the reading becomes a ratio to the previous reading, which is then
        /// stored, so the product of the ratios equals the reading. Example: readings 1.5 then 3
        /// give ratios 1.5 and 2, and a thing at scale 2 ends at 2 × 1.5 × 2 = 6.
        /// </summary>
        public void ScaleWithValue(float newValue)
        {
            float value = newValue;
            if (valueRelativeCheckBox.Checked)
            {
                float change = newValue / s_relativeScaleValue;
                value = change; // Value is the scale to change
                s_relativeScaleValue = newValue;
            }

            if (groupRelativeCheckBox.Checked)
            {
                // We are modifying the scale with respect to a single point
                scaleGroup(value, valueRelativeCheckBox.Checked);
            }
            else
            {
                // We are modifying a single memeber
                scaleIndividual(value, valueRelativeCheckBox.Checked);
            }
            populateValues(m_activeThing);
        }

        /// <summary>
        /// Multiplies the running scale by direction and applies the result, e.g. direction 1.1
        /// from 1 gives 1.1. In relative mode with baseline 1, that scales things by 1.1.
        /// </summary>
        public void ScaleWithDirection(float direction)
        {
            s_scaleValue *= direction;
            float value = s_scaleValue;
            ScaleWithValue(value);
        }

        /// <summary>
        /// Static form of ScaleWithDirection using the static mode flags. It updates the same
        /// baseline, but no window's controls are refreshed.
        /// </summary>
        public static void ScaleRelative(float direction)
        {
            s_scaleValue *= direction;
            float value = s_scaleValue;

            float newValue = value;
            if (s_valueRelative)
            {
                float change = value / s_relativeScaleValue;
                newValue = change; // Value is the scale to change
                s_relativeScaleValue = value;
            }

            if (s_groupRelative)
            {
                // We are modifying the scale with respect to a single point
                scaleGroup(newValue, s_valueRelative);
            }
            else
            {
                // We are modifying a single memeber
                scaleIndividual(newValue, s_valueRelative);
            }

        }

        /// <summary>
        /// Multiplies each thing's scale by newValue in relative mode, or sets it outright, through
        /// setScale.
        /// </summary>
        private static void scaleIndividual(float newValue, bool relative)
        {
            foreach (SelectedThing thing in SelectionManager.getSelectedThings())
            {
                MapThing mapThing = thing.getThing();

                if (relative)
                {
                    mapThing.setScale(mapThing.Scale * newValue);
                }
                else
                    mapThing.setScale(newValue);

                if (mapThing.drawWithTerrain() || MapEditor.GetTopParent(mapThing).drawWithTerrain())
                    TerrainEditor.markDirty();
            }
            Program.getEditor().InvalidateRenderView();
        }

        /// <summary>
        /// Scales each thing and moves it away from or toward the selection's flattened average
        /// location by the ratio actually applied. Locations are compared with their Z shift taken
        /// off Y, and the offset is added to the unshifted location, so height is kept. Example:
        /// center (0, 0), thing at (10, 0) with no shift, scale 2 → 4: ratio 2, offset (10, 0), new
        /// location (20, 0).
        /// </summary>
        private static void scaleGroup(float newValue, bool relative)
        {
            // Scale each thing
            Vector2 center = SelectionManager.getAverageLocationFlattened();

            foreach (SelectedThing thing in SelectionManager.getSelectedThings())
            {
                MapThing mapThing = thing.getThing();

                float oldScale = mapThing.Scale;

                if (relative)
                {
                    mapThing.setScale(mapThing.Scale * newValue);
                }
                else
                    mapThing.setScale(newValue);

                // Read back from Scale rather than taken from newValue, so whatever setScale
                // stored also governs the move.
                float currentScale = mapThing.Scale / oldScale;

                //add new offset
                Vector2 location = mapThing.getLocation();
                Vector2 mloc = location;
                mloc.Y -= Functions.calcZShift(mapThing.getZLocation());

                Vector2 representation = mloc - center;
                Vector2 scaledRepresentation = representation * currentScale; // Get new representation
                Vector2 offset = scaledRepresentation - representation; // Get difference in representation
                Vector2 newLoc = location + offset; // new Location will be old + offset.

                mapThing.setLocation(newLoc);

                if (mapThing.drawWithTerrain() || MapEditor.GetTopParent(mapThing).drawWithTerrain())
                    TerrainEditor.markDirty();
            }
            Program.getEditor().InvalidateRenderView();
        }

        /// <summary>
        /// Same as angleNumBox_ValueChanged, but reads the track bar's integer degrees with no
        /// scaling.
        /// </summary>
        private void angleTrackBar_Scroll(object sender, EventArgs e)
        {
            if (m_populatingValues)
                return;

            float value = (float)angleTrackBar.Value;

            float newValue = value;
            if (valueRelativeCheckBox.Checked)
            {
                float change = value - m_relativeAngleValue;
                newValue = change; // Value is the change value
                m_relativeAngleValue = value;
            }

            if (groupRelativeCheckBox.Checked)
            {
                // We are force rotating all things around a single pivot
                angleGroup(newValue, valueRelativeCheckBox.Checked);
            }
            else
            {
                // We are modifying a single memeber
                angleIndividual(newValue, valueRelativeCheckBox.Checked);
            }
            populateValues(m_activeThing);
        }

        /// <summary>
        /// Adds to or sets each thing's angle, then wraps it with clampAngleDegrees.
        /// </summary>
        private void angleIndividual(float newValue, bool relative)
        {
            // Rotate each thing in place (relative = relative to itself)
            foreach (SelectedThing thing in SelectionManager.getSelectedThings())
            {
                MapThing mapThing = thing.getThing();

                if (relative)
                {
                    mapThing.Angle += newValue;
                }
                else
                    mapThing.Angle = newValue;

                mapThing.Angle = Functions.clampAngleDegrees(mapThing.Angle);

                if (mapThing.drawWithTerrain() || MapEditor.GetTopParent(mapThing).drawWithTerrain())
                    TerrainEditor.markDirty();
            }
            Program.getEditor().InvalidateRenderView();
        }

        /// <summary>
        /// Turns each thing and swings its anchor, location plus scaled Offset, about the
        /// selection's center by newValue degrees. The anchor is flattened by taking its Z shift
        /// off Y and rotated by -radians with Functions.rotate. The change is added back to the
        /// unflattened anchor, and the scaled Offset is removed again to get the stored location.
        /// </summary>
        private void angleGroup(float newValue, bool relative)
        {
            // Rotate each thing in the group (relative = Relative to the group around a single point)
            Vector2 center = SelectionManager.getAverageLocationFlattenedWithOffsets();

            foreach (SelectedThing thing in SelectionManager.getSelectedThings())
            {
                MapThing mapThing = thing.getThing();

                if (relative)
                {
                    mapThing.Angle += newValue;
                }
                else
                    mapThing.Angle = newValue;

                mapThing.Angle = Functions.clampAngleDegrees(mapThing.Angle);

                // Get new location
                float radians = MathHelper.ToRadians(newValue);
                Vector2 transformLoc = mapThing.getLocation() + (mapThing.Offset * mapThing.Scale); // Use original location, otherwise we get recursive rotation
                float shift = Functions.calcZShift(mapThing.getZLocation());
                Vector2 shiftedLoc = transformLoc;
                shiftedLoc.Y -= shift;
                Vector2 representation = shiftedLoc - center;
                Vector2 rotatedRepresentation = Functions.rotate(representation, -radians);
                Vector2 offset = rotatedRepresentation - representation;
                Vector2 newLoc = transformLoc + offset;

                // So if we have td_lantern, it is offset so that its pole is the sprite center.
                // We need to transform Location - Offset. The final location for sprite drawing is Location + Offset

                mapThing.setLocation(newLoc - (mapThing.Offset * mapThing.Scale));

                if (mapThing.drawWithTerrain() || MapEditor.GetTopParent(mapThing).drawWithTerrain())
                    TerrainEditor.markDirty();
            }
            Program.getEditor().InvalidateRenderView();
        }

        /// <summary>
        /// In relative mode newValue is added to the channel's current value and the sum is clamped
        /// to 0–1, e.g. 0.8 + 0.3 → 1.0. In absolute mode newValue is clamped and written to the
        /// channel. setChannel is given each thing's current colour.
        /// </summary>
        private void colorIndividual(float newValue, bool relative, Functions.ColorChannel channel, Action<MapThing, Color> colorSetter, Func<MapThing, Color> colorGetter)
        {
            foreach (SelectedThing thing in SelectionManager.getSelectedThings())
            {
                MapThing mapThing = thing.getThing();
                Color current = colorGetter(mapThing);
                if (relative)
                {
                    float relativeChange = Functions.getChannelValue(current, channel) + newValue;
                    relativeChange = Functions.clamp(relativeChange, 0.0f, 1.0f);
                    colorSetter(mapThing, Functions.setChannel(current, relativeChange, channel));
                }
                else
                {
                    // We got an absolute change in value, we just need to calculate what it is from.
                    newValue = Functions.clamp(newValue, 0.0f, 1.0f);
                    colorSetter(mapThing, Functions.setChannel(current, newValue, channel));
                }

                if (mapThing.drawWithTerrain() || MapEditor.GetTopParent(mapThing).drawWithTerrain())
                    TerrainEditor.markDirty();
            }

            Program.getEditor().InvalidateRenderView();
        }

        /// <summary>
        /// Writes one whole colour to every selected thing; used by the colour dialog path.
        /// </summary>
        private void colorChange(Color newColor, Action<MapThing, Color> colorSetter)
        {
            foreach (SelectedThing thing in SelectionManager.getSelectedThings())
            {
                MapThing mapThing = thing.getThing();
                colorSetter(mapThing, newColor);

                if (mapThing.drawWithTerrain() || MapEditor.GetTopParent(mapThing).drawWithTerrain())
                    TerrainEditor.markDirty();
            }

            Program.getEditor().InvalidateRenderView();
        }

        /// <summary>
        /// Opens an undo step on mouse down; thingNumBox_MouseUp closes it, so changes made between
        /// press and release undo as one step.
        /// </summary>
        private void thingNumBox_MouseDown(object sender, MouseEventArgs e)
        {
            UndoManager.registerThingChangeStart(SelectionManager.getSelectedThings());
        }

        private void thingNumBox_MouseUp(object sender, MouseEventArgs e)
        {
            UndoManager.registerThingChangeEnd();
        }

        /// <summary>
        /// Switching mode refreshes the controls, so they show either the thing's values or the
        /// baselines.
        /// </summary>
        private void valueRelativeCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            s_valueRelative = valueRelativeCheckBox.Checked;
            populateValues(m_activeThing);
        }

        public void flipHorizontal()
        {
            flipHorizontalCheckBox.Checked = !flipHorizontalCheckBox.Checked;
        }

        public void flipVertical()
        {
            flipVerticalCheckBox.Checked = !flipVerticalCheckBox.Checked;
        }

        /// <summary>
        /// Saves the mode checkboxes and window geometry to user settings, and Save writes them, so
        /// the next window opens with the same choices and placement.
        /// </summary>
        private void PhysicalPropertyEditor_FormClosed(object sender, FormClosedEventArgs e)
        {
            MapEditor.onFormClosed(this);
            Editor.Properties.Settings.Default.SelectionRelative = groupRelativeCheckBox.Checked;
            Editor.Properties.Settings.Default.ValueRelative = valueRelativeCheckBox.Checked;

            // Remember this geometry
            Editor.Properties.Settings.Default.PhysicalWindowGeometry = EditorHelpers.GeometryToString(this);
            Editor.Properties.Settings.Default.Save();
        }

        private void lightColorButton_Click(object sender, EventArgs e)
        {
            genericColorButton_Click((m, c) => { m.LightColor = c; }, (m) => { return m.LightColor; });
        }

        private void colorButton_Click(object sender, EventArgs e)
        {
            genericColorButton_Click((m, c) => { m.Color = c; }, (m) => { return m.Color; });
        }

        /// <summary>
        /// Seeds the colour dialog from the first selected thing, converting XNA's R,G,B,A order to
        /// FromArgb's A,R,G,B order. On any result other than Cancel, the chosen colour goes to the
        /// whole selection as one undo step. With an empty selection nothing happens.
        /// </summary>
        private void genericColorButton_Click(Action<MapThing, Color> colorSetter, Func<MapThing, Color> colorGetter)
        {
            if (m_populatingValues)
                return;

            List<SelectedThing> selection = SelectionManager.getSelectedThings();
            if (selection.Count > 0)
            {
                Color selectedLight = colorGetter(selection[0].getThing());

                colorDialog.Color = System.Drawing.Color.FromArgb(selectedLight.A, selectedLight.R, selectedLight.G, selectedLight.B);

                DialogResult result = colorDialog.ShowDialog();
                if (result != DialogResult.Cancel)
                {
                    Color newColor = new Color(colorDialog.Color.R, colorDialog.Color.G, colorDialog.Color.B, colorDialog.Color.A);
                    #region Undo Step=3
                    UndoManager.registerThingChangeStart(SelectionManager.getSelectedThings());

                    colorChange(newColor, colorSetter);
                    populateValues(m_activeThing);

                    UndoManager.registerThingChangeEnd();
                    #endregion
                }
            }
        }

        /// <summary>
        /// These getters read a material's current terms, so the setters below can rebuild a
        /// Material with one term changed.
        /// </summary>
        private float GetAmbient(MapThing mapThing)
        {
            Material mat = mapThing.GetMaterial();
            return mat.Ambient;
        }

        private float GetDiffuse(MapThing mapThing)
        {
            Material mat = mapThing.GetMaterial();
            return mat.Diffuse;
        }

        private float GetDirectionality(MapThing mapThing)
        {
            Material mat = mapThing.GetMaterial();
            return mat.Directionality;
        }

        /// <summary>
        /// Each material term is edited by building a new Material that takes the new value for
        /// that term and the thing's current values for the other two.
        /// </summary>
        private void ambientNumBox_ValueChanged(object sender, EventArgs e)
        {
            generic_ValueChanged(sender, ref _relativeAmbient, (m, f) => { m.Material = new Material(f, GetDiffuse(m), GetDirectionality(m)); }, GetAmbient);
        }

        private void diffuseNumBox_ValueChanged(object sender, EventArgs e)
        {
            generic_ValueChanged(sender, ref _relativeDiffuse, (m, f) => { m.Material = new Material(GetAmbient(m), f, GetDirectionality(m)); }, GetDiffuse);
        }

        private void directionNumBox_ValueChanged(object sender, EventArgs e)
        {
            generic_ValueChanged(sender, ref _relativeDirection, (m, f) => { m.Material = new Material(GetAmbient(m), GetDiffuse(m), f); }, GetDirectionality);
        }

        private void ambientTrackBar_Scroll(object sender, EventArgs e)
        {
            generic_ValueChanged(sender, ref _relativeAmbient, (m, f) => { m.Material = new Material(f, GetDiffuse(m), GetDirectionality(m)); }, GetAmbient);
        }

        private void diffuseTrackBar_Scroll(object sender, EventArgs e)
        {
            generic_ValueChanged(sender, ref _relativeDiffuse, (m, f) => { m.Material = new Material(GetAmbient(m), f, GetDirectionality(m)); }, GetDiffuse);
        }

        private void directionTrackBar_Scroll(object sender, EventArgs e)
        {
            generic_ValueChanged(sender, ref _relativeDirection, (m, f) => { m.Material = new Material(GetAmbient(m), GetDiffuse(m), f); }, GetDirectionality);
        }

        private void groupRelativeCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            s_groupRelative = groupRelativeCheckBox.Checked;
        }

        /// <summary>
        /// Assigns the material named by the chosen entry to every selected thing as one undo step.
        /// It is skipped during populateValues, whose SetPreset call changes the selected entry.
        /// </summary>
        private void presetComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_populatingValues)
            {
                return;
            }

            List<SelectedThing> selection = SelectionManager.getSelectedThings();
            UndoManager.registerThingChangeStart(selection);

            string key = _presetComboBox.SelectedItem as string;
            Material mat = MaterialManager.FromName(key);
            foreach (SelectedThing thing in selection)
            {
                MapThing mapThing = thing.getThing();
                mapThing.Material = mat;
            }

            UndoManager.registerThingChangeEnd();
            populateValues(m_activeThing);
        }

        /// <summary>
        /// Overrides default key processor.
        /// </summary>
        /// <param name="msg">Message.</param>
        /// <param name="keyData">Key data.</param>
        /// <returns>If the key was processed or not.</returns>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (base.ProcessCmdKey(ref msg, keyData))
                return true;

            return false;
        }

        /// <summary>
        /// Forwards keys pressed in this window to the main editor's shortcut handling.
        /// </summary>
        private void PhysicalPropertyEditor_KeyDown(object sender, KeyEventArgs e)
        {
            EditorMain.ManualShortcutHandling(Program.getEditor(), e);
        }
    }
}
