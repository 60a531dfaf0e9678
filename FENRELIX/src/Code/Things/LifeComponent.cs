/*
 * Tracks a living thing's health and the states that change how hits land. TakeDamage records
 * every hit, removes at most the remaining health unless the thing is invulnerable, and calls the
 * owner's OnLifeDepleted when health reaches zero. Heal caps health at MaxHealth and clears
 * InvulnerableUntilHealed once that cap is reached. Update applies HealthRegen per second:
 * positive values heal, and negative values drain through TakeDamage. Reset restores full health
 * and clears every flag, but keeps Data and MaxHealth.
 */
using System;
using FENRELIX.Code.DataStructures;

namespace FENRELIX.Code.Things
{
    /// <summary>
    /// Health of a living thing: damage, healing, regeneration, invulnerability, stealth and the
    /// dodge/reflect states that make hits miss or bounce. When health reaches zero the owner
    /// dies.
    /// </summary>
    public sealed class LifeComponent : ThingComponent
    {
        private const float LOW_HEALTH_FRACTION = 0.25f;

        private bool m_invulnerable;
        private bool m_wasHit;

        public LifeData Data { get; private set; }
        public float Health { get; private set; }
        public float MaxHealth { get; set; }
        public float Stealth { get; set; }
        public float Reflecting { get; set; }
        public bool IsDodging { get; set; }
        public bool InvulnerableUntilHealed { get; set; }
        public Unit LastDamageSource { get; private set; }

        public LifeComponent(LivingThing owner, LifeData data) : base(owner)
        {
            Data = data ?? new LifeData();
            // Data with a zero or negative MaxHealth falls back to 1, so a new component always
            // starts alive.
            MaxHealth = Data.MaxHealth > 0 ? Data.MaxHealth : 1f;
            Health = MaxHealth;
        }

        public override void Reset()
        {
            m_invulnerable = false;
            m_wasHit = false;
            Stealth = 0f;
            Reflecting = 0f;
            IsDodging = false;
            InvulnerableUntilHealed = false;
            LastDamageSource = null;
            Health = MaxHealth;
        }

        public bool IsInvulnerable
        {
            get { return m_invulnerable || InvulnerableUntilHealed || Data.Invulnerable; }
        }

        public bool IsAtMaxHealth
        {
            get { return Health >= MaxHealth; }
        }

        public bool HasLowHealth
        {
            // With MaxHealth 200, low health means 0 < Health <= 50; a dead thing at 0 does not
            // count as low.
            get { return Health > 0 && Health <= MaxHealth * LOW_HEALTH_FRACTION; }
        }

        public float HealthFraction
        {
            get { return MaxHealth > 0 ? Health / MaxHealth : 0f; }
        }

        public bool WasHitAfterSpawn()
        {
            // True after any TakeDamage call, even one that removed nothing. HasBreakableShield on
            // LivingThing relies on this.
            return m_wasHit;
        }

        public void SetInvulnerable()
        {
            m_invulnerable = true;
        }

        public float TakeDamage(float amount)
        {
            return TakeDamage(amount, null);
        }

        /// <summary>
        /// Removes health unless invulnerable; the hit is recorded either way. Returns the health
        /// actually lost. The owner dies when it reaches zero.
        /// </summary>
        public float TakeDamage(float amount, Unit source)
        {
            // This is set before the invulnerability check, so a blocked hit still marks the thing
            // as hit.
            m_wasHit = true;
            if (source != null) LastDamageSource = source;
            // Non-positive amounts, invulnerability and an already empty health bar all return 0.
            // This makes the death call below run only once.
            if (amount <= 0f || IsInvulnerable || Health <= 0f) return 0f;
            // Example: Health 30 and amount 50 give lost 30 and Health 0, which triggers death.
            float lost = Math.Min(Health, amount);
            Health -= lost;
            if (Health <= 0f)
            {
                Health = 0f;
                ((LivingThing)Owner).OnLifeDepleted(source);
            }
            return lost;
        }

        public void Heal(float amount)
        {
            // Healing cannot bring back a thing whose health is already zero.
            if (amount <= 0f || Health <= 0f) return;
            Health = Math.Min(MaxHealth, Health + amount);
            if (IsAtMaxHealth) InvulnerableUntilHealed = false;
        }

        public void HealFraction(float fraction)
        {
            // Example: a fraction of 0.5 on MaxHealth 80 heals 40.
            Heal(MaxHealth * fraction);
        }

        public void Update(float elapsedSeconds)
        {
            if (Health > 0f && Data.HealthRegen != 0f)
            {
                // Negative regen drains through TakeDamage, so invulnerability blocks it and it
                // can kill. It also marks the thing as hit. Example: regen -2 over 0.5 s deals 1.
                if (Data.HealthRegen > 0f) Heal(Data.HealthRegen * elapsedSeconds);
                else TakeDamage(-Data.HealthRegen * elapsedSeconds);
            }
        }
    }
}
