/*
 * Wraps a selected map thing together with the offset at which it was grabbed, and moves it to
 * follow the cursor. calcGrabOffset has to run before dragTo, because dragTo subtracts that
 * offset. The target is then adjusted by the current snap mode (orthogonal grid, isometric grid,
 * or snapping against a nearby thing of the same name), and the map is marked unsaved.
 */
using FENRELIX;
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.Things;
using Microsoft.Xna.Framework;
using System;
using static Editor.EditorMain;
using static FENRELIX.Functions;

namespace Editor
{
    /**
     * A SelectedThing is simply a wrapper around a Thing to make hold some information
     * about the selection, like where the user grabbed the thing.
     */
    public class SelectedThing
    {
        public Vector2 GrabOffset { get; set; }

        public SelectedThing(MapThing thing)
        {
            m_thing = thing;
        }

        public void calcGrabOffset(Vector2 grabLocation)
        {
            // Offset from the thing's location to the cursor; keeping it during a drag stops the
            // thing's location from jumping onto the cursor.
            GrabOffset = grabLocation - m_thing.getLocation();
        }

        public void dragTo(Vector2 newLocation)
        {
            // Frozen things ignore drags entirely and do not mark the map unsaved.
            if (m_thing.Frozen)
            {
                return;
            }

            Vector2 finalLocation = Vector2.Zero;

            finalLocation = newLocation - GrabOffset;

            // Stop early if we didn't move
            if (m_thing.getLocation() == finalLocation)
                return;

            var worldAreaBeforeDrag = m_thing.getWorldArea();
            // The world area recentred on the target; only the orthogonal snap uses it, snapping
            // the whole area rather than a single point.
            var worldAreaAfterDrag = FENRELIX.Functions.center(worldAreaBeforeDrag, finalLocation);

            if (m_snapMode == SnapMode.ORTHOGONAL)
            {
                finalLocation = FENRELIX.Functions.snapToOrthogonalGridCenter(worldAreaAfterDrag);
                m_thing.setLocation(finalLocation);
            }
            else if (m_snapMode == SnapMode.ISOMETRIC)
            {
                finalLocation = FENRELIX.Functions.snapToIsometricGridCenter(finalLocation, 256);
                // True when the thing is flipped on exactly one axis; both flips count the same as
                // none when the isometric offset is chosen.
                bool isFlipped = m_thing.FlipHorizontal ^ m_thing.FlipVertical;
                finalLocation = Vector2.Add(finalLocation, TerrainEditor.getIsometricOffset(m_thing.getName(), isFlipped));
                m_thing.setLocation(finalLocation);
            }
            else if (m_snapMode == SnapMode.SELF)
            {
                // find the nearest obstacle of the same name I'm draging.
                // the nearest point on that obstacle to my drag location is will be the new location of my drag location.
                MapThing nearbyThing = MapEditor.getNearbyThing(finalLocation, 200, m_thing.DataType, m_thing.getName(), m_thing);
                if (nearbyThing != null)
                {
                    ObstacleData data = GameDataManager.getObstacleData(nearbyThing.getName());
                    if (data != null && data.ThingData != null)
                    {
                        if (data.ThingData.Points.Count > 0)
                        {
                            Area area = Area.create(nearbyThing.getLocation(), data.ThingData, this, 0);
                            // Scales the obstacle area by the nearby thing's scale, so its edge
                            // midpoints follow that thing's size.
                            area.scale(nearbyThing.Scale);

                            Vector2 newPoint = area.findNearestEdgeMidPoint(finalLocation);
                            Vector2 dif = Vector2.Subtract(newPoint, nearbyThing.getLocation());
                            // Mirrors the nearby thing's location through the edge midpoint:
                            // nearby thing at (0,0) with midpoint (50,0) gives (100,0).
                            Vector2 thingOrigin = newPoint + dif;
                            m_thing.setLocation(thingOrigin);
                        }
                    }
                }
                else
                {
                    m_thing.setLocation(finalLocation);
                }
            }
            else
            {
                // No snapping: the thing's location becomes the cursor minus the grab offset.
                m_thing.setLocation(finalLocation);
            }
            MapEditor.markUnsaved();
        }

        public void move(Vector2 amount)
        {
            // Moves by a relative amount, with no grab offset and no snapping.
            m_thing.move(amount);
            MapEditor.markUnsaved();
        }

        private bool isNearEdge(Vector2 location, Rectangle area, float distance)
        {
            float distToLeft = Math.Abs(location.X - area.X);
            if (distToLeft < distance)
                return true;

            float distToRight = Math.Abs(location.X - (area.X + area.Width));
            if (distToRight < distance)
                return true;

            float distToTop = Math.Abs(location.Y - area.Y);
            if (distToTop < distance)
                return true;

            float distToBot = Math.Abs(location.Y - (area.Y + area.Height));
            if (distToBot < distance)
                return true;

            return false;
        }

        public MapThing getThing()
        {
            return m_thing;
        }

        private MapThing m_thing;
    }
}
