/*
 * Defines every player-remappable control as a shared static field, builds their ordered list, and
 * turns gamepad buttons into per-platform button graphics. The static constructor creates the
 * controls, fills the list, applies the mouse-move keyboard bindings, and then builds the PS4,
 * Xbox and Steam graphic tables. Three preset methods rebind mouse and keyboard from a cleared
 * state and then tell the in-game UI that the scheme changed. Saving writes a count followed by
 * each control in list order. Loading runs on a worker task and copies each saved record onto the
 * live control that has the same name. IsButtonDown reports a control as pressed when any of its
 * keys, its gamepad button or its mouse button is down.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using FENRELIX.Code.Helpers.Serialization;
using FENRELIX.Code.Players;
using FENRELIX.Code.Platform;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using System.IO;
using System.Threading.Tasks;

namespace FENRELIX.Code.GUI.Input
{
    public static partial class Controls
    {
        /// <summary>
        /// Each field is created once in SetupControlScheme and is also placed in Scheme, so code
        /// can use a control either through its field or through its position in the list.
        /// </summary>
        public static RemappableControl Up;
        public static RemappableControl Down;
        public static RemappableControl Left;
        public static RemappableControl Right;
        public static RemappableControl Move;
        public static RemappableControl Stop;
        public static RemappableControl AutoLock;
        public static RemappableControl Use;
        public static RemappableControl ItemUse;
        public static RemappableControl Pause;
        public static RemappableControl Pass;
        public static RemappableControl Cast;
        public static RemappableControl Jump;
        public static RemappableControl Sprint;
        public static RemappableControl CycleLeft;
        public static RemappableControl CycleRight;
        public static RemappableControl PassToUnit1;
        public static RemappableControl PassToUnit2;
        public static RemappableControl PassToUnit3;
        public static RemappableControl OpenWagon;
        public static RemappableControl InventoryLeft;
        public static RemappableControl InventoryRight;
        public static RemappableControl GuideBookLeft;
        public static RemappableControl GuideBookRight;
        public static RemappableControl ToggleSkillsTab;
        public static RemappableControl ToggleInventoryTab;
        public static RemappableControl ToggleBioTab;
        public static RemappableControl CloseRosterTab;
        public static RemappableControl Confirm;
        public static RemappableControl Cancel;
        public static RemappableControl Taunt;

        /// <summary>
        /// Passed as the first argument to BinarySaveData when SaveControls builds the save buffer.
        /// </summary>
        public const int ControlSize = 2048;
        public const string ControlsExtension = ".ctrls";

        /// <summary>
        /// Base for the extra graphic-table keys; the key 64 itself holds the left thumbstick press
        /// graphic, and the match and analog keys count up from it.
        /// </summary>
        private const int ExtraButtonOffset = 64;

        /// <summary>
        /// With an offset of 64, the six match keys run from 65 (A) to 70 (RT).
        /// </summary>
        private const int MatchButtonA = ExtraButtonOffset + 1;
        private const int MatchButtonB = ExtraButtonOffset + 2;
        private const int MatchButtonX = ExtraButtonOffset + 3;
        private const int MatchButtonY = ExtraButtonOffset + 4;
        private const int MatchButtonLT = ExtraButtonOffset + 5;
        private const int MatchButtonRT = ExtraButtonOffset + 6;
        /// <summary>
        /// Public keys 71 and 72 in PlatformGraphics, which hold the left and right analog stick
        /// graphics.
        /// </summary>
        public const int LeftStickAnalog = ExtraButtonOffset + 7;
        public const int RightStickAnalog = ExtraButtonOffset + 8;
        public const string BlankKeyPath = "GUI\\BlankKey";

        /// <summary>
        /// Position in this list becomes each control's Index (set in AddControls), and
        /// SaveControls writes controls in this order.
        /// </summary>
        public static List<RemappableControl> Scheme;

        /// <summary>
        /// Outer key picks the platform (ControlsPS4, ControlsXbox or ControlsSteam); the inner
        /// table maps a button value to a graphic path.
        /// </summary>
        public static Dictionary<int, Dictionary<int, string>> PlatformGraphics;
        /// <summary>
        /// Outer keys of PlatformGraphics; GetPlatformGraphic(int) chooses between them.
        /// </summary>
        private const int ControlsPS4 = 0;
        private const int ControlsXbox = 1;
        private const int ControlsSteam = 2;

        /// <summary>
        /// The values are compared as whole values, in the switch in GetMouseButtonString and as
        /// arguments to UseMouseButton; WheelUp is 3 &lt;&lt; 24 (0x3000000) and WheelDown is 5
        /// &lt;&lt; 24 (0x5000000).
        /// </summary>
        public enum MouseButtons
        {
            None = 0,
            Left = 1 << 20,
            Right = 1 << 21,
            Middle = 1 << 22,
            XButton1 = 1 << 23,
            XButton2 = 1 << 24,
            WheelUp = 3 << 24,
            WheelDown = 5 << 24,
        }
        /// <summary>
        /// Includes the slot controls that AddSlotControls appends, so it is larger than the number
        /// of named fields above.
        /// </summary>
        public static int Count
        {
            get { return Scheme.Count; }
        }

        /// <summary>
        /// The steps run in order: controls and Scheme are built first, then the graphic tables, so
        /// the lookup tables do not exist yet while SetupControlScheme runs.
        /// </summary>
        static Controls()
        {
            SetupControlScheme();
            ConfigOptions.DirectControl = true;

            // All three tables share one key set, so a key found in the Xbox table by
            // GetButtonForGraphic can be looked up in the PS4 or Steam table.
            PlatformGraphics = new Dictionary<int, Dictionary<int, string>>();

            var ps4 = new Dictionary<int, string>();
            PlatformGraphics[ControlsPS4] = ps4;
            ps4[0x1000] = "GUI\\PS4Controller\\ps4ControllerX";
            ps4[0x2000] = "GUI\\PS4Controller\\ps4ControllerCircle";
            ps4[0x4000] = "GUI\\PS4Controller\\ps4ControllerSquare";
            ps4[0x8000] = "GUI\\PS4Controller\\ps4ControllerTriangle";
            ps4[0x00000010] = "GUI\\PS4Controller\\ps4ControllerStart";
            ps4[0x00000020] = "GUI\\PS4Controller\\ps4ControllerSelect";
            ps4[0x00800000] = "GUI\\PS4Controller\\ps4ControllerL2";
            ps4[0x00400000] = "GUI\\PS4Controller\\ps4ControllerR2";
            ps4[0x100] = "GUI\\PS4Controller\\ps4ControllerL1";
            ps4[0x200] = "GUI\\PS4Controller\\ps4ControllerR1";
            // The offset value 64 is a key of its own here; it is separate from the Match keys 65
            // to 70.
            ps4[ExtraButtonOffset] = "GUI\\PS4Controller\\ps4ControllerLeftThumbstickPress";
            ps4[0x80] = "GUI\\PS4Controller\\ps4ControllerRightThumbstickPress";
            ps4[0x1] = "GUI\\PS4Controller\\ps4ControllerDPad_Up";
            ps4[0x2] = "GUI\\PS4Controller\\ps4ControllerDPad_Down";
            ps4[0x4] = "GUI\\PS4Controller\\ps4ControllerDPad_Left";
            ps4[0x8] = "GUI\\PS4Controller\\ps4ControllerDPad_Right";
            ps4[MatchButtonA] = "GUI\\Match\\PS4_Cross";
            ps4[MatchButtonB] = "GUI\\Match\\PS4_Circle";
            ps4[MatchButtonX] = "GUI\\Match\\PS4_Square";
            ps4[MatchButtonY] = "GUI\\Match\\PS4_Triangle";
            ps4[MatchButtonLT] = "GUI\\Match\\PS4_L2";
            ps4[MatchButtonRT] = "GUI\\Match\\PS4_R2";
            ps4[LeftStickAnalog] = "GUI\\PS4Controller\\ps4ControllerLeftThumbstick";
            ps4[RightStickAnalog] = "GUI\\PS4Controller\\ps4ControllerRightThumbstick";

            // Holds the same keys as the PS4 table; GetButtonForGraphic searches only this table
            // for reverse lookups.
            var xbox = new Dictionary<int, string>();
            PlatformGraphics[ControlsXbox] = xbox; 
            xbox[0x1000] = "GUI\\XboxController\\FaceButton_A_Color";
            xbox[0x2000] = "GUI\\XboxController\\FaceButton_B_Color";
            xbox[0x4000] = "GUI\\XboxController\\FaceButton_X_Color";
            xbox[0x8000] = "GUI\\XboxController\\FaceButton_Y_Color";
            xbox[0x00000010] = "GUI\\XboxController\\xboxControllerStart";
            xbox[0x00000020] = "GUI\\XboxController\\xboxControllerBack";
            xbox[0x00800000] = "GUI\\XboxController\\xboxControllerLeftTrigger";
            xbox[0x00400000] = "GUI\\XboxController\\xboxControllerRightTrigger";
            xbox[0x100] = "GUI\\XboxController\\xboxControllerLeftShoulder";
            xbox[0x200] = "GUI\\XboxController\\xboxControllerRightShoulder";
            xbox[ExtraButtonOffset] = "GUI\\XboxController\\xboxControllerLeftThumbstickPress";
            xbox[0x80] = "GUI\\XboxController\\xboxControllerRightThumbstickPress";
            xbox[0x1] = "GUI\\XboxController\\xboxControllerDPad_Up";
            xbox[0x2] = "GUI\\XboxController\\xboxControllerDPad_Down";
            xbox[0x4] = "GUI\\XboxController\\xboxControllerDPad_Left";
            xbox[0x8] = "GUI\\XboxController\\xboxControllerDPad_Right";
            xbox[MatchButtonA] = "GUI\\Match\\Xbox_A";
            xbox[MatchButtonB] = "GUI\\Match\\Xbox_B";
            xbox[MatchButtonX] = "GUI\\Match\\Xbox_X";
            xbox[MatchButtonY] = "GUI\\Match\\Xbox_Y";
            xbox[MatchButtonLT] = "GUI\\Match\\Xbox_LT";
            xbox[MatchButtonRT] = "GUI\\Match\\Xbox_RT";
            xbox[LeftStickAnalog] = "GUI\\XboxController\\xboxControllerLeftThumbstick";
            xbox[RightStickAnalog] = "GUI\\XboxController\\xboxControllerRightThumbstick";

            // Same keys again; GetPlatformGraphic(int) uses this table when SteamGamepadCount is
            // above zero and no PS4 gamepad is present.
            var steam = new Dictionary<int, string>();
            PlatformGraphics[ControlsSteam] = steam;
            steam[0x1000] = "GUI\\SteamController\\FaceButton_A_Color";
            steam[0x2000] = "GUI\\SteamController\\FaceButton_B_Color";
            steam[0x4000] = "GUI\\SteamController\\FaceButton_X_Color";
            steam[0x8000] = "GUI\\SteamController\\FaceButton_Y_Color";
            steam[0x00000010] = "GUI\\SteamController\\steamControllerStart";
            steam[0x00000020] = "GUI\\SteamController\\steamControllerBack";
            steam[0x00800000] = "GUI\\SteamController\\steamControllerLeftTrigger";
            steam[0x00400000] = "GUI\\SteamController\\steamControllerRightTrigger";
            steam[0x100] = "GUI\\SteamController\\steamControllerLeftShoulder";
            steam[0x200] = "GUI\\SteamController\\steamControllerRightShoulder";
            steam[ExtraButtonOffset] = "GUI\\SteamController\\steamControllerLeftThumbstickPress";
            steam[0x80] = "GUI\\SteamController\\steamControllerRightThumbstickPress";
            steam[0x1] = "GUI\\SteamController\\steamControllerDPad_Up";
            steam[0x2] = "GUI\\SteamController\\steamControllerDPad_Down";
            steam[0x4] = "GUI\\SteamController\\steamControllerDPad_Left";
            steam[0x8] = "GUI\\SteamController\\steamControllerDPad_Right";
            steam[MatchButtonA] = "GUI\\Match\\SteamController_A";
            steam[MatchButtonB] = "GUI\\Match\\SteamController_B";
            steam[MatchButtonX] = "GUI\\Match\\SteamController_X";
            steam[MatchButtonY] = "GUI\\Match\\SteamController_Y";
            steam[MatchButtonLT] = "GUI\\Match\\SteamController_LT";
            steam[MatchButtonRT] = "GUI\\Match\\SteamController_RT";
            steam[LeftStickAnalog] = "GUI\\SteamController\\steamControllerLeftThumbstick";
            steam[RightStickAnalog] = "GUI\\SteamController\\steamControllerRightThumbstick";
        }

        /// <summary>
        /// Delegates to each control in Scheme, slot controls included.
        /// </summary>
        public static void RestoreDefaults()
        {
            foreach (RemappableControl control in Scheme)
                control.RestoreDefaults();
        }

        /// <summary>
        /// Creates each control with a name, an optional default mouse button and an optional
        /// default gamepad button, then sets its TextSymbol. Several controls share a gamepad
        /// button: A serves Move and Pass, and X serves Use, Jump, Confirm and ItemUse.
        /// </summary>
        private static void SetupControlScheme()
        {
            Up = new RemappableControl("MoveUp", Buttons.DPadUp);
            Up.TextSymbol = "{UP}";

            Down =
            new RemappableControl("MoveDown", Buttons.DPadDown);
            Down.TextSymbol = "{DN}";

            Left = new RemappableControl("MoveLeft", Buttons.DPadLeft);
            Left.TextSymbol = "{LT}";

            Right =
            new RemappableControl("MoveRight", Buttons.DPadRight);
            Right.TextSymbol = "{RT}";

            // Move and Use are the only two controls whose AllowGamepadDoubleMapping flag is set
            // here.
            Move = new RemappableControl("Move", MouseButtons.Left, Buttons.A);
            Move.AllowGamepadDoubleMapping = true;
            Move.TextSymbol = "{M}";

            Stop = new RemappableControl("Stop");
            Stop.TextSymbol = "{SP}";

            Pass = new RemappableControl("Pass", Buttons.A);
            Pass.TextSymbol = "{PA}";

            Cast = new RemappableControl("Cast", MouseButtons.Right, Buttons.B);
            Cast.TextSymbol = "{CA}";

            Jump = new RemappableControl("Jump", Buttons.X);
            Jump.TextSymbol = "{JU}";

            Sprint = new RemappableControl("Sprint", Buttons.RightTrigger);
            Sprint.TextSymbol = "{SR}";

            AutoLock = new RemappableControl("AutoLock", Buttons.LeftTrigger);
            AutoLock.TextSymbol = "{AL}";

            CycleLeft = new RemappableControl("CycleLeft", Buttons.LeftShoulder);
            CycleLeft.TextSymbol = "{CL}";

            CycleRight =
            new RemappableControl("CycleRight", Buttons.RightShoulder);
            CycleRight.TextSymbol = "{CR}";

            PassToUnit1 = new RemappableControl("PassToUnit1");
            PassToUnit1.TextSymbol = "{P1}";

            PassToUnit2 = new RemappableControl("PassToUnit2");
            PassToUnit2.TextSymbol = "{P2}";

            PassToUnit3 = new RemappableControl("PassToUnit3");
            PassToUnit3.TextSymbol = "{P3}";

            InventoryLeft =
            new RemappableControl("InventoryLeft", Buttons.LeftTrigger);
            InventoryLeft.TextSymbol = "{IL}";

            InventoryRight = new RemappableControl("InventoryRight", Buttons.RightTrigger);
            InventoryRight.TextSymbol = "{IR}";

            GuideBookLeft = new RemappableControl("GuideBookLeft", Buttons.LeftShoulder);
            GuideBookLeft.TextSymbol = "{BL}";

            GuideBookRight = new RemappableControl("GuideBookRight", Buttons.RightShoulder);
            GuideBookRight.TextSymbol = "{BR}";
            
            // The four roster-tab controls get a key right after they are built. The preset
            // methods add the same keys again after clearing.
            ToggleBioTab = new RemappableControl("ToggleBioTab",Buttons.DPadUp);
            ToggleBioTab.AddKey(Keys.B);
            ToggleBioTab.TextSymbol = "{TB}";

            ToggleSkillsTab = new RemappableControl("ToggleSkillsTab",Buttons.DPadLeft);
            ToggleSkillsTab.AddKey(Keys.M);
            ToggleSkillsTab.TextSymbol = "{TS}";

            ToggleInventoryTab = new RemappableControl("ToggleInventoryTab",Buttons.DPadRight);
            ToggleInventoryTab.AddKey(Keys.I);
            ToggleInventoryTab.TextSymbol = "{TI}";

            // The saved name is "RosterTabClose", not the field name. Save matching and
            // GetActiveControl both use this string, so renaming it stops older saved records from
            // matching this control.
            CloseRosterTab = new RemappableControl("RosterTabClose",Buttons.DPadDown);
            CloseRosterTab.AddKey(Keys.T);
            CloseRosterTab.TextSymbol = "{TC}";

            Confirm =
                new RemappableControl("Confirm", Buttons.X);
            Confirm.TextSymbol = "{CF}";

            Cancel =
                new RemappableControl("Cancel", Buttons.B);
            Cancel.TextSymbol = "{CN}";

            Taunt = new RemappableControl("Taunt", Buttons.Y);
            Taunt.TextSymbol = "{TA}";

            Use =
            new RemappableControl("Use", Buttons.X);
            Use.AllowGamepadDoubleMapping = true;
            Use.TextSymbol = "{I}";

            ItemUse =
            new RemappableControl("ItemUse", MouseButtons.Right, Buttons.X);
            ItemUse.TextSymbol = "{IU}";

            // The control name is "Start", so a lookup with GetActiveControl("Pause") returns
            // null.
            Pause = new RemappableControl("Start", Buttons.Start);
            Pause.TextSymbol = "{ST}";

            OpenWagon = new RemappableControl("OpenWagon", Buttons.Y);
            OpenWagon.TextSymbol = "{OW}";

            // Slot controls must exist before AddControls runs, because AddSlotControls appends
            // them to the same list.
            SetupSlotControls();
            // Scheme has to be filled before SetMouseMoveDefaults, which iterates it.
            Scheme = new List<RemappableControl>();
            AddControls(Scheme);
            // Runs during the static constructor, when no app or in-game UI may exist yet, which
            // is why that method reaches the UI through null-conditional access.
            SetMouseMoveDefaults();
        }

        /// <summary>
        /// WASD movement preset: Move goes to the middle mouse button, Pass to the left mouse
        /// button, and Jump to Space. Like the other presets, it clears, binds, applies slot
        /// defaults, calls SetMouseAndKeyDefaults on every control, and then notifies the UI.
        /// </summary>
        public static void SetKeyboardMoveDefaults()
        {
            // Clearing first means any earlier keyboard or mouse binding does not survive
            // alongside the preset.
            foreach (RemappableControl control in Scheme)
                control.ClearMouseAndKeyboard();

            Use.AddKey(Keys.E);
            ItemUse.UseMouseButton(MouseButtons.Right);
            OpenWagon.AddKey(Keys.C);
            OpenWagon.AddKey(Keys.Tab);
            Pause.AddKey(Keys.Escape);
            Move.UseMouseButton(MouseButtons.Middle);
            Stop.AddKey(Keys.G);
            Up.AddKey(Keys.W);
            Left.AddKey(Keys.A);
            Down.AddKey(Keys.S);
            Right.AddKey(Keys.D);
            Pass.UseMouseButton(MouseButtons.Left);
            Cast.UseMouseButton(MouseButtons.Right);
            Jump.AddKey(Keys.Space);
            Sprint.AddKey(Keys.LeftShift);
            AutoLock.AddKey(Keys.LeftControl);
            CycleLeft.AddKey(Keys.Z);
            CycleRight.AddKey(Keys.X);
            PassToUnit1.AddKey(Keys.D1);
            PassToUnit2.AddKey(Keys.D2);
            PassToUnit3.AddKey(Keys.D3);
            Taunt.AddKey(Keys.T);
            
            //Cancel & Confirm keys 
            Confirm.AddKey(Keys.Space);
            Cancel.AddKey(Keys.Back);

            //Game Menus
            InventoryLeft.AddKey(Keys.PageDown);
            InventoryRight.AddKey(Keys.PageUp);
            GuideBookLeft.AddKey(Keys.A);
            GuideBookRight.AddKey(Keys.D);

            ToggleBioTab.AddKey(Keys.B);
            ToggleSkillsTab.AddKey(Keys.M);
            ToggleInventoryTab.AddKey(Keys.I);
            CloseRosterTab.AddKey(Keys.T);

            // Slot keys are set before the loop below, so SetMouseAndKeyDefaults sees them as
            // well.
            SetSlotKeyDefaults();
            // Runs only after every AddKey and UseMouseButton call, so each control is handed its
            // finished binding set.
            foreach (RemappableControl control in Scheme)
                control.SetMouseAndKeyDefaults();
            
            // Lets an open in-game UI react to the new bindings; when no UI is returned, nothing
            // else happens.
            InGameUI inUI = App.GetScreenManager().GetInGameUI();
            if (inUI != null)
                inUI.OnControlSchemeChanged();
        }

        /// <summary>
        /// Click-to-move preset: the left mouse button moves, the arrow keys steer, Space passes
        /// and W jumps. The static constructor applies this preset.
        /// </summary>
        public static void SetMouseMoveDefaults()
        {
            foreach (RemappableControl control in Scheme)
                control.ClearMouseAndKeyboard();

            Use.AddKey(Keys.E);
            ItemUse.UseMouseButton(MouseButtons.Right);
            OpenWagon.AddKey(Keys.C);
            OpenWagon.AddKey(Keys.Tab);
            Pause.AddKey(Keys.Escape);
            // Left mouse moves here, whereas the keyboard-move preset binds the middle button to
            // Move and the left button to Pass.
            Move.UseMouseButton(MouseButtons.Left);
            Stop.AddKey(Keys.S);
            Up.AddKey(Keys.Up);
            Left.AddKey(Keys.Left);
            Down.AddKey(Keys.Down);
            Right.AddKey(Keys.Right);
            // Space is also added to Confirm below, so one key serves both the in-game pass and
            // menu confirmation.
            Pass.AddKey(Keys.Space);
            Cast.UseMouseButton(MouseButtons.Right);
            Jump.AddKey(Keys.W);
            Sprint.AddKey(Keys.LeftShift);
            AutoLock.AddKey(Keys.LeftControl);
            CycleLeft.AddKey(Keys.Z);
            CycleRight.AddKey(Keys.X);
            PassToUnit1.AddKey(Keys.D1);
            PassToUnit2.AddKey(Keys.D2);
            PassToUnit3.AddKey(Keys.D3);
            Taunt.AddKey(Keys.T);

            //Cancel & Confirm keys 
            Confirm.AddKey(Keys.Space);
            Cancel.AddKey(Keys.Back);

            //Game Menus
            InventoryLeft.AddKey(Keys.PageDown);
            InventoryRight.AddKey(Keys.PageUp);
            GuideBookLeft.AddKey(Keys.Left);
            GuideBookRight.AddKey(Keys.Right);
            
            ToggleBioTab.AddKey(Keys.B);
            ToggleSkillsTab.AddKey(Keys.M);
            ToggleInventoryTab.AddKey(Keys.I);
            CloseRosterTab.AddKey(Keys.T);

            SetSlotKeyDefaults();
            foreach (RemappableControl control in Scheme)
                control.SetMouseAndKeyDefaults();

            InGameUI inUI = App.Instance?.ScreenManager?.GetInGameUI(); // none yet when the static constructor runs
            if (inUI != null)
                inUI.OnControlSchemeChanged();
        }

        /// <summary>
        /// Same as the mouse-move preset except for abilities: Cast moves from the right mouse
        /// button to E, Sprint to Q, AutoLock to LeftShift, CycleLeft to Tab, CycleRight to Z and
        /// Taunt to R.
        /// </summary>
        public static void SetMOBADefaults()
        {
            foreach (RemappableControl control in Scheme)
                control.ClearMouseAndKeyboard();

            Use.AddKey(Keys.E);
            ItemUse.UseMouseButton(MouseButtons.Right);
            OpenWagon.AddKey(Keys.C);
            OpenWagon.AddKey(Keys.Tab);
            Pause.AddKey(Keys.Escape);
            Move.UseMouseButton(MouseButtons.Left);
            Stop.AddKey(Keys.S);
            Up.AddKey(Keys.Up);
            Left.AddKey(Keys.Left);
            Down.AddKey(Keys.Down);
            Right.AddKey(Keys.Right);
            Pass.AddKey(Keys.Space);
            // Use is also bound to E a few lines above, so in this preset both controls answer to
            // E.
            Cast.AddKey(Keys.E);
            Jump.AddKey(Keys.W);
            Sprint.AddKey(Keys.Q);
            AutoLock.AddKey(Keys.LeftShift);
            CycleLeft.AddKey(Keys.Tab);
            CycleRight.AddKey(Keys.Z);
            PassToUnit1.AddKey(Keys.D1);
            PassToUnit2.AddKey(Keys.D2);
            PassToUnit3.AddKey(Keys.D3);
            Taunt.AddKey(Keys.R);

            //Cancel & Confirm keys 
            Confirm.AddKey(Keys.Space);
            Cancel.AddKey(Keys.Back);

            //Game Menus
            InventoryLeft.AddKey(Keys.PageDown);
            InventoryRight.AddKey(Keys.PageUp);
            GuideBookLeft.AddKey(Keys.A);
            GuideBookRight.AddKey(Keys.D);

            ToggleBioTab.AddKey(Keys.B);
            ToggleSkillsTab.AddKey(Keys.M);
            ToggleInventoryTab.AddKey(Keys.I);
            CloseRosterTab.AddKey(Keys.T);

            SetSlotKeyDefaults();
            foreach (RemappableControl control in Scheme)
                control.SetMouseAndKeyDefaults();

            InGameUI inUI = App.GetScreenManager().GetInGameUI();
            if (inUI != null)
                inUI.OnControlSchemeChanged();
        }

        /// <summary>
        /// Clears the list first so the result holds exactly these controls and the slot controls
        /// once. The Add order sets each control's Index and its place in the save file.
        /// </summary>
        private static void AddControls(List<RemappableControl> controls)
        {
            controls.Clear();
            controls.Add(Up);
            controls.Add(Down);
            controls.Add(Left);
            controls.Add(Right);
            controls.Add(Move);
            controls.Add(Stop);
            controls.Add(AutoLock);
            controls.Add(Use);
            controls.Add(ItemUse);
            controls.Add(OpenWagon);
            controls.Add(Pause);
            controls.Add(Pass);
            controls.Add(CycleLeft);
            controls.Add(CycleRight);
            controls.Add(PassToUnit1);
            controls.Add(PassToUnit2);
            controls.Add(PassToUnit3);
            controls.Add(InventoryLeft);
            controls.Add(InventoryRight);
            controls.Add(GuideBookLeft);
            controls.Add(GuideBookRight);
            controls.Add(ToggleBioTab);
            controls.Add(ToggleSkillsTab);
            controls.Add(ToggleInventoryTab);
            controls.Add(CloseRosterTab);
            controls.Add(Confirm);
            controls.Add(Cancel);
            controls.Add(Taunt);
            controls.Add(Cast);
            controls.Add(Jump);
            controls.Add(Sprint);
            AddSlotControls(controls);


            // Index is the list position. For example, Up gets 0, Down gets 1, and the first slot
            // control gets 31, after the 31 named controls.
            for (int i = 0; i < controls.Count; i++)
            {
                controls[i].Index = i;
                // Each TextSymbol, such as "{UP}", is registered as a delimiter in
                // GUIComponentTextBox; a control without a symbol is skipped.
                if (controls[i].TextSymbol != null) GUIComponentTextBox.Delims.Add(controls[i].TextSymbol);
            }
        }

        /// <summary>
        /// Looks up by ControlName, not by field name, and returns null when there is no match.
        /// </summary>
        public static RemappableControl GetActiveControl(string name)
        {
            return GetControl(Scheme, name);
        }

        /// <summary>
        /// Sets Enabled back to true on every control in Scheme, slot controls included.
        /// </summary>
        public static void Reset()
        {

            foreach (RemappableControl control in Scheme)
                control.Enabled = true;
        }

        /// <summary>
        /// Linear scan that returns the first control whose name matches exactly (ordinal,
        /// case-sensitive), or null.
        /// </summary>
        private static RemappableControl GetControl(List<RemappableControl> controls, string name)
        {
            foreach (RemappableControl control in controls)
            {
                if (control.ControlName != name)
                    continue;
                return control;
            }
            return null;
        }

        /// <summary>
        /// Checks the keyboard keys first, then the gamepad button only if UseGamepadButton is set,
        /// then the mouse button only if HasMouseButton is true. The first hit returns true, and a
        /// control with no bindings returns false.
        /// </summary>
        public static bool IsButtonDown(InputHandler input, RemappableControl control)
        {
            for (int j = 0; j < control.OrKeys.Count; j++)
            {
                Keys key = control.OrKeys[j];
                if (input.IsKeyDown(key))
                    return true;
            }
            // A gamepad default alone is not enough; the UseGamepadButton flag must also be set
            // for the button to count.
            if (control.UseGamepadButton && input.IsButtonDown(control.GamepadButton))
                return true;
            if (control.HasMouseButton() && input.IsMouseButtonDown(control.MouseButton))
                return true;
            return false;
        }

        /// <summary>
        /// Writes a ControlCount integer followed by each control's own record into the profile's
        /// ".ctrls" file. For example, profile "P1" is saved as "P1.ctrls".
        /// </summary>
        public static void SaveControls(string profileName)
        {
            // When saving is not allowed, the method returns before the spinner is shown.
            if (!ProfileManager.canSaveLoad())
                return;

            // The spinner is shown before the device check, so it is already up when the
            // missing-device error is reported.
            App.ShowSaveSpinner();

            IPlatformSaveDevice saver = ProfileManager.LocalSaveDevice;
            if (saver == null)
            {
                App.GetScreenManager().AddError(new ErrorInfo { ErrorCode = "SaveErrorGeneric" });
                return;
            }

            try
            {
                // The count written here is the value that LoadKeyMappings later reads to decide
                // how many records follow.
                ISaveData data = new BinarySaveData(ControlSize, false);
                data.saveInt("ControlCount", Scheme.Count);
                foreach (RemappableControl control in Scheme)
                    control.Save(data);

                // LoadControls builds the same name from the profile name, so the two must stay in
                // step.
                string controlFilename = profileName + ControlsExtension;
                SaveParams savePrams = new SaveParams
                    {
                        Container = ProfileManager.ProfileContainer,
                        Directory = null,
                        FileName = controlFilename,
                        Title = ProfileManager.ProfileBaseName
                    };

                saver.Save(savePrams, data.toStream);
            }
            catch (Exception e)
            {
                // Exceptions are logged and not rethrown, so the caller cannot tell a failed save
                // from a successful one.
                Log.Error("Error saving controls: {0}", e.ToString());
            }
        }


        /// <summary>
        /// Returns NotLoaded when loading is not allowed or no device exists. Otherwise it returns
        /// the device's result, or Corrupt if anything throws. Mappings are applied only when that
        /// result is Loaded.
        /// </summary>
        public static LoadResult LoadControls(string profileName, bool useMiniTick = true)
        {
            //Load the Controls
            try
            {
                if (!ProfileManager.canSaveLoad())
                    return LoadResult.NotLoaded;
                IPlatformSaveDevice saveDevice = ProfileManager.LocalSaveDevice;
                if (saveDevice == null)
                    return LoadResult.NotLoaded;

                // The load and the mapping copy both run on this worker task, which also changes
                // the live Scheme controls from that thread.
                var saveTask = Task<LoadResult>.Factory.StartNew(() =>
                    {
                        PlatformService.ThreadSetAffinityAndPriority(ThreadAffinity.Worker,
                                                                     ThreadPriority.Worker);

                        var controlFilename = profileName + ControlsExtension;
                        
                        ILoadData loadData = new BinaryLoadData(false);
                        // The file name matches the one SaveControls writes, and the container is
                        // the same ProfileManager.ProfileContainer.
                        LoadResult result = saveDevice.Load(ProfileManager.ProfileContainer, null, controlFilename, loadData.fromStream);

                        // The mappings are applied inside the task, before the caller receives the
                        // result.
                        if (result == LoadResult.Loaded)
                        {
                            //Load the controls
                            LoadKeyMappings(loadData, Scheme);
                        }

                        return result;

                    });

                // With useMiniTick the app ticks while the task runs; without it, the Result call
                // below simply blocks the caller.
                if (useMiniTick)
                {
                    App.MiniTick(saveTask);
                }

                // Blocks until the task finishes. An exception inside the task surfaces here
                // wrapped in an AggregateException, which the catch below turns into Corrupt.
                return saveTask.Result;
            }
            catch (Exception e)
            {
                // Failures from the permission check, the device and the worker task all end up
                // here.
                Log.Error("LoadControls error: {0}", e.ToString());
                return LoadResult.Corrupt;
            }
        }


        /// <summary>
        /// Applies saved records to existing controls by name. Controls that are missing from the
        /// file keep their current bindings, and saved names with no live control are ignored.
        /// </summary>
        private static void LoadKeyMappings(ILoadData loadData, List<RemappableControl> controls)
        {
            // When LoadSavedControls is off, nothing is read, but LoadControls still reports
            // Loaded.
            if (!ConfigOptions.LoadSavedControls)
                return;

            // The count comes from the file, not from Scheme. For example, a file written with 30
            // controls applies 30 records even if Scheme now holds 32.
            int count = loadData.loadInt();

            for (int i = 0; i < count; i++)
            {
                // A null record is skipped and the loop moves on to the next record.
                RemappableControl r = RemappableControl.Load(loadData);
                if (r == null)
                    continue;

                foreach (RemappableControl c in controls)
                {
                    if (c == null) continue;
                    // Matching by name keeps older files usable after controls are reordered; only
                    // the first control with that name receives the copy.
                    if (c.ControlName != r.ControlName) continue;
                    c.Copy(r);
                    break;
                }
            }
        }

        /// <summary>
        /// Maps each of the seven non-None values to a fixed name. Any other value, None included,
        /// fails the debug assertion and falls back to ToString; for example, None returns "None".
        /// </summary>
        public static String GetMouseButtonString(MouseButtons mouseButton)
        {
            switch (mouseButton)
            {
                case MouseButtons.Left:
                    return "MouseButtonLeft";
                case MouseButtons.Right:
                    return "MouseButtonRight";
                case MouseButtons.Middle:
                    return "MouseButtonMiddle";
                case MouseButtons.XButton1:
                    return "XButton1";
                case MouseButtons.XButton2:
                    return "XButton2";
                case MouseButtons.WheelUp:
                    return "WheelUp";
                case MouseButtons.WheelDown:
                    return "WheelDown";
            }

            // In a release build the assert is inactive and only the ToString fallback runs.
            Debug.Assert(false, "Requesting a non-existent mouse button");
            return mouseButton.ToString();
        }

        /// <summary>
        /// Converts an Xbox table path to the matching graphic for the current gamepad. For
        /// example, "GUI\\XboxController\\FaceButton_A_Color" becomes
        /// "GUI\\PS4Controller\\ps4ControllerX" when a PS4 pad is in use.
        /// </summary>
        public static string GetPlatformGraphic(string graphic)
        {
            // Only paths found in the Xbox table convert; any other string, including a PS4 or
            // Steam path, comes back unchanged.
            var button = GetButtonForGraphic(graphic);
            if (button < 0)
                return graphic;
            return GetPlatformGraphic(button);
        }

        /// <summary>
        /// Linear reverse search of the Xbox table only, returning the key of the first entry whose
        /// value matches.
        /// </summary>
        private static int GetButtonForGraphic(string graphic)
        {
            var xboxButtons = PlatformGraphics[ControlsXbox];
            foreach (var kv in xboxButtons)
            {
                if (kv.Value == graphic)
                    return kv.Key;
            }
            // All keys in the tables are positive, so -1 can never be mistaken for a real key.
            return -1;  // failed to find it anywhere
        }

        /// <summary>
        /// The cast lets Buttons values index the same integer-keyed tables used for the extra keys
        /// such as LeftStickAnalog.
        /// </summary>
        public static string GetPlatformGraphic(Buttons button)
        {
            return GetPlatformGraphic((int) button);
        }

        /// <summary>
        /// PS4 wins over Steam, and Xbox is used when neither applies. The dictionary indexer
        /// throws for a button value that is not in the chosen table.
        /// </summary>
        public static string GetPlatformGraphic(int button)
        {
            // determine correct table to look at -- first check if ps4 is just in general used
            if (ConfigOptions.PS4Gamepad || GamePad.HasAnyPS4Gamepad())
            {
                // Once set, the PS4 table stays selected even after every PS4 pad is gone, unless
                // other code clears the flag.
                ConfigOptions.PS4Gamepad = true;  // in case it wasn't already set
                var ps4Buttons = PlatformGraphics[ControlsPS4];
                return ps4Buttons[button];
            }
            // Checked only when no PS4 gamepad was detected, so a mix of PS4 and Steam pads shows
            // PS4 graphics.
            if (ConfigOptions.SteamGamepadCount > 0)
            {
                var steamButtons = PlatformGraphics[ControlsSteam];
                return steamButtons[button];
            }
            var xboxButtons = PlatformGraphics[ControlsXbox];
            return xboxButtons[button];
        }
    }
}
