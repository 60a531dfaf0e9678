using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FENRELIX.Code.Things;
using FENRELIX.Rendering;

namespace FENRELIX
{
    /// <summary>
    /// The view onto the world: its location is the world point at the centre of the screen,
    /// WIDTH x HEIGHT screen pixels show WIDTH/Zoom x HEIGHT/Zoom world units. It follows
    /// (tethers to) a player unit, optionally lazily, stays inside its clamp box and on its rail,
    /// shakes, and draws full-screen flashes, fades and a vignette over the world.
    /// </summary>
    public static class Camera
    {
        public const float MIN_GAME_ZOOM = 0.5f;
        private const float LAZY_TETHER_RATE = 6f;
        private const float EXPANDED_MARGIN = 0.25f;

        public static int WIDTH = 1920;
        public static int HEIGHT = 1080;

        private static Vector2 s_location;
        private static Vector2 s_moveGoal;
        private static Vector2 s_moveFrom;
        private static float s_moveDuration;
        private static float s_moveElapsed;
        private static PlayerUnit s_tether;
        private static OffsetHelper s_shake;
        private static Color s_flashColor;
        private static float s_flashDuration;
        private static float s_flashRemaining;
        private static float s_fadeDuration;
        private static float s_fadeElapsed;
        private static bool s_fading;
        private static float s_vignetteRadius;
        private static float s_vignetteIntensity;
        private static Color s_vignetteColor;
        private static bool s_drawClamps;

        public static float Zoom { get; private set; }
        public static bool UseDynamicZoom { get; set; }
        public static bool UseLazyTether { get; set; }
        public static Vector2 UpperLeftClamp { get; private set; }
        public static Vector2 LowerRightClamp { get; private set; }
        public static Vector2 RailStart { get; private set; }
        public static Vector2 RailEnd { get; private set; }

        static Camera()
        {
            Zoom = 1f;
            UseLazyTether = true;
        }

        /// <summary>
        /// Nothing to load: the overlays draw with DrawManager's blank texture.
        /// </summary>
        public static void LoadContent()
        {
        }

        #region Location and size

        public static Vector2 getLocation()
        {
            return s_location + (s_shake != null ? s_shake.Offset : Vector2.Zero);
        }

        public static Vector2 getCenter()
        {
            return s_location;
        }

        public static Vector2 GetMoveGoalLocation()
        {
            return s_moveGoal;
        }

        public static Point getSize()
        {
            return new Point(WIDTH, HEIGHT);
        }

        public static Point getScreenSize()
        {
            return getSize();
        }

        public static void setSize(int width, int height)
        {
            WIDTH = Math.Max(1, width);
            HEIGHT = Math.Max(1, height);
        }

        /// <summary>
        /// Jumps to location and stops any move in progress.
        /// </summary>
        public static void moveTo(Vector2 location)
        {
            s_location = Constrain(location);
            s_moveGoal = s_location;
            s_moveDuration = 0f;
        }

        public static void move(Vector2 delta)
        {
            moveTo(s_location + delta);
        }

        /// <summary>
        /// Eases from the current spot to the tether's current location over duration seconds.
        /// </summary>
        public static void MoveToCurrentOverDuration(float duration)
        {
            s_moveFrom = s_location;
            s_moveGoal = s_tether != null ? s_tether.getLocation() : s_moveGoal;
            s_moveDuration = duration;
            s_moveElapsed = 0f;
        }

        public static void ResetLocation()
        {
            Map map = World.getMap();
            moveTo(map.Data != null ? Functions.getVector2(map.getArea().Center) : Vector2.Zero);
        }

        public static void setZoom(float zoom)
        {
            Zoom = MathHelper.Clamp(zoom, 0.05f, 10f);
        }

        /// <summary>
        /// Scales the zoom by amount (0.9 out, 1/0.9 back in).
        /// </summary>
        public static void zoom(float amount)
        {
            setZoom(Zoom * amount);
        }

        public static void resetZoom()
        {
            Zoom = 1f;
        }

        #endregion

        #region Tether, clamp and rail

        public static bool IsTetheredTo(PlayerUnit unit)
        {
            return unit != null && s_tether == unit;
        }

        public static void ClearTether(bool keepLocation)
        {
            s_tether = null;
            if (!keepLocation) ResetLocation();
        }

        /// <summary>
        /// Follows to instead of from (when from is the current tether, or nothing is followed),
        /// easing over lerpDuration seconds.
        /// </summary>
        public static void SwapTether(PlayerUnit from, PlayerUnit to, float lerpDuration)
        {
            if (s_tether != null && s_tether != from && from != null) return;
            s_tether = to;
            if (to == null) return;
            if (lerpDuration > 0) MoveToCurrentOverDuration(lerpDuration);
            else moveTo(to.getLocation());
        }

        /// <summary>
        /// Keeps the camera's centre inside the box from (left, top) to (right, bottom).
        /// </summary>
        public static void setClamp(float left, float right, float top, float bottom)
        {
            UpperLeftClamp = new Vector2(Math.Min(left, right), Math.Min(top, bottom));
            LowerRightClamp = new Vector2(Math.Max(left, right), Math.Max(top, bottom));
            moveTo(s_location);
        }

