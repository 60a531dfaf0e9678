using System;
using Microsoft.Xna.Framework;
using FENRELIX.Code.Combat;
using FENRELIX.Code.DataStructures;

namespace FENRELIX.Code.Things
{
    /// <summary>
    /// A thing with health and physics: it can be hit, healed, pushed, vacuumed and killed. Units
    /// and obstacles are living things.
    /// </summary>
    public abstract class LivingThing : Thing
    {
        private float m_previousSpeed;

        public LifeComponent Life { get; private set; }
        public bool BeingVacuumed { get; set; }

        /// <summary>
        /// Unit vector of the way the thing faces (its angle); the mouse turn nudges it toward
        /// the new heading and a jump sets off along it.
        /// </summary>
        public Vector2 Direction
        {
            get { return Functions.CalcUnitVector(getAngle()); }
        }

        protected LivingThing(Vector2 location, ThingData thingData, LifeData lifeData, MapThing mapThing)
            : base(location, thingData, mapThing)
        {
            Life = new LifeComponent(this, lifeData);
            AddComponent(Life);
            AddComponent(new PhysicsComponent(this));
        }

        public bool IsInvulnerable
        {
            get { return Life.IsInvulnerable; }
        }

        public float getHealthFraction()
        {
            return Life.HealthFraction;
        }

        public float GetPreviousSpeed()
        {
            return m_previousSpeed;
        }

        public bool isDead()
        {
            return !isAlive();
        }

        public override bool isAlive()
        {
            return base.isAlive() && Life.Health > 0f;
        }

        public virtual bool isObstacle()
        {
            return false;
        }

        public virtual bool IsUnit()
        {
            return false;
        }

        public virtual bool isTargetable()
        {
            return isAlive() && Life.Stealth <= 0f && isVisible();
        }

        /// <summary>
        /// A shield that an interaction lets be broken: invulnerable until it has been hit.
        /// </summary>
        public bool HasBreakableShield()
        {
            return IsInvulnerable && Interaction != null && Interaction.Data.RequiresHit && !Life.WasHitAfterSpawn();
        }

        /// <summary>
        /// Whether a hit travelling along angle bounces off: the thing must be reflecting and
        /// facing into the hit.
        /// </summary>
        public virtual bool shouldReflect(float angle)
        {
            if (Life.Reflecting <= 0f) return false;
            float facingHit = Functions.ClampAngle(angle + MathHelper.Pi);
            return Functions.arcDistance(getAngle(), facingHit) <= MathHelper.PiOver2;
        }

        public virtual void OnFiredAt(Projectile projectile)
        {
        }

        /// <summary>
        /// Takes a hit: damage, hit graphic and a short flash. Returns the health lost.
        /// </summary>
        public virtual float TakeHit(float damage, Unit source, float angle)
        {
            // The debug god modes scale what the player's units deal and take.
            if (source is PlayerUnit) damage *= ConfigOptions.DamageMultiplier;
            if (this is PlayerUnit) damage *= ConfigOptions.DamageTakenMultiplier;
            float lost = Life.TakeDamage(damage, source);
            if (lost > 0f)
            {
                if (!string.IsNullOrEmpty(Life.Data.HitGraphic))
                {
                    AnimationManager.World.Create(Life.Data.HitGraphic, this, getLocation(), angle);
                }
                flashForDuration(Color.White, 8, 0.15f);
            }
            return lost;
        }

        /// <summary>
        /// Called when health reaches zero: plays the death graphic, destroys the thing and runs
        /// the OnDeath scripts.
        /// </summary>
        public virtual void OnLifeDepleted(Unit source)
        {
            if (!string.IsNullOrEmpty(Life.Data.DeathGraphic))
            {
                AnimationManager.World.Create(Life.Data.DeathGraphic, getLocation(), getAngle());
            }
            destroy();
            ScriptManager.onDeath(this, source);
        }

        /// <summary>
        /// Moves by a physics push; units override this to respect collisions.
        /// </summary>
        protected virtual void ApplyPhysicsMove(Vector2 shift)
        {
            SetLocation(getLocation() + shift);
        }

        public override LifeStatus Update(float elapsedSeconds)
        {
            if (IsDisposed) return LifeStatus.DEAD;
            Vector2 before = getLocation();
            if (Physics != null && Physics.MoveShift != Vector2.Zero)
            {
                ApplyPhysicsMove(Physics.MoveShift * elapsedSeconds * PhysicsComponent.STEPS_PER_SECOND);
            }
            Life.Update(elapsedSeconds);
            LifeStatus status = base.Update(elapsedSeconds);
            Vector2 moved = getLocation() - before;
            m_previousSpeed = elapsedSeconds > 0 ? moved.Length() / elapsedSeconds : 0f;
            return isAlive() ? status : LifeStatus.DEAD;
        }
    }
}
