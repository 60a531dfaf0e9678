/*
 * Builds, animates and draws a field of pooled dots over a polygon around the player. SetupGrid
 * stores the polygon and starts a nine-pass creation state machine. While the player's focus phase
 * is live, Update runs one creation pass per frame, moves every dot and disposes the ones that
 * finish dying. AddAttack marks dots near a recorded attack so they recolour, grow and drift
 * toward the impact, and RemoveAttack sends them back. When the phase goes inactive or recovering,
 * or playback reaches a dot's last attack, the dot is pulled into the player and removed on
 * arrival.
 */
using FENRELIX.Code.Helpers;
using FENRELIX.Code.Players;
using FENRELIX.Code.Things;
using FENRELIX.Code.GUI;
using FENRELIX.Code.Combat;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;

namespace FENRELIX.Rendering
{
	public sealed class DotGridComponent : DrawableGameComponent
	{
		/// <summary>
		/// Indexed by Dot.GrownTexture (0 to 2); index 0 is also the far texture used when
		/// TextureRatio is 0. StaticInit fills all these arrays, and Draw indexes them with no
		/// checks, so StaticInit must run first, as LoadContent does.
		/// </summary>
		readonly static TextureHandle[]				s_dotTextures		= new TextureHandle[3];
		readonly static Vector2[]					s_dotCenter			= new Vector2[3];
		readonly static TextureHandle[]				s_shaftTextures		= new TextureHandle[3];
		readonly static Vector2[]					s_shaftCenter		= new Vector2[3];
		static TextureHandle						s_glowTexture;
		static Vector2								s_glowCenter;
		static bool									s_initialized		= false;

		/// <summary>
		/// The noise phase turns a full 2π every 3 seconds, so the rate is about 2.094 rad/s.
		/// </summary>
		const float									_noiseThetaPeriod	= 3.0f;
		const float									_noiseThetaRate		= (float)System.Math.PI * 2.0f / _noiseThetaPeriod;
		const float									baseAmbient = 0.75f;
		/// <summary>
		/// Speed of dots sucked into the player, twice the 1500 default set in Dot.init.
		/// </summary>
		const float									DyingDotSuckSpeed	= 3000.0f;
		const int									kGridSteps			= 3;
		/// <summary>
		/// kGridSteps squared; creation passes run as states 0 to 8.
		/// </summary>
		const int									kGridEndState		= 9;
		public static Color							DEFAULT_COLOR		= new Color(41, 253, 207, 128);
		public static Color							DAMAGE_COLOR		= new Color(254, 255, 25, 148);

		/// <summary>
		/// A pooled grid dot. create fetches one from the shared pool, and init rewrites all of its
		/// per-use state. Dispose hands it back at most once, guarded by IsDisposed.
		/// </summary>
		public sealed class Dot : System.IDisposable
		{
			public const float MAX_DIST_SCALE = 0.5f;

			public Vector3 DrawOffset;
			public bool IsDisposed;

			private static Pool<Dot> s_pool;

			private Pool<Dot> m_pool;

			public Vector2 OriginalLocation { get; set; }
			public Vector2 Location { get; set; }

			public Vector2									Destination { get; set; }
			public float									MoveSpeed { get; set; }
			public bool										DieAtDestination { get; set; }

			public float									BaseOpacity { get; set; }
			public Color									Color { get; set; }
			public Color									DestinationColor { get; set; }

			/// <summary>
			/// Kept equal to base × player × attack scale by UpdateScale, which each scale setter
			/// calls.
			/// </summary>
			public float TotalScale { get { return _totalScale; } }
			private float									_totalScale = 1.0f;
			private float									_baseScale = 1.0f;
			public float BaseScale
			{
				get { return _baseScale; }
				set { _baseScale = value; UpdateScale(); }
			}

			private float									_playerScale = 1.0f;
			public float PlayerScale
			{
				get { return _playerScale; }
				set { _playerScale = value; UpdateScale(); }
			}

			private float									_attackScale = 1.0f;
			public float AttackScale
			{
				get { return _attackScale; }
				set { _attackScale = value; UpdateScale(); }
			}

			private void UpdateScale()
			{
				_totalScale = _baseScale * _playerScale * _attackScale;
			}

			/// <summary>
			/// Per-dot phase offsets keep the oscillations out of step. They are readonly and set
			/// at construction, so a pooled dot keeps the same offsets each time it is reused.
			/// </summary>
			private readonly float							_thetaOffsetX		= Deterministic.RandomFloat(0.0f, (float)System.Math.PI * 2.0f, 251);
			private readonly float							_thetaOffsetY		= Deterministic.RandomFloat(0.0f, (float)System.Math.PI * 2.0f, 251);
			private readonly float							_thetaOffsetScale	= Deterministic.RandomFloat(0.0f, (float)System.Math.PI * 2.0f, 251);

