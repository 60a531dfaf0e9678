/*
 * Fires a beam that, each update after its start delay, follows the owner's fire point and the
 * weapon's aim, cuts its end back to the nearest projectile-stopping intersection within range,
 * and damages each unit the segment crosses once. It replaces the base straight-flight update, so
 * the fuse, range and blast rules there do not apply. It dies when its own duration runs out. The
 * end graphic is a separately held custom animation that CreateBeamEnd places and ReleaseEnd
 * frees.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FENRELIX.Code.Things;

namespace FENRELIX.Code.Combat
{
    /// <summary>
    /// A beam from the owner's fire point along its aim, up to its range or the first thing that
    /// stops projectiles. It lasts FadeTime (a quarter second if none), hits each unit along it
    /// once, and shows an end graphic where it stops.
    /// </summary>
    public class BeamProjectile : Projectile
    {
        private const float DEFAULT_DURATION = 0.25f;

        private Vector2 m_end;
        private float m_remaining;
        private Animation m_endAnim;

        public BeamProjectile()
        {
        }

        public void init(ProjectileData data, Weapon firedBy, Vector2 location, float angle, LivingThing target)
        {
            Init(data, firedBy, location, angle, 0);
            if (target != null) setAngle(Functions.GetAngle(location, target.getLocation()));
            // Duration comes from the data's FadeTime rather than the FadeTime property; a value
            // of 0 or less falls back to a quarter second.
            m_remaining = data.FadeTime > 0 ? data.FadeTime : DEFAULT_DURATION;
            // Provisional end at full range; UpdateSelf shortens it against obstacles every
            // update.
            m_end = Functions.shift(location, m_angle, Range);
            // Drops any end graphic still held before this beam is used again.
            ReleaseEnd();
        }

        /// <summary>
        /// Places the end graphic where the beam stops.
        /// </summary>
        public override void CreateBeamEnd()
        {
            if (!HasStarted || string.IsNullOrEmpty(Data.DetonateGraphic)) return;
            if (m_endAnim == null) m_endAnim = AnimationManager.CreateCustom(Data.DetonateGraphic, m_end, m_angle, AnimationManager.World);
            if (m_endAnim != null) m_endAnim.SetLocation(m_end);
        }

        public override LifeStatus UpdateSelf(float elapsedSeconds)
        {
            if (!HasStarted)
            {
                m_startDelay -= elapsedSeconds;
                if (m_startDelay > 0) return LifeStatus.ALIVE;
                Start();
            }
            if (IsPaused()) return LifeStatus.ALIVE;
            Unit owner = Owner;
            // Without a live owner or its weapon the beam stays where and how it was fired.
            if (owner != null && FiredBy != null)
            {
                SetLocation(owner.GetFireLocation(FiredBy));
                setAngle(FiredBy.getAngle());
            }
            // Recomputed every update because the start point and aim may have moved since the
            // last one.
            m_end = GridManager.GetClosestStopsProjectilesIntersection(m_location, Functions.shift(m_location, m_angle, Range));
            HitAlongBeam();
            UpdateAnimation(elapsedSeconds);
            if (m_endAnim != null) m_endAnim.Update(elapsedSeconds);
            // Paused updates return earlier, so a pause does not use up the beam's duration.
            m_remaining -= elapsedSeconds;
            return m_remaining > 0f ? LifeStatus.ALIVE : LifeStatus.DEAD;
        }

        private void HitAlongBeam()
        {
            foreach (Unit unit in UnitManager.GetAll())
            {
                if (!unit.isAlive() || m_thingsHit.Contains(unit) || !CanAffect(unit)) continue;
                if (Data.MaxVictimZ > 0 && unit.getZLocation() > Data.MaxVictimZ) continue;
                if (Functions.isIntersecting(m_location, m_end, unit.getArea())) Impact(unit);
            }
        }

        protected override Vector2 GetImpactLocation()
        {
            return m_end;
        }

        public override void PrepDraw(Color color, int part = 0)
        {
            if (m_animation == null) return;
            // The body graphic is centred on the segment's midpoint and rotated along it, e.g.
            // start (0,0) and end (200,0) draw it at (100,0).
            m_animation.SetLocation((m_location + m_end) * 0.5f);
            m_animation.setAngle(m_angle);
            m_animation.SetColor(Functions.MultiplyColors(color, m_color), null);
            m_animation.PrepDraw();
            if (m_endAnim != null) m_endAnim.PrepDraw();
        }

        public override void SubmitDraw(SpriteBatch spriteBatch, float w)
        {
            if (m_animation != null) m_animation.SubmitDraw(w);
            if (m_endAnim != null) m_endAnim.SubmitDraw(w);
        }

        private void ReleaseEnd()
        {
            if (m_endAnim != null)
            {
                AnimationManager.ReleaseCustom(m_endAnim);
                m_endAnim = null;
            }
        }

        protected override void Dispose(bool disposing)
        {
            ReleaseEnd();
            base.Dispose(disposing);
        }
    }
}
