/*
 * Runs a weighted A* search from a unit toward a goal over a lattice of six step offsets scaled by
 * the move data's NodeDistance, returning a result code and filling a waypoint list. The queue,
 * back-link dictionary and offset arrays are static and cleared at the start of every calcPath. So
 * only one search can be in progress, and buildMoveList must read the back-links before the next
 * search begins. A search ends on reaching the goal or its success radius, on exhausting a
 * forward, travel or node budget, or when the queue empties. SmoothPath separately shortens a
 * waypoint list by skipping points the mover can pass directly, and endFrame resets per-frame
 * statistics.
 */
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.Helpers;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace FENRELIX.Code.Things.Units.AI
{
    public static class Pathfinder
    {
        /// <summary>
        /// Used both as the default success radius for the shorter calcPath overload and as the
        /// initial capacity of the back-link dictionary.
        /// </summary>
        private const int DEFAULT_SUCCESS_DISTANCE = 64;
        private const int MAX_QUEUE_SIZE = 512;
        /// <summary>
        /// Each expanded node gets six neighbours; see the offset setup in calcPath.
        /// </summary>
        private const int OFFSET_COUNT = 6;

        // A* 
        private static PriorityQueue<PathfinderNode> m_priorityQueue;
        /// <summary>
        /// Maps each reached position to the node it was reached from; the start maps to itself,
        /// which is how buildMoveList knows where to stop.
        /// </summary>
        private static Dictionary<PathfinderNode, PathfinderNode> m_cameFrom;
        private static Vector2[] m_floatOffsets;
        /// <summary>
        /// Rounded integer forms of m_floatOffsets, rebuilt on every calcPath because they depend
        /// on that call's NodeDistance.
        /// </summary>
        private static Point[] m_offsets;
        /// <summary>
        /// Rounded lengths of the offsets, used as integer travel costs.
        /// </summary>
        private static int[] m_stepSizes;

        //A* Performance stats
        private static int s_numCalls = 0;
        /// <summary>
        /// Per-frame failure statistics, cleared by endFrame.
        /// </summary>
        private static int s_numTotalFailures = 0;
        private static int s_totalFailureNodesTested = 0;
        private static int s_numPartialFailures = 0;
        private static int s_partiallFailureNodesTested = 0;

        /// <summary>
        /// Weights the distance-to-goal term by 11/10 in integer math, favouring nodes nearer the
        /// goal over strictly shortest routes: 300 units to go counts as 330.
        /// </summary>
        private static int GREED_NUMERATOR = 11;
        private static int GREED_DENOMINATOR = 10;

        static Pathfinder()
        {
            m_priorityQueue = new PriorityQueue<PathfinderNode>(MAX_QUEUE_SIZE);
            m_cameFrom = new Dictionary<PathfinderNode, PathfinderNode>(DEFAULT_SUCCESS_DISTANCE);
            m_offsets = new Point[OFFSET_COUNT];
            m_floatOffsets = new Vector2[OFFSET_COUNT];
            m_stepSizes = new int[OFFSET_COUNT];
        }

        //Resets internal memory to make sure we start a path effectively anew
        public static void reset()
        {
            // calcPath also clears this state itself before each search.
            resetMemory();
        }

        private static void resetMemory()
        {
            m_priorityQueue.clear();
            m_cameFrom.Clear();
        }

        public static void calcPath(Unit unit, Vector2 goal, MoveAIData moveData, List<Vector2> avoidLocations, List<Vector2> moveList)
        {
            // Uses the 64-unit default success radius and discards the result code.
            calcPath(unit, goal, DEFAULT_SUCCESS_DISTANCE, moveData, avoidLocations, moveList);
        }

        public static void endFrame(bool isWorst)
        {
            // Clears the per-frame call and failure counters.
            s_numCalls = 0;

            s_numTotalFailures = 0;
            s_totalFailureNodesTested = 0;
            s_numPartialFailures = 0;
            s_partiallFailureNodesTested = 0;
        }

        public enum Result
        {
            ALREADY_GOOD = 0,
            COMPLETE_PATH = 1,
            FORWARD_PROGRESS = 2,
            BACKWARD_PROGRESS = 3,
            NO_PATH = 4
        }

        /// <summary>
        /// Clears moveList and the shared search state, then searches. ALREADY_GOOD means the unit
        /// already lies within the success distance (with line of sight if required), and moveList
        /// stays empty. COMPLETE_PATH means it reached the goal or its radius. FORWARD_PROGRESS or
        /// BACKWARD_PROGRESS mark a partial path cut off by a budget. NO_PATH comes with an empty
        /// list. Every outcome except NO_PATH reports onPathfindSuccess to the unit's AI.
        /// </summary>
        public static Result calcPath(Unit unit, Vector2 goal, float successDistanceF, MoveAIData moveData, List<Vector2> avoidLocations, List<Vector2> moveList)
        {
            using (new ProfileZone(ProfileZone.PathFinding))
            {
                s_numCalls++;

                int nodesTested = 0;
                resetMemory();
                moveList.Clear();

                if (ConfigOptions.DrawPlayerPathfinding)
                    Debug.DrawFadingCircle(goal, Color.Orange, "Goal");

                // The goal is rounded to a whole point; a dequeued node landing exactly on it ends
                // the search.
                Point goalPosition = goal.ToPointRounded();
                Vector2 startPosition = unit.getLocation();
                float distF = Functions.distance(startPosition, goal);
                // Distances are truncated to int, so 99.9 becomes 99, and the success test uses a
                // truncated radius as well.
                int distanceToGo = (int)distF;
                int numConsideredSuccessF = (int)successDistanceF;
                if (distanceToGo < numConsideredSuccessF && (!moveData.RequiresLoS || unit.hasLineOfSight(goal)))
                {
                    unit.AI.onPathfindSuccess();
                    return Result.ALREADY_GOOD;
                }

                //Node cost is distance + how far away from goal
                //Insert the start node
                PathfinderNode startNode = new PathfinderNode()
                {
                    position = startPosition.ToPointRounded(),
                    distSoFar = 0,
                    distToGoal = distanceToGo
                };
                // The start goes in with only the weighted heuristic as its priority and is linked
                // to itself as the end of every back-link chain.
                m_priorityQueue.insert(startNode, distanceToGo * GREED_NUMERATOR / GREED_DENOMINATOR);
                m_cameFrom[startNode] = startNode;

                //Remember this node if we fail
                PathfinderNode onFailBestNode = startNode;
                // Closest approach to the goal so far; used instead of the stopping node when
                // OnFailBehavior is RETREATING.
                int onFailBestDist = distanceToGo;

                //Setup offsets
                float minDist = moveData.NodeDistance;
                float maxDist = moveData.NodeDistance * 2f;
                // Six neighbours: four diagonals twice as wide as tall and two straight vertical
                // steps. Example: NodeDistance 20 gives (±40, ±20) and (0, ±40), with rounded step
                // costs 45 and 40.
                m_floatOffsets[0] = new Vector2(maxDist, minDist);
                m_floatOffsets[1] = new Vector2(-maxDist, minDist);
                m_floatOffsets[2] = new Vector2(maxDist, -minDist);
                m_floatOffsets[3] = new Vector2(-maxDist, -minDist);
                m_floatOffsets[4] = new Vector2(0f, maxDist);
                m_floatOffsets[5] = new Vector2(0f, -maxDist);

                for (int i = 0; i < OFFSET_COUNT; i++)
                {
                    // Rounding the Euclidean length away from zero gives the integer cost added to
                    // distSoFar for that step.
                    m_stepSizes[i] = (int)System.Math.Round(m_floatOffsets[i].Length(), MidpointRounding.AwayFromZero);
                    m_offsets[i] = m_floatOffsets[i].ToPointRounded();
                }

                //Find out limits for how far forward and back we can go

                float pathfinderBonus = World.getMap().Data.PathfinderBonus;
                // The map's PathfinderBonus scales the look-ahead: 400 with a bonus of 1.5 allows
                // 600 units of travel.
                int maxForwardDistance = (int)(moveData.LookAheadDistance * pathfinderBonus);
                int maxBackwardDistance = (int)(moveData.LookBehindDistance * pathfinderBonus);

                // A node farther from the goal than the start distance plus this allowance ends
                // the search as backward progress; e.g. 500 to go plus 600 gives 1100.
                int forwardLimit = distanceToGo + maxForwardDistance;
                int nodeCountLimit = moveData.NodeCountLimit;

                LivingThing targetThing = unit.GetTargetThing();
                using (CollisionParameters params_ = unit.CreatePathCollisionParameters())
                {
                    while (!m_priorityQueue.isEmpty())
                    {
                        PathfinderNode node = m_priorityQueue.remove().Element;
                        // Every dequeued node counts toward NodeCountLimit, including ones later
                        // dropped as off camera or invalid.
                        nodesTested++;

                        Point nodePoint = node.position;
                        if (nodePoint == goalPosition)
                        {
                            unit.AI.onPathfindSuccess();
                            buildMoveList(node, moveList, moveData.SkippedNodeLimit);
                            return Result.COMPLETE_PATH;
                        }

                        Vector2 nodeLocation = nodePoint.ToVector2();

                        // With StayOnCamera set, off-camera nodes are dropped without expanding
                        // their neighbours.
                        if (moveData.StayOnCamera && !Camera.contains(nodeLocation))
                            continue;

                        DestinationStatus result = DestinationStatus.Valid;
                        // The start node (distSoFar 0) is not checked, since the unit already
                        // stands there; an invalid node is not expanded further.
                        if (node.distSoFar > 0)
                            result = unit.IsDestinationValidPath(params_, nodeLocation, targetThing);

                        if (result != DestinationStatus.Valid)
                            DebugDrawNode(nodeLocation, false, nodesTested);
                        else
                        {
                            // Debug drawing only: nodes within AvoidLocationDistance of an avoid
                            // location get a red mark, then every valid node gets a green one.
                            if (ConfigOptions.DrawPlayerPathfinding)
                            {
                                foreach (Vector2 av in avoidLocations)
                                {
                                    if (!Functions.withinDistance(nodeLocation, av, moveData.AvoidLocationDistance))
                                        continue;

                                    DebugDrawNode(nodeLocation, false, nodesTested);
                                }

                                DebugDrawNode(nodeLocation, true, nodesTested);
                            }

                            //Next see if we're close enough to our goal
                            int distanceToGoal = node.distToGoal;
                            // The success radius is reached, with line of sight from this node to
                            // the goal when RequiresLoS is set.
                            if (distanceToGoal <= numConsideredSuccessF &&
                                (!moveData.RequiresLoS || unit.hasLineOfSight(nodeLocation, goal)))
                            {
                                //Follow the history
                                if (moveData.FinishAtGoal)
                                {
                                    // FinishAtGoal appends a synthetic node on the rounded goal,
                                    // linked back to this node, so the waypoint list ends exactly
                                    // at the goal rather than at the node within range.
                                    PathfinderNode newNode = new PathfinderNode();
                                    newNode.position = goalPosition;
                                    m_cameFrom[newNode] = node;
                                    node = newNode;
                                }

                                buildMoveList(node, moveList, moveData.SkippedNodeLimit);
                                unit.AI.onPathfindSuccess();
                                return Result.COMPLETE_PATH;
                            }

                            //Determine if we are allowed to continue
                            Result tryResult = Result.NO_PATH;

                            //Stop trying if they've gone too far forward, not that they shouldn't likely would never try to go forward that far
                            if (distanceToGoal > forwardLimit)
                                tryResult = Result.BACKWARD_PROGRESS;
                            //Keep trying to hit our goal while we have a good node budget left
                            else if ((node.distSoFar) >= maxForwardDistance ||
                                nodesTested >= nodeCountLimit)
                            {
                                //If though we're further away than when we started, then return backwards progress
                                if (distanceToGoal > distanceToGo)
                                    tryResult = Result.BACKWARD_PROGRESS;
                                else
                                    tryResult = Result.FORWARD_PROGRESS;
                            }

                            // Any budget hit returns the partial path now. Example: starting 500
                            // away and stopping at a node 520 away gives BACKWARD_PROGRESS, while
                            // stopping at 480 gives FORWARD_PROGRESS.
                            if (tryResult != Result.NO_PATH)
                            {
                                if (tryResult == Result.BACKWARD_PROGRESS)
                                {
                                    s_numPartialFailures++;
                                    s_partiallFailureNodesTested += nodesTested;
                                }

                                //If so, then build it and return it
                                buildMoveList(moveData.OnFailBehavior == OnFailBehavior.RETREATING ? onFailBestNode : node,
                                    moveList, moveData.SkippedNodeLimit);
                                unit.AI.onPathfindSuccess();
                                return tryResult;
                            }

                            //Remember if this is the best we find
                            if (distanceToGoal < onFailBestDist)
                            {
                                // Updated after the budget checks, so onFailBestNode holds the
                                // best node among those expanded before the stopping one.
                                onFailBestDist = distanceToGoal;
                                onFailBestNode = node;
                            }

                            //Calculate more nodes to test
                            for (int i = 0; i < m_offsets.Length; i++)
                            {
                                // Node equality uses position only, so the lookup below finds any
                                // earlier visit to this point whatever its costs.
                                Point newPoint = nodePoint + m_offsets[i];

                                PathfinderNode newNode = new PathfinderNode();
                                newNode.position = newPoint;
                                newNode.distSoFar = node.distSoFar + m_stepSizes[i];

                                if (m_cameFrom.TryGetValue(newNode, out PathfinderNode previousNode))
                                {
                                    // A position already reached with an equal or shorter
                                    // distSoFar is not queued again; the self-linked start has
                                    // distSoFar 0, so it is never re-queued.
                                    if (newNode.distSoFar >= previousNode.distSoFar)
                                        continue;
                                }

                                Vector2 newLocation = newPoint.ToVector2();
                                int distToGoal = (int)Functions.distance(newLocation, goal);
                                // Priority is the weighted distance to goal plus the parent's
                                // distSoFar; e.g. 300 to go with a parent at 90 gives 330 + 90 =
                                // 420.
                                int cost = distToGoal * GREED_NUMERATOR / GREED_DENOMINATOR + node.distSoFar;
                                newNode.distToGoal = distToGoal;
                                m_cameFrom[newNode] = node;
                                m_priorityQueue.insert(newNode, cost);
                            }
                        }
                    }//END WHILE
                }

                // Reached only when the queue empties: the search counts as a total failure, the
                // AI is told, and moveList is left empty.
                s_numTotalFailures++;
                s_totalFailureNodesTested += nodesTested;
                unit.AI.onPathfindFail();
                moveList.Clear();
                return Result.NO_PATH;
            }
        }

        /// <summary>
        /// Builds origPos followed by the nodes in reverse, turning buildMoveList's end-first order
        /// into start-to-goal order without changing nodes, then smooths that into outPath.
        /// </summary>
        public static void SmoothPath(Thing mover, Vector2 origPos, List<Vector2> nodes, List<Vector2> outPath)
        {
            s_tempPath.Clear();
            s_tempPath.Add(origPos);
            s_tempPath.AddRange(nodes.Reverse<Vector2>());

            smoothPathHelper(mover, s_tempPath, outPath);
        }

        

        /// <summary>
        /// Scratch list shared across SmoothPath calls and cleared at the start of each one.
        /// </summary>
        private static List<Vector2> s_tempPath = new List<Vector2>(128);

        /// <summary>
        /// Keeps the first and last points, and from each kept point scans forward for the first
        /// point the mover cannot reach in a straight line, keeping the one before it as the next
        /// anchor. Example: A,B,C,D with A to C clear but A to D blocked yields A,C,D. Paths of one
        /// point or fewer are copied as they are, and two points come back unchanged.
        /// </summary>
        private static void smoothPathHelper(Thing mover, List<Vector2> origPath, List<Vector2> newPath)
        {
            newPath.Clear();

            if (origPath.Count <= 1) // Already starting when we should, nothing to do here
            {
                newPath.AddRange(origPath);
                return;
            }

            // Add start location and first real node location
            newPath.Add(origPath[0]);

            int lastVisibleIndex = origPath.Count - 3;
            // sourceIndex jumps to the point just kept; if no blocked point is found, destIndex
            // ends at Count, which makes sourceIndex the last index and ends the loop.
            for (int sourceIndex = 0, destIndex = 0; sourceIndex <= lastVisibleIndex; sourceIndex = destIndex - 1)
            {
                destIndex = sourceIndex + 2;
                for (; destIndex < origPath.Count; destIndex++)
                {
                    if (!mover.hasLineOfMovementAccurate(origPath[sourceIndex], origPath[destIndex]))
                    {
                        newPath.Add(origPath[destIndex - 1]);
                        break;
                    }
                }
            }

            // Always end with goal location.
            newPath.Add(origPath[origPath.Count - 1]);
        }

        /// <summary>
        /// Conditional(DEBUG) removes calls to this method from builds without the DEBUG symbol.
        /// </summary>
        [Conditional("DEBUG")]
        private static void DebugDrawNode(Vector2 location, bool success, int nodesTested)
        {
            if (!ConfigOptions.DrawPlayerPathfinding)
                return;

            Color c = success ? Color.Green : Color.Red;
            Debug.DrawFadingCircle(location, c, nodesTested.ToString());
        }

        /// <summary>
        /// Walks back-links from the end node to the start and records waypoints end-first, so
        /// moves[0] is the path's end and the last element lies nearest the start. The start
        /// position is left out unless the path has no other nodes. A node is kept where the step
        /// direction changes or after skippedNodesLimit straight-line nodes in a row, so a limit of
        /// 0 keeps every node.
        /// </summary>
        private static void buildMoveList(PathfinderNode node, List<Vector2> moves, int skippedNodesLimit)
        {
            moves.Clear();

            Point prev = Point.Zero;
            Point diff = Point.Zero;
            int skippedNodes = 0;
            while (true)
            {
                // The self-linked start node ends the walk.
                PathfinderNode backLink = m_cameFrom[node];
                if (backLink.Equals(node))
                    break;

                if (skippedNodes >= skippedNodesLimit)
                {
                    moves.Add(node.position.ToVector2());
                    skippedNodes = 0;
                }
                else
                {
                    diff = node.position - backLink.position;
                    // Compares this step with the previous one; since prev starts at zero, the
                    // first step is kept whenever its squared length exceeds 1, so the end node is
                    // normally recorded.
                    float dirChange = (prev - diff).LengthSquared();
                    if (dirChange > 1f)
                    {
                        moves.Add(node.position.ToVector2());
                        skippedNodes = 0;
                    }
                    else
                        skippedNodes++;
                }

                // diff is recomputed only in the direction branch, so after a forced keep the next
                // comparison uses the step from before it.
                prev = diff;
                node = backLink;
            }

            // Happens when the end node is the start itself, so the list never holds fewer than
            // one point.
            if (moves.Count == 0)
                moves.Add(node.position.ToVector2());
        }
    }

    /// <summary>
    /// Equality and hashing use position only, so dictionary lookups treat nodes at the same point
    /// as one node regardless of distSoFar or distToGoal.
    /// </summary>
    public struct PathfinderNode : IEquatable<PathfinderNode>
    {
        /// <summary>
        /// Integer travel cost from the start along the recorded route, summed from rounded step
        /// lengths.
        /// </summary>
        public int distSoFar;
        /// <summary>
        /// Truncated straight-line distance from this node to the goal.
        /// </summary>
        public int distToGoal;
        public Point position;

        public bool Equals(PathfinderNode other)
        {
            return other.position == position;
        }

        public override bool Equals(object obj)
        {
            return obj is PathfinderNode && Equals((PathfinderNode)obj);
        }

        public override int GetHashCode()
        {
            return position.GetHashCode();
        }
    }
}
