/*
 * Holds a texture, rectangle, color and HSV, and hands them by reference to DrawManager.DoDraw2D
 * when run; it has no Z-pass method.
 */
namespace FENRELIX.Rendering
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    public sealed class RenderCommandDraw2D
    {
        public Texture2D Texture;
        public Rectangle Rectangle;
        public Color Color;
        public Vector3 Hsv;

        public void Run()
        {
            DrawManager.DoDraw2D(Texture, ref Rectangle, ref Color, ref Hsv);
        }
    }
}
