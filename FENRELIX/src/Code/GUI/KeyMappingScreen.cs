/*
 * Builds a grid of buttons, one per remappable control, and captures the next input as a control's
 * new binding. The constructor lays the buttons out from Controls.Scheme and maps each button to
 * its control in m_controls. StartRemap records the control in the static ControlToRemap along
 * with the frame it began in, and HandleInput then replaces the normal menu input until a press is
 * bound or Escape cancels. RefreshTexts rewrites every label after each change, and onExit saves
 * the bindings under the screen's profile.
 */
using System;
using System.Collections.Generic;
using FENRELIX.Code.GUI.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace FENRELIX.Code.GUI
{
    /// <summary>
    /// Lists every control with its binding (keyboard and mouse, or gamepad, by the control
    /// scheme in use). Activating one starts remapping it (ControlToRemap): the next key, mouse
    /// button or gamepad button pressed becomes its binding; Escape stops. The X button restores
    /// the default bindings; leaving saves them for the profile (the active one when none is given,
    /// as when opened by name). Layout:
    /// Content\Game\GUI\KeyMappingScreen.xml (ControlButton for every control).
    /// </summary>
    public class KeyMappingScreen : MenuScreen
    {
        /// <summary>
        /// With 12 per column, index 12 starts a second column 440 pixels right of the first.
        /// </summary>
        private const int ButtonsPerColumn = 12;

        /// <summary>
        /// The control waiting for its new binding, or null.
        /// </summary>
        public static RemappableControl ControlToRemap;

        private readonly string m_profile;
        private readonly Dictionary<GUIComponentButton, RemappableControl> m_controls = new Dictionary<GUIComponentButton, RemappableControl>();
        private int m_remapFrame;

        public KeyMappingScreen(ScreenManager screenManager, string profile) : base(screenManager)
        {
            // A null profile falls back to the profile active when the screen opens.
            m_profile = profile ?? ProfileManager.ActiveProfile;
            BlockLowerInput = true;
            m_buttonArrangement = ButtonArrangement.GRID;
            CreateSharedComponents();
            TitleText.setText(GameDataManager.GetDisplayName("Controls"));

            Vector2 start = new Vector2(GUIConstants.NATIVE_TITLE_SAFE_AREA.Left + 200, GUIConstants.NATIVE_TITLE_SAFE_AREA.Top + 120);
            for (int i = 0; i < Controls.Scheme.Count; i++)
            {
                // m_columnLengths counts the buttons in each column: 14 controls give 12 and 2.
                if (i % ButtonsPerColumn == 0) m_columnLengths.Add(0);
                m_columnLengths[m_columnLengths.Count - 1]++;
                // Index 13 lands in column 1, row 1: 440 pixels right of and 64 down from start.
                var location = start + new Vector2((i / ButtonsPerColumn) * 440f, (i % ButtonsPerColumn) * 64f);
                var button = new GUIComponentButton(location) { Name = "ControlButton", Owner = this };
                button.SelfOnActivated = StartRemap;
                m_controls[button] = Controls.Scheme[i];
                addComponent(button);
            }
            XButton = createButtonX(this);
            XButton.setText(GameDataManager.GetDisplayName("Restore Defaults"));
            XButton.OnActivated = () => { Controls.RestoreDefaults(); RefreshTexts(); };
            CancelButton = createCancelButton(this);
            CancelButton.OnActivated = ExitScreen;
            Load("Content\\Game\\GUI\\KeyMappingScreen.xml");
            RefreshTexts();
            // Selects only the first button the dictionary yields, so focus starts on a control
            // button.
            foreach (GUIComponentButton button in m_controls.Keys)
            {
                selectComponent(button);
                break;
            }
        }

        private void RefreshTexts()
        {
            foreach (KeyValuePair<GUIComponentButton, RemappableControl> entry in m_controls)
            {
                RemappableControl control = entry.Value;
                // The control being remapped shows "..." in place of its binding; every other
                // label follows the scheme in use.
                string binding = control == ControlToRemap ? "..." :
                    ConfigOptions.UseMouse ? control.GetMouseOrKeyButtonName() : control.GetGamepadButtonName();
                entry.Key.setText(control.GetDisplayName() + ": " + binding);
            }
        }

        private void StartRemap(GUIComponent component)
        {
            ControlToRemap = m_controls[(GUIComponentButton)component];
            m_remapFrame = ScreenManager.Frame;
            RefreshTexts();
        }

        public override void onControlSchemeChanged()
        {
            RefreshTexts();
        }

        /// <summary>
        /// While remapping, takes the first new press (from the frame after the remap started)
        /// as the binding.
        /// </summary>
        public override void HandleInput(InputHandler input)
        {
            if (ControlToRemap == null)
            {
                base.HandleInput(input);
                return;
            }
            // The press that activated the button arrives in the start frame, so skipping that
            // frame keeps it from becoming the new binding.
            if (ScreenManager.Frame <= m_remapFrame) return;
            // Escape is checked before the keys, so it cancels and can never be bound;
            // base.HandleInput is not called while remapping, so menu navigation and cancel do
            // nothing.
            if (input.WasKeyPressed(Keys.Escape))
            {
                ControlToRemap = null;
                RefreshTexts();
                return;
            }
            if (ConfigOptions.UseMouse)
            {
                foreach (Keys key in input.GetPressedKeys())
                {
                    if (!input.WasKeyPressed(key)) continue;
                    // Clearing first makes the new key replace the keyboard and mouse binding
                    // rather than join it; the gamepad binding is kept.
                    ControlToRemap.ClearMouseAndKeyboard();
                    ControlToRemap.AddKey(key);
                    EndRemap();
                    return;
                }
                foreach (Controls.MouseButtons mouseButton in new[] { Controls.MouseButtons.Left, Controls.MouseButtons.Right,
                    Controls.MouseButtons.Middle, Controls.MouseButtons.XButton1, Controls.MouseButtons.XButton2 })
                {
                    if (!input.WasMouseButtonPressed(mouseButton)) continue;
                    ControlToRemap.ClearMouseAndKeyboard();
                    ControlToRemap.UseMouseButton(mouseButton);
                    EndRemap();
                    return;
                }
            }
            else
            {
                foreach (Buttons button in Enum.GetValues(typeof(Buttons)))
                {
                    if (!input.WasButtonPressed(button)) continue;
                    // Every gamepad button value is tried in enum order, and only the gamepad
                    // binding is replaced.
                    ControlToRemap.ClearGamepad();
                    ControlToRemap.useGamepadButton(button);
                    EndRemap();
                    return;
                }
            }
        }

        private void EndRemap()
        {
            ControlToRemap = null;
            RefreshTexts();
        }

        protected override void onExit()
        {
            base.onExit();
            // ControlToRemap is static, so clearing it keeps the next KeyMappingScreen from
            // opening mid-remap; SaveControls then writes the bindings to the profile chosen in
            // the constructor.
            ControlToRemap = null;
            Controls.SaveControls(m_profile);
        }
    }
}
