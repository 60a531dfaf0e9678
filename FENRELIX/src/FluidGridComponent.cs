using System.Collections.Generic;
using FENRELIX.Code.Things;
using Microsoft.Xna.Framework;

namespace FENRELIX
{
    /// <summary>
    /// The trail of grid cells each armed unit has passed through, oldest first. A unit is
    /// tracked from its first weapon change; each frame's mark request records the cell of every
    /// tracked unit that entered a new cell, keeping the last MaxSources cells. Disabled (the intro
    /// map) it records nothing.
    /// </summary>
    public class FluidGridComponent
    {
        public const int CellSize = 64;
        public const int MaxSources = 32;

        private readonly Dictionary<int, Unit> m_units = new Dictionary<int, Unit>();
        private readonly Dictionary<int, Queue<Point>> m_sources = new Dictionary<int, Queue<Point>>();

        public bool Enabled { get; set; }

        public void OnWeaponsChanged(Unit unit)
        {
            m_units[unit.Id] = unit;
            if (!m_sources.ContainsKey(unit.Id))
                m_sources[unit.Id] = new Queue<Point>();
        }

        public void AllDamagingCellsMarkRequested()
        {
            if (!Enabled)
                return;
            foreach (Unit unit in m_units.Values)
            {
                if (unit.IsDisposed)
                    continue;
                Vector2 location = unit.getLocation();
                var cell = new Point((int)System.Math.Floor(location.X / CellSize), (int)System.Math.Floor(location.Y / CellSize));
                Queue<Point> trail = m_sources[unit.Id];
                if (trail.Count > 0 && LastOf(trail) == cell)
                    continue;
                trail.Enqueue(cell);
                if (trail.Count > MaxSources)
                    trail.Dequeue();
            }
        }

        /// <summary>
        /// The centre of the oldest cell of the unit's trail, or its current location when it has
        /// none.
        /// </summary>
        public Vector2 GetOldestSourceLocation(int unitId)
        {
            Queue<Point> trail;
            if (m_sources.TryGetValue(unitId, out trail) && trail.Count > 0)
            {
                Point cell = trail.Peek();
                return new Vector2((cell.X + 0.5f) * CellSize, (cell.Y + 0.5f) * CellSize);
            }
            Unit unit;
            return m_units.TryGetValue(unitId, out unit) ? unit.getLocation() : Vector2.Zero;
        }

        private static Point LastOf(Queue<Point> trail)
        {
            Point last = default(Point);
            foreach (Point p in trail)
                last = p;
            return last;
        }
    }
}
