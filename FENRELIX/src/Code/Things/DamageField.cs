/*
 * A timed patch of ground that damages units standing inside an ellipse around its location.
 * UpdateSelf counts down Duration and, on each damage tick, walks every unit from UnitManager. It
 * skips units that are dead, not targeted by the team rules, above MaxZ, dodging or outside the
 * ellipse, and units still immune from an earlier hit. Each remaining unit is hit and gets a new
 * immunity time. getArea is the ellipse's bounding box, which the grid uses to file the field.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FENRELIX.Code.DataStructures;

namespace FENRELIX.Code.Things
{
    /// <summary>
    /// An area that hurts what stands in it (fire, acid) every DamageInterval for Duration
    /// seconds. Each victim is then immune for ImmunityDuration. DamageFieldManager owns them.
    /// </summary>
    public class DamageField : Thing
    {
        /// <summary>
        /// World time (World.ElapsedTime) before which each unit cannot be hit again. An entry is
        /// overwritten on the unit's next hit and is not removed when it runs out.
        /// </summary>
        private readonly Dictionary<LivingThing, float> m_immuneUntil = new Dictionary<LivingThing, float>();
        private float m_remaining;
        /// <summary>
        /// Seconds until the next damage tick. When it starts at 0, the first update already deals
        /// damage.
        /// </summary>
        private float m_nextDamage;

        public DamageFieldData Data { get; private set; }
        public Unit Source { get; private set; }

        public DamageField(DamageFieldData data, Vector2 location, Unit source) : base(location)
        {
            Data = data;
            Source = source;
            m_name = data.Name;
            m_remaining = data.Duration;
            // Spreads the first tick of fields with a start delay over 0 to RandomStartDelay
            // seconds.
            m_nextDamage = data.RandomStartDelay > 0 ? Deterministic.RandomFloat(0f, data.RandomStartDelay) : 0f;
            DrawLayer = DrawLayer.DECAL;
            if (!string.IsNullOrEmpty(data.Graphic)) setupAnimation(data.Graphic);
            if (source != null) AddToGroup(source.getGroupNames());
        }

        public override Rectangle getArea()
        {
            // A scale of 0 or less counts as 1. For example, Radius 40 with ScaleX 1.5 and ScaleY
            // 0 gives rx 60 and ry 40, so the box is 121 by 81 around the location; the +1 makes
            // up for truncating to int.
            float rx = Data.Radius * (Data.RadiusScaleX > 0 ? Data.RadiusScaleX : 1f);
            float ry = Data.Radius * (Data.RadiusScaleY > 0 ? Data.RadiusScaleY : 1f);
            return new Rectangle((int)(getLocation().X - rx), (int)(getLocation().Y - ry), (int)(rx * 2) + 1, (int)(ry * 2) + 1);
        }

        /// <summary>
        /// Whether a point lies in the field's ellipse.
        /// </summary>
        public bool Contains(Vector2 point)
        {
            float rx = Data.Radius * (Data.RadiusScaleX > 0 ? Data.RadiusScaleX : 1f);
            float ry = Data.Radius * (Data.RadiusScaleY > 0 ? Data.RadiusScaleY : 1f);
            // An ellipse with no size contains nothing. This also keeps the division below from
            // dividing by zero.
            if (rx <= 0 || ry <= 0) return false;
            Vector2 d = point - getLocation();
            // With rx 60 and ry 40, an offset of (30, 20) gives 0.25 + 0.25 = 0.5, so the point is
            // inside.
            return (d.X * d.X) / (rx * rx) + (d.Y * d.Y) / (ry * ry) <= 1f;
        }

        private bool Affects(Unit unit)
        {
            // The source is checked first, so only AffectsSelf decides for it, whatever the friend
            // rule says. A field with no source hits everyone.
            if (unit == Source) return Data.AffectsSelf;
            if (Source == null) return true;
            return unit.HasSameTeam(Source) ? Data.AffectsFriends : Data.AffectsEnemies;
        }

        public override LifeStatus UpdateSelf(float elapsedSeconds)
        {
            m_remaining -= elapsedSeconds;
            // Expiry is tested before damage, so no damage is dealt on the frame the time runs
            // out.
            if (m_remaining <= 0f)
            {
                if (!string.IsNullOrEmpty(Data.DeathFx)) AnimationManager.World.Create(Data.DeathFx, getLocation(), 0f);
                return LifeStatus.DEAD;
            }
            m_nextDamage -= elapsedSeconds;
            if (m_nextDamage > 0f) return LifeStatus.ALIVE;
            // An interval of 0 or less falls back to 0.5 s. The timer is reset rather than added
            // to, so any overshoot is dropped.
            m_nextDamage = Data.DamageInterval > 0 ? Data.DamageInterval : 0.5f;
            foreach (Unit unit in UnitManager.GetAll())
            {
                // && binds tighter than ||, so the height skip applies only when MaxZ is above 0.
                // MaxZ of 0 or less means there is no height limit.
                if (!unit.isAlive() || !Affects(unit) || unit.getZLocation() > Data.MaxZ && Data.MaxZ > 0) continue;
                if (!Data.IgnoreDodging && unit.Life.IsDodging) continue;
                if (!Contains(unit.getLocation())) continue;
                float until;
                if (m_immuneUntil.TryGetValue(unit, out until) && !World.isTimePast(until)) continue;
                // SelfDamageMultiplier scales only damage to the source, and a value of 0 or less
                // counts as 1.
                float damage = Data.Damage * (unit == Source ? (Data.SelfDamageMultiplier > 0 ? Data.SelfDamageMultiplier : 1f) : 1f);
                unit.TakeHit(damage, Source, Functions.GetAngle(getLocation(), unit.getLocation()));
                if (!string.IsNullOrEmpty(Data.HitFx)) AnimationManager.World.Create(Data.HitFx, unit, unit.getLocation(), 0f);
                // Immunity only matters when it is longer than the interval. With interval 0.5 and
                // immunity 1.2, a unit hit at time 0 is skipped at 0.5 and 1.0 and hit again at
                // 1.5.
                m_immuneUntil[unit] = World.ElapsedTime + Data.ImmunityDuration;
            }
            return LifeStatus.ALIVE;
        }
    }
}
