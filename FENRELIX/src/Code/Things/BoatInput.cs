/*
 * Turns player input into upward thrust for a unit whose camera does not follow its height, then
 * passes attack input to the shared firing helpers. Each handleInput call counts down a thrust
 * window. The window is refilled to the unit's maximum impulse duration whenever the unit is on
 * the ground, so holding a qualifying control lifts it only for that long after takeoff. A
 * must-release flag is cleared once no qualifying control is held, and it makes the player let go
 * before thrusting again.
 */
using Microsoft.Xna.Framework;

using FENRELIX.Code.Combat;
using FENRELIX.Code.GUI.Input;
using FENRELIX.Code.DataStructures;

namespace FENRELIX.Code.Things
{
    public class BoatInput : PlayerUnitInput
    {
        float _cutImpulseTime;
        bool _mustRelease;

        public BoatInput(PlayerUnit owner) : base(owner)
        {
            owner.CameraTrackZ = false;
        }

        public override void HandleNoInput()
        {

        }

        /// <summary>
        /// Returns false while the unit is above ground, falling, and set for instant vertical
        /// acceleration, so such a unit cannot thrust again in mid-fall. Otherwise the movement,
        /// primary, third, fourth and focus controls each count as a thrust request.
        /// </summary>
        bool ShoulJump(InputHandler input)
        {
            if (Owner.getZLocation() > 0 && Owner.getData().InstantVerticalAcceleration && Owner.Physics.UpwardVelocity < 0)
            {
                return false;
            }

            if (input.isDown(Controls.Move)
                || input.isDown(Controls.PrimaryAttack)
                || input.isDown(Controls.ThirdAttack)
                || input.isDown(Controls.FourthAttack)
                || input.isDown(Controls.Focus)
                || input.isDown(Controls.FocusAlt))
            {
                return true;
            }

            if (input.isDown(Controls.SecondaryAttack)
                && !Owner.isWeaponAllowed(Weapon.SlotType.SECONDARY))
            {
                // movement can affect this unit's secondary weapon, but the user doesn't have control of that weapon.
                return true;
            }

            return false;
        }

        public override void handleInput(float elapsedSeconds, InputHandler input)
        {
            Microsoft.Xna.Framework.Vector2 point = Owner.getLocation();
            Vector2 unitScreenCoord = Functions.worldToScreenLocation(point);

            MoveTargetSetByScript = false;

            // This runs before the input gate, so the thrust window keeps shrinking even while
            // input is disabled.
            _cutImpulseTime -= elapsedSeconds;


            if (!Owner.getPlayer().AllowInput && !ConfigOptions.GodMode)
            {
                return;
            }

            if (ShoulJump(input))
            {
                // Example: the window runs out in the air and the unit lands still holding. On the
                // landing frame _cutImpulseTime is still at or below zero, so the unit, now
                // grounded, sets _mustRelease.
                if (!_mustRelease && _cutImpulseTime > 0)
                {
                    float z = Owner.getData().VerticalAcceleration;

                    // Non-instant acceleration is a rate and is scaled by frame time; instant
                    // acceleration is applied whole on each frame.
                    if (!Owner.getData().InstantVerticalAcceleration)
                    {
                        z *= elapsedSeconds;
                    }

                    Owner.Physics.ApplyUpwardForce(z, !Owner.getData().InstantVerticalAcceleration, false);

                    // play input sound
                    AudioManager.PlayCue3D(Owner.getData().PlayerUnitData.InputSound, Owner);
                }
                else if (Owner.isOnGround())
                {
                    _mustRelease = true;
                }
            }
            else
            {
                _mustRelease = false;
            }

            // This is refilled after the thrust check, so the landing frame still sees the spent
            // window.
            if (Owner.isOnGround())
            {
                _cutImpulseTime = Owner.getData().MaxImpulseDuration;
            }

            // With mouse control the reticle is tied to the secondary slot and UniversalAttack
            // does all the firing, so the per-slot path below is skipped.
            if (ConfigOptions.UseMouse)
            {
                Owner.getPlayer().ReticleSlot = Weapon.SlotType.SECONDARY;
                UniversalAttack(input);
                
                return;
            }

            Weapon pendingMainWeapon = checkMainWeaponSlots(input);
            if (pendingMainWeapon != null)
            {
                attemptFireWeapon(input, pendingMainWeapon);
            }
        }
    }
}
