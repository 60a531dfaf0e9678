/*
 * Drives a unit along the horizontal from player input. It keeps an apparent speed that rises
 * while a drive control is held and falls otherwise, and turns that speed into movement whose
 * limits depend on the unit's screen X. A separate wheelie speed tilts the unit's vertical
 * rotation, with cues at wheelie start and landing and a damped bounce on landing. The looping
 * engine sound is tracked by its cue handle, where zero means none is playing, and HandleNoInput
 * stops it. Throttle start and release cues fire only when the held state changes.
 */
using Microsoft.Xna.Framework;

using FENRELIX.Code.Combat;
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.GUI.Input;

namespace FENRELIX.Code.Things
{
    public class MotorcycleInput : PlayerUnitInput
    {
        int m_inputSound;
        float m_apparentSpeed;
        float m_wheelieSpeed;
        bool m_throttleDown;

        public MotorcycleInput(PlayerUnit owner) : base(owner)
        {

        }

        public override void HandleNoInput()
        {
            AudioManager.StopCue(m_inputSound);
            m_inputSound = 0;
        }


        bool ShouldMove(InputHandler input)
        {
            if (input.isDown(Controls.Move)
                || input.isDown(Controls.Select)
                || input.isDown(Controls.PrimaryAttack)
                || input.isDown(Controls.SecondaryAttack)
                || input.isDown(Controls.ThirdAttack)
                || input.isDown(Controls.FourthAttack)
                || input.isDown(Controls.Focus)
                || input.isDown(Controls.FocusAlt))
            {
                return true;
            }

            return false;
        }

        public override void handleInput(float elapsedSeconds, InputHandler input)
        {
            Microsoft.Xna.Framework.Vector2 point = Owner.getLocation();
            Vector2 unitScreenCoord = Functions.worldToScreenLocation(point);

            float forwardAngle = 0.0f;
            float backwardAngle = MathHelper.Pi;
            MapThing mapThingData = Owner.getMapThing();
            // When the map thing is mirrored, screen X is reflected across the zoomed camera width
            // and the forward and backward angles swap. This lets the rest of the method treat
            // forward as rising X.
            if (mapThingData.FlipHorizontal)
            {
                unitScreenCoord.X = Camera.GetArea().Width * Camera.Zoom - unitScreenCoord.X;

                forwardAngle = MathHelper.Pi;
                backwardAngle = 0.0f;
            }

            MoveTargetSetByScript = false;

            // Screen X divided by 1340 gives a fraction. Accelerating speed is capped at one minus
            // that fraction, and coasting speed at the fraction itself. Example: at X 335,
            // leftXBound is 0.25 and rightXBound is 0.75, so speed can build to 0.75 but is
            // squeezed into -0.25..0.25 once the controls are released.
            float leftXBound = unitScreenCoord.X / 1340f;
            float rightXBound = 1.0f - leftXBound;

            if (ShouldMove(input))
            {
                m_apparentSpeed += Owner.getData().Acceleration;
                m_apparentSpeed = MathHelper.Clamp(m_apparentSpeed, -1.0f * rightXBound, 1.0f * rightXBound);

                // The loop is started only while no handle is held; the stored handle is what
                // later stops it.
                if (m_inputSound == 0)
                {
                    m_inputSound = AudioManager.PlayCue3D(Owner.getData().PlayerUnitData.InputSound, Owner);
                }

                if (!m_throttleDown)
                {
                    AudioManager.PlayCue3D(AudioCues.Data.THROTTLE_START, Owner);
                }

                m_throttleDown = true;

            }
            else
            {
                m_apparentSpeed -= Owner.getData().Deceleration;
                m_apparentSpeed = MathHelper.Clamp(m_apparentSpeed, -1.0f * leftXBound, 1.0f * leftXBound);

                AudioManager.StopCue(m_inputSound);
                m_inputSound = 0;

                if (m_throttleDown)
                {
                    AudioManager.PlayCue3D(AudioCues.Data.THROTTLE_RELEASE, Owner);
                }

                m_throttleDown = false;
            }


            // Forward speed is squared, so 0.5 moves at 0.25, and forward motion stops at screen X
            // 1340. Backward or zero speed is used as is and stops at X 200.
            if (m_apparentSpeed > 0)
            {
                if (unitScreenCoord.X < 1340f)
                {
                    float speed = System.Math.Abs(m_apparentSpeed);
                    speed = (float)System.Math.Pow(speed, 2);
                    Owner.moveInput(forwardAngle, speed, false);
                }
            }
            else
            {
                if (unitScreenCoord.X > 200)
                {
                    float speed = System.Math.Abs(m_apparentSpeed);
                    Owner.moveInput(backwardAngle, speed, false);
                }
            }

            float prevRotation = Owner.VerticalRotation;

            if (input.isDown(Controls.Wheelie))
            {
                // Wheelie speed only decays while the unit is already tilted, so a level unit does
                // not build up downward speed.
                m_wheelieSpeed += Owner.getData().VerticalAcceleration;
            }
            else if (Owner.VerticalRotation > 0.0f)
            {
                m_wheelieSpeed -= Owner.getData().VerticalDeceleration;
            }

            // Per-frame change is held to -0.1..0.06, so the front drops faster than it rises.
            m_wheelieSpeed = MathHelper.Clamp(m_wheelieSpeed, -0.1f, 0.06f);
            Owner.VerticalRotation += m_wheelieSpeed;

            if (prevRotation <= 0 && Owner.VerticalRotation > 0)
            {
                // wheelie start sfx
                AudioManager.PlayCue(AudioCues.Data.WHEELIE_START);
            }
            else if (prevRotation > 0 && Owner.VerticalRotation <= 0)
            {
                // wheelie end sfx
                AudioManager.PlayCue(AudioCues.Data.WHEELIE_LAND);

                // Landing reverses the speed and damps it to 30 percent, giving a small bounce.
                // Example: -0.1 becomes 0.03, which lifts the front again on the next frame.
                // Anything under 0.005 is zeroed to end the bounce.
                m_wheelieSpeed *= -0.3f;
                if (System.Math.Abs(m_wheelieSpeed) < 0.005f)
                {
                    m_wheelieSpeed = 0.0f;
                }
            }
            else if (Owner.VerticalRotation >= 0.45553094f)
            {
                // simulate wobbling uncontrolled wheelie.
                m_wheelieSpeed = Deterministic.RandomFloat(-0.02f, 0.02f, 251);
            }


            // Rotation is kept within 0..0.45553094. At the top limit, the random speed set above
            // makes the front jitter there.
            Owner.VerticalRotation = MathHelper.Clamp(Owner.VerticalRotation, 0.0f, 0.45553094f);

            // The geometry is turned by the frame's change, previous minus new, so it follows
            // VerticalRotation without holding an absolute angle.
            float delta = prevRotation - Owner.VerticalRotation;
            Owner.getGeometry().rotate(delta);
        }
    }
}