			public float									TextureRatio { get; set; }
			public int										GrownTexture { get; set; }

			public float									BonusAmbient { get; set; }
			public Material									Material { get; private set; }

			public int										NumAttacks { get; set; }
			public RecordedPath.Attack						LastAttack { get; set; }

			static Dot()
			{
				s_pool = new Pool<Dot>(256, new System.Func<Pool<Dot>, Dot>(p => { return new Dot(p); }));
				PoolManager.add(s_pool);
			}

			/// <summary>
			/// Called only through the pool factory. IsDisposed starts true, so Dispose on a dot
			/// that was never fetched does nothing; init clears the flag.
			/// </summary>
			public Dot(Pool<Dot> pool)
			{
				m_pool = pool;
				firstInit();
				IsDisposed = true;
			}

			/// <summary>
			/// location is the dot's grid spot, which becomes Destination; startLocation is where
			/// it appears, so it travels from there to the grid.
			/// </summary>
			public static Dot create(Vector2 location, Vector2 startLocation)
			{
				Dot dot = s_pool.Fetch();
				dot.init(location, startLocation);
				return dot;
			}

			public void Dispose()
			{
				if (IsDisposed) return;
				IsDisposed = true;
				m_pool.Release(this);
			}

			public static void logPoolStats()
			{
			}

			/// <summary>
			/// Material is allocated once per object; init only calls Set on it, so reuse from the
			/// pool does not allocate.
			/// </summary>
			private void firstInit()
			{
				// These dots are a bit darker at the edges
				Material = new Material(1.0f, 1.0f, 0.5f);
			}
			private void init(Vector2 location, Vector2 startLocation)
			{
				IsDisposed = false;

				OriginalLocation = location;
				Location = startLocation;
				Destination = location;
				DrawOffset = Vector3.Zero;
				
				MoveSpeed = 1500.0f;
				DieAtDestination = false;
				Color = DEFAULT_COLOR;
				DestinationColor = Color;

				// These fields are written directly to skip UpdateScale on each one. The single
				// UpdateScale call at the end recomputes the total after _baseScale is picked.
				_totalScale = 1.0f;
				_playerScale = 1.0f;
				_attackScale = 1.0f;
				TextureRatio = 0.0f;
				BaseOpacity = 1.0f;
				BonusAmbient = 0;
				Material.Set(baseAmbient, 1, 0.5f);
				NumAttacks = 0;
				LastAttack = null;

				// Base scale falls between 0.125 and 0.175. The ra roll picks the grown texture:
				// below 0.5 gives texture 2 with opacity 0.5 to 1, below 0.75 (baseAmbient reused
				// as the threshold) gives texture 1, and the rest give 0.
				_baseScale = Deterministic.RandomFloat(0.125f, 0.175f, 251);
				float ra = Deterministic.RandomFloat(0.0f, 1.0f, 251);
				if (ra < 0.5f)
				{
					BaseOpacity = Deterministic.RandomFloat(0.5f, 1.0f, 251);
					GrownTexture = 2;
				}
				else if (ra < baseAmbient)
				{
					GrownTexture = 1;
				}
				else
				{
					GrownTexture = 0;
				}

				UpdateScale();
			}

			/// <summary>
			/// Undoes attack effects. The dot heads back to OriginalLocation and fades toward
			/// DEFAULT_COLOR over later Updates. Location and LastAttack are left as they are.
			/// </summary>
			public void Reset()
			{
				Destination = OriginalLocation;
				DestinationColor = DEFAULT_COLOR;
				BonusAmbient = 0;
				AttackScale = 1.0f;
				NumAttacks = 0;
			}

			public void ResetLocation()
			{
				Location = OriginalLocation;
			}

