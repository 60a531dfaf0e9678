using System;
using Microsoft.Xna.Framework;

namespace FENRELIX.Code.Things
{
    /// <summary>
    /// Pulls its thing towards a unit in range (pickups drawn to players). Once it touches the
    /// unit it trails it, following it exactly until the unit dies or gets too far away.
    /// </summary>
    public sealed class MagnetismComponent : ThingComponent
    {
        public float Strength { get; set; }
        public float Range { get; set; }
        public bool RequireHit { get; set; }
        public Unit Target { get; private set; }
        public bool Trailing { get; private set; }

        private Vector2 m_trailOffset;

        public MagnetismComponent(Thing owner, float strength, float range, bool requireHit) : base(owner)
        {
            Strength = strength;
            Range = range;
            RequireHit = requireHit;
        }

        public override void Reset()
        {
            Target = null;
            Trailing = false;
            m_trailOffset = Vector2.Zero;
        }

        /// <summary>
        /// Beyond this distance the target is let go: the range plus the target's own size.
        /// </summary>
        public float CalcMaxDistance(Unit target)
        {
            Rectangle area = target.getArea();
            return Range + Math.Max(area.Width, area.Height) * 0.5f;
        }

        public bool CanTarget(Unit unit)
        {
            if (unit == null || !unit.isAlive() || unit == Owner) return false;
            return Functions.distanceSqrd(Owner, unit) <= Functions.sqr(CalcMaxDistance(unit));
        }

        public void SetTarget(Unit unit)
        {
            Target = unit;
        }

        public void StartTrailing(Unit unit)
        {
            Target = unit;
            Trailing = true;
            m_trailOffset = Owner.getLocation() - unit.getLocation();
        }

        public void StopTrailing()
        {
            Trailing = false;
            if (Target != null && !Target.isAlive()) Target = null;
        }

        public void TrailPull()
        {
            if (Target != null) Owner.SetLocation(Target.getLocation() + m_trailOffset);
        }

        /// <summary>
        /// Moves towards the target, faster the closer it gets.
        /// </summary>
        public void MagneticPull(float elapsedSeconds)
        {
            if (Target == null) return;
            Vector2 diff = Target.getLocation() - Owner.getLocation();
            float distance = diff.Length();
            if (distance < 0.001f) return;
            float closeness = 1f - MathHelper.Clamp(distance / Math.Max(1f, CalcMaxDistance(Target)), 0f, 1f);
            float step = Math.Min(distance, Strength * (0.25f + closeness) * elapsedSeconds);
            Owner.SetLocation(Owner.getLocation() + diff / distance * step);
        }
    }
}
