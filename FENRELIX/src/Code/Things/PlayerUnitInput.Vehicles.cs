using FENRELIX.Code.Combat;
using FENRELIX.Code.GUI.Input;

namespace FENRELIX.Code.Things
{
    /// <summary>
    /// The hooks vehicle inputs (boat, motorcycle) build on: their own per-frame handling and the
    /// main weapon slots fired from it.
    /// </summary>
    public partial class PlayerUnitInput
    {
        /// <summary>
        /// Per-frame input for subclasses that replace the normal handling.
        /// </summary>
        public virtual void handleInput(float elapsedSeconds, InputHandler input)
        {
            HandleInput(elapsedSeconds, input);
        }

        /// <summary>
        /// The primary, else the secondary, weapon whose control fires this frame; null if none.
        /// </summary>
        protected Weapon checkMainWeaponSlots(InputHandler input)
        {
            return CheckWeaponSlotInput(input, (int)Weapon.SlotType.PRIMARY) ?? CheckWeaponSlotInput(input, (int)Weapon.SlotType.SECONDARY);
        }

        protected void attemptFireWeapon(InputHandler input, Weapon weapon)
        {
            AttemptFireWeapon(input, weapon, input.WasPressed(weapon.Control));
        }
    }
}