			/// <summary>
			/// Returns false only when the dot has reached its destination while DieAtDestination
			/// is set; the component then deletes it. Distance uses a fixed -200 depth, so dist is
			/// never below 200, and Y is stretched by INV_SIN_CAM_ANGLE.
			/// </summary>
			public bool Update(float elapsedSeconds, Vector2 playerPosition, float noiseTheta)
			{
				Vector3 toPlayer = new Vector3(Location - playerPosition, -200.0f);
				toPlayer.Y *= SpriteBatchBase.INV_SIN_CAM_ANGLE;
				float distSqr = toPlayer.LengthSquared();
				float dist = (float)System.Math.Sqrt(distSqr);
				
				bool didUpdate = true;

				// TextureRatio is 1 within 400, 0 beyond 800 and linear in between. For example,
				// dist 600 gives t = 0.5 and a ratio of 0.5.
				if (dist >= 800.0f)
				{
					TextureRatio = 0.0f;
				}
				else if (dist <= 400.0f)
				{
					TextureRatio = 1.0f;
				}
				else
				{
					float t = (dist - 400.0f) / 400.0f; // 0 at start of ratio range (400), 1 at end of ratio range (800)
					TextureRatio = 1.0f - t;
				}

				float distScale;
				// distScale is continuous at 500, where both branches give 2.0. Because dist is at
				// least 200, the near branch peaks at 2.6 (200/500 = 0.4 gives 2 + 0.6). At 1000
				// or more it settles at 0.75.
				if (dist < 500.0f)
				{
					float nearRatio = dist / 500.0f;
					distScale = 2.0f + (1.0f - nearRatio) * 1.0f;
				}
				else
				{
					float farRatio = MathHelper.Clamp((dist - 500.0f) / 500.0f, 0.0f, 1.0f);
					distScale = (1.0f - farRatio) * 1.25f + baseAmbient;
				}

				// Dims ambient by up to 0.2 near the player. For example, dist 350 gives closeness
				// 0.5 and -0.1 ambient.
				float closeness = MathHelper.Clamp(1.0f - dist / 700.0f, 0.0f, 1.0f);
				float closeAmbient = -0.2f * closeness;
				float playerScaleOsc = 1.0f + (float)System.Math.Sin(noiseTheta + _thetaOffsetScale) * 0.05f;
				float offsetX = (float)System.Math.Sin(noiseTheta + _thetaOffsetX) * 1.5f;
				float offsetY = (float)System.Math.Sin(noiseTheta + _thetaOffsetY) * 0.75f;
				// Uses the same phase offset as the scale wobble with the opposite sign, so a dot
				// darkens as it swells by up to 5%.
				float ambientOsc = -(float)System.Math.Sin(noiseTheta + _thetaOffsetScale) * 0.2f;
				
				// BonusAmbient is -0.5 after CollapseGrid; the clamp keeps the sum within 0 to 1.
				Material.Ambient = MathHelper.Clamp(ambientOsc + baseAmbient + closeAmbient + BonusAmbient, 0.0f, 1.0f);
				PlayerScale = playerScaleOsc * distScale;
								
				// Allow slowdown to help the lerp get there exactly
				if (Location != Destination)
				{
					Vector2 toDestination = Destination - Location;
					float destDistSqr = toDestination.LengthSquared();
					toDestination.Normalize();

					// The factor is 1 for purely horizontal motion and 0.5 for purely vertical
					// motion, so vertical travel is slower.
					float vertLerp = 0.5f + (0.5f - (float)System.Math.Abs(toDestination.Y) * 0.5f);

					Vector2 add = toDestination * MoveSpeed * elapsedSeconds * vertLerp;
					// If the step would overshoot, the dot snaps exactly onto Destination. That
					// exact equality is what the Location != Destination test relies on in later
					// frames.
					if (add.LengthSquared() > destDistSqr)
					{
						Location = Destination;
						didUpdate = !DieAtDestination;
					}
					else
					{
						Location += add;
					}
				}
				else
				{
					didUpdate = !DieAtDestination;
				}

				if (Color != DestinationColor)
				{
					// StepTowardColor moves the colour by 5 × elapsed each frame.
					float colorMoveSpeed = 5.0f * elapsedSeconds;
					Color = Functions.StepTowardColor(Color, DestinationColor, colorMoveSpeed);
				}

				// Optimization; can skip these calcs (which can't take place in shader) when very far away
				if (distSqr > 300.0f * 300.0f)
				{
					DrawOffset = new Vector3(offsetX, offsetY, 0);
				}
				else
				{
					// toCamera is the unit vector from the dot toward the player in the stretched
					// space. Within 300, the dot is drawn up to 200×amt toward the player, and Y
					// is divided back to undo the stretch. Since dist is at least 200, amt is at
					// most 1/3; for example, dist 240 gives a 40-unit lift.
					Vector3 toCamera = -toPlayer / dist;
					float amt = 1.0f - dist / 300.0f;
					float vertOffset = 200.0f * amt;
					DrawOffset = new Vector3(toCamera.X * vertOffset + offsetX, toCamera.Y * vertOffset / SpriteBatchBase.INV_SIN_CAM_ANGLE + offsetY, 0);
				}

				return didUpdate;
			}
		}

