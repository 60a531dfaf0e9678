/*
 * Provides a tool window for tuning the editor's post-processing preview: blur, bloom preset,
 * vignette, ambient override and a master enable. The current state lives in the controls plus two
 * colour fields, `CollectSettings` turns it into a `RenderSettings` object, and
 * `ApplyRenderSettingsToView` pushes that object into the render view's components and the camera
 * vignette. Each control event calls `Synchronize`, which collects, applies and stores the
 * settings; `ApplyRenderSettingsToControls` sets the `m_processingChange` flag so the events it
 * triggers do nothing. Settings and window geometry are written to the application settings and
 * saved when the form closes.
 */
using System;
using FENRELIX.Rendering;
using System.ComponentModel;
using System.Windows.Forms;
using Newtonsoft.Json;
using System.Drawing;
using Microsoft.Xna.Framework;

namespace Editor
{
    public partial class RenderControls : EditorForm
    {
        private const string DEFAULT_BLOOM = "Off";

        private EditorMVC.ModelViewerControl m_renderView;
        /// <summary>
        /// True while controls are being filled from a settings object, so the change events fired
        /// by each assignment do not collect and apply a half-updated state.
        /// </summary>
        bool m_processingChange = false;
        System.Drawing.Color m_vignetteColor;
        System.Drawing.Color m_ambientColor;

        public RenderControls(EditorMVC.ModelViewerControl renderView)
        {
            m_renderView = renderView;
            InitializeComponent();

            // The bloom combo box is filled before `LoadSettings` so that the saved bloom name can
            // be matched when `SelectedItem` is assigned.
            foreach (FENRELIX.Code.DataStructures.BloomData bd in FENRELIX.GameDataManager.getAllBloomData())
            {
                bloomComboBox.Items.Add(bd.m_name);
            }

            EditorHelpers.GeometryFromString(Properties.Settings.Default.RenderControlsGeometry, this);

            LoadSettings();
            MapEditor.onFormOpened(this);
        }

        private void RenderControls_FormClosed(object sender, FormClosedEventArgs e)
        {
            MapEditor.onFormClosed(this);
            var settings = CollectSettings();

            // `Synchronize` only updates the in-memory setting; it is persisted here with `Save`.
            Properties.Settings.Default.RenderSettings = settings.SerializeToString();
            Properties.Settings.Default.RenderControlsGeometry = EditorHelpers.GeometryToString(this);
            Properties.Settings.Default.Save();
        }

        private RenderSettings CollectSettings()
        {
            RenderSettings rs = new RenderSettings();
            rs.blurStrength = (float)blurStrengthUpDown.Value;
            rs.blurDistance = (float)blurDistanceUpDown.Value;
            // This is null when no bloom entry is selected, and the view then falls back to the
            // default preset.
            rs.bloomType = bloomComboBox.SelectedItem as string;
            rs.vignetteRadius = (float)vignetteRadiusUpDown.Value;
            rs.vignetteColor = EditorHelpers.ToXnaColor(m_vignetteColor, (float)vignetteAlphaUpDown.Value);
            // Ambient colour and intensity are combined into a single vector: colour (1, 0.5, 0)
            // at intensity 2 gives (2, 1, 0).
            rs.ambientColor = EditorHelpers.ToXnaColor(m_ambientColor).ToVector3() * (float)ambientIntensityUpDown.Value;
            rs.ambientEnable = ambientEnableCheckbox.Checked;
            rs.enable = enableCheckBox.Checked;
            return rs;
        }

        private void ApplyRenderSettingsToControls(RenderSettings rs)
        {
            m_processingChange = true;

            // Each value must lie within its control's range, which is 0 to 10 here and for blur
            // distance and ambient intensity, -4 to 10 for vignette radius, and 0 to 1 for
            // vignette alpha. `NumericUpDown` throws for values outside this range.
            blurStrengthUpDown.Value = (decimal)rs.blurStrength;
            blurDistanceUpDown.Value = (decimal)rs.blurDistance;
            bloomComboBox.SelectedItem = rs.bloomType;
            vignetteRadiusUpDown.Value = (decimal)rs.vignetteRadius;
            // The button shows the vignette colour fully opaque; its stored alpha goes to the
            // alpha control instead.
            var v = new Microsoft.Xna.Framework.Color(rs.vignetteColor, 1.0f);
            m_vignetteColor = v.ToSystemColor();
            vignetteColorButton.BackColor = m_vignetteColor;
            vignetteColorButton.ForeColor = EditorHelpers.ContrastColor(m_vignetteColor);
            // Alpha is read back from 0 to 255 into 0 to 1, so A = 128 becomes about 0.502 and is
            // shown with one decimal place as 0.5.
            vignetteAlphaUpDown.Value = (decimal)(rs.vignetteColor.A / 255.0f);

            Microsoft.Xna.Framework.Vector3 ambientColor = Microsoft.Xna.Framework.Vector3.One;
            float intensity = 1.0f;
            // The stored vector is split back into a colour and an intensity through the ref
            // arguments, reversing the multiplication done in `CollectSettings`.
            FENRELIX.Functions.RecalcLightColor(rs.ambientColor, 1.0f, ref ambientColor, ref intensity);
            m_ambientColor = FENRELIX.Functions.SystemColorFromVec(ambientColor);
            ambientColorButton.BackColor = m_ambientColor;
            ambientColorButton.ForeColor = EditorHelpers.ContrastColor(m_ambientColor);
            ambientIntensityUpDown.Value = (decimal)intensity;
            ambientEnableCheckbox.Checked = rs.ambientEnable;
            enableCheckBox.Checked = rs.enable;

            m_processingChange = false;
        }

