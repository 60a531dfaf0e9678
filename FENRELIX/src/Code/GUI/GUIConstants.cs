using Microsoft.Xna.Framework;

namespace FENRELIX.Code.GUI
{
    /// <summary>
    /// Sizes of the GUI's screen. GUI components are laid out in the native 1920x1080 screen and
    /// drawn with DrawManager's resolution scale, so native and scaled coordinates are the same
    /// unless a host (the editor) sets the ratios.
    /// </summary>
    public static class GUIConstants
    {
        public const int SCREEN_WIDTH = 1920;
        public const int SCREEN_HEIGHT = 1080;

        public static readonly Vector2 FULL_SCREEN = new Vector2(SCREEN_WIDTH, SCREEN_HEIGHT);
        public static readonly Vector2 NATIVE_CENTER = new Vector2(SCREEN_WIDTH / 2, SCREEN_HEIGHT / 2);
        public static readonly Vector2 SCREEN_CENTER = NATIVE_CENTER;
        public static readonly Vector2 SCREEN_UR_CORNER = new Vector2(SCREEN_WIDTH, 0);

        /// <summary>
        /// The part of the native screen that every display shows: 90% of it, centred.
        /// </summary>
        public static readonly Rectangle NATIVE_TITLE_SAFE_AREA = new Rectangle(96, 54, 1728, 972);

        public static readonly Color UI_TEXT_OUTLINE_COLOR = new Color(0, 0, 0, 200);

        public static Vector2 NATIVE_TO_SCALED_RATIO = Vector2.One;
        public static Vector2 SCALED_TO_NATIVE_RATIO = Vector2.One;

        /// <summary>
        /// How much larger than native the GUI is drawn: the smaller of the two axis ratios.
        /// </summary>
        public static float getResolutionScale()
        {
            return MathHelper.Min(NATIVE_TO_SCALED_RATIO.X, NATIVE_TO_SCALED_RATIO.Y);
        }
    }
}