		/// <summary>
		/// Every dot in this list comes from the pool and is disposed when it leaves the list,
		/// either in Reset or in RemoveDeletedDots.
		/// </summary>
		private List<Dot> Dots { get; set; }
		public bool InvertColors { get; set; }

		Drawable								m_drawable;
		SpriteBatch								_spriteBatch;
		Player									_player;

		/// <summary>
		/// -1 means idle; 0 to 8 is the next creation pass.
		/// </summary>
		int										_gridCreationState = -1;
		List<Vector2>							_gridCreationBounds = new List<Vector2>();
		Rectangle								_gridCreationArea;

		/// <summary>
		/// Dots cannot be removed while Update enumerates them, so dying dots are gathered here
		/// first.
		/// </summary>
		List<Dot>								_dotsToDelete = new List<Dot>(512);
		/// <summary>
		/// Drained into Dots and cleared at the end of the public AddAttack.
		/// </summary>
		static List<Dot>						s_dotsToAdd = new List<Dot>();
		float									_noiseTheta = 0;

		public DotGridComponent(IGame game)
			: base(game)
		{
			Enabled = true;
			// With Visible false the framework's Draw(GameTime) is not called; drawing goes
			// through the public Draw(SpriteBatch) overload.
			Visible = false;

			Dots = new List<Dot>();
			Reset();
		}

		/// <summary>
		/// Loads the shared textures once for every instance; later calls return at once.
		/// </summary>
		public static void StaticInit()
		{
			if (s_initialized) return;

			s_dotTextures[0] = AssetManager.GetTexture("GUI\\Widgets\\grid_dot_02A");
			s_dotCenter[0] = Functions.getCenter(s_dotTextures[0]);

			s_dotTextures[1] = AssetManager.GetTexture("GUI\\Widgets\\grid_dot_03A");
			s_dotCenter[1] = Functions.getCenter(s_dotTextures[1]);

			s_dotTextures[2] = AssetManager.GetTexture("GUI\\Widgets\\grid_dot_01A");
			s_dotCenter[2] = Functions.getCenter(s_dotTextures[2]);

			s_shaftTextures[0] = AssetManager.GetTexture("GUI\\Widgets\\grid_dot_02B_shaft");
			s_shaftCenter[0] = Functions.getCenter(s_shaftTextures[0]);

			s_shaftTextures[1] = AssetManager.GetTexture("GUI\\Widgets\\grid_dot_03B_shaft");
			s_shaftCenter[1] = Functions.getCenter(s_shaftTextures[1]);

			s_shaftTextures[2] = AssetManager.GetTexture("GUI\\Widgets\\grid_dot_01B_shaft");
			s_shaftCenter[2] = Functions.getCenter(s_shaftTextures[2]);

			s_glowTexture = AssetManager.GetTexture("GUI\\Widgets\\grid_dot_01_glow");
			s_glowCenter = Functions.getCenter(s_glowTexture);

			s_initialized = true;
		}

		protected override void LoadContent()
		{
			StaticInit();

			_spriteBatch = new SpriteBatch(GraphicsDevice);
			_spriteBatch.DefaultEffect = AssetManager.GetEffect("Unlit");
			_spriteBatch.Stats = App.SpriteStats;
		}

		protected override void UnloadContent()
		{
			_spriteBatch.Dispose();
			_spriteBatch = null;
		}

		/// <summary>
		/// Each frame runs in this order: a creation pass, then the noise phase advance, then
		/// marking dying dots, then updating every dot, then removal.
		/// </summary>
		public override void Update(GameTime gameTime)
		{
			if (_player == null)
			{
				return;
			}

			// bail if there's no player unit.  grid goes away and won't come back.  
			var playerUnit = _player.ActiveUnit;
			if (playerUnit == null) return;

			Vector2 playerLocation = playerUnit.getLocation();

			var focusPhase = _player.FocusMode;
			bool phaseDead = focusPhase == Player.FocusPhase.INACTIVE || focusPhase == Player.FocusPhase.RECOVERING;
			bool phaseExecuting = focusPhase == Player.FocusPhase.EXECUTING;

			// Build grid dots one at a time
			if (!phaseDead && _gridCreationState >= 0)
			{
				ProcessGridCreation();
			}

			int playbackIndex = playerUnit.FocusPlaybackIndex;
			
			// Update & time some animation
			float elapsedSeconds = (float)gameTime.ElapsedGameTime.TotalSeconds;
			// Wrapping at 2π keeps the phase small so float precision holds.
			_noiseTheta = (_noiseTheta + elapsedSeconds * _noiseThetaRate) % MathHelper.TwoPi;

			// Update all the dots
			foreach (Dot dot in Dots)
			{
				// Determine new destination upon upcoming death or reset
				if (phaseDead || (phaseExecuting && dot.LastAttack != null && playbackIndex >= dot.LastAttack.LocationIndex))
				{
					dot.DieAtDestination = true;
					dot.Destination = playerLocation;
					dot.MoveSpeed = DyingDotSuckSpeed;
				}

				if (!dot.Update(elapsedSeconds, playerLocation, _noiseTheta))
				{
					_dotsToDelete.Add(dot);
				}
			}

			// Clean up dead dots
			RemoveDeletedDots();
		}

