using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FENRELIX
{
    /// <summary>
    /// The back buffer size the game renders at and the virtual size its 2D layout is authored in
    /// (1920x1080), plus the screen modes the settings offer.
    /// </summary>
    public static class Resolution
    {
        /// <summary>
        /// Window or display sizes the player can pick, filled by the program at start.
        /// </summary>
        public static List<Point> Modes = new List<Point>();

        public static int ScreenWidth { get; set; }
        public static int ScreenHeight { get; set; }

        public static int VirtualWidth { get; private set; }
        public static int VirtualHeight { get; private set; }

        public static bool FullScreen { get; set; }

        /// <summary>
        /// The whole back buffer.
        /// </summary>
        public static Viewport FullViewport
        {
            get { return new Viewport(0, 0, ScreenWidth, ScreenHeight); }
        }

        public static void Init(int screenWidth, int screenHeight, int virtualWidth, int virtualHeight, bool fullScreen)
        {
            ScreenWidth = screenWidth;
            ScreenHeight = screenHeight;
            VirtualWidth = virtualWidth;
            VirtualHeight = virtualHeight;
            FullScreen = fullScreen;
        }
    }
}
