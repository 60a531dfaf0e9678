/*
 * Holds the editor's global selection state: the selected things, the selection that preceded the
 * last clear, and the selected maps. Adding and removing things notifies MapEditor. A drag is
 * calcGrabOffsets, which opens an undo record, followed by repeated dragSelectionTo calls, while
 * move wraps its own undo start and end. It also draws outlines and bounding boxes for the
 * selection, frames or cycles the camera over it, and averages the selected locations. The lists
 * are static and handed out directly, so callers share them.
 */
using Editor;
using FENRELIX;
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.Things;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;
using static FENRELIX.DrawManager;
using static FENRELIX.Functions;
using static Editor.MapThingExtensions;

namespace Editor
{
    public static class SelectionManager
    {
        /// <summary>
        /// Exposes the live list, so a caller that changes it changes the map selection.
        /// </summary>
        public static List<SelectedMap> SelectedMaps
        {
            get
            {
                return s_selectedMaps;
            }
        }

        /// <summary>
        /// Optional thing that the outline draw methods outline in pink at half alpha when the
        /// SelectionPreview setting is on.
        /// </summary>
        public static MapThing SelectionPreview { get; set; }

        /// <summary>
        /// Returns the first selected wrapper in selection order, or null when nothing is selected.
        /// </summary>
        public static SelectedThing getFirstSelectedThing()
        {
            if (m_selectedThings.Count == 0)
            {
                return null;
            }
            return m_selectedThings[0];
        }

        public static MapThing getFirstSelectedMapThing()
        {
            if (m_selectedThings.Count == 0)
            {
                return null;
            }
            return m_selectedThings[0].getThing();
        }

        public static List<SelectedThing> getSelectedThings()
        {
            return m_selectedThings;
        }

        /// <summary>
        /// Skips things already selected, by reference or by ID, yet passes the whole input list to
        /// onThingsSelected.
        /// </summary>
        public static void addThings(List<MapThing> things)
        {
            foreach (MapThing thing in things)
            {
                if (!hasThing(thing))
                {
                    m_selectedThings.Add(new SelectedThing(thing));                                     
                }
            }
            validateIds();
            MapEditor.onThingsSelected(things);
        }

        /// <summary>
        /// Does nothing, not even a notification, when the thing is already selected.
        /// </summary>
        public static void addThing(MapThing thing)
        {
            if (hasThing(thing))
            {
                return;
            }
            m_selectedThings.Add(new SelectedThing(thing));
            validateIds();
            MapEditor.onThingSelected(thing);
        }

        /// <summary>
        /// Maps are compared by reference, and no event is raised for map selection.
        /// </summary>
        public static void AddMap(MapEditorData map)
        {
            if (HasMap(map))
            {
                return;
            }

            s_selectedMaps.Add(new SelectedMap(map));
        }

        static void validateIds()
        {
            HashSet<int> ids = new HashSet<int>();
            foreach (SelectedThing thing in m_selectedThings)
            {
                int id = thing.getThing().getID();
                ids.Add(id);
            }
        }

        static bool HasMap(MapEditorData map)
        {
            return s_selectedMaps.Find(m => m.Map == map) != null;
        }

