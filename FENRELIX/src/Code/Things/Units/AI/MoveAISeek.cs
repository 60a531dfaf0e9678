/*
 * Holds a 16-slot array of positions for a seeking unit and can check whether a location lies
 * within one unit of any stored slot.
 */
using FENRELIX.Code.DataStructures;
using Microsoft.Xna.Framework;

namespace FENRELIX.Code.Things.Units.AI
{
    public class MoveAISeek : MoveAI
    {
        private const int MEMORY_LENGTH = 16;

        private Vector2[] m_recentLocations;
        private int m_currentIndex;

        public MoveAISeek(MoveAIData data, Unit owner) : base(data, owner)
        {
            m_recentLocations = new Vector2[MEMORY_LENGTH];
            m_currentIndex = 0;
        }

        /// <summary>
        /// Compares squared distances against 1 squared, checking all 16 slots on each call.
        /// </summary>
        private bool hasVisitedRecently(Vector2 location)
        {
            for (int i = 0; i < MEMORY_LENGTH; i++)
            {
                float dist = Functions.distanceSqrd(m_recentLocations[i], location);
                if (dist <= Functions.sqr(1f))
                    return true;
            }

            return false;
        }
    }
}