		/// <summary>
		/// _dotsToDelete is filled in Dots order, so the search index only moves forward. After
		/// RemoveAt, the next dot shifts into `left`, so the search resumes there, which keeps the
		/// pass linear.
		/// </summary>
		public void RemoveDeletedDots()
		{
			int left = 0;
			foreach (Dot dead in _dotsToDelete)
			{
				for (; left < Dots.Count; ++left)
				{
					if (Dots[left] == dead)
					{
						dead.Dispose();
						Dots.RemoveAt(left);
						break;
					}
				}
			}

			_dotsToDelete.Clear();
		}

		/// <summary>
		/// Per dot, this draws a dark backing dot (unattacked dots only), a shaft, the main dot and
		/// a glow. While TextureRatio lies strictly between 0 and 1, each layer but the glow is
		/// drawn twice to cross-fade between textures.
		/// </summary>
		public void Draw(SpriteBatch spriteBatch)
		{
			if (!Enabled) return;

			// One drawable is reused for every sprite, and its fields carry over between draws.
			// The order of assignments matters; for example, Location is restored after the
			// backing dot's Y shift.
			DrawManager.getOrResetDrawable(ref m_drawable);

			foreach (Dot dot in Dots)
			{
				Vector2 location = dot.Location + dot.DrawOffset.XY;

				m_drawable.Location = location;
				m_drawable.LocationZ = dot.DrawOffset.Z;
				m_drawable.Scale = dot.BaseScale * GUIConstants.getResolutionScale() * dot.AttackScale * dot.PlayerScale;
				m_drawable.Material = dot.Material;

				bool drawBlended = true;
				float growTransition = dot.TextureRatio;
				int startTexture = -1, endTexture = -1;
				float startBlend = 1.0f;
				float endBlend = 1.0f;

				// For ratio r in (0, 0.5], start stays 1 and end is 2r. For r in (0.5, 1), end is
				// 1 and start is 1-(r-0.5)×2. For example, 0.25 gives 1 and 0.5, and 0.75 gives
				// 0.5 and 1, so the grown texture fades in before the far one fades out.
				if (growTransition >= 1.0f)
				{
					startTexture = dot.GrownTexture;
					startBlend = 1.0f;
					endBlend = 0.0f;
					drawBlended = false;
				}
				else if (growTransition <= 0.0f)
				{
					// When the ratio is 0 the far texture 0 is used, whatever GrownTexture is.
					startTexture = 0;
					startBlend = 1.0f;
					endBlend = 0.0f;
					drawBlended = false;
				}
				else
				{
					if (growTransition > 0.50f)
					{
						startBlend = 1.0f - (growTransition - 0.50f) * 2.0f;
						endBlend = 1.0f;
					}
					else
					{
						startBlend = 1.0f;
						endBlend = growTransition * 2.0f;
					}

					startTexture = 0;
					endTexture = dot.GrownTexture;
				}

				float startOpacity = startBlend * dot.BaseOpacity;
				float endOpacity = endBlend * dot.BaseOpacity;

					// Unattacked dots get a dark background dot
				if (dot.NumAttacks == 0)
				{
					m_drawable.Location.Y -= 4 * GUIConstants.getResolutionScale();

					// base dot
					m_drawable.Texture = s_dotTextures[startTexture];
					m_drawable.Origin = s_dotCenter[startTexture];
					// Backing alpha scales up to 100. With InvertColors, the whole colour, alpha
					// included, is replaced, so the dot's opacity is ignored.
					m_drawable.Color = new Color(13, 13, 140, (int)(startOpacity * 100));
					if (InvertColors)
					{
						m_drawable.Color = new Color(254, 180, 13, 100);
					}
					DrawManager.Draw(spriteBatch, ref m_drawable, null);

					if (drawBlended)
					{
						// blended target
						m_drawable.Texture = s_dotTextures[endTexture];
						m_drawable.Origin = s_dotCenter[endTexture];
						// Only alpha changes here; RGB carries over from the start pass.
						m_drawable.Color.A = (byte)(endOpacity * 100);
						DrawManager.Draw(spriteBatch, ref m_drawable, null);
					}
				}

				// shaft base

				m_drawable.Location = location;
				m_drawable.Texture = s_shaftTextures[startTexture];
				m_drawable.Origin = s_shaftCenter[startTexture];
				// For a ScaleVector.Y of s and BaseScale b, the value becomes s/b (saved as
				// oldScale) and then s/(4b) for the shaft. It is restored to s/b and multiplied
				// back to s for the main dot. The shaft height thus ignores BaseScale.
				m_drawable.ScaleVector.Y /= dot.BaseScale;
				float oldScale = m_drawable.ScaleVector.Y;
				m_drawable.ScaleVector.Y /= 4.0f;
				if (dot.NumAttacks == 0)
				{
					m_drawable.Color = new Color(151, 153, 142, (int)(startOpacity * 128));
				}
				else
				{
					m_drawable.Color = new Color(255, 40, 38, (int)(startOpacity * 128));
				}
				if (InvertColors)
				{
					m_drawable.Color = new Color(230, 140, 255, 32);
				}
				DrawManager.Draw(spriteBatch, ref m_drawable, null);

				if (drawBlended)
				{
					// shaft target
					m_drawable.Texture = s_shaftTextures[endTexture];
					m_drawable.Origin = s_shaftCenter[endTexture];
					m_drawable.Color.A = (byte)(endOpacity * 128);
					DrawManager.Draw(spriteBatch, ref m_drawable, null);
				}

				// part 1
				m_drawable.ScaleVector.Y = oldScale;
				m_drawable.Texture = s_dotTextures[startTexture];
				m_drawable.Origin = s_dotCenter[startTexture];
				m_drawable.ScaleVector.Y *= dot.BaseScale;
				// The main dot peaks at alpha 148 when unattacked and 255 when attacked; the
				// blended pass reuses the same ceiling.
				int baseOpacity = 148;
				if (dot.NumAttacks == 0)
				{
					m_drawable.Color = new Color(151, 153, 142, (int)(startOpacity * baseOpacity));
				}
				else
				{
					baseOpacity = 255;
					m_drawable.Color = new Color(254, 255, 25, (int)(startOpacity * baseOpacity));
				}
				if (InvertColors)
				{
					m_drawable.Color = new Color(254, 230, 120, 16);
				}
				DrawManager.Draw(spriteBatch, ref m_drawable, null);

				if (drawBlended)
				{
					// target
					m_drawable.Texture = s_dotTextures[endTexture];
					m_drawable.Origin = s_dotCenter[endTexture];
					m_drawable.Color.A = (byte)(endOpacity * baseOpacity);
					DrawManager.Draw(spriteBatch, ref m_drawable, null);
				}

				// Center glow
				m_drawable.Texture = s_glowTexture;
				m_drawable.Origin = s_glowCenter;
				if (dot.NumAttacks == 0)
				{
					// Same values as DEFAULT_COLOR.
					m_drawable.Color = new Color(41, 253, 207, 128);
				}
				else
				{
					m_drawable.Color = new Color(255, 29, 147, 128);
				}

				if (InvertColors)
				{
					m_drawable.Color = new Color(255, 32, 128, 64);
				}
				DrawManager.Draw(spriteBatch, ref m_drawable, null);
			}			
		}

