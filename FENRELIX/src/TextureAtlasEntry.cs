using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FENRELIX
{
    /// <summary>
    /// Where an image lives: a region (Rect) of a texture page, drawn scaled by ScaleRatio so a
    /// downscaled image keeps its authored size. Origin is the region's offset inside the authored
    /// image (trimmed borders).
    /// </summary>
    public sealed class TextureAtlasEntry
    {
        public string Name;
        public Texture2D Texture;
        public Rectangle Rect;
        public Vector2 Origin;
        public Vector2 ScaleRatio = Vector2.One;
        public TextureHandle Sibling;
        public SiblingTextureType Type;

        public Vector2 Scale => ScaleRatio;

        /// <summary>
        /// The region, or the part of it named by sourceRectangle (in authored pixels).
        /// </summary>
        public Rectangle GetSourceRect(Rectangle? sourceRectangle = null)
        {
            if (!sourceRectangle.HasValue)
            {
                return Rect;
            }
            Rectangle src = sourceRectangle.Value;
            return new Rectangle(
                Rect.X + (int)(src.X / ScaleRatio.X),
                Rect.Y + (int)(src.Y / ScaleRatio.Y),
                (int)(src.Width / ScaleRatio.X),
                (int)(src.Height / ScaleRatio.Y));
        }

        /// <summary>
        /// Turns an origin in authored pixels into one in region pixels, mirrored for flips so a
        /// flipped sprite keeps its pivot.
        /// </summary>
        public Vector2 GetOrigin(Vector2 origin, SpriteEffects effects, Rectangle rect)
        {
            Vector2 o = new Vector2(origin.X / ScaleRatio.X, origin.Y / ScaleRatio.Y) - Origin;
            if ((effects & SpriteEffects.FlipHorizontally) != 0)
            {
                o.X = rect.Width - o.X;
            }
            // A render target is stored upside down in GL: its vertical flip only rights the
            // image and does not move the quad.
            if ((effects & SpriteEffects.FlipVertically) != 0 && !(Texture is RenderTarget2D))
            {
                o.Y = rect.Height - o.Y;
            }
            return o;
        }
    }
}
