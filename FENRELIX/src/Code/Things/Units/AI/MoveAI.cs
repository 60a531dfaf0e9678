/*
 * Holds the movement rules shared by unit AIs: whether a unit should keep heading for its move
 * target or stop to attack, and a timed retreat from named projectiles or nearby named units. Each
 * update first sets the frame's move distance from the owner's max speed, then runs the retreat
 * state machine, which may overwrite the move target's location with a point away from the threat.
 * Most other hooks are empty virtual methods here. The retreat flag and timers are per-instance
 * state read by both update and onCannotMakeTurn.
 */
using System.Collections.Generic;
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.Things.Units.AI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace FENRELIX.Code.Things.Units.AI {
    public class MoveAI {
        /// <summary>
        /// Outcome of findPath; the base class never searches and always reports DID_NOT_TRY.
        /// </summary>
        public enum Result {
            FOUND,
            NOT_FOUND,
            DID_NOT_TRY
        }

        public MoveAIData Data { get; protected set; }

        protected const float MOVE_AMOUNT = 4f;
        /// <summary>
        /// Distance the owner could cover this frame at full speed, recomputed at the start of
        /// every update.
        /// </summary>
        protected float m_moveDistance;
        protected Unit m_owner = null;

        /// <summary>
        /// m_retreatStartTime opens each retreat window of Data.RetreatDuration, and
        /// m_retreatDestinationPickTime limits new flee points to one per
        /// Data.RetreatRecheckDuration.
        /// </summary>
        protected bool m_retreating = false;
        protected float m_retreatStartTime = 0f;
        protected float m_retreatDestinationPickTime = 0f;

        /// <summary>
        /// Filled by markIllegalLocation; duplicates are kept, and only clearIllegalLocations
        /// empties it.
        /// </summary>
        protected List<Vector2> m_illegalLocations = new List<Vector2>();

        /// <summary>
        /// Threat found by the latest shouldRetreat check; flee points are aimed away from its
        /// location, and it is null once no threat remains.
        /// </summary>
        private Thing m_retreatFrom = null;

        public MoveAI(MoveAIData data, Unit owner) {
            Data = new MoveAIData(data);
            m_owner = owner;
        }

        /// <summary>
        /// MoveAIFlyingV calls this before its own steering, so any retreat destination is already
        /// written into the move target when steering runs.
        /// </summary>
        public virtual void update(float elapsedSeconds) {
            m_moveDistance = elapsedSeconds * m_owner.GetMaxSpeed();
            updateRetreat(m_owner);
        }

        public virtual void DebugDraw(SpriteBatch spriteBatch) {}

        /// <summary>
        /// Checks run in order: a valid move target, the ability to move, the disengaged rule, then
        /// stopping to attack. Both stop rules also halt the unit at once when its data sets
        /// StopOnDime.
        /// </summary>
        public virtual bool shouldMove(Unit unit) {
            Target moveTarget = unit.AI.getMoveTarget();
            if (moveTarget == null || !moveTarget.isValid()) {
                return false;
            }

            if (unit.CanMove() == false) {
                return false;
            }

            if (Data.StopWhenDisengaged && unit.AI.ShouldEngageTarget == false) {
                if (unit.Data.StopOnDime) {
                    unit.StopMoving();
                }
                return false;
            }

            if (Data.StopToAttack && wantsToAttack(unit, moveTarget)) {
                if (unit.Data.StopOnDime) {
                    unit.StopMoving();
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// A unit already preparing an attack always counts as wanting to attack, before the
        /// permission and target checks. Each attack-AI flag can veto. A moving unit has IsInRange
        /// asked with the attack AI's success-distance modifier instead of 1. Without an attack AI,
        /// the plain range test decides.
        /// </summary>
        protected bool wantsToAttack(Unit unit, Target target) {
            if (unit.AI.isPreparingToAttack()) {
                return true;
            }

            if (!unit.IsAllowedToAttack()) {
                return false;
            }

            if (target == null || !target.isValid()) {
                return false;
            }

            LivingThing targetThing = target.getTargetThing();

            // finish current attack
            if (target.HoldAttack) {
                return false;
            }

            float successModifier = 1;
            AttackAI attackAI = unit.AI.getAttackAI();
            if (attackAI != null) {

                if (!unit.AI.ShouldEngageTarget && attackAI.Data.HoldFireWhenDisengaged) {
                    return false;
                }

                if (!attackAI.CanStartAttack(unit, target)) {
                    return false;
                }

                if (attackAI.Data.HoldFireWhileReloading && unit.GetPrimaryWeapon().isReloading()) {
                    return false;
                }

                if (attackAI.Data.RequiresLoS && targetThing != null && unit.hasLineOfSight(targetThing, false, 0f, 12f) == false) {
                    return false;
                }

                if (attackAI.Data.RequiresHeadOnCamera) {
                    Vector2 overheadOfUnit = unit.CalcOverheadLocation(1.5f);
                    if (!Camera.GetArea().Contains(overheadOfUnit)) {
                        return false;
                    }
                }

                if (unit.IsMoving) {
                    successModifier *= attackAI.getSuccessDistanceModifier();
                }

            }

            if (targetThing != null && unit.IsInRange(targetThing, successModifier)) {
                return true;
            }

            return false;
        }

        public virtual Result findPath(Unit owner, float elapsedSeconds) {
            return Result.DID_NOT_TRY;
        }

        public virtual void onDestinationInvalid() {}

        public virtual void onDeath() {}

        /// <summary>
        /// While retreating, a blocked turn is ignored so the flee destination is kept; otherwise
        /// it is handled as an invalid destination.
        /// </summary>
        public virtual void onCannotMakeTurn() {
            if (isRetreating()) {
                return;
            }
            onDestinationInvalid();
        }

        public void markIllegalLocation(Vector2 location) {
            m_illegalLocations.Add(location);
        }

        public void clearIllegalLocations() {
            m_illegalLocations.Clear();
        }

        public virtual void onTargetLost() {}

        public virtual void onTargetAcquired(LivingThing prevTarget) {}
        
        /// <summary>
        /// Projectiles are matched by name alone, anywhere in the ProjectileManager list, and the
        /// first match wins. Units must also have Stealth at or below 0.5 and be strictly closer
        /// than RetreatFromDistance, compared as squared distances.
        /// </summary>
        protected Thing shouldRetreat(Unit owner) {
            string projName;

            if (Data.RetreatFromProjectiles.Count > 0) {
                foreach (FENRELIX.Code.Combat.Projectile p in ProjectileManager.GetAll()) {
                    foreach (string name in Data.RetreatFromProjectiles) {
                        projName = name;
                        if (p.GetName() == projName) {
                            return p;
                        }
                    }
                }
            }

            if (Data.RetreatFromUnits.Count > 0) {
                foreach (Unit u in UnitManager.GetAll()) {
                    if (u.Life.Stealth > 0.5f) {
                        continue;
                    }
                    foreach (string name in Data.RetreatFromUnits) {
                        projName = name;
                        if (u.GetName() == projName) {
                            float dist = Functions.distanceSqrd(owner, u);
                            if (dist < Functions.sqr(Data.RetreatFromDistance)) {
                                return u;
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Calling this while already retreating restarts the RetreatDuration window rather than
        /// extending it.
        /// </summary>
        protected void retreat(Unit owner) {
            m_retreatStartTime = World.ElapsedTime;

            m_retreating = true;
        }

        public bool isRetreating() {
            return m_retreating;
        }

        protected bool isDoneRetreating() {
            if (World.isTimePast(m_retreatStartTime + Data.RetreatDuration)) {
                return true;
            }
            return false;
        }

        protected void endRetreat() {
            m_retreating = false;

            // On first retreat, the unit gets "clearTarget" called on it. When moving to the original target
            // again, it goes into the retreat routine above and ends up retreating from the target. The clearTarget
            // below clears everything that might have been set during that failed move (ie moveTarget) so the original
            // target now gets properly processed.
            m_owner.AI.clearTarget();
        }

        /// <summary>
        /// Returns true only on frames where a new flee point is written into the move target. With
        /// no move target nothing changes, so no retreat starts or ends. When a window expires the
        /// threat is checked again: if one remains the window restarts, otherwise the retreat ends
        /// and the AI target is cleared.
        /// </summary>
        protected bool updateRetreat(Unit owner) {
            if (Data.RetreatFromProjectiles.Count == 0 && Data.RetreatFromUnits.Count == 0) {
                return false;
            }

            Target target = owner.AI.getMoveTarget();
            if (target == null) {
                return false;
            }

            Vector2 location = Vector2.Zero;

            if (isRetreating()) {
                if (isDoneRetreating()) {
                    m_retreatFrom = shouldRetreat(owner);
                    if (m_retreatFrom != null) {
                        retreat(owner);
                    }
                    else {
                        endRetreat();
                    }
                }
            }
            else {
                m_retreatFrom = shouldRetreat(owner);
                if (m_retreatFrom != null) {
                    retreat(owner);
                }
            }

            if (isRetreating() && World.isTimePast(m_retreatDestinationPickTime + Data.RetreatRecheckDuration)) {
                int numFails = m_owner.AI.getNumPathfindFails();
                const int MAX_LEVELS = 6;
                const float ANGLE_PER_LEVEL = MathHelper.Pi / 6;
                // The random spread widens with pathfinding failures: 0 fails gives 1 level and a
                // spread of ±30°, 2 fails gives ±90°, and 5 or more are capped at 6 levels, ±180°,
                // so any direction can come out.
                int levels = Math.Min(MAX_LEVELS, numFails + 1);
                float maxShiftAngle = ANGLE_PER_LEVEL*levels;

                // The flee point lies RetreatToDistance from the owner along the angle from the
                // threat's location to the owner's, plus the random shift.
                float angle = Functions.GetAngle(m_retreatFrom.getLocation(), owner.getLocation());
                float shift = Deterministic.RandomFloat(-maxShiftAngle, +maxShiftAngle);
                float goalAngle = angle + shift;

                location = Functions.shift(owner.getLocation(), goalAngle, Data.RetreatToDistance);

                target.setTargetLocation(location);
                m_retreatDestinationPickTime = World.ElapsedTime;
                if ( ConfigOptions.DrawPlayerPathfinding )
                    Debug.DrawFadingCircle( location, Color.Orange, "Retreat" );
                return true;
            }

            return false;
        }

        public virtual void onGroundShift(Vector2 amount) {}

    }
} //end namespace
