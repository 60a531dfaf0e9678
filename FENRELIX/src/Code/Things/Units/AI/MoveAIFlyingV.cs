/*
 * Steers flying units into a V formation around the first player unit's location, re-read every
 * update. The owner scans friendly units using the same movement algorithm, counting neighbours,
 * noting those too close, and finding the forward unit: the one nearest the centre among those
 * nearer than the owner. With no forward unit the owner leads and is pulled toward a point
 * SuccessDistance out from the centre; otherwise it is pushed off crowding units and pulled to a
 * slot 30 degrees off the line through the forward unit. The summed force becomes a move target,
 * or, when small, the unit only turns to face the centre.
 */
using System.Collections.Generic;
using FENRELIX.Code;
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.Combat;
using FENRELIX.Code.Players;
using Microsoft.Xna.Framework;

namespace FENRELIX.Code.Things.Units.AI {
    public class MoveAIFlyingV : MoveAI
    {
        private Vector2 m_center = Vector2.Zero;

        public MoveAIFlyingV(MoveAIData data, Unit owner) : base(data, owner) {}
        
        /// <summary>
        /// Base retreat handling runs first; this class's own shouldMove then decides whether to
        /// steer at all.
        /// </summary>
        public override void update(float elapsedSeconds) {
            base.update(elapsedSeconds);

            if (!shouldMove(m_owner)) {
                return;
            }

            m_center = PlayerManager.GetFirstPlayerUnit().getLocation();

            // Only units strictly closer to the centre than the owner can become its forward unit.
            float maxLeaderDistanceSqrd = Functions.distanceSqrd(m_center, m_owner.getLocation());
            float separtionSqrd = Functions.sqr(Data.NeighborhoodDistance);

            Unit closestUnit = null, forwardUnit = null;
            float closestUnitDistSqrd = float.MaxValue, forwardUnitDistSqrd = float.MaxValue;
            List<Unit> tooClose = new List<Unit>();

            Vector2 averageLocation = Vector2.Zero;
            double averageAngle = 0;
            double averageVToMapCenter = 0;
            int neighborCount = 0;

            List<Unit> friends = UnitManager.GetFriendlyUnits(m_owner);

            foreach(Unit u in friends) {
                // The owner itself only feeds the centre-angle sum and is skipped for every
                // neighbour test.
                if (u == m_owner) {
                    // owning unit
                    double vToMapCenter = Functions.GetAngle(m_center, u.getLocation());
                    averageVToMapCenter += vToMapCenter;
                    continue;
                }

                MoveAI mai = u.AI.ActiveMoveAI;
                // Units with no active move AI or a different algorithm take no part in the
                // formation.
                if (mai == null || mai.Data.Algorithm != Data.Algorithm) {
                    continue;
                }

                float distSqrd = Functions.distanceSqrd(m_owner, u);

                if (distSqrd < separtionSqrd) {
                    neighborCount++;
                    if (distSqrd < closestUnitDistSqrd) {
                        closestUnitDistSqrd = distSqrd;
                        closestUnit = u;
                    }

                    averageLocation += u.getLocation();
                    averageAngle += u.getAngle();
                    double vToMapCenter = Functions.GetAngle(m_center, u.getLocation());
                    averageVToMapCenter += vToMapCenter;
                }

                // Crowding is tested apart from the neighbourhood, so a unit can be too close
                // without being counted as a neighbour when CrowdingDistance exceeds
                // NeighborhoodDistance.
                if (distSqrd < Functions.sqr(Data.CrowdingDistance)) {
                    tooClose.Add(u);
                }

                float leaderDistSqrd = Functions.distanceSqrd(m_center, u.getLocation());
                if (leaderDistSqrd < maxLeaderDistanceSqrd) {
                    if (leaderDistSqrd < forwardUnitDistSqrd) {
                        forwardUnit = u;
                        forwardUnitDistSqrd = leaderDistSqrd;
                    }
                }
            }

            Vector2 current = m_owner.getLocation();
            Vector2 desired = Vector2.Zero;
            Vector2 summation = Vector2.Zero;

            float ownerVToMapCenter = Functions.GetAngle(m_center, current);

            if (forwardUnit == null) {
                // this is the lead unit
                Vector2 leaderDestination = Functions.shift(m_center, ownerVToMapCenter, Data.SuccessDistance);
                Vector2 leaderForce = leaderDestination - current;
                leaderForce = checkLength(leaderForce, 3f);

                summation += leaderForce;
            }

            // A follower needs at least one neighbour; with none it gets no force and only turns
            // to face the centre below.
            if (neighborCount > 0 && forwardUnit != null) {
                Vector2 avgLocation = averageLocation / neighborCount;
                double avgAngle = averageAngle / neighborCount;

                Vector2 tooCloseAdjust = Vector2.Zero;
                // Each crowding unit pushes by the full vector between them, so nearer units push
                // less: a unit 5 away adds a push of length 5.
                foreach (Unit u in tooClose) {
                    Vector2 force = current - u.getLocation();
                    tooCloseAdjust += force;
                }

                // sometimes we don't have anyone "tooClose", but we still
                // drift too far
                if (tooClose.Count == 0 && Functions.distanceSqrd(m_owner as Thing, closestUnit as Thing) > Functions.sqr(Data.CrowdingDistance+10f)) {
                    Vector2 force = closestUnit.getLocation() - current;
                    tooCloseAdjust += force;
                }
                summation += tooCloseAdjust;

                Validate.Value(summation, "");

                if (forwardUnit != null) {
                    // Determine key moving angles
                    float forwardPerpDirection = Functions.GetAngle(m_center, forwardUnit.getLocation());
                    float goal = forwardPerpDirection + MathHelper.PiOver2;
                    float opp = forwardPerpDirection - MathHelper.PiOver2;
                    double dist = Vector2.Distance(current, forwardUnit.getLocation());

                    float ang = 0;
                    // goal minus pi/3 and opp plus pi/3 work out to the forward unit's centre
                    // angle plus or minus pi/6, so the slot sits 30 degrees to one side of the
                    // centre-to-forward line; the side depends on whether this arc distance is
                    // under pi.
                    float diff = Functions.arcDistanceInDirection(forwardPerpDirection, ownerVToMapCenter);

                    if (diff < MathHelper.Pi) { // on the outside 1 4
                        ang = goal - (MathHelper.Pi / 3);
                    }
                    else {
                        ang = opp + (MathHelper.Pi / 3);
                    }

                    // The slot keeps the owner's current distance from the forward unit, so this
                    // pull sets the owner's angle around it, while spacing comes from the crowding
                    // terms above.
                    Vector2 a = Functions.shift(forwardUnit.getLocation(), ang, (float)dist);

                    Vector2 followDestinationForce = a - current;
                    summation += followDestinationForce;

                    Validate.Value(summation, "");
                }
            }

            // Totals shorter than 4 count as no movement; a summed force of (3, 2) has squared
            // length 13 and is discarded.
            if (summation.LengthSquared() < 16f) {
                summation = Vector2.Zero;
            }

            if (summation == Vector2.Zero) {
                float angle = Functions.GetAngle(current, m_center);
                m_owner.RotateInput(angle);
            }
            else {
                desired = current + summation;
                m_owner.MoveInput(desired, Data.SpeedFraction, false);
            }
        }

