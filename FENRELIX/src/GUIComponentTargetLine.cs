using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FENRELIX.Code.Helpers;
using FENRELIX.Code.Things;
using FENRELIX.Code.Players;

namespace FENRELIX
{
	/// <summary>
	///   This GUI component allows you to draw a tracer line between two points, which ends when the line hits an obstacle.
	/// </summary>



	public class GUIComponentTargetLine : GUIComponent
	{
		// Variable declarations
		private float m_zLocation;
		private Vector2 m_start = Vector2.Zero;
		private Vector2 m_end = Vector2.Zero;
		private Color m_color = Color.White;
		private float m_lengthSqrd;
		private TextureHandle m_arrowTexture;
		


		/// <summary>
		///   Constructs a GUIComponentTargetLine whose start and end points may be set at construction.
		/// </summary>
		/// <param name="start"> Vector2 world location of the starting point for the line. </param>
		/// <param name="end"> Vector2 world location of the ending point for the line. </param>
		public GUIComponentTargetLine(Vector2 start, Vector2 end) : base(Vector2.Zero)
		{
			setWorldVertices(start, end);
			m_arrowTexture = AssetManager.GetTexture("GUI\\TargetArrow");
		}




		public override void Draw(SpriteBatch spriteBatch)
		{
			if (!m_isVisible)
				return;

			float angle = Functions.getAngle(m_start, m_end);
			// Steps are 32 units long, matching the 32 by 32 collision box, so consecutive tests
			// touch without gaps or overlap.
			Vector2 increment = new Vector2((float)Math.Cos(angle) * 32, (float)Math.Sin(angle) * 32);
			// Y is negated because the angle is measured with Y pointing up while screen Y grows
			// downward.
			increment.Y *= -1;
			Vector2 drawLocation = new Vector2(m_start.X, m_start.Y);
			Vector2 testLocation = drawLocation;

			// Create boundbox
			Rectangle boundbox = new Rectangle(
				(int)drawLocation.X, 
				(int)drawLocation.Y,
				32,
				32);
			Point origin = Functions.getOrigin(boundbox);


			// Create collision area
			using (Area collisionArea = Area.create(boundbox, this))
			{
				Color color = m_color;

				// testLocation stays at the start, so this walks until the distance travelled
				// reaches the squared line length; a zero length draws nothing.
				while (Functions.distanceSqrd(testLocation, drawLocation) < m_lengthSqrd)
					// Iterate along the line, checking for collisions between incremental positions
				{
					// The first player unit is excluded from the test so the line does not stop on
					// the unit it starts from.
					PlayerUnit unit = PlayerManager.getFirstPlayerUnit();
					
					boundbox = Functions.center(boundbox, drawLocation);
					collisionArea.setLocation(drawLocation);
					using (CollisionParameters collisionParams = CollisionParameters.create())
					{
						collisionParams.UnitCheck = CollisionCheckType.Polygon;
						collisionParams.ObstacleCheck = CollisionCheckType.Polygon;
						collisionParams.BoundBox = boundbox;
						collisionParams.Polygon = collisionArea.getPolygon();
						collisionParams.CheckObstacles = true;
						// Only objects at or above a Z of 75 count as blocking.
						collisionParams.MinimumZ = 75f;
						collisionParams.CheckUnits = true;
						collisionParams.IgnoreUnits.Add(unit);
						collisionParams.FriendTest = unit;
						collisionParams.IgnoreFriendly = true;

						using (CollisionResult result = GridManager.DetectCollisions(collisionParams))
						{
							Unit firstUnit = result.UnitCollisions.Count > 0 ? result.UnitCollisions[0] : null;
							Obstacle firstObstacle = result.ObstacleCollisions.Count > 0 ? result.ObstacleCollisions[0] : null;

							// Modify the color if we detected an obstacle...
							if (firstObstacle != null || firstUnit != null)
							{
								// Once a hit is found the color stays red for the arrow drawn at
								// this step, which is also the last one.
								color = Color.Red;
							}

							Vector2 screenLocation = Functions.worldToScreenLocation(drawLocation);

							// Print a visual effect for the arrowhead
							VisualFx fx = VisualFxFactory.create(m_arrowTexture, drawLocation, angle);

							// Each arrow gets a short scale transform, so each arrow starts scaled
							// by this transform rather than at a fixed size.
							ScaleTransform startScale = ScaleTransform.create(fx, 1.05f, 0.02f);
							fx.addTransform(startScale);

							fx.DrawLayer = DrawLayer.FLYING;

							fx.ColorMultiplier = color;
							fx.setZLocation(m_zLocation);

							Map map = World.getMap();
							map.addVisualFx(fx);

							// Test if outside camera...
							if (isOffCamera(screenLocation))
								break;

							// Break only AFTER we have drawn the VFX if we detect a collision
							if (firstObstacle != null || firstUnit != null)
								return;

							// Advancing happens only after drawing, so the first arrow always sits
							// exactly on the start point.
							drawLocation = Vector2.Add(drawLocation, increment);
						}
					}
				}
			}
		}




		private bool isOffCamera(Vector2 location)
		{
			Point camSize = Camera.getSize();

			if (location.X < 0 || location.Y < 0 || location.X > camSize.X || location.Y > camSize.Y)
				return true;

			return false;
		}



		public void setWorldVertices(Vector2 start, Vector2 end)
		{
			m_start = start;
			m_end = end;
			// Stored squared so the step loop can compare without a square root.
			m_lengthSqrd = Functions.distanceSqrd(start, end);
		}




		/// <summary>
		///   This method sets the prefered zLocation for the collision point arrow (if applicable).
		/// </summary>
		/// <param name="zLocation"> the value to be set as the arrow's zLocation. </param>
		public void setZLocation(float zLocation)
		{
			m_zLocation = zLocation;
		}



		public void setColor(Color color)
		{
			m_color = color;
		}
	}
}