        private void LoadSettings()
        {
            var rs = RenderSettings.DeserializeFromString(Properties.Settings.Default.RenderSettings);
            ApplyRenderSettingsToControls(rs);
            ApplyRenderSettingsToView(rs);
        }

        private void ApplyRenderSettingsToView(RenderSettings rs)
        {
            // When disabled, the view gets a default settings object, so the preview turns neutral
            // while the controls keep the user's values.
            if (!rs.enable)
            {
                rs = new RenderSettings();
            }
            
            m_renderView.BlurComponent.Strength = rs.blurStrength;
            m_renderView.BlurComponent.Distance = rs.blurDistance;

            var bloomType = rs.bloomType;
            // A null or empty bloom name, as in a default settings object, maps to the "Off"
            // preset.
            if(string.IsNullOrEmpty(bloomType))
            {
                bloomType = DEFAULT_BLOOM;
            }

            BloomSettings settings = BloomSettings.getSettings(bloomType);
            m_renderView.BloomComponent.changeSettings(settings);

            FENRELIX.Camera.showVignetteFrameImmediate(rs.vignetteRadius, 1.0f, rs.vignetteColor);

            if (rs.ambientEnable)
            {
                m_renderView.AmbientOverride = rs.ambientColor;
            }
            else
            {
                // A null override leaves the scene's own ambient lighting in effect.
                m_renderView.AmbientOverride = null;
            }
        }

        private void Synchronize()
        {
            if(m_processingChange == true)
            {
                return;
            }
            // The button colours are refreshed here because a colour chosen in the dialog changes
            // only the field, not the button.
            vignetteColorButton.BackColor = m_vignetteColor;
            vignetteColorButton.ForeColor = EditorHelpers.ContrastColor(m_vignetteColor);
            ambientColorButton.BackColor = m_ambientColor;
            ambientColorButton.ForeColor = EditorHelpers.ContrastColor(m_ambientColor);
            RenderSettings rs = CollectSettings();
            ApplyRenderSettingsToView(rs);
            Properties.Settings.Default.RenderSettings = rs.SerializeToString();
        }

        private void Reset()
        {
            RenderSettings rs = new RenderSettings();
            // Filling the controls under the guard suppresses their events, and the single
            // `Synchronize` afterwards applies the defaults once.
            ApplyRenderSettingsToControls(rs);
            Synchronize();
        }

        private void bloomComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            Synchronize();
        }

        private void blurStrengthUpDown_ValueChanged(object sender, EventArgs e)
        {
            Synchronize();
        }

        private void blurDistanceUpDown_ValueChanged(object sender, EventArgs e)
        {
            Synchronize();
        }

        private void resetButton_Click(object sender, EventArgs e)
        {
            Reset();
        }

        /// <summary>
        /// The field is passed by ref so one helper can update either colour; Cancel leaves the
        /// colour and the view untouched.
        /// </summary>
        private void getColorViaDialog(ref System.Drawing.Color color)
        {
            colorDialog.Color = color;

            DialogResult result = colorDialog.ShowDialog();
            if (result == DialogResult.OK)
            {
                color = colorDialog.Color;
                Synchronize();
            }
        }

        private void vignetteColorButton_Click(object sender, EventArgs e)
        {
            getColorViaDialog(ref m_vignetteColor);
        }

        private void vignetteAlphaUpDown_ValueChanged(object sender, EventArgs e)
        {
            Synchronize();
        }

        private void vignetteRadiusUpDown_ValueChanged(object sender, EventArgs e)
        {
            Synchronize();
        }

        private void enableCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            Synchronize();
        }

        private void ambientIntensityUpDown_ValueChanged(object sender, EventArgs e)
        {
            Synchronize();
        }

        private void ambientColorButton_Click(object sender, EventArgs e)
        {
            getColorViaDialog(ref m_ambientColor);
        }

        private void ambientEnableCheckbox_CheckedChanged(object sender, EventArgs e)
        {
            Synchronize();
        }

        private void RenderControls_KeyDown(object sender, KeyEventArgs e)
        {
            EditorMain.ManualShortcutHandling(Program.getEditor(), e);
        }
    }
}
