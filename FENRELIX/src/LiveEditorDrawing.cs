/*
 * Draws the live editor's overlays on top of the world while editing mode is on and no
 * non-gameplay screen is open. Draw runs one pass in a fixed order: quad-tree debug, sorting
 * issues, selection and hover highlights, attachment arrows, the drag box, light outlines, the
 * ruler and the spawn prompt. DrawGrid is a separate entry point with the same guards. Colours,
 * outlines and labels come from LiveEditor state, and a few static flags switch whole overlays on
 * or off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FENRELIX.Code.GUI;
using FENRELIX.Code.Things;
using FENRELIX.Code.Platform;
using GrapeFruit.Tools.Tools;

namespace FENRELIX
{
    public static class LiveEditorDrawing
    {
        /// <summary>
        /// Panel for the hovered thing's details, drawn in the right-hand column when name-and-id
        /// preview is on.
        /// </summary>
        public static DebugInfoPanel s_debugInfoPanel = new DebugInfoPanel();
        /// <summary>
        /// Reused buffer for attachment index labels. It is filled while arrows are drawn and
        /// cleared in the same pass, so it never carries labels into the next frame.
        /// </summary>
        private static List<LabelInfo> Labels = new List<LabelInfo>(1024);

        public static bool DrawLightOverlay { get; set; }
        public static bool DrawSortingIssues { get; set; }
        public static bool BlockDebugDrawing { get; set; }

        /// <summary>
        /// One queued text label: its string, colour and screen position.
        /// </summary>
        private struct LabelInfo
        {
            public string Label;
            public Color Color;
            public Vector2 Location;
        }

        public static void ToogleDrawSortingIssues()
        {
            DrawSortingIssues = !DrawSortingIssues;           
        }


        /// <summary>
        /// The guards make the whole overlay disappear outside editing mode, over menus, when
        /// blocked, and while any save, thumbnail or time-lapse timer is still above zero.
        /// </summary>
        public static void Draw(IPlatformEffect defaultEffect)
        {
            if (!ConfigOptions.EditingMode) return;
            if (App.GetScreenManager().HasNonGameplayScreen()) return;
            if (BlockDebugDrawing) return;

            if (LiveEditor.SaveTimer > 0 || LiveEditor.ThumbnailTimer > 0 ||
                LiveEditor.TimeLapseTimer > 0) return;


            if (LiveEditor.s_thingQuadTree != null && ConfigOptions.DebugDrawLiveEditorQuadTree)
                LiveEditor.s_thingQuadTree.DebugDraw();

            // Right-hand info column is 480 wide, flush with the screen's right edge and placed
            // below the perf dash warnings; sorting-issue drawing may push it further down by
            // returning a new offset.
            float drawWidth = 480.0f;
            Vector2 offset = new Vector2(GUIConstants.SCREEN_WIDTH - drawWidth, GUIConstants.SCREEN_UR_CORNER.Y + PerfDash.PerfDashWarningsHeight);

            if (DrawSortingIssues)
            {
                offset = World.DebugDrawSorting(defaultEffect, offset);
            }

            // An empty list means no drag box is active; later steps test Count before using it.
            List<Vector2> boundBox = LiveEditor.GetBoundBox();

            float outlineThickness = ConfigOptions.EditorOutlineThickness;
            float outlineThreshold = ConfigOptions.EditorOutlineThreshold;
            bool drawnOutline = false;

            // Things without an animation are skipped because both outline styles and the bounds
            // polygon need Anim.
            foreach (Thing thing in LiveEditor.SelectedThings)
            {
                if (thing.Anim == null)
                    continue;

                // Records that the hover candidate is already selected, so the hover branch below
                // does not draw it a second time.
                if (thing == LiveEditor.ClosestPossibleSelection)
                    drawnOutline = true;

                // Colour precedence follows assignment order: yellow, or blue with two or more
                // group names; red if the map thing is inactive; purple if a deselect box contains
                // its selection point, which beats both.
                Color color = thing.getGroupNames().Count >= 2 ? Color.Blue : Color.Yellow;
                if (!thing.MapThing.Active)
                    color = Color.Red;

                if (boundBox.Count > 0 && LiveEditor.DeselectBoundBox && PolygonHelpers.PointInPolygon(boundBox, LiveEditor.GetSelectionLocation(thing)))
                    color = Color.Purple;

                // Falls back to the bounds polygon when the thing asks for it, is not physically
                // visible, or has a zero start or end scale; otherwise it is highlighted or
                // outlined, depending on the config option.
                if (thing.m_thingData.EditorOutlineDrawBounds ||
                    !thing.IsPhysicallyVisible() || thing.Anim.Data.StartScale == 0 || thing.Anim.Data.EndScale == 0)
                {
                    DrawBoundsPolygon(thing, color);
                }
                else
                {
                    if (ConfigOptions.EditorSelectionAsHighlight)
                        thing.DrawHighlight(color);
                    else
                        thing.DrawOutline(color, outlineThickness, outlineThreshold);
                }

                // Shows the most recent property edit under the thing. Values that parse as float
                // are rounded to two places, so "3.14159" becomes "3.14"; anything else is shown
                // as its ToString text.
                Tuple<string, object> lastValueChanged;
                if (LiveEditor.LastValueChanged.TryGetValue(thing.Id, out lastValueChanged))
                {
                    object val = lastValueChanged.Item2;
                    string s = val.ToString();
                    float f;
                    if (float.TryParse(s, out f))
                    {
                        s = Math.Round(f, 2).ToString();
                    }

                    string str = lastValueChanged.Item1 + " = " + s;
                    // Starts 20 px below the thing's screen position; DrawInfo advances this
                    // offset after drawing.
                    Vector2 textOffset = new Vector2(0, 20);
                    DrawInfo(thing, str, ref textOffset);
                }
            }

            // A drag box in select mode previews every thing inside it in lighter colours.
            // Otherwise only the single closest hover candidate is previewed.
            if (boundBox.Count > 0 && !LiveEditor.DeselectBoundBox)
            {
                var possibleSelections = LiveEditor.GetPossibleSelections(boundBox);
                foreach (Thing thing in possibleSelections)
                {
                    // Same precedence as for selected things, using pink or light blue, and pale
                    // violet red for inactive things.
                    Color color = thing.getGroupNames().Count >= 2 ? Color.LightBlue : Color.Pink;
                    if (!thing.MapThing.Active)
                        color = Color.PaleVioletRed;

                    if (thing.m_thingData.EditorOutlineDrawBounds ||
                    !thing.IsPhysicallyVisible() || thing.Anim.Data.StartScale == 0 || thing.Anim.Data.EndScale == 0)
                    {
                        DrawBoundsPolygon(thing, color);
                    }
                    else
                    {
                        if (ConfigOptions.EditorSelectionAsHighlight)
                            thing.DrawHighlight(color);
                        else
                            thing.DrawOutline(color, outlineThickness, outlineThreshold);
                    }
                }
            }
            else if(LiveEditor.ClosestPossibleSelection != null)
            {
                if (!drawnOutline && LiveEditor.ClosestPossibleSelection.Anim != null)
                {
                    Color possibleColor = LiveEditor.ClosestPossibleSelection.getGroupNames().Count >= 2 ? Color.LightBlue : Color.Pink;

                    if (!LiveEditor.ClosestPossibleSelection.MapThing.Active)
                        possibleColor = Color.PaleVioletRed;

                    if (LiveEditor.ClosestPossibleSelection.m_thingData.EditorOutlineDrawBounds ||
                        !LiveEditor.ClosestPossibleSelection.IsPhysicallyVisible() || LiveEditor.ClosestPossibleSelection.Anim.Data.StartScale == 0 || LiveEditor.ClosestPossibleSelection.Anim.Data.EndScale == 0)
                    {
                        DrawBoundsPolygon(LiveEditor.ClosestPossibleSelection, possibleColor);
                    }
                    else
                    {
                        if (ConfigOptions.EditorSelectionAsHighlight)
                            LiveEditor.ClosestPossibleSelection.DrawHighlight(possibleColor);
                        else
                            LiveEditor.ClosestPossibleSelection.DrawOutline(possibleColor, outlineThickness, outlineThreshold);
                    }



                    // Debug aid: traces the candidate's bounds polygon including children in
                    // green-yellow, closing the loop with the modulo index.
                    if (ConfigOptions.DebugDrawLiveEditorQuadTree)
                    {
                        Thing thing = LiveEditor.ClosestPossibleSelection;
                        List<Vector2> drawBoundsPolygonWithChildren = LiveEditor.GetDrawBoundsPolygonWithChildren(thing.Anim);
                        for (int i = 0; i < drawBoundsPolygonWithChildren.Count; i++)
                        {
                            Vector2 point = drawBoundsPolygonWithChildren[i];
                            Vector2 pointB = drawBoundsPolygonWithChildren[(i + 1) % drawBoundsPolygonWithChildren.Count];
                            DrawManager.DrawLine(Camera.WorldToScreenParallax(point, thing.GetParallaxAmount()), Camera.WorldToScreenParallax(pointB, thing.GetParallaxAmount()), 2, Color.GreenYellow);
                        }
                    }
                }

                // The name and id label and the info panel are tied to the hover candidate, even
                // when it is already selected.
                if (ConfigOptions.EditorPreviewNameAndId)
                {
                    string str = LiveEditor.ClosestPossibleSelection.GetName() + " (" + LiveEditor.ClosestPossibleSelection.Id + ")";
                    Vector2 textOffset = Vector2.Zero;
                    DrawInfo(LiveEditor.ClosestPossibleSelection, str, ref textOffset);
                    s_debugInfoPanel.Draw(LiveEditor.ClosestPossibleSelection, offset, drawWidth);
                }
            }

            if (ConfigOptions.AttachmentMode)
            {
                #region ATTACHMENT LINES

                // For each active obstacle on screen, draws an arrow from each child to its parent
                // and labels it with the child's index in the parent's list. The arrow is drawn if
                // either end is visible.
                foreach (Thing thing in World.s_activeThings.Values)
                {
                    Obstacle parentObstacle = thing as Obstacle;
                    if (parentObstacle != null)
                    {
                        if (Camera.GetArea().Intersects(thing.GetDrawBoundsWithParallax()))
                        {
                            for (int i = 0; i < parentObstacle.Children.Count; i++)
                            {
                                Handle childHandle = parentObstacle.Children[i];
                                Obstacle childObstacle = ObstacleManager.Get(childHandle);
                                if (childObstacle != null)
                                {
                                    if (childObstacle.MapThing.Visible || parentObstacle.MapThing.Visible)
                                    {
                                        Vector2 childLoc = LiveEditor.GetSelectionLocation(childObstacle);
                                        childLoc = Camera.WorldToScreenParallax(childLoc, childObstacle.GetParallaxAmount());
                                        Vector2 parentLoc = LiveEditor.GetSelectionLocation(parentObstacle);
                                        parentLoc = Camera.WorldToScreenParallax(parentLoc, parentObstacle.GetParallaxAmount());
                                        DrawArrow(childLoc, parentLoc, Microsoft.Xna.Framework.Color.LightBlue);
                                        // The label sits three quarters of the way from child to
                                        // parent, next to the arrowhead, nudged 20 px right and 20
                                        // times zoom upward.
                                        Labels.Add(new LabelInfo { Label = i.ToString(), Color = Microsoft.Xna.Framework.Color.LightBlue, Location = Vector2.Lerp(childLoc, parentLoc, 0.75f) + new Vector2(20, -20 * Camera.Zoom) } );
                                    }
                                }
                            }
                        }
                    }
                }

                // Labels are drawn only after every arrow, so no later arrow covers the text.
                foreach (LabelInfo labelInfo in Labels)
                    DebugGui.DrawString(labelInfo.Label, labelInfo.Location, labelInfo.Color);

                Labels.Clear();

                //current drag
                if (LiveEditor._attachmentModePreviewing)
                {
                    foreach (Thing thing in LiveEditor.SelectedThings)
                    {
                        Vector2 loc = LiveEditor.GetSelectionLocation(thing);
                        loc = Camera.WorldToScreenParallax(loc, thing.GetParallaxAmount());
                        DrawArrow(loc, CursorManager.GetActiveCursor().Location, Color.HotPink);
                    }
                }
                #endregion
            }

            // Outlines the drag box edge by edge, wrapping from the last point to the first. It
            // uses half-alpha blue, or medium purple in deselect mode.
            if (boundBox.Count > 0)
            {
                
                Color boundBoxColor = Functions.getColor(Color.Blue, 0.5f);
                if (LiveEditor.DeselectBoundBox)
                    boundBoxColor = Functions.getColor(Color.MediumPurple, 0.5f);

                for (int i = 0; i < boundBox.Count; i++)
                {
                    var point = boundBox[i];
                    var pointB = boundBox[(i + 1) % boundBox.Count];
                    DrawManager.DrawLine(point, pointB, 16, boundBoxColor, false);
                }
            }

            // Light overlay outlines in white every active thing that has a light. Things with no
            // MapThing are skipped.
            if(DrawLightOverlay)
            {
                ICollection<Thing> things = World.s_activeThings.Values;
                foreach (Thing t in things)
                {
                    if (t.MapThing == null)
                        continue;

                    if(t.m_thingData.Light != null)
                    {
                        t.DrawOutline(Color.White, outlineThickness, outlineThreshold);
                    }
                }
            }

			// Draw Measurement Tool
			if ( LiveEditor.RulerStartPoint != Vector2.Zero )
			{
				Vector2 targetPoint = CursorManager.GetActiveCursor().GetWorldLocation();

				DrawManager.DrawLine(LiveEditor.RulerStartPoint, targetPoint, 4.0f / Camera.Zoom, Color.Red, false );

				float distance = Vector2.Distance( LiveEditor.RulerStartPoint, targetPoint );
				// Length is truncated, not rounded: a distance of 123.9 shows as "Length: 123".
				string distanceStr = "Length: " + (int)distance;
				

				DrawManager.StringDrawable stringObj = DrawManager.getStringDrawable();
				stringObj.Color = Color.White;
				stringObj.Font = (SpriteFont)Fonts.GetFont("MonospaceTypewriterBold",20);
				stringObj.Text = new StringBuilder(distanceStr);
				stringObj.Origin = Vector2.Zero;
				stringObj.OutlineThickness = 2;
				stringObj.OutlineColor = Color.Black;
				stringObj.Location = CursorManager.GetActiveCursor().Location + new Vector2( 20, 0 );
				stringObj.ScreenSpace = true;
				DrawManager.DrawString(ref stringObj);
			}
			// Names the asset picked in the swatch next to the cursor while a spawn is pending.
			if ( LiveEditor.SpawnSelected )
			{
				string message = "Click To Place: " + LiveEditorServer.AssetSwatchSelectionName;

				DrawManager.StringDrawable stringObj = DrawManager.getStringDrawable();
				stringObj.Color = Color.White;
				stringObj.Font = (SpriteFont)Fonts.GetFont("MonospaceTypewriterBold",20);
				stringObj.Text = new StringBuilder(message);
				stringObj.Origin = Vector2.Zero;
				stringObj.OutlineThickness = 2;
				stringObj.OutlineColor = Color.Black;
				stringObj.Location = CursorManager.GetActiveCursor().Location + new Vector2( 20, 0 );
				stringObj.ScreenSpace = true;
				DrawManager.DrawString(ref stringObj);
			}
        }


        /// <summary>
        /// Draws diagonal grid lines across the camera area using the same guards as Draw. Start
        /// points are spaced every grid size down a left edge snapped to twice the grid size, and
        /// each start point gets two lines at fixed angles.
        /// </summary>
        public static void DrawGrid()
        {
            if (!ConfigOptions.EditingMode) return;
            if (App.GetScreenManager().HasNonGameplayScreen()) return;
            if (BlockDebugDrawing) return;

            if (LiveEditor.SaveTimer > 0 || LiveEditor.ThumbnailTimer > 0 ||
                LiveEditor.TimeLapseTimer > 0) return;

            Color gridColor = Color.BlueViolet;
            Rectangle screen = Camera.GetArea();

            int gridSize = ConfigOptions.EditorGridSize;

            int screenOffset = gridSize * 2;
            // Dividing by zoom makes the lines thinner as zoom grows.
            float gridThickness = 1 / Camera.Zoom;
            Point min = new Point(screen.X - screenOffset, screen.Y - screenOffset);
            // Integer division snaps to a multiple of screenOffset toward zero. With gridSize 32,
            // screenOffset is 64: screen.X 100 gives 36 and then 0, while screen.X -100 gives -164
            // and then -128.
            min.X = (min.X / screenOffset) * screenOffset;
            min.Y = (min.Y / screenOffset) * screenOffset;

            Point max = new Point(screen.Right - screenOffset, screen.Top - screenOffset);
            max.X = ((max.X / screenOffset) * screenOffset) + screenOffset;
            max.Y = ((max.Y / screenOffset) * screenOffset) + screenOffset;


            // Extra rows above and below let the diagonals cover the corners. With screenOffset
            // 64, height 720 and zoom 1, this gives 1568, already a multiple of 32.
            int extra = (int)((screenOffset + screen.Height) * MathHelper.Max(1, Camera.Zoom) * 2) / gridSize * gridSize;
            // Lines are made long enough to cross the whole view from the left edge.
            float lineLength = ((extra + screenOffset + GUIConstants.SCREEN_WIDTH + GUIConstants.SCREEN_HEIGHT + (screen.Width + screen.Height)) / Camera.Zoom);
            for (int y = min.Y - extra; y < max.Y + extra; y += gridSize)
            {
                Vector2 start = new Vector2(min.X, y);

                DrawManager.DrawLine(start, 0.4636476f, lineLength, gridThickness, gridColor, false);
                DrawManager.DrawLine(start, 5.819538f, lineLength, gridThickness, gridColor, false);


            }
        }

        /// <summary>
        /// Draws the thing's bounds polygon with its children in screen space, using the thing's
        /// parallax. Consecutive points are joined and the last wraps back to the first.
        /// </summary>
        private static void DrawBoundsPolygon(Thing thing, Color color)
        {
            if (thing.Anim == null)
                return;

            List<Vector2> polygon = LiveEditor.GetDrawBoundsPolygonWithChildren(thing.Anim);
            for (int i = 0; i < polygon.Count; i++)
            {
                Vector2 point = polygon[i];
                Vector2 pointB = polygon[(i + 1) % polygon.Count];
                DrawManager.DrawLine(Camera.WorldToScreenParallax(point, thing.GetParallaxAmount()), 
                    Camera.WorldToScreenParallax(pointB, thing.GetParallaxAmount()), 2, color);
            }
        }

        /// <summary>
        /// Draws white outlined text centred horizontally on the thing's screen position plus
        /// offset. It then moves offset down by the text height plus the font's line spacing, so
        /// repeated calls with the same offset stack lines downward. A null thing draws nothing and
        /// leaves offset unchanged.
        /// </summary>
        public static void DrawInfo(Thing thing, String text, ref Vector2 offset)
        {
            if (thing == null)
                return;

            DrawManager.StringDrawable stringObj = DrawManager.getStringDrawable();
            SpriteFont font = Fonts.GetSpriteFont(Fonts.GetFont("MonospaceTypewriterBold", 20));
            Vector2 sizeOfText = font.MeasureString(text);
            stringObj.Font = font;
            stringObj.Text = new StringBuilder(text);
            stringObj.Origin = new Vector2(sizeOfText.X / 2.0f, 0);
            stringObj.OutlineThickness = 2;
            stringObj.OutlineColor = Color.Black;
            stringObj.Location = Camera.WorldToScreenParallax(thing.Location, thing.GetParallaxAmount()) + offset;
            stringObj.Color = Color.White;
            stringObj.ScreenSpace = true;
            DrawManager.DrawString(ref stringObj);
            offset.Y += sizeOfText.Y + font.LineSpacing;
        }

        /// <summary>
        /// Draws a line with an arrowhead three quarters of the way along it, pointing toward
        /// endPoint. Its thickness is 4 times zoom.
        /// </summary>
        private static void DrawArrow(Vector2 startPoint, Vector2 endPoint, Color color)
        {
            float sizeOfArrow = 4 * Camera.Zoom;

            DrawManager.DrawLine(startPoint, endPoint, sizeOfArrow, color);


            Vector2 origin = Vector2.Lerp(startPoint, endPoint, 0.75f);
            float angle = Functions.GetAngle(startPoint, endPoint);

            float distance = Vector2.Distance(startPoint, endPoint);
            // Head sides are 20% of the line length but at least 16: a 200-long arrow gets 40, a
            // 50-long one gets 16.
            float lineLength = MathHelper.Max(16, distance * 0.2f);


            // The sides point back from the direction of travel, 30 degrees either side of it.
            Vector2 side1 = Functions.shift(origin, angle + (float)Math.PI + (float)Math.PI / 6f, lineLength);
            DrawManager.DrawLine(origin, side1, sizeOfArrow, color);

            Vector2 side2 = Functions.shift(origin, angle + (float)Math.PI - (float)Math.PI / 6f, lineLength);
            DrawManager.DrawLine(origin, side2, sizeOfArrow, color);
        }
    }
}
