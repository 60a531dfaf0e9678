using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FENRELIX.Code.DataStructures;

namespace FENRELIX
{
    /// <summary>
    /// What shows behind the map: the map's backdrop colour over the whole screen.
    /// </summary>
    public class MapBackground
    {
        /// <summary>
        /// When off (an editor option) no backdrop is drawn.
        /// </summary>
        public static bool DrawBackdrop = true;

        public Color BackdropColor { get; private set; }

        public MapBackground()
        {
            Reset();
        }

        public void Load(MapData mapData)
        {
            BackdropColor = mapData != null ? mapData.BackdropColor : Color.Black;
        }

        public void Reset()
        {
            BackdropColor = Color.Black;
        }

        public void drawBackdrop(SpriteBatch spriteBatch)
        {
            if (!DrawBackdrop) return;
            DrawManager.DrawRectangle(spriteBatch, new RectangleF(0, 0, Camera.WIDTH, Camera.HEIGHT), BackdropColor);
        }
    }
}
