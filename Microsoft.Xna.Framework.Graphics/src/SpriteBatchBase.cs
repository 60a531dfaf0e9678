/*
 * Abstract sprite batch that queues RenderMesh objects in Meshes and holds the camera, render
 * states and lights a derived class needs when it draws them in End. Begin chooses the states,
 * falling back to defaults, and rebuilds CamMatrix and CamMatrixScreenSpace from the camera
 * position, zoom, resolution transform and current viewport. Most Draw methods fetch a mesh from
 * MeshManager, queue it and fill it. Every Draw first sets StringDrawMode, so switching between
 * string and non-string draws ends the current batch and changes the active effect.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework.Graphics
{
    public abstract class SpriteBatchBase : GraphicsResource
    {
        /// <summary>
        /// The angle of the camera going into the world.
        /// </summary>
        public const float CAM_ANGLE = MathHelper.Pi / 6f;
        public const int LIGHT_COUNT = 4;
        /// <summary>
        /// Distance the scene is pushed along Z in GenerateCamMatrix; CAM_MAX_DEPTH, twice this,
        /// gives a Z scale of 1/200000, so a point at the camera target lands at depth 0.5.
        /// </summary>
        private const float CAM_DIST_FROM_ORIGIN = 100000;
        private const float CAM_MAX_DEPTH = CAM_DIST_FROM_ORIGIN * 2f;

        #region Fields

        protected SpriteBatcher _batcher;
		protected Effect _spriteEffect;
		protected BlendState _blendState;
		protected SamplerState _samplerState;
		protected DepthStencilState _depthStencilState;
		protected RasterizerState _rasterizerState;
		protected Effect _effect;
		protected Effect _activeEffect;

	    /// <summary>
	    /// CAM_ANGLE is π/6, whose sine is 0.5, so this is 2; it stretches Y in
	    /// CalcPositionInRenderWorldSpace, matching the doubled camera Y in GenerateCamMatrix.
	    /// </summary>
	    public static readonly float INV_SIN_CAM_ANGLE = 1f / (float) Math.Sin(CAM_ANGLE);
	    public static readonly float INV_COS_CAM_ANGLE = 1f / (float) Math.Cos(CAM_ANGLE);
		/// <summary>
		/// Tilts the view by -π/3 about X; GenerateCamMatrix applies it after the camera
		/// translation and before the Z push.
		/// </summary>
		private static readonly Matrix s_camRotation = Matrix.CreateRotationX(-MathHelper.Pi / 3f);

	    protected Vector3 _ambientLight = Vector3.Zero;

	    /// <summary>
	    /// Meshes queued by the Draw methods in call order; 256 is only the initial capacity.
	    /// </summary>
	    protected List<RenderMesh> Meshes = new List<RenderMesh>(256);
	    /// <summary>
	    /// Camera transform from Begin, with ResolutionScaleMatrix applied as the last step.
	    /// </summary>
	    protected Matrix CamMatrix;
	    /// <summary>
	    /// Transform for screen-space draws: zoom fixed at 1, camera at the viewport center, with
	    /// the resolution scale re-anchored.
	    /// </summary>
	    protected Matrix CamMatrixScreenSpace;
	    protected Vector2 CamCenterWorldSpace;
	    protected float CamZoom;

	    protected Matrix ResolutionScaleMatrix;

	    protected List<LightDefinition> _lights;

        protected bool _stringDrawMode = false;

        #endregion

        public abstract void End(bool clearEffect = true);

	    #region Properties

	    /// <summary>
		/// Gets or sets the <see cref="BlendState"/> to use when un-overridden in a call to <see cref="Begin"/>.
		/// </summary>
		public BlendState DefaultBlendState { get; set; }

	    /// <summary>
		/// Gets or sets the <see cref="DepthStencilState"/> to use when un-overridden in a call to <see cref="Begin"/>.
		/// </summary>
		public DepthStencilState DefaultDepthStencilState{ get; set; }

	    /// <summary>
		/// Gets or sets the default <see cref="Effect"/> to use when un-overridden in a call to <see cref="Begin"/>.
		/// </summary>
		public Effect DefaultEffect { get; set; }

	    public Effect StringEffect { get; set; }

	    public SpriteBatchStats Stats { get; set; }

	    public static Effect GlobalDefaultEffect { get; set; }
        public static Effect GlobalDefaultStringEffect { get; set; }

        public RenderMeshManager MeshManager { get; set; }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Copies GlobalDefaultEffect into the sprite, default and string effects, so that static
        /// must be assigned before construction for them to be non-null; later changes to it do not
        /// reach existing instances. The camera starts at the viewport center, e.g. (640, 360) for
        /// 1280x720, at zoom 1 with no resolution scaling.
        /// </summary>
        public SpriteBatchBase(GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentException("graphicsDevice");
            this.graphicsDevice = graphicsDevice;

            _batcher = new SpriteBatcher(graphicsDevice);
            _spriteEffect = SpriteBatchBase.GlobalDefaultEffect;
            this.DefaultBlendState = BlendState.AlphaBlend;
            this.DefaultDepthStencilState = DepthStencilState.None;
            this.DefaultEffect = _spriteEffect;
            this.StringEffect = _spriteEffect;
            Vector2 vpSize;
            Viewport viewport;
            viewport = this.graphicsDevice.Viewport;
            vpSize = new Vector2((float) viewport.Width, (float) this.graphicsDevice.Viewport.Height);
            this.CamCenterWorldSpace = new Vector2((float) (vpSize.X / 2.0), (float) (vpSize.Y / 2.0));
            this.CamZoom = 1f;
            this.ResolutionScaleMatrix = Matrix.Identity;
            this.UpdateCameraMatrixFromViewport();
        }

		/// <summary>
		/// Setting the current value does nothing, so repeated draws of one kind never call End. A
		/// change calls End(false) first, then swaps _activeEffect between StringEffect and the
		/// effect chosen in Begin.
		/// </summary>
		protected bool StringDrawMode
		{
			get { return _stringDrawMode; }
			set
			{
				if (value == _stringDrawMode)
				{
					return;
				}

				End(false);

				if (value)
				{
					_activeEffect = StringEffect;
				}
				else
				{
					_activeEffect = _effect;
				}

				_stringDrawMode = value;
			}
		}
        
        #endregion

        #region Public Methods

        /// <summary>
        /// Prepares the graphics device for drawing sprites.
        /// </summary>
        /// <param name="effect">The effect to use for this batch.</param>
        /// <param name="blendState">State of the blend.</param>
        /// <param name="samplerState">State of the sampler.</param>
        /// <param name="depthStencilState">State of the depth stencil.</param>
        /// <param name="rasterizerState">State of the rasterizer.</param>
		public void Begin(Vector2 camPos, float camZoom, Matrix resolutionTransform, Effect effect = null, BlendState blendState = null, SamplerState samplerState = null, DepthStencilState depthStencilState = null, RasterizerState rasterizerState = null)
		{
			// Each null argument falls back: blend and depth-stencil to the instance defaults,
			// sampler to LinearClamp, rasterizer to CullCounterClockwise, effect to DefaultEffect.
			_blendState = blendState ?? DefaultBlendState;
			_samplerState = samplerState ?? SamplerState.LinearClamp;
			_depthStencilState = depthStencilState ?? DefaultDepthStencilState;
			_rasterizerState = rasterizerState ?? RasterizerState.CullCounterClockwise;
			_effect = effect ?? DefaultEffect;
            _activeEffect = _effect;

			// Setup camera //
		    CamCenterWorldSpace = new Vector2(camPos.X, camPos.Y);
		    CamZoom = camZoom;
			ResolutionScaleMatrix = resolutionTransform;
            // Reads the viewport size now, so a resized viewport takes effect at the next Begin.
            UpdateCameraMatrixFromViewport();
		}

		/// <summary>
		/// Queues the caller's mesh as is, without fetching from MeshManager or calling Set.
		/// </summary>
		public void Draw(RenderMesh mesh, bool isString = false)
		{
			StringDrawMode = isString;

			Meshes.Add(mesh);
		}

		public void Draw(Texture2D texture, Vector3 position, Rectangle? sourceRectangle, Color color,
						float rotation, Vector2 origin, Vector2 scale, SpriteEffects effect,
						RenderMeshType meshType, bool screenSpace, float parallax, Material material = null, bool isString = false, float yOffset = 0,
						Texture2D texture2 = null, Rectangle? source2Rectangle = null)
		{
			StringDrawMode = isString;

			// MeshManager must be assigned before any fetching Draw. The mesh is queued before Set
			// fills it, so queue order is call order.
			RenderMesh mesh = MeshManager.Fetch();
			Meshes.Add(mesh);
			mesh.Set(texture, position, sourceRectangle, color, rotation, origin, scale, effect, meshType, screenSpace, parallax, material, isString, yOffset, texture2, source2Rectangle);
		}

		public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effect, RenderMeshType meshType, bool screenSpace, float parallax, Material material = null, bool isString = false, float yOffset = 0,
						Texture2D texture2 = null, Rectangle? source2Rectangle = null)
		{
			StringDrawMode = isString;

			RenderMesh mesh = MeshManager.Fetch();
			Meshes.Add(mesh);
			mesh.Set(texture, position, sourceRectangle, color, rotation, origin, scale, effect, meshType, screenSpace, parallax, material, isString, yOffset, texture2, source2Rectangle);
		}

		public void Draw(Texture2D texture, RectangleF destinationRectangle, Rectangle? sourceRectangle, Color color,
				float rotation, Vector2 origin, SpriteEffects effect, RenderMeshType meshType, bool screenSpace, float parallax, Material material = null, float yOffset = 0)
		{
			// The rectangle, polygon and plain texture overloads always clear string mode, so any
			// of them can end a pending string batch.
			StringDrawMode = false;

			RenderMesh mesh = MeshManager.Fetch();
			Meshes.Add(mesh);
			mesh.Set(texture, destinationRectangle, sourceRectangle, color, rotation, origin, effect, meshType, screenSpace, parallax, material, yOffset);
		}

        public void DrawPolygon(List<Vector2> verticies, Texture2D texture, Color color, float rotation, Vector2 origin, bool screenSpace)
		{
			StringDrawMode = false;

			RenderMesh mesh = MeshManager.Fetch();
			Meshes.Add(mesh);
			mesh.Set(verticies, texture, color, rotation, origin, screenSpace);
		}

		public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color)
		{
			StringDrawMode = false;

			RenderMesh mesh = MeshManager.Fetch();
			Meshes.Add(mesh);
			mesh.Set(texture, position, sourceRectangle, color);
		}

		public void Draw(Texture2D texture, RectangleF destinationRectangle, Rectangle? sourceRectangle, Color color)
		{
			StringDrawMode = false;

			RenderMesh mesh = MeshManager.Fetch();
			Meshes.Add(mesh);
			mesh.Set(texture, destinationRectangle, sourceRectangle, color);
		}

		public void Draw(Texture2D texture, Vector2 position, Color color)
		{
			StringDrawMode = false;

			RenderMesh mesh = MeshManager.Fetch();
			Meshes.Add(mesh);
			mesh.Set(texture, position, color);
		}

        /// <summary>
        ///  The method that handles Draw for the Rectangles. It is strictly 2D.
        /// </summary>
        /// <param name="texture">2D Texture that will be drawn.</param>
        /// <param name="rectangle">Rectangle to draw to.</param>
        /// <param name="color">Color of the rectangle.</param>
        public void Draw2D(Texture2D texture, Rectangle rectangle, Color color)
        {
            // Only this overload rejects a null texture, and it does so before StringDrawMode can
            // end the batch.
            if (texture == null)
                throw new ArgumentException("texture");

			StringDrawMode = false;

			RenderMesh mesh = MeshManager.Fetch();
			Meshes.Add(mesh);
			mesh.Set2D(texture, rectangle, color);
        }

		public void Draw(Texture2D texture, RectangleF rectangle, Color color)
		{
			StringDrawMode = false;

			RenderMesh mesh = MeshManager.Fetch();
			Meshes.Add(mesh);
			mesh.Set(texture, rectangle, color);
		}

	    #endregion

		#region Helpers

		/// <summary>
		/// Row-vector order: each *= applies after the previous step. Camera Y is doubled before
		/// the tilt, then the scene is pushed CAM_DIST_FROM_ORIGIN along Z and scaled to clip
		/// space. Example: a 1280-wide viewport, zoom 1 and camera X 640 send world X 0 to -640,
		/// and -640 × 2/1280 = -1, the left clip edge.
		/// </summary>
		private static Matrix GenerateCamMatrix(Vector2 camLocation, float camZoom, Vector2 viewportSize, float camDistFromOrigin, float camMaxDepth)
		{
			Matrix camMatrix = Matrix.CreateTranslation(-camLocation.X, -camLocation.Y * 2, 0f);

			camMatrix *= s_camRotation;
			camMatrix *= Matrix.CreateTranslation(0f, 0f, camDistFromOrigin);

			// The negative Y factor flips the Y axis; doubling camZoom halves the width of world
			// that fits across the viewport.
			camMatrix *= Matrix.CreateScale((camZoom * 2f) / (viewportSize.X), (camZoom * -2f) / (viewportSize.Y), 1 / camMaxDepth);

			return camMatrix;
		}

		/// <summary>
		/// Puts the camera at the viewport center, so at zoom 1 X 0 maps to -1 and X equal to the
		/// width maps to +1.
		/// </summary>
		private static Matrix GenerateCamMatrixLegacy(float camZoom, Vector2 viewportSize, float camDistFromOrigin, float camMaxDepth)
		{
			return GenerateCamMatrix(new Vector2(viewportSize.X / 2f, viewportSize.Y / 2f), camZoom, viewportSize, camDistFromOrigin, camMaxDepth);
		}

		/// <summary>
		/// Stores the caller's list reference, so later edits to that list are seen by this batch.
		/// </summary>
		public void SetLights(List<LightDefinition> lights, Vector3 ambientLight)
		{
			_ambientLight = ambientLight;
		    _lights = lights;
		}

		public void ResetLights()
		{
            _lights = null;
			// Resets ambient to full white, unlike its initial Zero value.
			_ambientLight = Vector3.One;
		}

		#endregion

        #region Helpers

		/// <summary>
		/// Y is stretched by INV_SIN_CAM_ANGLE (2) and Z negated; e.g. (10, 5, 3) becomes (10, 10,
		/// -3).
		/// </summary>
		public static Vector3 CalcPositionInRenderWorldSpace(Vector3 v)
		{
			return new Vector3(v.X, v.Y * INV_SIN_CAM_ANGLE, -v.Z);
		}

        private void UpdateCameraMatrixFromViewport()
        {
			CamMatrix = GenerateCamMatrix(CamCenterWorldSpace, CamZoom, new Vector2(graphicsDevice.Viewport.Width, graphicsDevice.Viewport.Height), CAM_DIST_FROM_ORIGIN, CAM_MAX_DEPTH);
	        CamMatrix *= ResolutionScaleMatrix;

            // ** SCREEN SPACE LEGACY CONVERSION CODE **
            CamMatrixScreenSpace = GenerateCamMatrixLegacy(1, new Vector2(graphicsDevice.Viewport.Width, graphicsDevice.Viewport.Height), CAM_DIST_FROM_ORIGIN, CAM_MAX_DEPTH);
	        // M11 and M22 must be nonzero. The offset pins the left edge: with M11 = 0.5,
	        // resScaleX is 2, X -1 shifts to -2 and the scale brings it back to -1, while the
	        // right edge moves from 1 to 0. Y takes the opposite sign because the camera scale
	        // flips Y.
	        float resScaleX = (1f/ResolutionScaleMatrix.M11);
	        float resScaleY = (1f / ResolutionScaleMatrix.M22);
	        CamMatrixScreenSpace *= Matrix.CreateTranslation(-(resScaleX-1), resScaleY-1, 0);
            CamMatrixScreenSpace *= ResolutionScaleMatrix;
        }

        #endregion
    }
}
