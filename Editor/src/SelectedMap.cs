/*
 * Keeps one map grabbed for dragging: CalcGrabOffset records the cursor's offset from the map
 * origin, and DragTo reapplies that offset so the map follows the cursor.
 */
using Microsoft.Xna.Framework;

namespace Editor
{
    public sealed class SelectedMap
    {
        public MapEditorData Map { get; private set; }
        public Vector2 GrabOffset { get; private set; }

        public SelectedMap(MapEditorData map)
        {
            Map = map;
            GrabOffset = Vector2.Zero;
        }

        public void CalcGrabOffset(Vector2 grabLocation)
        {
            GrabOffset = new Vector2(grabLocation.X - Map.Origin.X, grabLocation.Y - Map.Origin.Y);
        }

        /// <summary>
        /// Example: with offset (5,10), dragging to (120,30) sets the origin to (115,20); returns
        /// false when the origin is already there.
        /// </summary>
        public bool DragTo(Vector2 newLocation)
        {
            // Ignore fractional part and drag
            var newLoc = (newLocation - GrabOffset).ToPointRounded();
            if (Map.Origin == newLoc)
                return false;

            Map.Origin = newLoc;
            return true;
        }
    }
}