		/// <summary>
		/// Disposes every dot and clears _player, so Update returns early until SetupGrid supplies
		/// a player again.
		/// </summary>
		public void Reset()
		{
			_gridCreationState = -1;
			_gridCreationBounds.Clear();
			_player = null;
			foreach (Dot dot in Dots)
			{
				dot.Dispose();
			}

			Dots.Clear();
		}

		/// <summary>
		/// points is the bounding polygon; its bounding box limits the candidate grid positions.
		/// </summary>
		public void SetupGrid(List<Vector2> points, Player player)
		{
			Reset();

			// Store the state
			_gridCreationBounds.Clear();
			_gridCreationBounds.AddRange(points);
			_gridCreationArea = Functions.CalcBoundingBox(points);
			_gridCreationState = 0;
			_player = player;
		}

		/// <summary>
		/// Pass n offsets x by (n%3)×80 and y by (n/3)×80, stepping 240 each way. Over all nine
		/// passes this fills an 80-unit lattice. nIndex parity matches the global column parity, so
		/// odd columns sit 40 lower in every pass. For example, pass 4 uses creationX 1 and
		/// creationY 1.
		/// </summary>
		private void ProcessGridCreation()
		{
			var playerUnit = _player.ActiveUnit;
			// Falls back to the camera position when there is no active unit; new dots fly out
			// from this point.
			Vector2 playerPosition = playerUnit != null ? playerUnit.getLocation() : Camera.getLocation();

			// Attempt to create a point in a 3x3 sparse pattern within range
			int creationX = _gridCreationState % kGridSteps;
			int creationY = _gridCreationState / kGridSteps;

			int nIndex = creationX;
			for (int x = _gridCreationArea.Left + creationX * 80; x < _gridCreationArea.Right; x += kGridSteps * 80)
			{
				int y = _gridCreationArea.Top;
					y += (int)(40.0f * (nIndex % 2));
					y += creationY * 80;

				for (; y < _gridCreationArea.Bottom; y += kGridSteps * 80)
				{
					Vector2 loc = new Vector2(x, y);

					// A point is blocked if it lies outside the polygon or inside any obstacle
					// that stops projectiles or units.
					bool blocked = !PolygonHelpers.PointInPolygon(_gridCreationBounds, loc); // Point is outside bounds
					Rectangle testRect = new Rectangle(x, y, 1, 1);

					// Now figure out if this grid point lands on an obstacle
					using (PooledList<Handle> obstList = GridManager.getObstacles(testRect))
					{
						foreach (Handle handle in obstList)
						{
							Obstacle obstacle = ObstacleManager.Get(handle);
							if (obstacle.StopsProjectiles() || obstacle.StopsUnits())
							{
								var obsGeom = obstacle.getGeometry().getPolygon();
								if (PolygonHelpers.PointInPolygon(obsGeom, loc))
								{
									blocked = true;
									break;
								}
							}
						}
					}

					if (!blocked)
					{
						Dots.Add(Dot.create(new Vector2(x, y), playerPosition));
					}
				}
				++nIndex;
			}

			// After pass 8 the state returns to -1, which ends creation.
			if (++_gridCreationState >= kGridEndState)
			{
				// done!
				_gridCreationState = -1;
			}
		}