        /// <summary>
        /// Either the same instance or an equal ID counts as selected, so two distinct things
        /// sharing an ID cannot both be selected.
        /// </summary>
        static bool hasThing(MapThing thing)
        {
            foreach (SelectedThing sthing in m_selectedThings)
            {
                if (sthing.getThing() == thing)
                {
                    return true;
                }
                if (sthing.getThing().getID() == thing.getID())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returning right after Remove keeps the foreach from advancing over the changed list.
        /// Only the first reference match is removed, and nothing is notified if the thing was not
        /// selected.
        /// </summary>
        public static void removeThing(MapThing thing)
        {
            foreach (SelectedThing sthing in m_selectedThings)
            {
                if (sthing.getThing() == thing)
                {
                    m_selectedThings.Remove(sthing);
                    MapEditor.onThingDeselected(thing);
                    return;
                }
            }
        }

        /// <summary>
        /// The break after Remove leaves the inner loop before its enumerator advances.
        /// onThingsDeselected receives the full input list, including things that were not
        /// selected.
        /// </summary>
        public static void removeThings(List<MapThing> things)
        {
            foreach (MapThing thing in things)
            {
                foreach (SelectedThing sthing in m_selectedThings)
                {
                    if (sthing.getThing() == thing)
                    {
                        m_selectedThings.Remove(sthing);
                        break;
                    }
                }
            }
            MapEditor.onThingsDeselected(things);
        }

        /// <summary>
        /// Runs when a map drag begins, so DragTo keeps each map's offset from the cursor; the undo
        /// start is registered after the offsets are set and before anything moves.
        /// </summary>
        public static void CalcMapGrabOffsets(Vector2 grabLocation)
        {
            foreach (var osm in s_selectedMaps)
            {
                osm.CalcGrabOffset(grabLocation);
            }

            UndoManager.RegisterMapMoveStart(s_selectedMaps);
        }

        /// <summary>
        /// Starts a thing drag: stores every grab offset and registers the pre-drag state with the
        /// undo manager.
        /// </summary>
        public static void calcGrabOffsets(Vector2 grabLocation)
        {
            foreach (SelectedThing thing in m_selectedThings)
            {
                thing.calcGrabOffset(grabLocation);
            }
            UndoManager.registerThingChangeStart(m_selectedThings);
        }

        /// <summary>
        /// Uses |= rather than || so every map is dragged even after one reports a change; returns
        /// true if any origin moved.
        /// </summary>
        public static bool DragMapSelectionTo(Vector2 newLocation)
        {
            bool changed = false;
            foreach (var osm in s_selectedMaps)
            {
                changed |= osm.DragTo(newLocation);
            }
            return changed;
        }

        public static void dragSelectionTo(Vector2 newLocation)
        {
            // Held true for the whole move loop and reset before the z pass below.
            MapEditor.SuppressAttachedThingRecalcs = true;

            // Drag everything
            foreach (SelectedThing thing in m_selectedThings)
            {
                var mt = thing.getThing();
                // Only things grabbed at exactly zero offset take the parallax path; their target
                // goes through screen space with the thing's parallax factor before dragTo.
                if (mt.ParallaxAmount != 1 && thing.GrabOffset == Vector2.Zero)
                {
                    // Parallax things are dependent on screen position, but we are grabbing them in world position.
                    // We need to solve so the thing us grabbed in the right place
                    Vector2 screenPosition = worldToScreenLocation(newLocation);
                    Vector2 parallaxWorldPosition = ScreenToWorldParallax(screenPosition, mt.ParallaxAmount);
                    thing.dragTo(parallaxWorldPosition);
                }
                else
                {
                    thing.dragTo(newLocation);
                }
            }

            MapEditor.SuppressAttachedThingRecalcs = false;

            // Now all things are dragged, so it is safe to recalc z shifts from attached things
            foreach (SelectedThing thing in m_selectedThings)
            {
                MapEditor.recalcZFromAttachment(thing.getThing());
            }

            // Recalculate grab offsets, so it is possible to drag things relatively when they are attached to things
            foreach (SelectedThing thing in m_selectedThings)
            {
                // Rebasing the offsets on newLocation makes the next call measure from each
                // thing's current location, after snapping and the z pass.
                thing.calcGrabOffset(newLocation);
            }
        }

        /// <summary>
        /// Nudges every selected thing by the same amount inside one undo record, without grab
        /// offsets or snapping.
        /// </summary>
        public static void move(Vector2 amount)
        {
            UndoManager.registerThingChangeStart(m_selectedThings);
            foreach (SelectedThing thing in m_selectedThings)
            {
                thing.move(amount);
            }
            UndoManager.registerThingChangeEnd();
        }

        /// <summary>
        /// Unlike hasThing, this matches only the same instance, not an equal ID.
        /// </summary>
        public static bool isSelected(MapThing mapThing)
        {
            foreach (SelectedThing thing in m_selectedThings)
            {
                if (thing.getThing() == mapThing)
                {
                    return true;
                }
            }
            return false;
        }

        public static bool IsSelected(MapEditorData map)
        {
            return HasMap(map);
        }

        /// <summary>
        /// Draws each selected thing's world area, converted to screen space, as a yellow
        /// rectangle.
        /// </summary>
        public static void drawBoundBoxes(SpriteBatch spriteBatch)
        {
            foreach (SelectedThing thing in m_selectedThings)
            {
                MapThing mapThing = thing.getThing();

                Color color = Functions.getColor(Color.Yellow, .5f);
                var area = mapThing.getWorldArea().ToRectangleF();
                area = Functions.worldToScreenArea(area);
                DrawManager.DrawRectangle(spriteBatch, area, color);
            }
        }

        /// <summary>
        /// Public and mutable, so the gold default can be changed at runtime; every selected-thing
        /// outline uses it at full alpha.
        /// </summary>
        public static Color OutlineColor = Color.Gold;

        /// <summary>
        /// drawOutline is only called between BeginShader and EndShader for the outline shader in
        /// these three passes.
        /// </summary>
        public static void drawAllOutlines(SpriteBatch spriteBatch)
        {
            DrawManager.BeginShader(Shader.OUTLINE, spriteBatch, .025f, .05f);
            foreach (SelectedThing thing in m_selectedThings)
            {
                MapThing mapThing = thing.getThing();

                // Be consistent with the outline color
                drawOutline(mapThing, spriteBatch, new Color(OutlineColor, 1));
            }

            if (SelectionPreview != null && Editor.Properties.Settings.Default.SelectionPreview)
            {
                drawOutline(SelectionPreview, spriteBatch, new Color(Color.Pink, 0.5f));
            }
            DrawManager.EndShader(Shader.OUTLINE, spriteBatch);
        }

        /// <summary>
        /// Outlines only the selected things drawn with the terrain, either themselves or through
        /// their top parent. drawNonTerrainTileOutlines covers exactly the rest, so the two passes
        /// together cover the whole selection.
        /// </summary>
        public static void drawTerrainTileOutlines(SpriteBatch spriteBatch)
        {
            DrawManager.BeginShader(Shader.OUTLINE, spriteBatch, .025f, .05f);
            foreach (SelectedThing thing in m_selectedThings)
            {
                MapThing mapThing = thing.getThing();

                // Be consistent with the outline color
                if (mapThing.drawWithTerrain() || MapEditor.GetTopParent(mapThing).drawWithTerrain())
                {
                    drawOutline(mapThing, spriteBatch, new Color(OutlineColor, 1));
                }
            }

            // The preview is drawn in both the terrain pass and the non-terrain pass.
            if (SelectionPreview != null && Editor.Properties.Settings.Default.SelectionPreview)
            {
                drawOutline(SelectionPreview, spriteBatch, new Color(Color.Pink, 0.5f));
            }
            DrawManager.EndShader(Shader.OUTLINE, spriteBatch);
        }

        public static void drawNonTerrainTileOutlines(SpriteBatch spriteBatch)
        {
            DrawManager.BeginShader(Shader.OUTLINE, spriteBatch, .025f, .05f);
            foreach (SelectedThing thing in m_selectedThings)
            {
                MapThing mapThing = thing.getThing();

                // Be consistent with the outline color
                if (!mapThing.drawWithTerrain() && !MapEditor.GetTopParent(mapThing).drawWithTerrain())
                {
                    drawOutline(mapThing, spriteBatch, new Color(OutlineColor, 1));
                }
            }

            if (SelectionPreview != null && Editor.Properties.Settings.Default.SelectionPreview)
            {
                drawOutline(SelectionPreview, spriteBatch, new Color(Color.Pink, 0.5f));
            }
            DrawManager.EndShader(Shader.OUTLINE, spriteBatch);
        }

        /// <summary>
        /// Draws nothing while clutter is hidden. Otherwise it multiplies the thing's scale by its
        /// data's averaged scale and adds the data's start angle, converted to radians.
        /// </summary>
        static void drawOutline(MapThing mapThing, SpriteBatch spriteBatch, Color color)
        {
            if (EditorMain.ShouldHideClutter())
            {
                return;
            }

            float scale = mapThing.Scale;
            float angle = MathHelper.ToRadians(mapThing.Angle);
            if (mapThing.ThingData != null)
            {
                scale *= mapThing.ThingData.Scale.GetAverageValue(mapThing.ThingData.MinScale, mapThing.ThingData.MaxScale);
                angle += MathHelper.ToRadians(mapThing.ThingData.StartAngle);
            }

            SpriteEffects effects = mapThing.getSpriteEffects();

            // Animated things are drawn by their animation after the editor scale, angle, flips,
            // location, z and parallax are copied into it. The animation keeps the outline color
            // after drawing, and this path returns before the zoom and Drawable steps below.
            if (mapThing.Anim != null)
            {
                // stop the animation flicker
                mapThing.Anim.stopFlashing();
                mapThing.Anim.setColor(color);

                // use the map editor specific scale and angle values
                mapThing.Anim.setScale(scale);
                mapThing.Anim.setAngle(angle);
                mapThing.Anim.setSpriteEffects(effects);
                mapThing.Anim.setLocation(mapThing.getLocation());
                mapThing.Anim.setZLocation(mapThing.getZLocation());
                mapThing.Anim.setParallax(mapThing.ParallaxAmount);

                // have the animation draw itself
                mapThing.Anim.Draw(spriteBatch);

                return;
            }

            Vector2 drawLocation = mapThing.getDrawLocation();
            // Determine flipping

            if (mapThing.FlipHorizontal)
            {
                effects |= SpriteEffects.FlipHorizontally;
            }

            if (mapThing.FlipVertical)
            {
                effects |= SpriteEffects.FlipVertically;
            }

            // Only the static sprite path multiplies by camera zoom.
            scale *= Camera.Zoom;

            Drawable drawable = new Drawable();
            // Fields not assigned below keep the values getDrawable gave.
            DrawManager.getDrawable(out drawable);

            drawable.Texture = mapThing.Texture;
            drawable.Origin = mapThing.Origin;
            drawable.Color = color;
            drawable.Scale = scale;
            drawable.Rotation = -angle;
            drawable.SpriteEffect = effects;
            drawable.Parallax = mapThing.ParallaxAmount;

            var d = drawLocation;
            drawable.Location = d;
            drawable.LocationZ = mapThing.getZLocation();

            DrawManager.Draw(spriteBatch, ref drawable);
        }

        /// <summary>
        /// Swaps the current and previous selections. The current wrappers are saved, the selection
        /// is cleared with a notification, the previous things are re-added through addThings
        /// (which notifies again), and the saved list becomes the new previous. Calling it twice
        /// brings back the original things in fresh wrappers with zero grab offsets.
        /// </summary>
        public static void restorePrevious()
        {
            // the old previous thing is the current selection
            List<SelectedThing> t = new List<SelectedThing>(m_selectedThings);

            // deselect everything
            m_selectedThings.Clear();
            MapEditor.onSelectionCleared();

            // select the old previous
            var old = m_previousSelection.Select(t2 => t2.getThing());
            addThings(old.ToList());

            // the new previous is the old selection
            m_previousSelection.Clear();
            m_previousSelection.AddRange(t);
        }

        /// <summary>
        /// Unlike clear, this also empties the previous selection and the maps, so restorePrevious
        /// has nothing to bring back.
        /// </summary>
        public static void delete()
        {
            // get rid of all references to the things
            s_selectedMaps.Clear();
            m_previousSelection.Clear();
            m_selectedThings.Clear();
            MapEditor.onSelectionCleared();
        }

        /// <summary>
        /// Touches only the maps; the thing selection and its listeners are left alone.
        /// </summary>
        public static void ClearMaps()
        {
            s_selectedMaps.Clear();
        }

        /// <summary>
        /// The previous selection is overwritten only when something is selected, so clearing an
        /// empty selection keeps the older one for restorePrevious. The cleared notification is
        /// sent either way.
        /// </summary>
        public static void clear()
        {
            if (m_selectedThings.Count > 0)
            {
                m_previousSelection.Clear();
                m_previousSelection.AddRange(m_selectedThings);
                m_selectedThings.Clear();
            }
            MapEditor.onSelectionCleared();
        }

        /// <summary>
        /// Unions the screen areas of all selected things, moves the camera to the world point
        /// under the union's centre, and zooms so the union plus 400 on each dimension fits the
        /// screen.
        /// </summary>
        public static void centerCamera(bool allowZoomIn = true)
        {
            if (m_selectedThings.Count == 0)
            {
                return;
            }

            var areas = m_selectedThings.Select(x => x.getThing().getScreenArea());
            Rectangle total = areas.Aggregate((v, next) =>
            {
                Rectangle result;
                Rectangle.Union(ref v, ref next, out result);
                return result;
            });

            // figure out the correct zoom value to fit everything on the screen
            // first keep the zoom level under the max
            // we dont want to zoom in too far

            Point screenSize = Camera.getScreenSize();
            float newZoom = allowZoomIn ? float.PositiveInfinity : 1;
            // Example: screen 1920x1080 and union 1520x280 give 1920/1920 = 1 and 1080/680 ≈ 1.59,
            // so the zoom is 1. With allowZoomIn false, the start value of 1 caps the zoom;
            // otherwise infinity lets a small selection zoom in.
            newZoom = Math.Min(newZoom, screenSize.X / (float)(total.Width + 400));
            // then make sure everything fits on the screen
            newZoom = Math.Min(newZoom, screenSize.Y / (float)(total.Height + 400));

            // move the camera to the center of the selection
            EditorMain.CameraMoveTo(screenToWorldLocation(total.Center.ToVector2()));
            Camera.zoom(newZoom);
        }

        /// <summary>
        /// Index of the thing last focused by CycleFocus. The start value of -1 makes the first
        /// forward step land on 0, and clearing the selection does not reset it.
        /// </summary>
        private static int s_selectionFocus = -1;

        public static void CycleFocus(bool forward)
        {
            if (m_selectedThings.Count == 0)
            {
                return;
            }

            if (forward)
            {
                s_selectionFocus++;
            }
            else
            {
                s_selectionFocus--;
            }

            // Bounded by wrap to 0..Count-1 before it indexes the list; the camera then moves to
            // the focused thing's location.
            s_selectionFocus = FENRELIX.Functions.wrap(s_selectionFocus, 0, m_selectedThings.Count - 1);

            SelectedThing t = m_selectedThings[s_selectionFocus];
            EditorMain.CameraMoveTo(t.getThing().getLocation());
        }

        /// <summary>
        /// Plain mean of the locations; an empty selection returns zero instead of dividing by a
        /// zero count. Example: (0,0) and (100,50) give (50,25).
        /// </summary>
        public static Vector2 getAverageLocation()
        {
            if (m_selectedThings.Count == 0)
            {
                return Vector2.Zero;
            }

            Vector2 avg = Vector2.Zero;
            foreach (var thing in m_selectedThings)
            {
                avg += thing.getThing().getLocation();
            }

            avg /= m_selectedThings.Count;
            return avg;
        }

        /// <summary>
        /// Same mean, but each thing's z shift is subtracted from its Y before averaging.
        /// </summary>
        public static Vector2 getAverageLocationFlattened()
        {
            if (m_selectedThings.Count == 0)
            {
                return Vector2.Zero;
            }

            Vector2 avg = Vector2.Zero;
            foreach (var thing in m_selectedThings)
            {
                MapThing mapThing = thing.getThing();
                avg += mapThing.getLocation();
                avg.Y -= calcZShift(mapThing.getZLocation());
            }

            avg /= m_selectedThings.Count;
            return avg;
        }

        /// <summary>
        /// Also adds each thing's Offset, multiplied by its Scale, to its location before
        /// averaging.
        /// </summary>
        public static Vector2 getAverageLocationFlattenedWithOffsets()
        {
            if (m_selectedThings.Count == 0)
            {
                return Vector2.Zero;
            }

            Vector2 avg = Vector2.Zero;
            foreach (var thing in m_selectedThings)
            {
                MapThing mapThing = thing.getThing();
                avg += mapThing.getLocation() + mapThing.Offset * mapThing.Scale;
                avg.Y -= calcZShift(mapThing.getZLocation());
            }

            avg /= m_selectedThings.Count;
            return avg;
        }

        /// <summary>
        /// Keeps selection order; index 0 is what the getFirst methods return, and CycleFocus
        /// indexes into this list.
        /// </summary>
        private static List<SelectedThing> m_selectedThings = new List<SelectedThing>();
        /// <summary>
        /// Wrappers from before the last non-empty clear or the last restorePrevious; only
        /// restorePrevious reads them.
        /// </summary>
        private static List<SelectedThing> m_previousSelection = new List<SelectedThing>();
        private static List<SelectedMap> s_selectedMaps = new List<SelectedMap>();
    }
}