        /// <summary>
        /// Zeroes a vector shorter than minLength; one exactly minLength long is kept.
        /// </summary>
        private Vector2 checkLength(Vector2 vector, float minLength) {
            if (vector.LengthSquared() < minLength*minLength) {
                return Vector2.Zero;
            }
            return vector;
        }
        
        public override void onDestinationInvalid() {
            m_owner.StopMoving();
        }

        /// <summary>
        /// Empty, so unlike the base class a blocked turn neither stops the unit nor counts as an
        /// invalid destination.
        /// </summary>
        public override void onCannotMakeTurn() {
            
        }

        /// <summary>
        /// Unlike the base rules no move target is required: the unit keeps moving unless it cannot
        /// move, is preparing an attack, or could attack its valid target now with movement left
        /// out of the check. Being able to attack while moving skips those attack checks.
        /// </summary>
        public override bool shouldMove(Unit unit) {
            
            if (unit.CanMove() == false) {
                return false;
            }

            // if the unit is able to attack while moving -> KEEP MOVING
            if (unit.AI.canAttackWhileMoving()) {
                return true;
            }

            if (unit.AI.isPreparingToAttack()) {
                return false;
            }

            Target target = unit.GetTarget();
            if (target != null && target.isValid()) {
                LivingThing targetThing = target.getTargetThing();
                if (targetThing != null && unit.CanAttack(targetThing, Unit.CheckMovement.No)) {
                    return false;
                }
            }

            return true;
        }
        
    }
}