		/// <summary>
		/// Darkens every dot. Only unattacked dots are sent to destinationB to die; attacked dots
		/// stay until the phase rules in Update take them.
		/// </summary>
		public void CollapseGrid(Vector2 destinationA, Vector2 destinationB)
		{
			foreach (Dot dot in Dots)
			{
				dot.BonusAmbient = -0.5f;
				if (dot.NumAttacks <= 0)
				{
					Vector2 destination = destinationB;
					dot.Destination = destination;
					dot.MoveSpeed = 2000;
					dot.DieAtDestination = true;
				}
			}
		}

		/// <summary>
		/// True only once every dot has been removed.
		/// </summary>
		public bool IsCollapsed()
		{
			if (Dots.Count > 0) return false;

			return true;
		}

		/// <summary>
		/// Tests each dot's OriginalLocation against several shapes. Each hit calls the private
		/// AddAttack, so one attack can raise NumAttacks several times, and the last hit tested
		/// sets the destination. Ellipses are half as tall as they are wide.
		/// </summary>
		public void AddAttack(RecordedPath.Attack attack)
		{
			foreach (Dot dot in Dots)
			{
				// Try the attack's end
				if (!attack.AnyImpact && Functions.PointInCircle(dot.OriginalLocation, 40.0f, attack.EndLocation))
				{
					AddAttack(dot, attack, attack.EndLocation);
				}

				Vector2 testPoint = attack.EndLocation;
				if (attack.DetonateAtOrigin)
				{
					testPoint = attack.CurrentLocation;
				}

				// Try the detonation point
				Vector2 intersection = Vector2.Zero;
				if (Functions.pointInEllipse(dot.OriginalLocation,
					testPoint,
					attack.TargetRadius,
					attack.TargetRadius * 0.5f))
				{
					// Figure out if the line from the center of detonation to the dot intersects the detonation ellipse
					Vector2 direction = dot.Location - testPoint;
					direction.Normalize();
					direction.Y *= 0.5f;

					Vector2 ellipseEdge = testPoint + direction * attack.TargetRadius;

					AddAttack(dot, attack, ellipseEdge);
				}
				else if (attack.Spawns != null && attack.Spawns.Count > 0)
				{
					// Do the unit bombs
					foreach (LivingThing spawn in attack.Spawns)
					{
						Unit spawnUnit = spawn as Unit;
						if (spawnUnit != null)
						{
							Weapon deathWeapon = spawnUnit.getWeapon(spawnUnit.getData().OnDeathWeapon);
							if (deathWeapon != null && deathWeapon.DealsDamage() && spawnUnit.Life.Data.HealthRegen < 0.0f)
							{
								float radius = deathWeapon.getProjectileData().DamageRadius;
								if (Functions.pointInEllipse(dot.OriginalLocation, attack.EndLocation,
									radius,
									radius * 0.5f))
								{
									// Estimate the intersection by intersecting with a circle and then scaling the interior point down
									Vector2 direction = dot.Location - attack.EndLocation;
									direction.Normalize();
									direction.Y *= 0.5f;

									Vector2 ellipseEdge = attack.EndLocation + direction * radius;

									AddAttack(dot, attack, ellipseEdge);
								}
							}
						}
					}
				}
				else if (attack.NumProjectiles == 1)
				{
					// collision with the projectile path and any jumps
					Vector2 projOrigin = attack.CurrentLocation;
					Vector2 projTarget = attack.EndLocation;
					// The first segment needs AnyImpact; the chained jump segments are tested
					// without it, each starting where the last ended.
					if (attack.AnyImpact && Functions.PtEdgeDistance(dot.OriginalLocation, projOrigin, projTarget, out intersection) < 40.0f)
					{
						AddAttack(dot, attack, intersection);
					}

					if (attack.JumpTargets != null)
					{
						foreach (LivingThing jumpTarget in attack.JumpTargets)
						{
							projOrigin = projTarget;
							projTarget = jumpTarget.getLocation();
							if (Functions.PtEdgeDistance(dot.OriginalLocation, projOrigin, projTarget, out intersection) < 40.0f)
							{
								AddAttack(dot, attack, intersection);
							}
						}
					}
				}
				else
				{
					// collision with all projectile paths
					float angle = attack.Angle;
					float dist = Functions.distance(attack.CurrentLocation, attack.EndLocation);

					// Projectiles fan out around the centre: i=0 is on the centre angle, i=1 at
					// -offset, i=2 at +offset, i=3 at -2×offset, and so on. Every path has the
					// centre path's length.
					for (int i = 0; i < attack.NumProjectiles; ++i)
					{
						int side = 1;
						if (i % 2 == 1)
						{
							side = -1;
						}

						int mult = (i + 1) / 2;
						float projAngle = angle + mult * attack.ProjectileAngleOffset * side;
						Vector2 projOrigin = attack.CurrentLocation;
						Vector2 projTarget = Functions.shift(attack.CurrentLocation, projAngle, dist);
						
						// Test if close to projectile path.. line seg distance is a bit low
						if (Functions.PtEdgeDistance(dot.OriginalLocation, projOrigin, projTarget, out intersection) < 40.0f)
						{
							AddAttack(dot, attack, intersection);
						}
					}
				}

				// Also handle this by checking against the estimated targets affected by this attack
				foreach (LivingThing lt in attack.EstimatedTargetsHit)
				{
					Unit targetUnit = lt as Unit;
					if (targetUnit != null)
					{
						Weapon weapon = _player.getWeapon(attack.WeaponName);
						if (weapon != null && weapon.DealsDamage())
						{
							Weapon deathWeapon = targetUnit.getWeapon(targetUnit.getData().OnDeathWeapon);
							if (deathWeapon != null && deathWeapon.DealsDamage())
							{
								float radius = deathWeapon.getProjectileData().DamageRadius;
								if (Functions.pointInEllipse(dot.OriginalLocation, attack.EndLocation,
									radius,
									radius * 0.5f))
								{
									// Estimate the intersection by intersecting with a circle and then scaling the interior point down
									Vector2 direction = dot.Location - attack.EndLocation;
									direction.Normalize();
									direction.Y *= 0.5f;

									Vector2 ellipseEdge = attack.EndLocation + direction * radius;

									AddAttack(dot, attack, ellipseEdge);
								}
							}
						}
					}
				}
			}

			foreach (Dot dot in s_dotsToAdd)
			{
				Dots.Add(dot);
			}

			s_dotsToAdd.Clear();
		}

		private void AddAttack(Dot dot, RecordedPath.Attack attack, Vector2 location)
		{
			dot.LastAttack = attack;
			++dot.NumAttacks;

			dot.DestinationColor = DAMAGE_COLOR;
			// The growth is logarithmic: one hit gives about 1.301, and nine hits give 2.
			dot.AttackScale = (float)System.Math.Log10((float)dot.NumAttacks + 1) + 1.0f;

			dot.Destination = location;
			// Marked dots drift slowly, at 300, toward their hit point.
			dot.MoveSpeed = 300;
		}

		public void RemoveAttack(RecordedPath.Attack attack)
		{
			foreach (Dot dot in Dots)
			{
				// Matches by LocationIndex rather than by reference, so every dot whose last
				// attack shares the index is reset.
				if (dot.LastAttack != null && dot.LastAttack.LocationIndex == attack.LocationIndex)
				{
					dot.Reset();
				}
			}
		}
	}
}
