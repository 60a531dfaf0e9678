using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace FENRELIX.Code.Things
{
    /// <summary>
    /// Keeps the things a player can use (those with an interaction) for area and point lookups.
    /// </summary>
    public static class UseableManager
    {
        private static readonly List<Thing> s_useables = new List<Thing>();

        public static void Initialize(Rectangle mapArea)
        {
            s_useables.Clear();
        }

        public static void Add(Thing thing)
        {
            if (thing.Interaction != null && !s_useables.Contains(thing)) s_useables.Add(thing);
        }

        public static void Remove(Thing thing)
        {
            s_useables.Remove(thing);
        }

        /// <summary>
        /// Useable things whose area or use point lies in area.
        /// </summary>
        public static List<Thing> GetUseable(Rectangle area)
        {
            List<Thing> result = new List<Thing>();
            foreach (Thing thing in s_useables)
            {
                if (thing.IsDisposed) continue;
                Vector2 use = thing.getUseLocation(false);
                if (area.Intersects(thing.getArea()) || area.Contains(use)) result.Add(thing);
            }
            return result;
        }

        /// <summary>
        /// Useable things whose area contains the point or whose use distance reaches it.
        /// </summary>
        public static List<Thing> GetUseable(Vector2 point)
        {
            List<Thing> result = new List<Thing>();
            foreach (Thing thing in s_useables)
            {
                if (thing.IsDisposed) continue;
                if (thing.getArea().Contains(point) ||
                    Functions.distanceSqrd(thing.getUseLocation(false), point) <= Functions.sqr(thing.getUseDistance()))
                {
                    result.Add(thing);
                }
            }
            return result;
        }
    }
}
