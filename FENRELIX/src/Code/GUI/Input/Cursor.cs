using FENRELIX.Code.Platform;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FENRELIX.Code.GUI.Input
{
    /// <summary>
    /// One controller's pointer in the native GUI screen. The mouse controller's cursor follows
    /// the mouse (InputHandler.Update) and shows as the platform cursor; without a mouse the
    /// cursor is moved by the stick in LogicUpdate and drawn as a sprite.
    /// </summary>
    public class Cursor
    {
        private const float StickSpeed = 1200f;
        private const float MouseRadius = 2f;

        private readonly InputHandler _input;
        private readonly GUIFlasher _flasher = new GUIFlasher();
        private Drawable _drawable;

        public Vector2 Location { get; set; }
        public Vector2 PrevLocation { get; set; }

        public ControllerIndex ControllerIndex
        {
            get { return _input.ControllerIndex; }
        }

        public Cursor(InputHandler input)
        {
            _input = input;
            Reset();
        }

        /// <summary>
        /// Puts the cursor back in the middle of the screen.
        /// </summary>
        public void Reset()
        {
            Location = GUIConstants.NATIVE_CENTER;
            PrevLocation = Location;
            _flasher.Stop();
        }

        private float Radius
        {
            get { return _input.UsingMouse ? MouseRadius : ConfigOptions.GamepadCursorRadius * 0.5f; }
        }

        public Vector2 GetWorldLocation()
        {
            return Functions.screenToWorldLocation(Location);
        }

        public bool IsOver(Vector2 location)
        {
            return Vector2.DistanceSquared(Location, location) <= Radius * Radius;
        }

        /// <summary>
        /// The area grown by the cursor's radius (or maxCursorRadius when not negative) holds the
        /// cursor.
        /// </summary>
        public bool IsTouchingScreenArea(Rectangle area, int maxCursorRadius = -1)
        {
            int radius = (int)(maxCursorRadius >= 0 ? System.Math.Min(Radius, maxCursorRadius) : Radius);
            area.Inflate(radius, radius);
            return area.Contains(Location);
        }

        public bool IsTouchingWorldArea(Rectangle area)
        {
            return area.Contains(GetWorldLocation());
        }

        public void FlashForDuration(Color color, float cyclesPerSecond, float seconds)
        {
            _flasher.Start(color, cyclesPerSecond, seconds);
        }

        /// <summary>
        /// Shows the platform cursor image: pressed while the left button is down.
        /// </summary>
        public void Update()
        {
            if (!CursorManager.ShouldShowPlatformCursor()) return;
            PlatformCursor image = _input.IsMouseButtonDown(Controls.MouseButtons.Left) ? CursorManager.DefaultPress : CursorManager.Default;
            if (image != null) image.MakeCurrent();
        }

        /// <summary>
        /// Moves a gamepad cursor with the right stick (the left one when it is still), kept on
        /// screen.
        /// </summary>
        public void LogicUpdate(float elapsedSeconds)
        {
            _flasher.Update(elapsedSeconds);
            PrevLocation = Location;
            Vector2 stick = _input.GetRightStickLocation();
            if (stick == Vector2.Zero) stick = _input.GetLeftStickLocation();
            Vector2 location = Location + new Vector2(stick.X, -stick.Y) * StickSpeed * elapsedSeconds;
            location.X = MathHelper.Clamp(location.X, 0f, GUIConstants.SCREEN_WIDTH);
            location.Y = MathHelper.Clamp(location.Y, 0f, GUIConstants.SCREEN_HEIGHT);
            Location = location;
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            if (!CursorManager.ShouldShowCursor()) return;
            TextureHandle texture = AssetManager.GetTexture("GUI\\Cursor");
            if (texture.IsNull) return;
            DrawManager.getOrResetDrawable(ref _drawable);
            _drawable.Texture = texture;
            _drawable.Location = Location;
            _drawable.Origin = new Vector2(texture.Width / 2f, texture.Height / 2f);
            _drawable.ScreenSpace = true;
            _drawable.Color = _flasher.Active ? Functions.setOpacity(_flasher.Color, _flasher.Value) : Color.White;
            DrawManager.Draw(spriteBatch, ref _drawable);
        }
    }
}
