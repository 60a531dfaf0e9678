using System.Collections.Generic;
using FENRELIX.Code.Things;
using Microsoft.Xna.Framework;

namespace FENRELIX
{
    /// <summary>
    /// Spatial grid over the map of the Things whose drawing is cached by area (map areas and
    /// their edges). Marking a Thing re-files it under the cells its area covers.
    /// </summary>
    public static class DrawGridManager
    {
        public const int CellSize = 512;

        private static Rectangle s_area;
        private static readonly Dictionary<Point, List<Thing>> s_cells = new Dictionary<Point, List<Thing>>();
        private static readonly Dictionary<Thing, List<Point>> s_thingCells = new Dictionary<Thing, List<Point>>();

        public static void Initialize(Rectangle mapArea)
        {
            Reset();
            s_area = mapArea;
        }

        public static void Reset()
        {
            s_cells.Clear();
            s_thingCells.Clear();
        }

        public static void MarkForUpdate(Thing thing)
        {
            Remove(thing);
            Rectangle area = Rectangle.Intersect(thing.getArea(), s_area);
            var cells = new List<Point>();
            for (int x = FloorDiv(area.Left); x <= FloorDiv(area.Right); ++x)
            {
                for (int y = FloorDiv(area.Top); y <= FloorDiv(area.Bottom); ++y)
                {
                    var cell = new Point(x, y);
                    List<Thing> things;
                    if (!s_cells.TryGetValue(cell, out things))
                    {
                        things = new List<Thing>();
                        s_cells[cell] = things;
                    }
                    things.Add(thing);
                    cells.Add(cell);
                }
            }
            s_thingCells[thing] = cells;
        }

        /// <summary>
        /// A Thing's groups changed (they decide how it draws); its cells stay as they are.
        /// </summary>
        public static void MarkGroupChanged(Thing thing)
        {
        }

        public static void Remove(Thing thing)
        {
            List<Point> cells;
            if (!s_thingCells.TryGetValue(thing, out cells))
            {
                return;
            }
            foreach (Point cell in cells)
            {
                s_cells[cell].Remove(thing);
            }
            s_thingCells.Remove(thing);
        }

        private static int FloorDiv(int value)
        {
            return value >= 0 ? value / CellSize : (value - CellSize + 1) / CellSize;
        }
    }
}
