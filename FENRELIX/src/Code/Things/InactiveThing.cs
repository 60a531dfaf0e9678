/*
 * Holds an animated thing at a fixed location along with an integer id, which stays -1 until the
 * constructor sets it.
 */
using Microsoft.Xna.Framework;

namespace FENRELIX.Code.Things
{
    public class InactiveThing : Thing
    {
        int m_id = -1;

        public InactiveThing(string graphicName, int id, Vector2 location) : base(location)
        {
            setupAnimation(graphicName);
            m_id = id;
        }

        public int getId()
        {
            return m_id;
        }
    }
}