        public static Rectangle GetClampArea()
        {
            if (UpperLeftClamp == LowerRightClamp) return GetArea();
            return new Rectangle((int)UpperLeftClamp.X, (int)UpperLeftClamp.Y, (int)(LowerRightClamp.X - UpperLeftClamp.X), (int)(LowerRightClamp.Y - UpperLeftClamp.Y));
        }

        /// <summary>
        /// Keeps the camera on the segment from start to end; equal points turn the rail off.
        /// </summary>
        public static void setRail(Vector2 start, Vector2 end)
        {
            RailStart = start;
            RailEnd = end;
            moveTo(s_location);
        }

        public static void ToggleDrawClamps()
        {
            s_drawClamps = !s_drawClamps;
        }

        private static Vector2 Constrain(Vector2 location)
        {
            if (RailStart != RailEnd)
            {
                Vector2 rail = RailEnd - RailStart;
                float t = MathHelper.Clamp(Vector2.Dot(location - RailStart, rail) / rail.LengthSquared(), 0f, 1f);
                location = RailStart + rail * t;
            }
            if (UpperLeftClamp != LowerRightClamp)
            {
                location.X = MathHelper.Clamp(location.X, UpperLeftClamp.X, LowerRightClamp.X);
                location.Y = MathHelper.Clamp(location.Y, UpperLeftClamp.Y, LowerRightClamp.Y);
            }
            return location;
        }

        /// <summary>
        /// A new map starts with the camera free, unzoomed and without screen effects.
        /// </summary>
        public static void OnMapReset()
        {
            s_tether = null;
            UpperLeftClamp = Vector2.Zero;
            LowerRightClamp = Vector2.Zero;
            RailStart = Vector2.Zero;
            RailEnd = Vector2.Zero;
            if (s_shake != null) s_shake.Dispose();
            s_shake = null;
            s_flashRemaining = 0f;
            s_fading = false;
            s_moveDuration = 0f;
            resetZoom();
        }

        #endregion

        #region Areas and conversions

        /// <summary>
        /// The world area on screen.
        /// </summary>
        public static Rectangle GetArea()
        {
            float width = WIDTH / Zoom;
            float height = HEIGHT / Zoom;
            Vector2 location = getLocation();
            return new Rectangle((int)(location.X - width / 2), (int)(location.Y - height / 2), (int)width, (int)height);
        }

        /// <summary>
        /// The screen area grown by a quarter on each side, for things about to come into view.
        /// </summary>
        public static Rectangle GetExpandedArea()
        {
            Rectangle area = GetArea();
            area.Inflate((int)(area.Width * EXPANDED_MARGIN), (int)(area.Height * EXPANDED_MARGIN));
            return area;
        }

        public static bool contains(Vector2 location)
        {
            return GetArea().Contains(location);
        }

        public static bool intersects(Rectangle area)
        {
            return GetArea().Intersects(area);
        }

        public static bool intersectsDrawArea(Rectangle area)
        {
            return GetExpandedArea().Intersects(area);
        }

        public static bool intersectsScreenArea(Rectangle screenArea)
        {
            return new Rectangle(0, 0, WIDTH, HEIGHT).Intersects(screenArea);
        }

        public static bool ContainsScreenLocationExact(Vector2 screenLocation)
        {
            return screenLocation.X >= 0 && screenLocation.Y >= 0 && screenLocation.X < WIDTH && screenLocation.Y < HEIGHT;
        }

        public static Vector2 WorldToScreenParallax(Vector2 world, float parallax)
        {
            return Functions.WorldToScreenParallax(world, parallax);
        }

        public static Vector2 ScreenToWorldParallax(Vector2 screen, float parallax)
        {
            return Functions.ScreenToWorldParallax(screen, parallax);
        }

        public static Vector2 screenToWorldLocation(Vector2 screen)
        {
            return Functions.screenToWorldLocation(screen);
        }

        public static RectangleF worldToScreenArea(RectangleF world)
        {
            return Functions.worldToScreenArea(world);
        }

        public static RectangleF worldToScreenAreaF(Rectangle world)
        {
            return Functions.worldToScreenAreaF(world);
        }

        /// <summary>
        /// Where a world area on a parallax layer appears in world terms.
        /// </summary>
        public static RectangleF ParallaxWorldArea(RectangleF area, float parallax)
        {
            Vector2 topLeft = Functions.ParallaxWorldlocation(new Vector2(area.X, area.Y), parallax);
            return new RectangleF(topLeft.X, topLeft.Y, area.Width * parallax, area.Height * parallax);
        }

        #endregion

        #region Shake and screen effects

        /// <summary>
        /// Shakes the view by up to distance world units at speed for duration seconds, along
        /// angle only when alongAngle is set (otherwise every way).
        /// </summary>
        public static void shake(float speed, int distance, float duration, float angle, float alongAngle)
        {
            if (s_shake != null) s_shake.Dispose();
            s_shake = OffsetHelper.create(distance, speed);
            s_shake.setDuration(duration);
            if (alongAngle > 0f)
            {
                if (Math.Abs(Math.Cos(angle)) > Math.Abs(Math.Sin(angle))) s_shake.setHorizontal();
                else s_shake.setVertical();
            }
        }

