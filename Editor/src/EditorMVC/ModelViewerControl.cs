/*
 * Draws the map editor's viewport into a WinForms graphics control and holds the switches for its
 * overlays. Initialize connects the engine to this control's graphics device, asset manager,
 * fonts, effects, per-layer draw lists, render target manager and bloom and blur components, and
 * it starts a 100 ms timer that keeps invalidating the control. Each Draw resizes the render
 * targets when the viewport changes and has MapEditor refill m_drawLists and m_lights. It then
 * draws layers, terrain and grid, runs bloom and blur, blends lights in and adds editor overlays
 * in several batches before flushing DrawManager and RenderCommands. The helper draw methods read
 * the lists Draw filled in the same frame. The public toggles flip a flag and invalidate, so the
 * next Draw picks the change up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using FENRELIX;
using FENRELIX.Code;
using FENRELIX.Code.DataStructures;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Editor;
using System.Diagnostics;
using FENRELIX.Code.Things;
using FENRELIX.Code.GUI;
using FENRELIX.Rendering;

namespace EditorMVC
{
	/// <summary>
	/// MapEditor and ParentEditor must be assigned before Initialize and Draw run, because both
	/// methods use them without null checks.
	/// </summary>
	public class ModelViewerControl : GraphicsDeviceControl
	{
		/// <summary>
		/// Created in Initialize and handed to AssetManager, through which every later texture,
		/// effect and font lookup in this class goes.
		/// </summary>
		private GameAssetManager m_contentManager;
		public MapEditor MapEditor { get; set; }
		/// <summary>
		/// World-space rectangle drawn as a translucent blue map boundary near the end of the main
		/// pass; it stays empty until setBoundBox is called.
		/// </summary>
		private Rectangle m_boundBox = new Rectangle();
		private TextureHandle m_lowHealthTexture;
		/// <summary>
		/// Passed to Camera.drawVignetteFrame on every visible Draw.
		/// </summary>
		private Effect m_lowHealthEffect;
		private Effect m_doubleShroudEffect;
		private FontHandle StandardFont { get; set; }

		private SpriteBatch spriteBatch { get; set; }
		public EditorMain ParentEditor { get; set; }

		/// <summary>
		/// Elapsed calls Invalidate, which queues a repaint that reaches Draw, so the view keeps
		/// refreshing about ten times a second even without input.
		/// </summary>
		private System.Timers.Timer redrawTimer;

        /// <summary>
        /// Starting at (-1, -1) means the first RecreateBuffers call can never match, because it
        /// raises both sizes to at least 4, so the targets are always built on the first Draw.
        /// </summary>
        private Point m_renderTargetsSize = new Point(-1, -1);
        public FENRELIX.Rendering.RenderTargetManager RenderTargetManager { get; private set; }
        public FENRELIX.Rendering.BlurComponent BlurComponent { get; private set; }
		public FENRELIX.Rendering.BloomComponent BloomComponent { get; private set; }

		/// <summary>
		/// When set, this colour replaces the ambient light Draw would otherwise look up from the
		/// map data at the camera centre.
		/// </summary>
		public Vector3? AmbientOverride { get; set; }

        /// <summary>
        /// True clears each frame to the terrain default colour; false clears to the current map's
        /// BackdropColor.
        /// </summary>
        public bool DrawGreenBackdrop = true;

		/// <summary>
		/// The effect, texture and font lookups further down go through AssetManager, so they come
		/// after AssetManager.Initialize has been given the editor asset manager.
		/// </summary>
		protected override void Initialize()
		{
			GLSLShader.PREAMBLE = "#define PREMUL\n"; // Premul only in ModelViewerControl ?
			ParentEditor.Game.GraphicsDevice = this.GraphicsDevice;
			Resolution.Init ( 1920, 1080, 1920, 1080, true);
			TextureHandleManager.Init(16384);
			m_contentManager = new EditorAssetManager(this.Services, "Content", this.GraphicsDevice, Program.TEXTURE_PATH);
			AssetManager.Initialize(m_contentManager);
			FENRELIX.Fonts.Init(Localization.Lang);
			SpriteBatchBase.GlobalDefaultEffect = AssetManager.GetEffect("Default");
            SpriteBatchBase.GlobalDefaultStringEffect = AssetManager.GetEffect("Text");

            // The handler ignores its sender and arguments; setting Interval again repeats the 100
            // ms given to the constructor, and Enabled starts the timer.
            redrawTimer = new System.Timers.Timer(100);
            redrawTimer.Elapsed += (param0, param1) => Invalidate();
            redrawTimer.Interval = 100;    // In milliseconds
            redrawTimer.Enabled = true;    // Start the timer

			DrawManager.Initialize ( this.GraphicsDevice );
			FENRELIX.Terrain.Initialize(this.GraphicsDevice);
			StandardFont = FENRELIX.Fonts.GetFont ( FENRELIX.Fonts.Conversation );

			// One list per DrawLayer value, indexed by (int)layer. Draw clears and refills them
			// each frame, and drawLayer, DrawExtents and the attachment pass read them afterwards.
			m_drawLists = new List<MapThing>[(int)DrawLayer.COUNT];
			for (int ii = 0; ii < m_drawLists.Length; ++ii)
			{
				m_drawLists[ii] = new List<MapThing>();
			}

			spriteBatch = new SpriteBatch(GraphicsDevice);
            // The lighting shader is the batch default; when DrawZValues is on, Draw swaps it for
            // DebugZ and restores it after post-processing.
            spriteBatch.DefaultEffect = AssetManager.GetEffect("Lighting3D");
			m_lowHealthTexture = AssetManager.GetTexture("Backgrounds\\Berserk");
			m_lowHealthEffect = AssetManager.GetEffect("Shroud");
			m_doubleShroudEffect = AssetManager.GetEffect("Shroud2");

			RenderTargetManager = new FENRELIX.Rendering.RenderTargetManager();
			// Blur and bloom share one RenderTargetManager, whose targets only exist once
			// RecreateBuffers has run in the first Draw.
			BlurComponent = new FENRELIX.Rendering.BlurComponent(RenderTargetManager);
			BlurComponent.LoadContent(GraphicsDevice);

			BloomComponent = new FENRELIX.Rendering.BloomComponent(RenderTargetManager);
			BloomComponent.LoadContent(GraphicsDevice);

			Camera.LoadContent();
		}

        #region draw_lists
		private List<MapThing>[] m_drawLists;
        public void setBoundBox(Rectangle boundBox)
        {
            m_boundBox = boundBox;
        }
        /// <summary>
        /// Stores the preview that drawThingOnCursor draws near the end of each main pass until
        /// clearThingOnCursor is called.
        /// </summary>
        public void setThingOnCursor(GameData.Type type, string name, Vector2 location)
        {
            m_thingOnCursorType = type;
            m_thingOnCursorName = name;
            m_thingOnCursorLocation = location;
        }
        /// <summary>
        /// Resetting the type to INVALID makes drawThingOnCursor return at its first check.
        /// </summary>
        public void clearThingOnCursor()
        {
            m_thingOnCursorType = GameData.Type.INVALID;
            m_thingOnCursorName = null;
            m_thingOnCursorLocation = Vector2.Zero;
        }

        // Should only be called by the editor
        public static Vector2 m_thingOnCursorLocation = Vector2.Zero;
        /// <summary>
        /// Together with the name, picks the thing data and texture for the cursor preview; INVALID
        /// means no preview.
        /// </summary>
        private GameData.Type m_thingOnCursorType;
		private string m_thingOnCursorName;
        /// <summary>
        /// Draws the thing being placed at the cursor. It returns when nothing is set or the
        /// texture lookup yields a null handle. Otherwise thing data, when found, supplies scale,
        /// extra offset, Z, mesh type and material, and an animation material overrides the thing's
        /// own material. Without thing data the preview is a billboard with the default material at
        /// scale 1 and Z 0.
        /// </summary>
        public void drawThingOnCursor(SpriteBatch spriteBatch)
        {
            if (m_thingOnCursorType == GameData.Type.INVALID)
            {
                return;
            }

            Vector2 textureOffset = Vector2.Zero;
            Vector2 textureCenter = Vector2.Zero;
            FENRELIX.TextureHandle texture = AssetManager.GetThingTexture(m_thingOnCursorType, m_thingOnCursorName, ref textureOffset, ref textureCenter);
            if (texture.IsNull)
            {
                return;
            }

            FENRELIX.Code.DataStructures.ThingData metaData = FENRELIX.Code.DataStructures.MapThing.getThingData(m_thingOnCursorType, m_thingOnCursorName);

            Vector2 drawLocation = m_thingOnCursorLocation;
            RenderMeshType meshType = RenderMeshType.Billboard;
            Material material = Material.Default;
            float locationZ = 0;
            float textureScale = 1.0f;
            if (metaData != null)
            {
                // The scale becomes whatever Functions.GetAverageValue derives from the thing's
                // Scale, MinScale and MaxScale.
                textureScale *= Functions.GetAverageValue(metaData.Scale, metaData.MinScale, metaData.MaxScale);
                textureOffset.X += metaData.Offset.X;
				textureOffset.Y += metaData.Offset.Y;
                locationZ = metaData.OffsetZ;
                meshType = metaData.MeshType;
                material = metaData.Material;

				// An animation material takes precedence over the thing material when the graphic
				// has animation data carrying one.
				AnimationData animData = FENRELIX.GameDataManager.getAnimationData(metaData.Graphic);
				if (animData != null && animData.Material != null)
				{
					material = animData.Material;
				}
            }

            // Calc draw location
            textureOffset = Vector2.Multiply(textureOffset, textureScale);
            // The offset is scaled before it is added: an offset of (10, -20) at scale 2 moves the
            // preview by (20, -40) from the cursor location.
            drawLocation = Vector2.Add(drawLocation, textureOffset);

            // The origin sits at the texture centre, so the preview is centred on the offset
            // location.
            Vector2 position = Functions.getCenter(texture);

            Color color = Color.White;
            // Set shader and shader settings based on team colors / player effects
            Drawable toDraw = new Drawable();
            // The fields are set on the drawable DrawManager hands out, which is then passed by
            // ref to DrawManager.Draw.
            DrawManager.getDrawable(out toDraw);
            {
                toDraw.Location = drawLocation;
                toDraw.LocationZ = locationZ;
                toDraw.Texture = texture;
                toDraw.Color = color;
                toDraw.Origin = position;
                toDraw.Scale = textureScale;
                toDraw.MeshType = meshType;
                toDraw.Material = material;
            }

            DrawManager.Draw(spriteBatch, ref toDraw, null);
        }
		#endregion

		/// <summary>
		/// Renders one frame in a fixed order: backdrop, flat layers, terrain, grid, sorted layers,
		/// bloom and blur, vignette, lights, then overlays for attachments, extents, comments,
		/// outlines, cursor preview, bounds, lines, ruler, message, room borders and room labels.
		/// Each overlay group ends the current batch and opens one with the state it needs, and
		/// most groups reopen the default batch so the next step starts from it. Nothing is drawn
		/// while the control is hidden.
		/// </summary>
		protected override void Draw()
		{
			// A hidden control skips the whole frame, so neither the render targets nor the draw
			// lists are touched.
			if (!this.Visible)
				return;

			var viewport = DrawManager.GetViewport();
			// RecreateBuffers must run before the targets are acquired, since it creates the slots
			// 2 and 3 asked for below.
			RecreateBuffers(viewport.Width, viewport.Height);

			// Slot 2 becomes the scene target only when bloom or blur will run; otherwise
			// renderTarget stays null and the scene draws to the control's back buffer.
			RenderTarget2D blurTargetSource = RenderTargetManager.acquireRenderTarget ( 2 ); // FULLSCREEN_TARGET1 OR the minimized 0.5*width*0.5*height
			RenderTarget2D blurTargetDest = RenderTargetManager.acquireRenderTarget ( 3 ); // FULLSCREEN_TARGET2 OR the minimized 0.5*width*0.5*height
			RenderTarget2D renderTarget = null;
			if ( this.BloomComponent.ShouldDoBloom ( ) || this.BlurComponent.ShouldDraw )
			{
				renderTarget = blurTargetSource;
			}

			// Tracks the image the next post-processing step reads: first the scene target, then
			// the bloom output when bloom runs.
			var mainTarget = renderTarget;

            
			DrawManager.SetRenderTarget(renderTarget);
			DrawManager.SetViewport(viewport);
            // With DrawGreenBackdrop off, MapEditor.getMapData() must return map data, since its
            // BackdropColor is read directly.
            DrawManager.Clear(DrawGreenBackdrop ? FENRELIX.Terrain.DEFAULT_TERRAIN_COLOR : MapEditor.getMapData().BackdropColor);
            DrawManager.SetCameraData(Camera.getLocation(), Camera.Zoom);

			DrawManager.Begin(spriteBatch, BlendState.AlphaBlend);
            {
                // The lists and m_lights are emptied before MapEditor.GatherThingsToDraw receives
                // them, so the frame starts from empty collections.
                foreach (List<MapThing> mapThingList in m_drawLists)
                {
                    mapThingList.Clear();
                }

                m_lights.Clear();

                // The backdrop goes first so that every later draw covers it.
                MapEditor.CurrentMap.Background.drawBackdrop(spriteBatch);

                // Draw terrain highlights
                if (!MapEditor.DrawOutlinesOnTop)
                {
                    SelectionManager.drawTerrainTileOutlines(spriteBatch);
                }

                MapEditor.GatherThingsToDraw(m_drawLists, m_lights);

                {
                    // Ambient comes from AmbientOverride, else from the map data found at the
                    // camera centre, else stays black (zero) when no map data is found there.
                    Vector3 ambientOverride = Vector3.Zero;

                    Vector3? ambient = AmbientOverride;

                    if (ambient.HasValue)
                    {
                        ambientOverride = AmbientOverride.Value;
                    }
                    else
                    {
                        FENRELIX.Code.DataStructures.MapData ambientData = this.MapEditor.GetAmbientData(Camera.getCenter());
                        if (ambientData != null)
                        {
                            ambientOverride = ambientData.AmbientLightColor;
                        }
                    }
                    // Light data set here stays in effect until the null reset at the end of Draw.
                    DrawManager.setEditorLightData(EditorHelpers.ToLightDefinitions(MapEditor.getLight3Ds()), ambientOverride);
					// Rebake shaders that ever reference lights
					DrawManager.ApplyLight3Ds(spriteBatch);

					// Saved so the DrawZValues block after the render targets are released can
					// restore the lighting shader.
					Effect defaultEffect = spriteBatch.DefaultEffect;
					// Z display ends the batch and restarts it with DebugZ as the default effect
					// and IgnoreBeginShader set, until the matching block after post-processing
					// undoes both.
					if (MapEditor.DrawZValues)
					{
						DrawManager.End();
						DrawManager.IgnoreBeginShader = true;

						spriteBatch.DefaultEffect = AssetManager.GetEffect("DebugZ");
						DrawManager.Begin(spriteBatch, null, null, null, null, null, null, true);
					}

					// The flat layers below GROUND draw in list order. GROUND and the later layers are
					// sorted by SortScore so that overlapping things stack correctly.
					for (DrawLayer layer = 0; layer < DrawLayer.GROUND; ++layer) drawLayer(spriteBatch, layer, false, false);

					// Terrain is drawn between the flat layers below GROUND and the sorted layers
					// from GROUND upward.
					FENRELIX.Terrain.cleanupLayers();
					FENRELIX.Terrain.Draw(spriteBatch);

					// The grid comes after terrain and before the sorted layers, so it overlays
					// the ground but things in those layers are drawn after it.
					drawGrid(spriteBatch);

					if (!MapEditor.DrawOutlinesOnTop)
					{
						SelectionManager.drawNonTerrainTileOutlines(spriteBatch);
					}

					DrawManager.End();
					DrawManager.Begin(spriteBatch);

					for (DrawLayer layer = DrawLayer.GROUND; layer < DrawLayer.COUNT; ++layer) drawLayer(spriteBatch, layer, /*sort*/true, false);	// peasant are walking behind living tree, so use sort to fix

					DrawManager.End();

					// The full viewport rectangle is the area both bloom and blur process.
					Rectangle fullscreenArea = new Rectangle(viewport.X, viewport.Y, viewport.Width, viewport.Height);
					if ( BloomComponent.ShouldDoBloom() )
					{
                        // When blur follows, bloom writes into slot 3 for blur to read; otherwise
                        // bloom gets a null output and mainTarget becomes null.
                        RenderTarget2D outputBloomTarget = BlurComponent.ShouldDraw ? blurTargetDest : null;

						BloomComponent.Draw ( mainTarget, outputBloomTarget, fullscreenArea );
                        // if bloom occurred, that should be our source for additional blur
                        mainTarget = outputBloomTarget;
					}

					if (BlurComponent.ShouldDraw)
					{
						// Blur reads the scene in slot 2 when bloom is off, or the bloom result in
						// slot 3 when it is on, and writes to a null output.
						BlurComponent.Draw(RenderTargetManager.GetHandle(mainTarget), /*output target*/null, fullscreenArea);
					}

					Camera.drawVignetteFrame(spriteBatch, m_lowHealthEffect);

					// Lights come after post-processing and the vignette, so bloom and blur are
					// not applied to them; drawLights leaves a default batch open.
					drawLights(spriteBatch, m_lights);

					// Attachments should be undim
					if (EditorMain.ViewAttachments && !EditorMain.ShouldHideClutter())
					{
						// Attachment lines of every layer, flat layers included, are drawn in a
						// batch using DrawManager.s_unlitEffect, then the default batch is
						// reopened for the next steps.
						DrawManager.End();
						
						DrawManager.Begin(spriteBatch, null, null, null, null, DrawManager.s_unlitEffect);
						for (int ii = 0; ii < m_drawLists.Length; ++ii)
						{
							List<MapThing> layer = m_drawLists[ii];
							DrawAttachmentLines(layer);
						}
						
						DrawManager.End();
						DrawManager.Begin(spriteBatch);
					}

					// Extents go into slot 3, cleared to transparent, and are then laid over the
					// screen as one full-viewport rectangle at 40 percent white. Slot 3 can be
					// reused here because bloom and blur have already run. When m_drawCollision is
					// set, DrawExtents runs in collision-only mode even if m_drawExtents is also
					// set.
					if(m_drawExtents || m_drawCollision)
					{
                        DrawManager.End();

                        DrawManager.SetRenderTarget(blurTargetDest);
                        DrawManager.Clear(Color.Transparent);
                        DrawManager.Begin(spriteBatch, null, null, null, null, DrawManager.s_unlitEffect);

                        // DrawExtents only handles things whose AttachToID is 0.
                        for (DrawLayer layer = 0; layer < DrawLayer.COUNT; ++layer) DrawExtents(spriteBatch, layer, m_drawCollision);

                        DrawManager.End();
                        DrawManager.SetRenderTarget(null);

                        DrawManager.Begin(spriteBatch, null, null, null, null, DrawManager.s_unlitEffect);
                        DrawManager.DrawRectangle(spriteBatch, RenderTargetManager.GetHandle(blurTargetDest), new RectangleF(0, 0, viewport.Width, viewport.Height), new Color(Color.White, 0.4f), 0f, Vector2.Zero, SpriteEffects.FlipVertically);
                        DrawManager.End();
                        
                        DrawManager.Begin(spriteBatch);
                    }

					// Both slots are released only after the extents pass, their last user in this
					// frame.
					RenderTargetManager.releaseRenderTarget(2); // FULLSCREEN_TARGET1 OR the minimized 0.5*width*0.5*height
					RenderTargetManager.releaseRenderTarget(3); // FULLSCREEN_TARGET2 OR the minimized 0.5*width*0.5*height

					// Undoes the Z display setup: the saved default effect returns and
					// IgnoreBeginShader is cleared before the default batch is reopened.
					if (MapEditor.DrawZValues)
					{
						DrawManager.End();
						spriteBatch.DefaultEffect = defaultEffect;
						DrawManager.IgnoreBeginShader = false;

						DrawManager.Begin(spriteBatch);
					}

					// Comments use the same sort rule as the main pass, sorted from GROUND upward,
					// and are drawn after all things so they sit above them.
					if(Editor.Properties.Settings.Default.ShowEditorComments && !EditorMain.ShouldHideClutter())
					{
						for (DrawLayer layer = 0; layer < DrawLayer.COUNT; ++layer) drawLayer(spriteBatch, layer, /*sort*/layer >= DrawLayer.GROUND, true);
					}

					if(MapEditor.DrawOutlinesOnTop)
					{
						// Draw terrain highlights
						SelectionManager.drawAllOutlines(spriteBatch);
					}

					// The cursor preview follows the outlines, so it is drawn after everything
					// else in the main batch except the map boundary.
					drawThingOnCursor(spriteBatch);
					
					// Draw map boundaries
					DrawManager.DrawRectangle(spriteBatch, Functions.worldToScreenAreaF(m_boundBox), Color.Blue.getColor(0.25f));
				}
				// Closes the main batch opened before the draw lists were gathered.
				DrawManager.End();

				// Line overlays get their own batch with DrawManager.s_unlitEffect.
				DrawManager.Begin(spriteBatch, null, null, null, null, DrawManager.s_unlitEffect);
				{
					drawAttachLine(spriteBatch);
					DrawLightZLines(spriteBatch);
					DrawMapAreaLines(spriteBatch);
					drawPolygonSelectionPoints(spriteBatch);
				}
				DrawManager.End();

				DrawManager.Begin(spriteBatch, null, null, null, null, DrawManager.s_unlitEffect);
				{
					drawRuler(spriteBatch);

					// The editor message, when there is one, draws in the same batch as the ruler.
					GUIComponentText message = EditorMain.getMessage();
					if (message != null)
					{
						message.Draw(spriteBatch);
					}
				}
				DrawManager.End();

				DrawManager.Begin(spriteBatch, null, null, null, null, DrawManager.s_unlitEffect);
				{
					// Each map room's bounds get an 8-pixel-wide border in the room's colour; see
					// drawBorder.
					foreach(MapEditorData mapRoomData in MapEditor.EditorData)
					{
						drawBorder(spriteBatch, mapRoomData.Bounds, mapRoomData.Color);
					}
				}
				DrawManager.End();

				DrawManager.Begin(spriteBatch);
				
				// In map-moving mode each room is filled at 25 percent of its colour, or 50
				// percent when selected, and labelled with its Id. Origin.X is half the text
				// width, so a label 80 wide gets origin 40 and its middle sits at the room centre.
				if (ParentEditor.MoveMaps)
				{
					foreach(MapEditorData mapRoomData in MapEditor.EditorData)
					{
						Rectangle mapArea = mapRoomData.Bounds;

						Color borderColor = new Color(mapRoomData.Color, 0.25f);
						if(SelectionManager.IsSelected(mapRoomData))
						{
							borderColor = new Color(mapRoomData.Color, 0.5f);
						}
						DrawManager.DrawRectangle(spriteBatch, Functions.worldToScreenAreaF(mapArea), borderColor);

						FontHandle textFont = Fonts.GetFont(Fonts.Debug);
						Vector2 textSize = textFont.MeasureString(mapRoomData.Id);

						Vector2 location = mapRoomData.Center.ToVector2();

						DrawManager.StringDrawable toDraw = DrawManager.getStringDrawable();
						{
							toDraw.Text = new StringBuilder(mapRoomData.Id);
							toDraw.Font = Fonts.GetFont(Fonts.Debug);
							toDraw.Location = location;
							toDraw.Color = mapRoomData.Color;
							toDraw.Origin.X = textSize.X * 0.5f;
							toDraw.ScreenSpace = false;
						}

						DrawManager.DrawString(spriteBatch, toDraw);
					}
				}
				DrawManager.End();

				// These closing calls keep their order: DrawManager.Finish runs between
				// RenderCommands.EndWrite and RenderCommands.EndRead.
				DrawManager.ResetLights(spriteBatch);

				DrawManager.DumpSortScores ( );

                DrawManager.EndDraw();
                RenderCommands.EndWrite();
				DrawManager.Finish();
                RenderCommands.EndRead();
			}

			// Clears the editor light data set earlier in the frame; this runs only on frames that
			// were drawn.
			DrawManager.setEditorLightData ( null, Vector3.Zero );
		}
		
		/// <summary>
		/// Draws one layer from m_drawLists. Sorting is in place with DefaultComparison, ascending
		/// SortScore, so the list stays sorted for later passes in the same frame. With comments
		/// true only the comment text is drawn for each thing, not the thing itself.
		/// </summary>
		private void drawLayer(SpriteBatch spriteBatch, DrawLayer layer, bool sort, bool comments)
		{
			List<MapThing> mapThings = m_drawLists[(int)layer];
            
			if(sort)
			{
				mapThings.Sort(DefaultComparison);
			}

			foreach(MapThing mapThing in mapThings)
			{
				if(comments)
				{
					drawThingComments(spriteBatch, mapThing);
				}
				else
				{
					drawThing(spriteBatch, mapThing);
				}
			}
		}

		/// <summary>
		/// A batch must be open on entry, because this ends it first. Each light's ThingData.Light
		/// texture is drawn centred in a Multiplicative2x batch using the Light effect. Angle is in
		/// degrees and negated, so 90 becomes -pi/2 radians. The method leaves a default batch open
		/// for the caller.
		/// </summary>
		private void drawLights (SpriteBatch spriteBatch, List<FENRELIX.Code.DataStructures.MapThing> lights)
		{
			if (!MapEditor.DrawLights)
			{
				return;
			}

            DrawManager.End();

			// draw light/shadow layer;
			var lightEffect = AssetManager.GetEffect("Light");
			DrawManager.Begin(spriteBatch, RenderingStates.Multiplicative2x, null, null, null, lightEffect);

			Drawable toDraw = new Drawable();

			foreach(FENRELIX.Code.DataStructures.MapThing lightThing in lights)
			{
				float scale = lightThing.Scale;
				Vector2 drawLocation = lightThing.getDrawLocation();
				Color lightColor = lightThing.Color;

				DrawManager.getDrawable(out toDraw);
				{
					TextureHandle texture = AssetManager.GetTexture(lightThing.ThingData.Light);

					toDraw.Texture = texture;
					toDraw.Color = lightColor;
					toDraw.Location = drawLocation;
					toDraw.LocationZ = lightThing.getZLocation();
					toDraw.Origin = Functions.getCenter(texture);
					toDraw.Scale = scale;
					toDraw.SpriteEffect = lightThing.getSpriteEffects();
					toDraw.Rotation = -MathHelper.ToRadians(lightThing.Angle);
					toDraw.Material = lightThing.Material;
					toDraw.Parallax = lightThing.ParallaxAmount;
				}
				DrawManager.Draw(spriteBatch, ref toDraw, null);
			}

            DrawManager.End();
            DrawManager.Begin(spriteBatch);
		}

		/// <summary>
		/// Connects the polygon selection points in red, then closes the shape from the last point
		/// back to index 0, so A, B, C give A-B, B-C and C-A. Vector2.Zero marks that there is no
		/// previous point, so an empty list draws nothing and index 0 is never read.
		/// </summary>
		private void drawPolygonSelectionPoints(SpriteBatch spriteBatch)
		{
			Vector2 first = Vector2.Zero;

			foreach (Vector2 point in EditorMain.PolygonSelectionPoints)
			{
				if (first != Vector2.Zero)
				{
					Vector2 p1 = first;
					Vector2 p2 = point;
					GUIComponentLine line = new GUIComponentLine(Functions.worldToScreenLocation(p1), Functions.worldToScreenLocation(p2));
					line.Color = Color.Red;
					line.Width = 2;
					line.Draw(spriteBatch);
				}

				first = point;
			}

			if (first != Vector2.Zero)
			{
				Vector2 p1 = first;
				Vector2 p2 = EditorMain.PolygonSelectionPoints[0];
				GUIComponentLine line = new GUIComponentLine(Functions.worldToScreenLocation(p1), Functions.worldToScreenLocation(p2));
				line.Color = Color.Red;
				line.Width = 2;
				line.Draw(spriteBatch);
			}
		}

		/// <summary>
		/// Works only while Ctrl is held with attachments shown. For each selected thing it draws a
		/// violet line from its selection location to the last mouse map location, converted to
		/// screen coordinates.
		/// </summary>
		private void drawAttachLine(SpriteBatch spriteBatch)
		{
			if(!EditorMain.isCtrlDown() || !EditorMain.ViewAttachments)
			{
				return;
			}

			List<SelectedThing> selectedThings = SelectionManager.getSelectedThings();

			foreach (SelectedThing selectedThing in selectedThings)
			{
				MapThing thing = selectedThing.getThing();

				// Set up gump
				Vector2 p1 = thing.CalcSelectionLocation();

				Vector2 p2 = EditorMain.getLastMouseMapLocation();
				p2 = Functions.worldToScreenLocation(p2);
				GUIComponentLine line = new GUIComponentLine(p1, p2);
				line.Color = Color.Violet;
				line.Width = 3;
				line.Draw(spriteBatch);
			}
		}

		/// <summary>
		/// Previews the next edge of the area being edited: from its last point, which is stored
		/// relative to thing.Location, to the mouse position after Functions.SnapToIsometricAxis.
		/// It returns when there is no area editor, no area thing or no points.
		/// </summary>
		private void DrawMapAreaLines(SpriteBatch spriteBatch)
		{
			if (ParentEditor.AreaEditor == null)
			{
				return;
			}

			FENRELIX.Code.DataStructures.MapThing thing = ParentEditor.AreaEditor.MapThing;
			if (thing == null)
			{
				return;
			}

			List<Vector2> points = thing.Points;
			if (points.Count > 0)
			{
				Vector2 from = points[points.Count - 1] + thing.Location;
				Vector2 to = Functions.SnapToIsometricAxis(from, EditorMain.getLastMouseMapLocation());
				DrawManager.DrawLine(spriteBatch, from, to, 1.0f, Color.Yellow);
			}
		}

		/// <summary>
		/// For each Light3D a grey world-space line rises from the light's Z shift by a further
		/// calcZShift(LightZ). A light icon is drawn at Z equal to the light's Z plus LightZ. The
		/// icon's origin uses integer halves, so a 65-pixel-wide texture gets origin 32.
		/// </summary>
		private void DrawLightZLines(SpriteBatch spriteBatch)
		{
			if (!MapEditor.DrawLights)
			{
				return;
			}

			if(EditorMain.ShouldHideClutter())
			{
				return;
			}

            TextureHandle texture = AssetManager.GetTexture("Obstacles\\LightGeneric");

            Drawable lightDrawable = new Drawable();
            DrawManager.getDrawable(out lightDrawable);
            {
                lightDrawable.Texture = texture;
                // The icon is scaled by Camera.Zoom.
                lightDrawable.Scale = Camera.Zoom;
                lightDrawable.Origin = new Vector2((float)(texture.Width / 2), (float)(texture.Height / 2));
            }

			foreach(FENRELIX.Code.DataStructures.MapThing light3D in MapEditor.getLight3Ds())
			{
				Vector2 drawLocation = light3D.getDrawLocation();

				Vector2 startZDrawLocation = drawLocation;
				float startZ = light3D.getZLocation();
				startZDrawLocation.Y -= Functions.calcZShift ( startZ );

				Vector2 endZDrawLocation = startZDrawLocation;
				float endZ = light3D.LightZ;
				endZDrawLocation.Y -= Functions.calcZShift(endZ);

				GUIComponentLine line = new GUIComponentLine(startZDrawLocation, endZDrawLocation);
				line.Color = Color.DimGray;
				line.Width = 3;
				line.UseWorldLocation = true;
				line.Draw(spriteBatch);

                lightDrawable.Location = drawLocation;
                lightDrawable.LocationZ = light3D.getZLocation() + endZ;
                DrawManager.Draw(spriteBatch, ref lightDrawable, null);
			}
		}

		/// <summary>
		/// Vector2.Zero as RulerStartPoint means no ruler is active. The shadow line is shifted by
		/// 1/Zoom on both axes and the line widths are (int)(2/Zoom), so at zoom 0.5 both widths
		/// are 4. The label sits 25 units right of the mouse at scale 1/Zoom, and the distance is
		/// truncated, so 123.9 reads as 123.
		/// </summary>
		private void drawRuler(SpriteBatch spriteBatch)
		{
			Vector2 startLocation = EditorMain.RulerStartPoint;

			if(startLocation == Vector2.Zero)
			{
				return;
			}

			Vector2 lastMouseLocation = EditorMain.getLastMouseMapLocation();

			GUIComponentLine shadowLine = new GUIComponentLine(startLocation + new Vector2(1 / Camera.Zoom), lastMouseLocation + new Vector2(1 / Camera.Zoom));
			shadowLine.Color = Color.Black;
			shadowLine.Width = (int)(2 / Camera.Zoom);
			shadowLine.UseWorldLocation = true;
			shadowLine.Draw(spriteBatch);

			GUIComponentLine line = new GUIComponentLine(startLocation, lastMouseLocation);
			line.Color = Color.OrangeRed;
			line.Width = (int)(2 / Camera.Zoom);
			line.UseWorldLocation = true;
			line.Draw(spriteBatch);

			float distance = Vector2.Distance(startLocation, lastMouseLocation);

			DrawManager.StringDrawable textDrawable = DrawManager.getStringDrawable();
			textDrawable.Location = lastMouseLocation + new Vector2(25, 0);
			textDrawable.Font = StandardFont;
			textDrawable.Color = Color.Black;
			textDrawable.Scale = 1f / Camera.Zoom;
			textDrawable.ScreenSpace = false;
			textDrawable.OutlineThickness = 1.5f;
			textDrawable.OutlineColor = Color.White;

			using (FENRELIX.Code.Helpers.PooledStringBuilder disposable = FENRELIX.Code.Helpers.PooledStringBuilder.create ( ))
			{
				disposable.Text.Append((int)distance);

				textDrawable.Text = disposable.Text;

				DrawManager.DrawString(spriteBatch, textDrawable);
			}
		}
        #region grid

        /// <summary>
        /// Set only by toggleDrawGrid; drawGrid does nothing while it is false.
        /// </summary>
        private bool m_drawGrid;

        /// <summary>
        /// Draws a grid as pairs of long lines at two fixed angles, one pair every GRIDSIZE units
        /// along Y. With GRIDSIZE 64, EXPANDED is 128; a camera X of 300 gives 300 - 128 = 172,
        /// which integer division snaps to 128. extraLines is a distance, not a count. For height
        /// 1080 at zoom 1, (128 + 1080) * 2 = 2416, rounded down to a multiple of 64 gives 2368, so
        /// the rows reach that far beyond both ends. Max(1, Zoom) keeps zooms below 1 from
        /// shrinking it.
        /// </summary>
        private void drawGrid(SpriteBatch spriteBatch)
		{
			if(m_drawGrid)
			{
				Color gridColor = Color.Turquoise.getColor(0.25f);

				Rectangle cameraArea = Camera.GetArea();
				int GRIDSIZE = Editor.Properties.Settings.Default.GridSize;
				int EXPANDED = GRIDSIZE * 2;
				int extraLines = (int)((EXPANDED + cameraArea.Height) * MathHelper.Max(1, Camera.Zoom) * 2 ) / GRIDSIZE * GRIDSIZE;

				Point topLeft = new Point(cameraArea.X - EXPANDED, cameraArea.Y - EXPANDED);
				topLeft.X = topLeft.X / EXPANDED * EXPANDED;
				topLeft.Y = topLeft.Y / EXPANDED * EXPANDED;

				Point bottomRight = new Point(cameraArea.Right - EXPANDED, cameraArea.Top - EXPANDED);
				bottomRight.X = bottomRight.X / EXPANDED * EXPANDED + EXPANDED;
				bottomRight.Y = bottomRight.Y / EXPANDED * EXPANDED + EXPANDED;

				float GRIDLINEDISTANCEMAX = ( extraLines + EXPANDED + GUIConstants.SCREEN_WIDTH + GUIConstants.SCREEN_HEIGHT + cameraArea.Width + cameraArea.Height ) * Camera.Zoom;

				for (int y = topLeft.Y - extraLines; y < bottomRight.Y + extraLines; y += GRIDSIZE)
				{
					Vector2 renderPos = new Vector2(topLeft.X, y);
					DrawManager.DrawLine(spriteBatch, renderPos, 0.4636476f, GRIDLINEDISTANCEMAX, 2, gridColor);
					DrawManager.DrawLine(spriteBatch, renderPos, 5.819538f, GRIDLINEDISTANCEMAX, 2, gridColor);
				}
			}
		}

		/// <summary>
		/// Invalidate repaints right away instead of waiting for the timer.
		/// </summary>
		public void toggleDrawGrid()
		{
			m_drawGrid = !m_drawGrid;
			Invalidate();
		}

		#endregion grid

		/// <summary>
		/// Draws four bars of thickness 8/Zoom world units along the rectangle's edges. At zoom 2
		/// with rectangle (0, 0, 100, 50) they are top (0, 0, 100, 4), bottom (0, 50, 104, 4), left
		/// (0, 0, 4, 50) and right (100, 0, 4, 50). The bottom bar is widened by the thickness to
		/// cover the lower right corner.
		/// </summary>
		private void drawBorder(SpriteBatch spriteBatch, Rectangle rectangle, Color color)
		{
			RectangleF area = new RectangleF();
			float WIDTH = 8f / Camera.Zoom;

			float left = rectangle.X;
			float top = rectangle.Y;
			float width = rectangle.Width;
			float height = rectangle.Height;

			area.X = left;
			area.Y = top;
			area.Width = width;
			area.Height = WIDTH;
			DrawManager.DrawRectangle(spriteBatch, area.worldToScreenArea(), color);

			area.X = left;
			area.Y = top + height;
			area.Width = width + WIDTH;
			area.Height = WIDTH;
			DrawManager.DrawRectangle(spriteBatch, area.worldToScreenArea(), color);

			area.X = left;
			area.Y = top;
			area.Width = WIDTH;
			area.Height = height;
			DrawManager.DrawRectangle(spriteBatch, area.worldToScreenArea(), color);

			area.X = left + width;
			area.Y = top;
			area.Width = WIDTH;
			area.Height = height;
			DrawManager.DrawRectangle(spriteBatch, area.worldToScreenArea(), color);
		}

		/// <summary>
		/// Draws a thing's comment text at its draw location, then recurses into each attached
		/// thing found by ID, skipping IDs with no map thing. A thing with null or empty comments
		/// returns before its attachments are visited, so their comments are not reached through
		/// it.
		/// </summary>
		private void drawThingComments(SpriteBatch spriteBatch, FENRELIX.Code.DataStructures.MapThing mapThing)
		{
			if (mapThing.Comments == null || mapThing.Comments.Length == 0)
			{
				return;
			}

			DrawManager.StringDrawable stringDrawable = DrawManager.getStringDrawable();
			stringDrawable.Color = Color.Black;
			stringDrawable.Font = StandardFont;
			stringDrawable.Text = new StringBuilder(mapThing.Comments);
			stringDrawable.OutlineThickness = 1.5f;
			stringDrawable.OutlineColor = Color.White;
			stringDrawable.Location = mapThing.getDrawLocation();
			stringDrawable.ScreenSpace = false;
			stringDrawable.Scale = 1;
			DrawManager.DrawString(spriteBatch, stringDrawable);

			foreach(int attachedID in mapThing.AttachedIDs)
			{
				FENRELIX.Code.DataStructures.MapThing attachedMapThing = MapEditor.CurrentMap.Data.getMapThing(attachedID);

				if(attachedMapThing == null)
				{
					continue;
				}

				drawThingComments(spriteBatch, attachedMapThing);
			}
		}

		/// <summary>
		/// Draws one map thing with its extras: area outlines, shadow, animation or texture, vision
		/// square, ID, name and spawn area. Colour, scale and angle come from
		/// MapEditor.GetMapThingDrawData. Areas have that scale multiplied by MINIMAPMULTIPLIER.
		/// </summary>
		private void drawThing(SpriteBatch spriteBatch, FENRELIX.Code.DataStructures.MapThing mapThing)
		{
			// Things whose data is marked Invisible vanish only while clutter is hidden.
			if ( mapThing.ThingData != null && mapThing.ThingData.Invisible && EditorMain.ShouldHideClutter ( ) )
				return;
		
			DrawManager.RecordDraw(mapThing);

			float scale = 1;

			const float MINIMAPMULTIPLIER = 5;

			// Area edges run from each point to the next, with the modulo closing the shape: for 3
			// points the edges are 0-1, 1-2 and 2-0. When this area is the one being edited, the
			// closing edge 2-0 is light blue. Lines are 3/Zoom thick, and selected or previewed
			// areas also get a pink rectangle.
			if (mapThing.DataType == FENRELIX.GameData.Type.AREA && !EditorMain.ShouldHideClutter())
			{
				Vector2 location = mapThing.Location;
				int count = mapThing.Points.Count;

                bool shouldBeBlue = ParentEditor.AreaEditor != null && ParentEditor.AreaEditor.MapThing == mapThing;
                for (int ii = 0; ii < count; ++ii)
                {
                    int next = (ii + 1) % count;

                    Vector2 from = mapThing.Points[ii] + location;
                    Vector2 to = mapThing.Points[next] + location;
                    Color color = Color.Blue;
                    if (shouldBeBlue && ii + 1 == count)
                    {
                        color = Color.LightBlue;
                    }
                    DrawManager.DrawLine(spriteBatch, from, to, 3 / Camera.Zoom, color);
                }

                if (SelectionManager.isSelected(mapThing))
                {
                    DrawManager.DrawRectangle(spriteBatch, mapThing.getScreenArea().ToRectangleF(), Color.HotPink.getColor(0.5f));
                }
                else if (SelectionManager.SelectionPreview == mapThing && Editor.Properties.Settings.Default.SelectionPreview == true)
                {
                    DrawManager.DrawRectangle(spriteBatch, mapThing.getScreenArea().ToRectangleF(), Color.HotPink.getColor(0.5f));
                }

                scale = MINIMAPMULTIPLIER;
			}

			Color color2;
			float scale2;
			float angle;

			MapEditor.GetMapThingDrawData ( mapThing, out color2, out scale2, out angle ); 

			scale2 = scale2 * scale;

			{
				// New drawing, death to sprite sheets!

				Vector2 screenLocation = mapThing.getDrawLocation();
				// Shadows are drawn only for things with data, Z at or above 0, not attached to
				// another thing, with a shadow texture and a parallax of exactly 1.
				if (mapThing.ThingData != null && mapThing.getZLocation() >= 0 && mapThing.AttachToID <= 0)
				{
					TextureHandle shadowTexture = AssetManager.GetTexture(mapThing.ThingData.Shadow);
					if( !shadowTexture.IsNull && (mapThing.ParallaxAmount == 1.0f) )
					{
						float shadowScale = mapThing.ThingData.ShadowScale;
						// Auto-scaling multiplies by a width over the shadow width. With
						// MATCH_OWNER, an owner texture 200 wide, a shadow 100 wide and
						// ShadowScale 1 give 2, before the draw scale is applied. The owner width
						// comes from the animation's first frame when an animation exists.
						if (mapThing.ThingData.ShadowAutoScale != ShadowAutoScaleType.USE_SCALE)
						{
							float width = 0;
							if (mapThing.ThingData.ShadowAutoScale == ShadowAutoScaleType.MATCH_OWNER)
							{
								TextureHandle tex = (mapThing.Anim != null) ? mapThing.Anim.getFirstFrameTexture ( ) : mapThing.Texture;
								width = tex.Width;
								shadowScale *= width / shadowTexture.Width;
							}
							else if(mapThing.ThingData.ShadowAutoScale == ShadowAutoScaleType.WIDTH_OF_AREA)
							{
								width = FENRELIX.Code.Things.Area.calcWidth(mapThing.ThingData);
								shadowScale *= width / shadowTexture.Width;
							}
						}

						float drawScale = mapThing.getDrawScale();
						shadowScale *= drawScale;
						Vector2 shadowLocation = mapThing.getLocation();
						// The shadow offset is scaled by the same draw scale as the shadow, and
						// the shadow is black at the thing's alpha.
						shadowLocation = shadowLocation + mapThing.ThingData.m_shadowOffset * drawScale;
						Drawable toDraw = new Drawable();
						DrawManager.getDrawable(out toDraw);
						{
							toDraw.Texture = shadowTexture;
							toDraw.Location = shadowLocation;
							toDraw.Origin = Functions.getCenter(shadowTexture);
							toDraw.Color = Functions.setOpacity(Color.Black, color2.A / 255.0f); // draw with low opacity of thing draw.
							toDraw.Scale = shadowScale;
							toDraw.SpriteEffect = mapThing.getSpriteEffects();
						}
						DrawManager.Draw(spriteBatch, ref toDraw, null);
					}
				}

				// Animated things are refreshed from the map thing and draw themselves; only
				// unanimated things use the texture path below.
				if (mapThing.Anim != null)
				{
					MapEditor.UpdateAnimFromMapThing(mapThing);
					mapThing.Anim.Draw(spriteBatch);
				}
				else
				{
					// The vision square has side VisionRange centred on the unit, so range 400 at
					// (1000, 1000) covers (800, 800, 400, 400).
					if (mapThing.DataType == FENRELIX.GameData.Type.UNIT && m_showVision)
					{
						UnitData unitData = FENRELIX.GameDataManager.getUnitData(mapThing.getName());

						float visionRange = unitData.VisionRange;
						RectangleF visionRect = new RectangleF();
						visionRect.Width = visionRange;
						visionRect.Height = visionRange;
						visionRect.X = mapThing.getLocation().X - (visionRange / 2.0f);
						visionRect.Y = mapThing.getLocation().Y - (visionRange / 2.0f);
						DrawManager.DrawRectangle(spriteBatch, visionRect.worldToScreenArea(), Color.Orange.getColor(0.2f));
					}

					// Old:
					Drawable toDraw = new Drawable();
					DrawManager.getDrawable(out toDraw);
					{
						toDraw.Texture = mapThing.Texture;
						toDraw.Location = screenLocation;
						toDraw.LocationZ = mapThing.getZLocation();
						toDraw.Origin = mapThing.Origin;
						toDraw.Color = color2;
						// The final scale combines the thing's draw scale with the editor scale,
						// which includes the area multiplier.
						toDraw.Scale = mapThing.getDrawScale() * scale2;
						toDraw.Rotation = -angle;
						toDraw.SpriteEffect = mapThing.getSpriteEffects();
						toDraw.Material = mapThing.GetMaterial();
						toDraw.Parallax = mapThing.ParallaxAmount;
					}
					DrawManager.Draw(spriteBatch, ref toDraw, null);
				}

				if (m_showIDs)
				{
					DrawManager.StringDrawable stringDrawable = DrawManager.getStringDrawable();
					stringDrawable.Color = Color.Black;
					stringDrawable.Font = StandardFont;
					stringDrawable.Text = new StringBuilder(mapThing.getID().ToString());
					stringDrawable.OutlineThickness = 0;
					stringDrawable.OutlineColor = Color.Black;
					// IDs and names are placed at the draw location minus the origin, with names
					// 24 units lower.
					stringDrawable.Location = Vector2.Subtract(screenLocation, mapThing.Origin);
					stringDrawable.ScreenSpace = false;
					DrawManager.DrawString(spriteBatch, stringDrawable);
				}

				if (m_showNames)
				{
					Vector2 godawfulNameLoc = Vector2.Subtract(screenLocation, mapThing.Origin);
					godawfulNameLoc.Y += 24;
					DrawManager.StringDrawable stringDrawable = DrawManager.getStringDrawable();
					stringDrawable.Color = Color.Black;
					stringDrawable.Font = StandardFont;
					stringDrawable.Text = new StringBuilder(mapThing.getName());
					stringDrawable.Location = godawfulNameLoc;
					stringDrawable.ScreenSpace = false;
					DrawManager.DrawString(spriteBatch, stringDrawable);
				}

				// Spawn points show their name 128 units below the location. The spawn area is
				// centred at location + (128, 128). Its width is |OffsetMinX| + |OffsetMaxX|, so
				// -50 and 100 give 150, and Functions.clamp is then given 256 and the width itself
				// as bounds; the height is built the same way.
				if (mapThing.DataType == FENRELIX.GameData.Type.SPAWNPOINT)
				{
					Vector2 nameLocation = mapThing.getLocation();
					nameLocation.Y += 128;
					DrawManager.StringDrawable stringDrawable = DrawManager.getStringDrawable();
					stringDrawable.Color = Color.Black;
					stringDrawable.Font = StandardFont;
					stringDrawable.Text = new StringBuilder(mapThing.getName());
					stringDrawable.Location = nameLocation;
					stringDrawable.ScreenSpace = false;
					DrawManager.DrawString(spriteBatch, stringDrawable);

					SpawnPointData spawnPointData = SpawnEditor.getSpawnPointData(mapThing.getName());
					if (spawnPointData != null)
					{
						Vector2 spawnCenter = new Vector2();
						spawnCenter.X = mapThing.getLocation().X;
						spawnCenter.X += 128;
						spawnCenter.Y = mapThing.getLocation().Y;
						spawnCenter.Y += 128;
						RectangleF worldRect = new RectangleF();
						worldRect.Width = Math.Abs(spawnPointData.OffsetMinX) + Math.Abs(spawnPointData.OffsetMaxX);
						worldRect.Width = FENRELIX.Functions.clamp(worldRect.Width, 256, worldRect.Width);
						worldRect.Height = Math.Abs(spawnPointData.OffsetMinY) + Math.Abs(spawnPointData.OffsetMaxY);
						worldRect.Height = FENRELIX.Functions.clamp(worldRect.Height, 256, worldRect.Height);
						worldRect.X = spawnCenter.X - worldRect.Width / 2;
						worldRect.Y = spawnCenter.Y - worldRect.Height / 2;

						RectangleF screenArea = worldRect.worldToScreenArea();
						DrawManager.DrawRectangle(spriteBatch, screenArea, Color.Red.getColor(0.25f));
					}
				}
			}
		}

		/// <summary>
		/// Converts the camera area to screen space once and checks every thing in the list against
		/// it.
		/// </summary>
		private void DrawAttachmentLines(List<MapThing> mapThings)
		{
			Rectangle cameraArea = Camera.GetArea().worldToScreenArea ( );
			foreach (MapThing mapThing in mapThings)
			{
				DrawAttachmentLines(mapThing, cameraArea);
			}
		}

		/// <summary>
		/// Returns when the thing's screen area misses the camera area. Otherwise it recurses into
		/// each found child first, so deeper lines are drawn before this one, then draws a
		/// turquoise line from parent to child.
		/// </summary>
		private void DrawAttachmentLines(MapThing mapThing, Rectangle cameraArea)
		{
			// If lower-center of the map object is not onscreen, don't even bother looking at attachments
			Rectangle mapThingArea = mapThing.getScreenArea();
			if (!cameraArea.Intersects(mapThingArea))
			{
				return;
			}

			foreach (int childID in mapThing.AttachedIDs)
			{
				MapThing childMapthing = MapEditor.CurrentMap.Data.getMapThing(childID);

				if(childMapthing == null)
					continue;

				DrawAttachmentLines(childMapthing, cameraArea);

				// Set up gump
				Vector2 p1 = mapThing.CalcSelectionLocation();
				Vector2 p2 = childMapthing.CalcSelectionLocation();
				GUIComponentLine line = new GUIComponentLine(p1, p2);
				line.Color = Color.Turquoise;
				line.Width = 2;
				line.Draw(spriteBatch);
			}
		}

        /// <summary>
        /// Only things whose AttachToID is 0 are passed on; attached things are skipped here.
        /// </summary>
        private void DrawExtents(SpriteBatch spriteBatch, FENRELIX.Code.Things.DrawLayer layer, bool onlyCollision)
        {
            List<MapThing> mapThingList = m_drawLists[(int)layer];

            foreach (MapThing mapThing in mapThingList)
            {
                if (mapThing.AttachToID == 0)
                {
                    drawExtents(spriteBatch, mapThing, onlyCollision);
                }
            }
        }

        /// <summary>
        /// Outside collision mode every thing gets a 15-unit pink square at its location. Only
        /// obstacles and units go on to the geometry part. The geometry is an Area built from the
        /// thing data, scaled by thing.Scale times the data's average scale and rotated by the
        /// negated angle when RotateGeometry is set. Collision mode fills the polygon red;
        /// otherwise its edges are drawn green, closing from the last point back to the first.
        /// </summary>
        protected void drawExtents(SpriteBatch spriteBatch, MapThing thing, bool onlyCollision = true)
		{
            if (!onlyCollision)
            {
                float radius = 15.0f;
                RectangleF drawContactArea = new RectangleF(thing.getLocation().X - radius / 2, thing.getLocation().Y - radius / 2, radius, radius);
                DrawManager.DrawRectangle(spriteBatch, drawContactArea.worldToScreenArea(), Color.HotPink.getColor(0.75f));
            }
			if(thing.DataType != FENRELIX.GameData.Type.OBSTACLE && thing.DataType != FENRELIX.GameData.Type.UNIT)
			{
				return;
			}

            if (onlyCollision)
            {
                ObstacleData data = GameDataManager.getObstacleData(thing.Name);
                // In collision mode only obstacle data that stops units, has collision on, lies in
                // the GROUND layer, sits at or below MaxCollisionZ and has an animation that allows
                // collision draws a filled red polygon.
                if (data == null || !data.StopsUnits || !thing.Collision ||
                    thing.DrawLayer != FENRELIX.Code.Things.DrawLayer.GROUND || thing.getZLocation() > data.MaxCollisionZ || 
                    ( thing.Anim != null && thing.Anim.Data.OwnerHasNoCollision ) )
                {
                    return;
                }
            }

			if(!onlyCollision)
            {
                // Outside collision mode, things without data or without points have no geometry
                // to draw.
                if (thing.ThingData == null || thing.ThingData.Points.Count == 0)
                {
                    return;
                }
            }

			// The using block disposes the area once its polygon has been drawn.
			using ( FENRELIX.Code.Things.Area area = FENRELIX.Code.Things.Area.create(thing.getLocation(), thing.ThingData, this, 0) )
			{
				area.scale ( thing.Scale * Functions.GetAverageValue ( thing.ThingData.Scale, thing.ThingData.MinScale, thing.ThingData.MaxScale ) );
				if ( thing.ThingData.RotateGeometry )
					area.rotate ( MathHelper.ToRadians ( -thing.Angle ) );

				FENRELIX.Polygon polygon = area.getPolygon ( );
				if ( ( polygon != null ) && onlyCollision )
				{
					DrawManager.DrawPolygon ( spriteBatch, AssetManager.GetBlankTexture ( ), polygon.Points, Color.Red, 0, false );
				}
				else if ( polygon != null ) 
				{
					List<Vector2> points = polygon.Points;
					{
						Vector2 p1, p2;
						for ( int idex = 0; idex < points.Count; ++idex )
						{
							p1 = points[ idex ];

							if ( idex + 1 >= points.Count )
								p2 = points[ 0 ];
							else
								p2 = points[ idex + 1 ];

							GUIComponentLine line = new GUIComponentLine ( Functions.worldToScreenLocation ( p1 ), Functions.worldToScreenLocation ( p2 ) );
							line.Color = Color.Green;
							line.Width = 2;
							line.Draw ( spriteBatch );
						}
					}
				}
			}
		}

		/// <summary>
		/// Turns the orange vision squares of unanimated units on or off and repaints.
		/// </summary>
		public void toggleShowVision()
		{
			m_showVision = !m_showVision;
			Invalidate();
		}
		private bool m_showVision;

		/// <summary>
		/// Turns thing ID labels on or off and repaints.
		/// </summary>
		public void toggleShowIDs ( )
		{
			m_showIDs = !m_showIDs;
			Invalidate ( );
		}
		private bool m_showIDs;

		/// <summary>
		/// Turns thing name labels on or off and repaints.
		/// </summary>
		public void toggleShowNames ( )
		{
			m_showNames = !m_showNames;
			Invalidate ( );
		}
		private bool m_showNames;

		#region Protected_Things

		/// <summary>
		/// Public flags that Draw reads to decide on the extents pass; the collision flag also
		/// selects collision-only mode.
		/// </summary>
		public bool m_drawExtents = false;
		public bool m_drawCollision = false;

		private void InitializeComponent()
        {
			this.SuspendLayout();
			// 
			// ModelViewerControl
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.Name = "ModelViewerControl";
			this.Size = new System.Drawing.Size(420, 398);
			this.ResumeLayout(false);

		}

        public void ResetMouseEvents()
        {
            this.ResetMouseEventArgs();
        }


        /// <summary>
        /// Sizes below 4 are raised to 4, and an unchanged size returns without work. Otherwise all
        /// targets are cleared and slots 0 to 3 are rebuilt at the viewport size in the back buffer
        /// format, without mipmaps or depth. Slot 4 is always 1920 by 1080, whatever the control
        /// size. The size is stored last, so the next call with the same size skips the rebuild.
        /// </summary>
        protected void RecreateBuffers(int width, int height)
		{
			width = System.Math.Max(width, 4);
			height = System.Math.Max(height, 4);

			if (width == m_renderTargetsSize.X && height == m_renderTargetsSize.Y)
			{
				return;
			}

			RenderTargetManager.clearAll ( );

			PresentationParameters pp = this.GraphicsDevice.PresentationParameters;
			SurfaceFormat format = pp.BackBufferFormat;

            RenderTarget2D targetTarget = new RenderTarget2D(
					this.GraphicsDevice, width, height, false, format, DepthFormat.None, 0, RenderTargetUsage.DiscardContents, false );
			targetTarget.Name = "BLOOM_TARGET1";
			RenderTargetManager.addRenderTarget ( targetTarget, 0 ); // TARGET BLOOM_TARGET1

			targetTarget = new RenderTarget2D(
					this.GraphicsDevice, width, height, false, format, DepthFormat.None, 0, RenderTargetUsage.DiscardContents, false );
			targetTarget.Name = "BLOOM_TARGET2";
			RenderTargetManager.addRenderTarget ( targetTarget, 1 ); // TARGET BLOOM_TARGET2

			targetTarget = new RenderTarget2D(
					this.GraphicsDevice, width, height, false, format, DepthFormat.None, 0, RenderTargetUsage.DiscardContents, true );
			targetTarget.Name = "FULLSCREEN_TARGET1";
			RenderTargetManager.addRenderTarget ( targetTarget, 2 ); // TARGET FULLSCREEN_TARGET1

			targetTarget = new RenderTarget2D(
					this.GraphicsDevice, width, height, false, format, DepthFormat.None, 0, RenderTargetUsage.DiscardContents, false );
			targetTarget.Name = "FULLSCREEN_TARGET2";
			RenderTargetManager.addRenderTarget ( targetTarget, 3 ); // TARGET FULLSCREEN_TARGET2

            DrawManager.SetRenderTarget(null);
            // Shader RT 4
            targetTarget = new RenderTarget2D(this.GraphicsDevice, 1920, 1080, false, format, DepthFormat.None );
            RenderTargetManager.addRenderTarget(targetTarget, 4);

			m_renderTargetsSize = new Point(width, height);
		}

		protected override void OnResize(System.EventArgs e)
		{
			base.OnResize(e);
		}

		protected override void OnLoad(System.EventArgs e)
		{
			base.OnLoad(e);
		}

		/// <summary>
		/// Filled by MapEditor.GatherThingsToDraw each frame and drawn by drawLights.
		/// </summary>
		private List<MapThing> m_lights = new List<MapThing>();

		/// <summary>
		/// Orders things by ascending SortScore. The values are compared instead of subtracted,
		/// because a ulong difference does not fit the int result. Scores 5 and 9 return -1, so the
		/// thing scoring 5 is drawn first.
		/// </summary>
		public static Comparison<MapThing> DefaultComparison = delegate(MapThing thing1, MapThing thing2)
		{
			ulong sortScore1 = thing1.SortScore;
			ulong sortScore2 = thing2.SortScore;

			return (sortScore1 > sortScore2) ? 1 : (sortScore1 < sortScore2) ? -1 : 0;
		};
		#endregion
	}
}
