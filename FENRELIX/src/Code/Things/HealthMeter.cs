/*
 * Keeps a displayed health fraction that trails the owner's real health, moving toward it each
 * update by a distance scaled from the owner's life data. The constructor seeds the value from the
 * owner, update moves it every frame, onHealed and onMeterFull snap it to full, and getFraction
 * hands the current value to whatever draws the bar.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.Players;

namespace FENRELIX.Code.Things
{
    public class HealthMeter
    {
        private const float s_lowHealthThreshold = 0.4f;
        private const int s_numPips = 24;

        private LivingThing Owner { get; set; }

        public HealthMeter(LivingThing owner)
        {
            Owner = owner;
            // setup runs after the field initializers, so the bar starts at the owner's actual
            // health rather than at the default of 1.
            setup();
        }

        public void setup()
        {
            Map map = World.getMap();
            LifeData lifeData = Owner.Life.Data;

            m_fraction = Owner.getHealthFraction();
        }

        public void hide()
        {

        }

        public void show()
        {

        }


        /// <summary>
        /// Holds the value from before the latest update, so update can tell the frame on which the
        /// bar first reaches full.
        /// </summary>
        private float m_prevFraction = 1.0f;
        private float m_fraction = 1.0f;
        public void update(float elapsedSeconds)
        {
            if (!ConfigOptions.ShowUIAnimations)
            {
                hide();
            }

            // Update the target fraction based on the linked character.
            float healthFraction = Owner.getHealthFraction();
            // Clamping keeps the target within 0 to 1 even if the owner reports health above
            // maximum or below zero.
            healthFraction = Functions.clamp(healthFraction, 0.0f, 1.0f);

            LifeData data = Owner.Life.Data;

            // Determine the distance we should have fallen since last frame.
            float distToFall = data.HealthMeterFalloffSpeed * elapsedSeconds;


            // Update the actual bar.
            m_prevFraction = m_fraction;
            m_fraction = Functions.stepToward(m_fraction, healthFraction, distToFall);


            // Fires only on the frame the bar crosses from below 1 to full, so onMeterFull does
            // not repeat while the bar stays full.
            if (m_prevFraction < 1.0f && m_fraction >= 1.0f)
            {
                onMeterFull();
            }
        }

        public void onDamaged()
        {

        }

        public void onHealed()
        {
            // Snaps the bar straight to full once the owner is fully healed, without waiting for
            // update to step it there.
            if (Owner.getHealthFraction() >= 1.0f)
            {
                onMeterFull();
            }
        }

        private void onMeterFull()
        {
            m_fraction = 1.0f;
        }

        public void onDelete()
        {

        }

        public void scaleIn()
        {

        }

        public void scaleOut()
        {

        }

        /// <summary>
        /// Returns the trailing displayed value, which can differ from the owner's current health
        /// fraction.
        /// </summary>
        public float getFraction()
        {
            return m_fraction;
        }

    }
}