        public static bool isShaking()
        {
            return s_shake != null;
        }

        public static void showImpactTexture(Color color, float duration)
        {
            s_flashColor = color;
            s_flashDuration = Math.Max(duration, 0.001f);
            s_flashRemaining = s_flashDuration;
        }

        /// <summary>
        /// A flash that does not cut short one already showing.
        /// </summary>
        public static void showImpactTextureLowPriority(Color color, float duration)
        {
            if (s_flashRemaining <= 0f) showImpactTexture(color, duration);
        }

        public static void fadeOut(float duration)
        {
            s_fading = true;
            s_fadeDuration = Math.Max(duration, 0.001f);
            s_fadeElapsed = 0f;
        }

        public static void showVignetteFrameImmediate(float radius, float intensity, Color color)
        {
            s_vignetteRadius = radius;
            s_vignetteIntensity = intensity;
            s_vignetteColor = color;
        }

        /// <summary>
        /// Darkens the screen edges: the band outside radius (a fraction of half the screen) is
        /// covered in the vignette colour at its intensity.
        /// </summary>
        public static void drawVignetteFrame(SpriteBatch spriteBatch, Effect effect)
        {
            if (s_vignetteIntensity <= 0f || s_vignetteRadius <= 0f) return;
            float band = MathHelper.Clamp(1f - s_vignetteRadius, 0f, 1f);
            float bandX = WIDTH * 0.5f * band;
            float bandY = HEIGHT * 0.5f * band;
            Color color = Functions.setOpacity(s_vignetteColor, s_vignetteIntensity);
            DrawManager.DrawRectangle(spriteBatch, new RectangleF(0, 0, WIDTH, bandY), color);
            DrawManager.DrawRectangle(spriteBatch, new RectangleF(0, HEIGHT - bandY, WIDTH, bandY), color);
            DrawManager.DrawRectangle(spriteBatch, new RectangleF(0, bandY, bandX, HEIGHT - 2 * bandY), color);
            DrawManager.DrawRectangle(spriteBatch, new RectangleF(WIDTH - bandX, bandY, bandX, HEIGHT - 2 * bandY), color);
        }

        /// <summary>
        /// Draws the screen overlays over the world: vignette, impact flash, fade and, when on,
        /// the clamp box.
        /// </summary>
        public static void DrawOverlays(SpriteBatch spriteBatch)
        {
            drawVignetteFrame(spriteBatch, null);
            RectangleF screen = new RectangleF(0, 0, WIDTH, HEIGHT);
            if (s_flashRemaining > 0f)
            {
                DrawManager.DrawRectangle(spriteBatch, screen, Functions.setOpacity(s_flashColor, s_flashRemaining / s_flashDuration * s_flashColor.A / 255f));
            }
            if (s_fading)
            {
                DrawManager.DrawRectangle(spriteBatch, screen, Functions.setOpacity(Color.Black, MathHelper.Clamp(s_fadeElapsed / s_fadeDuration, 0f, 1f)));
            }
            if (s_drawClamps && UpperLeftClamp != LowerRightClamp)
            {
                RectangleF clamp = Functions.worldToScreenAreaF(GetClampArea());
                DrawManager.DrawRectangle(spriteBatch, clamp, Functions.setOpacity(Color.Yellow, 0.2f));
            }
        }

        #endregion

        /// <summary>
        /// Per frame: an eased move, else following the tether (lazily or exactly), the shake and
        /// the screen effect timers; the result stays on the rail and inside the clamp box.
        /// </summary>
        public static void update(float elapsedSeconds)
        {
            if (s_tether != null && s_tether.IsDisposed) s_tether = null;
            if (s_moveDuration > 0f)
            {
                if (s_tether != null) s_moveGoal = s_tether.getLocation();
                s_moveElapsed += elapsedSeconds;
                float t = MathHelper.Clamp(s_moveElapsed / s_moveDuration, 0f, 1f);
                s_location = Constrain(Vector2.SmoothStep(s_moveFrom, s_moveGoal, t));
                if (t >= 1f)
                {
                    s_moveDuration = 0f;
                    UseLazyTether = true;
                }
            }
            else if (s_tether != null)
            {
                Vector2 target = s_tether.getLocation();
                if (s_tether.CameraTrackZ) target.Y -= Functions.calcZShift(s_tether.getZLocation());
                s_moveGoal = target;
                float rate = UseLazyTether ? MathHelper.Clamp(LAZY_TETHER_RATE * elapsedSeconds, 0f, 1f) : 1f;
                s_location = Constrain(Vector2.Lerp(s_location, target, rate));
            }
            if (s_shake != null)
            {
                s_shake.Update(elapsedSeconds);
                if (s_shake.isDone())
                {
                    s_shake.Dispose();
                    s_shake = null;
                }
            }
            if (s_flashRemaining > 0f) s_flashRemaining -= elapsedSeconds;
            if (s_fading) s_fadeElapsed += elapsedSeconds;
        }
    }
}
