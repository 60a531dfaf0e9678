using FENRELIX.Code.Combat;
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.Things;
using System.Collections.Generic;

namespace FENRELIX.Code.Things.Units.AI
{
    /// <summary>
    /// Picks one target per search: an optional nearby-friends gate, then a filtered scored scan of
    /// units, then a fallback scan of auto-lockable shields.
    /// </summary>
    public class TargetAIUnits : TargetAI
    {
        public TargetAIUnits(TargetAIData data, Unit owner) : base(data, owner)
        {

        }

        /// <summary>
        /// Try and find a target.
        /// </summary>
        /// <param name="owner">Whose shopping for targets.</param>
        /// <returns>Success.</returns>
        public override Result findTarget(Unit owner)
        {
            m_owner = owner;

            // Check if aura is needed.
            if (Data.RequiredNearbyFriends > 0)
            {
                int friendsNearby = 0;
                // Compared against squared distances, so no square root is taken per unit.
                float squareDistance = Functions.sqr(Data.MaxDistance);
                List<Unit> friendlyUnits = UnitManager.GetFriendlyUnits(m_owner);

                foreach (Unit friendly in friendlyUnits)
                {
                    // Don't target self.
                    if (friendly == m_owner)
                    {
                        continue;
                    }

                    // Don't target out-of-range things.
                    float dist = Functions.distanceSqrd(m_owner, friendly);
                    if (dist > squareDistance)
                    {
                        continue;
                    }

                    // Only units sharing the owner's name count toward the aura; other friendly
                    // units in range are ignored.
                    if (friendly.GetName() == m_owner.GetName())
                    {
                        friendsNearby++;
                    }
                }

                if (friendsNearby < Data.RequiredNearbyFriends)
                {
                    // Too few same-name units within MaxDistance means no search is made at all,
                    // which is reported apart from a failed search.
                    return Result.DID_NOT_TRY;
                }
            }

            // Best target found so far.
            float bestScore = 0;
            // Starting at zero means a target must score strictly above zero to be chosen; a zero
            // or negative score never wins.
            LivingThing bestTarget = null;

            // Consider all valid targets.
            List<Unit> enemies = UnitManager.GetByAllegiance(m_owner, Data.Allegiance);

            if (enemies != null)
            {
                foreach (Unit enemy in enemies)
                {
                    // Don't target self.
                    if (enemy == m_owner)
                    {
                        continue;
                    }

                    // Don't target should not target things.
                    if (!enemy.isTargetable())
                    {
                        continue;
                    }

                    bool reqZShoot = Data.RequiresCanAttack;

                    // If you set this true and it's immobile, it'll try and search for targets that are out of range and then move.
                    if (Data.RequiresCanAttackIfImmobile)
                    {
                        if (!m_owner.CanMove() || m_owner.AI.ActiveMoveAI == null)
                        {
                            // An owner that cannot move, or has no active move AI, could never
                            // close on an out-of-range target, so it only considers enemies it can
                            // attack now.
                            reqZShoot = true;
                        }
                    }

                    if (reqZShoot)
                    {
                        if (!m_owner.CanAttack(enemy))
                        {
                            continue;
                        }
                    }

                    if (Data.IgnoreFullHealth && enemy.Life.IsAtMaxHealth)
                    {
                        continue;
                    }

                    if (Data.IgnoreSameType && enemy.GetName() == m_owner.GetName())
                    {
                        continue;
                    }

                    // Ignore stealthed things automatically.
                    if (enemy.Life.Stealth > 0)
                    {
                        // Any positive stealth value hides the enemy, whatever the data settings.
                        continue;
                    }

                    if (enemy.getZLocation() > Data.MaxZ)
                    {
                        continue;
                    }

                    // Check to see if target is within acquisition range.
                    if (m_searchRange < float.MaxValue)
                    {
                        float dist = Functions.distanceSqrd(m_owner, enemy);
                        // Example: a search range of 100, a modifier of 1.5 and an out-of-combat
                        // modifier of 2 give an effective range of 300.
                        float modTargetRange = m_searchRange * m_owner.TargetRangeModifier;

                        // The out-of-combat widening applies only when the modifier is positive
                        // and the owner is outside a walled area.
                        if (Data.OutOfCombatVisionModifier > 0 && !m_owner.IsInWalledArea())
                        {
                            modTargetRange *= Data.OutOfCombatVisionModifier;
                        }

                        // Both sides are squared, so this matches distanceSqrd without a square
                        // root.
                        if (dist > Functions.sqr(modTargetRange))
                        {
                            continue;
                        }

                        if (dist < Functions.sqr(Data.MinDistance))
                        {
                            continue;
                        }
                    }

                    // Check to make sure that it's in the arc.
                    Weapon prim = m_owner.GetPrimaryWeapon();
                    // A zero or negative arc limit, or no primary weapon, means the weapon can
                    // fire in any direction.
                    if (prim != null && prim.Data.BarrelArcLimit > 0)
                    {
                        // Get the limit of angles.
                        float limit = prim.Data.BarrelArcLimit / 2;

                        // Get the difference in angle between barrel and target
                        float angle = Functions.GetAngle(m_owner, enemy);
                        float arcDist = Functions.arcDistance(m_owner.getAngle(), angle);

                        if (arcDist > limit)
                        {
                            continue;
                        }
                    }

                    // Ignore targets who are above the current max.
                    if (!checkTargeters(m_owner, enemy))
                    {
                        continue;
                    }

                    // Ignore targets without LineOfSight if data tells us to.
                    if (Data.RequiresLoS)
                    {
                        const float TILE_SIZE = 12;
                        // Line of sight is checked last among the filters, after the cheaper
                        // checks have thrown out most enemies.
                        if (!m_owner.hasLineOfSight(enemy, false, 0f, TILE_SIZE))
                        {
                            continue;
                        }
                    }

                    float s = m_heuristic.score(m_owner, enemy);
                    // Strictly greater, so on equal scores the first enemy in list order is kept.
                    if (s > bestScore)
                    {
                        bestScore = s;
                        bestTarget = enemy;
                    }
                }
            }

            if (bestTarget != null)
            {
                setTarget(bestTarget);
                return Result.FOUND;
            }
            else
            {

                // Shields are tried only when no unit qualified, and bestScore is still zero here,
                // so a shield must also score above zero.
                if (Data.TargetShields)
                {
                    // Shields skip the stealth, height, arc, line-of-sight and targeter checks
                    // used for units; CanTarget applies only range and shield state.
                    foreach (LivingThing t in ThingManager.AutoLockable)
                    {
                        if (!CanTarget(t))
                        {
                            continue;
                        }

                        float s = m_heuristic.score(m_owner, t);
                        if (s > bestScore)
                        {
                            bestScore = s;
                            bestTarget = t;
                        }
                    }

                    if (bestTarget != null)
                    {
                        setTarget(bestTarget);
                        return Result.FOUND;
                    }
                }

                return Result.NOT_FOUND;
            }
        }


