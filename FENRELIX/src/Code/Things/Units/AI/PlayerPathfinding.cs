using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FENRELIX.Code.DataStructures;

namespace FENRELIX.Code.Things.Units.AI
{
    /// <summary>
    /// Finds the next step for a player unit sent to a point: straight there when the way is
    /// clear, otherwise along a path from the path finder, kept while the goal stays the same.
    /// </summary>
    public class PlayerPathfinding
    {
        private const float NODE_REACHED = 16f;
        private const float GOAL_MOVED = 32f;

        private readonly PlayerUnit m_owner;
        private readonly List<Vector2> m_path = new List<Vector2>();
        private readonly MoveAIData m_moveData;
        private Vector2 m_goal;

        public PlayerPathfinding(PlayerUnit owner)
        {
            m_owner = owner;
            m_moveData = new MoveAIData();
            m_moveData.Name = "PlayerPathfinding";
            m_moveData.NodeDistance = 32f;
            m_moveData.NodeSuccessDistance = NODE_REACHED;
            m_moveData.NodeCountLimit = 400;
            m_moveData.SuccessDistance = NODE_REACHED;
        }

        /// <summary>
        /// The point to move to now on the way to goal (Vector2.Zero for no goal). The path is
        /// worked out again when forced, when the goal moved, or when keepPath is off.
        /// </summary>
        public Vector2 CalcMoveTarget(float elapsedSeconds, Vector2 goal, bool forceReset, bool keepPath)
        {
            if (goal == Vector2.Zero)
            {
                m_path.Clear();
                return Vector2.Zero;
            }
            if (m_owner.hasLineOfMovement(goal))
            {
                m_path.Clear();
                m_goal = goal;
                return goal;
            }
            bool goalMoved = Vector2.Distance(goal, m_goal) > GOAL_MOVED;
            if (forceReset || goalMoved || !keepPath || m_path.Count == 0)
            {
                m_goal = goal;
                m_path.Clear();
                Pathfinder.calcPath(m_owner, goal, m_moveData, null, m_path);
            }
            while (m_path.Count > 0 && Vector2.Distance(m_owner.getLocation(), m_path[m_path.Count - 1]) <= NODE_REACHED)
            {
                m_path.RemoveAt(m_path.Count - 1);
            }
            return m_path.Count > 0 ? m_path[m_path.Count - 1] : goal;
        }

        /// <summary>
        /// The ground moved under the unit: the path moves with it.
        /// </summary>
        public void onGroundShift(Vector2 amount)
        {
            for (int i = 0; i < m_path.Count; i++) m_path[i] += amount;
            m_goal += amount;
        }

        public void DebugDraw()
        {
            if (!ConfigOptions.DrawPlayerPathfinding) return;
            foreach (Vector2 node in m_path) Debug.DrawFadingCircle(node, Color.Cyan, "Path");
        }
    }
}
