using System.Collections.Generic;
using Microsoft.Xna.Framework.Input;

namespace FENRELIX.Code.GUI.Input
{
    /// <summary>
    /// The weapon-slot, focus, menu and vehicle controls. The four slot controls default to the
    /// A, B, X and Y buttons the slot graphics show, so like Move and Use they may share a gamepad
    /// button with an older control; their keys are free in every preset.
    /// </summary>
    public static partial class Controls
    {
        public static RemappableControl PrimaryAttack;
        public static RemappableControl SecondaryAttack;
        public static RemappableControl ThirdAttack;
        public static RemappableControl FourthAttack;
        public static RemappableControl FifthAttack;
        public static RemappableControl Focus;
        public static RemappableControl FocusAlt;
        public static RemappableControl Inventory;
        public static RemappableControl Select;
        public static RemappableControl Undo;
        public static RemappableControl Reload;
        public static RemappableControl Revive;
        public static RemappableControl Wheelie;

        private static RemappableControl SharedControl(string name, Buttons button, string symbol)
        {
            return new RemappableControl(name, button) { AllowGamepadDoubleMapping = true, TextSymbol = symbol };
        }

        private static void SetupSlotControls()
        {
            PrimaryAttack = SharedControl("PrimaryAttack", Buttons.A, "{A1}");
            SecondaryAttack = SharedControl("SecondaryAttack", Buttons.B, "{A2}");
            ThirdAttack = SharedControl("ThirdAttack", Buttons.X, "{A3}");
            FourthAttack = SharedControl("FourthAttack", Buttons.Y, "{A4}");
            // The fifth slot and the alternate focus have no gamepad default, like Stop.
            FifthAttack = new RemappableControl("FifthAttack") { TextSymbol = "{A5}" };
            Focus = new RemappableControl("Focus", Buttons.RightStick) { TextSymbol = "{F}" };
            FocusAlt = new RemappableControl("FocusAlt");
            Inventory = new RemappableControl("Inventory", Buttons.Back) { TextSymbol = "{BK}" };
            Select = SharedControl("Select", Buttons.A, "{S}");
            Undo = new RemappableControl("Undo", Buttons.LeftStick) { TextSymbol = "{U}" };
            Reload = SharedControl("Reload", Buttons.X, "{R}");
            Revive = SharedControl("Revive", Buttons.Y, "{RV}");
            Wheelie = SharedControl("Wheelie", Buttons.RightShoulder, "{WL}");
        }

        /// <summary>
        /// Appended after the older controls so their Index values stay as they were.
        /// </summary>
        private static void AddSlotControls(List<RemappableControl> controls)
        {
            controls.AddRange(new[] { PrimaryAttack, SecondaryAttack, ThirdAttack, FourthAttack, FifthAttack,
                Focus, FocusAlt, Inventory, Select, Undo, Reload, Revive, Wheelie });
        }

        /// <summary>
        /// Keys and mouse buttons for these controls, the same in every preset; none of them is
        /// used by a preset's older controls.
        /// </summary>
        private static void SetSlotKeyDefaults()
        {
            PrimaryAttack.AddKey(Keys.J);
            SecondaryAttack.AddKey(Keys.K);
            ThirdAttack.AddKey(Keys.L);
            FourthAttack.AddKey(Keys.U);
            FifthAttack.AddKey(Keys.O);
            Focus.AddKey(Keys.F);
            FocusAlt.UseMouseButton(MouseButtons.XButton1);
            Inventory.AddKey(Keys.H);
            Select.AddKey(Keys.Enter);
            Undo.AddKey(Keys.Delete);
            Reload.AddKey(Keys.V);
            Revive.AddKey(Keys.Y);
            Wheelie.AddKey(Keys.N);
        }
    }
}