        /// <summary>
        /// Can this auto-lockable thing be targeted as a shield?
        /// </summary>
        /// <param name="target">Thing in question.</param>
        /// <returns>True if it is in range, invulnerable, requires a hit and has not been hit since spawning.</returns>
        private bool CanTarget(LivingThing target)
        {
            // Check to see if target is within acquisition range.
            if (m_searchRange < float.MaxValue)
            {
                float dist = Functions.distanceSqrd(m_owner, target);
                float modTargetRange = m_searchRange * m_owner.TargetRangeModifier;

                // This range test must match the one in findTarget so shields and units are
                // searched over the same distance.
                if (Data.OutOfCombatVisionModifier > 0 && !m_owner.IsInWalledArea())
                {
                    modTargetRange *= Data.OutOfCombatVisionModifier;
                }

                if (dist > Functions.sqr(modTargetRange))
                {
                    return false;
                }

                if (dist < Functions.sqr(Data.MinDistance))
                {
                    return false;
                }
            }

            // Only invulnerable things whose interaction needs a hit and that have not been hit
            // since spawning count; once hit, they drop out of the fallback.
            if (target.IsInvulnerable && target.Interaction != null &&
                target.Interaction.Data.RequiresHit && !target.Life.WasHitAfterSpawn())
            {
                return true;
            }

            return false;
        }
    }
}
