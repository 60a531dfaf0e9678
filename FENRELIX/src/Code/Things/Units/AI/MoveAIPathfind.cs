/*
 * Moves a unit toward its AI's move target along waypoints from Pathfinder. Before pathing, it may
 * bend the target point toward cover, a flank spot, a remembered player location or a point along
 * the target's heading, depending on MoveAIData. findPath is the entry point: it keeps following
 * the current waypoint list while the goal stays near the one the path was built for, stops when
 * already within a success distance, and otherwise asks Pathfinder.calcPath to refill m_moveList.
 * setNextDestination then hands the nearest waypoint to MoveInput and decides whether to halt and
 * turn first. Callbacks for invalid destinations, lost targets and ground shifts clear or
 * translate the same waypoint list.
 */
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.Helpers;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FENRELIX.Code.Things.Units.AI
{
    public class MoveAIPathfind : MoveAI
    {
        /// <summary>
        /// Seconds a unit may stay in an invalid location before validateLocation forces it out.
        /// </summary>
        private const float TIME_TILL_FORCE = 3;

        /// <summary>
        /// Waypoints are stored end-first, as Pathfinder.buildMoveList produces them: index 0 is
        /// the final destination and the last element is the next point to walk to.
        /// </summary>
        private List<Vector2> m_moveList;
        /// <summary>
        /// The goal the current m_moveList was built for; findPath compares each new goal against
        /// it to decide whether a repath is needed.
        /// </summary>
        private Vector2 m_prevGoalLocation;
        private Vector2 m_prevMoveToLocation;
        /// <summary>
        /// Countdown in seconds, reset to TIME_TILL_FORCE whenever the unit is found in a valid
        /// location.
        /// </summary>
        private float m_forceTimer;
        /// <summary>
        /// Cached player location used while disengaged; Vector2.Zero means none has been found
        /// yet, so the lookup is retried until it yields a location.
        /// </summary>
        private Vector2 m_oldTargetLocation;
        /// <summary>
        /// Flank direction picked once and then reused; zero means not yet picked, and it is
        /// cleared on engaging or when pathfinding fails or goes backward.
        /// </summary>
        private float m_flankAngle;
        /// <summary>
        /// Earliest time an invalid destination was reported; float.MaxValue means no report is
        /// pending.
        /// </summary>
        private float m_considerRepathTime;


        public MoveAIPathfind(MoveAIData data, Unit owner) : base(data, owner)
        {
            m_moveList = new List<Vector2>();
            m_prevGoalLocation = Vector2.Zero;
            m_prevMoveToLocation = Vector2.Zero;
            m_forceTimer = TIME_TILL_FORCE;
            m_oldTargetLocation = Vector2.Zero;
            m_flankAngle = 0f;
            m_considerRepathTime = float.MaxValue;
        }

        /// <summary>
        /// Only decrements while the owner is in an invalid spot and any valid check resets it, so
        /// the force happens after about TIME_TILL_FORCE seconds of consecutive failures; with
        /// 0.016-second steps that is roughly 188 calls.
        /// </summary>
        private void validateLocation(float elapsedSeconds)
        {
            if (!m_owner.isLocationValid())
            {
                m_forceTimer -= elapsedSeconds;
                if (m_forceTimer <= 0)
                {
                    m_owner.attemptForceToValidLocation();
                    // Restarting the countdown spaces forced moves at least TIME_TILL_FORCE apart
                    // if the unit stays invalid.
                    m_forceTimer = TIME_TILL_FORCE;
                }
            }
            else
                m_forceTimer = TIME_TILL_FORCE;
        }

        /// <summary>
        /// Returns the target's own location unless a special behaviour applies; branches are tried
        /// in a fixed order and the first whose conditions hold is used, and a cover branch that
        /// finds nothing keeps the plain location rather than falling through to later branches.
        /// Only targets with a LivingThing are adjusted.
        /// </summary>
        private Vector2 findTargetLocation(Target target)
        {
            LivingThing targetThing = target.getTargetThing();
            Vector2 targetLocation = target.getLocation();

            if (targetThing != null)
            {
                //Reset for this target
                if (m_owner.AI.ShouldEngageTarget)
                {
                    // While engaged, the cached old location and flank angle are cleared so the
                    // next disengagement picks fresh ones.
                    m_oldTargetLocation = Vector2.Zero;
                    m_flankAngle = 0f;
                }

                //Find if one of the special behaviors is ready
                if (Data.TargetHeadingShift > 0)
                    targetLocation = Functions.shift(targetLocation, targetThing.getAngle(), Data.TargetHeadingShift);
                else
                {
                    Vector2 tempGoal;
                    // Reached only when no heading shift is set; the CoverSearchArea branch
                    // applies whether engaged or not, so when it is set it shadows the disengaged
                    // and reloading cover branches below.
                    if (Data.CoverSearchArea > 0 )
                    {
                        tempGoal = findCoverLocation(targetThing, Data.CoverSearchArea);
                        if (tempGoal != Vector2.Zero)
                            targetLocation = tempGoal;
                    }
                    else if (!m_owner.AI.ShouldEngageTarget && Data.CoverSearchWhenDisengaged > 0)
                    {
                        tempGoal = findCoverLocation(targetThing, Data.CoverSearchWhenDisengaged);
                        if (tempGoal != Vector2.Zero)
                            targetLocation = tempGoal;
                    }
                    else if (Data.CoverSearchWhenReloading > 0 && m_owner.GetPrimaryWeapon().isReloading())
                    {
                        // Reached only when no area search is set and the disengaged cover search
                        // did not apply, and the primary weapon is mid-reload.
                        tempGoal = findCoverLocation(targetThing, Data.CoverSearchWhenReloading);
                        if (tempGoal != Vector2.Zero)
                            targetLocation = tempGoal;
                    }
                    else if (!m_owner.AI.ShouldEngageTarget && Data.OldTargetLocationWhenDisengaged > 0)
                    {
                        if (m_oldTargetLocation != Vector2.Zero)
                            targetLocation = m_oldTargetLocation;
                        else
                        {
                            // Zero from the lookup leaves the cache empty, so the lookup is
                            // retried on the next call.
                            m_oldTargetLocation = findOldTargetLocation(targetThing, Data.OldTargetLocationWhenDisengaged);
                            if (m_oldTargetLocation != Vector2.Zero)
                                targetLocation = m_oldTargetLocation;
                        }
                    }
                    else if (!m_owner.AI.ShouldEngageTarget && Data.FlankDistanceWhenDisengaged > 0)
                    {
                        // The angle comes from the deterministic random stream once and is held,
                        // so the flank point follows the target's current location at a fixed
                        // bearing and distance.
                        if (m_flankAngle == 0)
                            m_flankAngle = Deterministic.RandomAngle(Deterministic.Key.PATHFIND_MOVE_COVER);
                        Vector2 flankLocation = targetThing.getLocation();
                        targetLocation = Functions.shift(flankLocation, m_flankAngle, Data.FlankDistanceWhenDisengaged);
                    }
                }
            }

            return targetLocation;
        }

        /// <summary>
        /// Returns FOUND when a waypoint was set and DID_NOT_TRY when already close enough. It
        /// returns NOT_FOUND when no waypoints came back, which also covers Pathfinder's
        /// ALREADY_GOOD, since that leaves the list empty.
        /// </summary>
        public override Result findPath(Unit owner, float elapsedSeconds)
        {
            Target target = owner.AI.getMoveTarget();
            Vector2 targetLocation = findTargetLocation(target);

            // With one waypoint left, FinishAtGoal makes that waypoint track the moving target on
            // each call without a full repath.
            if (m_moveList.Count == 1 && Data.FinishAtGoal)
                m_moveList[0] = targetLocation;

            //If goal location is similar to last path, then just set next destination
            float dist;
            // The path is reused while the goal has moved less than RepathTargetMoveDistance since
            // it was built; e.g. with a distance of 32, a 20-unit move compares 400 < 1024, so the
            // path is kept.
            if (m_moveList.Count > 0)
            {
                dist = Functions.distanceSqrd(m_prevGoalLocation, targetLocation);
                if (dist < Functions.sqr(Data.RepathTargetMoveDistance))
                {
                    setNextDestination(owner);
                    return Result.FOUND;
                }
            }

            //Check to see if we're in position to attack, in which case there's no path that we need.
            float successDistance = owner.Arsenal.getMaxRange();
            // Success distance starts at the arsenal's max range and is replaced by
            // Data.SuccessDistance when that is set, or else scaled by the attack AI's modifier;
            // the target checks below then override it with fixed radii.
            if (Data.SuccessDistance > 0f)
                successDistance = Data.SuccessDistance;
            else
            {
                AttackAI attackAI = owner.AI.getAttackAI();
                if (attackAI != null)
                    successDistance *= attackAI.getSuccessDistanceModifier();
            }

            // Order matters: HoldAttack beats Precise, which beats being disengaged, which beats
            // retreating.
            if (target.HoldAttack)
                successDistance = 64f;
            else if (target.Precise)
                successDistance = 32f;
            else if (!owner.AI.ShouldEngageTarget)
                successDistance = 48f;
            else if (isRetreating())
                successDistance = 32f;

            // Within the success distance (and with line of sight when required) the unit stops
            // and no path is computed; the stored waypoints are left as they are.
            dist = Functions.distanceSqrd(owner.getLocation(), targetLocation);
            if (dist < Functions.sqr(successDistance) &&
                (!Data.RequiresLoS || owner.hasLineOfSight(targetLocation)))
            {
                owner.StopMoving();
                return Result.DID_NOT_TRY;
            }

            //Calculate a new path
            Pathfinder.Result pathfinderResult = Pathfinder.calcPath(owner, targetLocation, 
                successDistance, Data, m_illegalLocations, m_moveList);

           
            // A failed or backward search drops the flank angle so the next disengaged call picks
            // a new bearing.
            if (pathfinderResult == Pathfinder.Result.NO_PATH ||
                pathfinderResult == Pathfinder.Result.BACKWARD_PROGRESS)
                m_flankAngle = 0f;
                
            //Set the next destination to immediately start moving
            if (m_moveList.Count > 0)
            {
                // The goal is recorded only when waypoints came back, so an empty result is
                // searched again on every call.
                m_prevGoalLocation = targetLocation;
                // freshPath makes setNextDestination consider collapsing the new list to its final
                // point even before the first waypoint is reached.
                setNextDestination(owner, true);
                return Result.FOUND;
            }
            else
            {
                //No path, go straight there
                if (Data.MoveWithoutPath && 
                    targetLocation != Vector2.Zero)
                    owner.MoveInput(targetLocation, includeStopped: true);

                // Only calls that end with no waypoints advance the stuck countdown.
                validateLocation(elapsedSeconds);
                return Result.NOT_FOUND;
            }
        }

        /// <summary>
        /// Requires a non-empty m_moveList, which both callers check. It picks the next waypoint
        /// and pops it once within NodeSuccessDistance. When nothing blocks the move, it shortcuts
        /// straight to the final destination. It then sets a speed of 1 or 0 depending on how long
        /// turning would take.
        /// </summary>
        private void setNextDestination(Unit owner, bool freshPath = false)
        {
            Vector2 nextLocation = m_moveList[m_moveList.Count - 1];

            bool reachedNextNode = Vector2.DistanceSquared(owner.getLocation(), nextLocation)
                < Functions.sqr(Data.NodeSuccessDistance);

            if (freshPath || reachedNextNode)
            {
                // If the popped node was the only one, the list is now empty and the unit keeps
                // heading to that node; the next findPath then builds a new path.
                if (reachedNextNode)
                    m_moveList.RemoveAt(m_moveList.Count - 1);

                if (m_moveList.Count > 0)
                {
                    Vector2 newDestination = m_moveList[0];

                    // Units that ignore obstacles, or that have a clear line to index 0, drop
                    // every intermediate waypoint and keep only the final destination.
                    if (!owner.Data.CollideWithObstacles ||
                        owner.hasLineOfMovement(newDestination))
                    {
                        m_moveList.Clear();
                        m_moveList.Add(newDestination);
                    }

                    nextLocation = m_moveList[m_moveList.Count - 1];
                }

            }

            float speed = 1f;
            float angle = Functions.GetAngle(owner.getLocation(), nextLocation);

            float targetArcDistance = Functions.arcDistance(owner.getAngle(), angle);
            // StopToRotate halts movement until the facing is within 0.0001 of the heading to the
            // waypoint.
            if (Data.StopToRotate && targetArcDistance > .0001f)
                speed = 0f;
            else
            {
                float turnSpeed = owner.GetRotationSpeed();
                float timeToTurn = targetArcDistance / turnSpeed;

                float targetDistance = (float)Functions.distance(owner.getLocation(), nextLocation);
                float moveSpeed = owner.GetSpeed();
                // Example: an arc of 1.5 at rotation speed 3 needs 0.5 s, while 100 units at speed
                // 400 needs 0.25 s; since 0.5 > 0.125, the unit turns in place this frame.
                float timeToMove = targetDistance / moveSpeed;

                //Stop to turn if it'll take more than half the time
                if (timeToTurn > timeToMove * .5)
                    speed = 0f;
            }

            owner.MoveInput(nextLocation, speed, includeStopped: true);
        }

        public override void onDestinationInvalid()
        {
            considerRepath();
        }

        public override void onTargetLost()
        {
            // Clearing first makes the next findPath build a fresh path instead of reusing
            // waypoints laid toward the lost target.
            forceRepath();
            base.onTargetLost();
        }

        private void forceRepath()
        {
            m_moveList.Clear();
        }

        public void considerRepath() //Allows you to time out toleate a short-lived blip
        {
            // MathHelper.Min keeps the earliest report time, so repeated reports do not push the
            // deadline back. Example: first report at 10.0 with a 0.5 timeout; a report at 10.3
            // waits, and one at 10.6 clears the list and the pending time.
            m_considerRepathTime = MathHelper.Min(m_considerRepathTime, World.ElapsedTime);

            if (World.isTimePast(m_considerRepathTime + Data.RepathTimeout))
            {
                forceRepath();
                m_considerRepathTime = float.MaxValue;
            }
        }

        /// <summary>
        /// Waypoints are absolute positions, so they are translated by the same amount as the
        /// ground to stay on the same spots.
        /// </summary>
        public override void onGroundShift(Vector2 amount)
        {
            for (int i = 0; i < m_moveList.Count; i++)
            {
                Vector2 location = m_moveList[i];
                location = Vector2.Add(location, amount);
                m_moveList[i] = location;
            }
        }

        /// <summary>
        /// Only PlayerUnit targets are looked up; other targets give Vector2.Zero, which
        /// findTargetLocation treats as no result.
        /// </summary>
        private Vector2 findOldTargetLocation(LivingThing targetThing, float timeSinceDisengage)
        {
            PlayerUnit playerThing = targetThing as PlayerUnit;

            if (playerThing == null)
                return Vector2.Zero;

            //Calculate the time where they could see us but we couldn't see them
            float sinceLastSeen = World.ElapsedTime - m_owner.AI.DisengageTime
                + timeSinceDisengage;

            // Example: current time 20, disengaged at 18, parameter 1.5 asks for the location from
            // 3.5 seconds back.
            return playerThing.GetOldMoveLocation(sinceLastSeen);
        }

        /// <summary>
        /// Puts the goal behind the nearest cover obstacle as seen from the target. It shifts from
        /// the obstacle's center along the target-to-obstacle angle by 60 percent of the obstacle's
        /// width plus 50, so a width of 100 gives 110 units. Returns Vector2.Zero when no obstacle
        /// qualifies.
        /// </summary>
        private Vector2 findCoverLocation(LivingThing targetThing, float searchDistance)
        {
            Vector2 bestCoverLocation = Vector2.Zero;
            Obstacle obstacleCover = findNearestCover(m_owner.getLocation(), (int)Data.CoverSearchArea);
            if (obstacleCover != null)
            {
                float angle = Functions.GetAngle(targetThing, obstacleCover);
                float dist = ((float)obstacleCover.getArea().Width) * .6f;
                bestCoverLocation = Functions.shift(obstacleCover.getLocation(), angle, dist + 50);
            }

            return bestCoverLocation;
        }

        /// <summary>
        /// Scans obstacles in the camera's expanded area and keeps those that stop projectiles,
        /// deal no collision damage and are not invulnerable. It returns the closest of these by
        /// squared distance, or null if none pass.
        /// </summary>
        private Obstacle findNearestCover(Vector2 location, int searchArea)
        {
            Obstacle best = null;
            float bestDist = float.MaxValue;

            //Only check loaded Obstacles that can block shots
            Rectangle testArea = Camera.GetExpandedArea();
            // The using block disposes the pooled list once the scan ends.
            using (PooledList<Handle> visible = GridManager.GetObstacles(testArea))
            {
                //Loop through each obstacle blocking this one's line of sight and find the nearest
                foreach (Handle handle in visible)
                {
                    Obstacle obstacle = ObstacleManager.Get(handle);

                    if (!obstacle.StopsProjectiles())
                        continue;

                    if (obstacle.Data.CollisionDamage > 0f)
                        continue;

                    if (obstacle.Life.Data.Invulnerable)
                        continue;

                    float dist = Functions.distanceSqrd(obstacle.getLocation(), location);
                    if (dist < bestDist)
                    {
                        best = obstacle;
                        bestDist = dist;
                    }
                }
            }

            return best;
        }
    }
}
