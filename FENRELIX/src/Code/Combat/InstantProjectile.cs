using Microsoft.Xna.Framework;
using FENRELIX.Code.Things;

namespace FENRELIX.Code.Combat
{
    /// <summary>
    /// A hit with no flight: once its start delay has passed it strikes its target (or detonates
    /// at the impact point) in a single update.
    /// </summary>
    public class InstantProjectile : Projectile
    {
        private LivingThing m_target;

        public InstantProjectile()
        {
        }

        public void init(ProjectileData data, Weapon firedBy, Vector2 impact, LivingThing target)
        {
            Init(data, firedBy, impact, firedBy != null && firedBy.Owner != null ? Functions.GetAngle(firedBy.Owner.getLocation(), impact) : 0f, 0);
            m_target = target;
            if (target != null) SetLocation(target.getLocation());
        }

        public override LifeStatus UpdateSelf(float elapsedSeconds)
        {
            if (!HasStarted)
            {
                m_startDelay -= elapsedSeconds;
                if (m_startDelay > 0) return LifeStatus.ALIVE;
                Start();
                if (m_target != null && m_target.isAlive()) Impact(m_target);
                Detonate();
            }
            if (IsPaused()) return LifeStatus.ALIVE;
            UpdateDetonation(elapsedSeconds);
            return BlastRadius >= Data.DamageRadius * BlastRadiusModifier ? LifeStatus.DEAD : LifeStatus.ALIVE;
        }
    }
}
