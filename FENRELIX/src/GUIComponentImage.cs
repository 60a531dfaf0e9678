/*
 * Draws one texture handle through DrawManager, with TextureHandle.NULL standing for "no texture"
 * so every path can test IsNull instead of null. The draw scale combines the component's total
 * scale with StretchX, StretchY and the layout's ScaleY, and both getArea and Draw use it so the
 * hit area matches the drawn size. Justification moves the drawable's origin, and a width fraction
 * below 1 crops the source rectangle. The crop also moves a left-justified image when it fills
 * backwards, so the visible part stays where it would be in the full texture.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FENRELIX
{
    /// <summary>
    /// A texture drawn at the component's location: its top-left corner there, or its centre when
    /// centre-justified. StretchX and StretchY stretch it on top of its scale; a width fraction
    /// below 1 draws only that part of it from the left (from the right with FillBackwards), as a
    /// bar. The layout's Graphic, AlternateGraphic and TertiaryGraphic are the textures it swaps
    /// between.
    /// </summary>
    public class GUIComponentImage : GUIComponent
    {
        /// <summary>
        /// The NULL handle rather than null, so IsNull checks work before any texture is set.
        /// </summary>
        protected TextureHandle m_texture = TextureHandle.NULL;
        protected Justification m_justification = Justification.LEFT;
        protected Drawable m_drawable;
        /// <summary>
        /// Kept between 0 and 1 by setWidthFraction. At 0, Draw skips the image entirely.
        /// </summary>
        private float m_widthFraction = 1f;

        public string TextureName { get; private set; }
        public float StretchX { get; set; }
        public float StretchY { get; set; }
        public bool FillBackwards { get; set; }

        public GUIComponentImage() : this(Vector2.Zero)
        {
        }

        public GUIComponentImage(Vector2 location) : base(location)
        {
            StretchX = 1f;
            StretchY = 1f;
        }

        public override void ApplyData()
        {
            base.ApplyData();
            m_justification = Data.Justification;
            if (Data.Graphic != null) setTexture(Data.Graphic);
        }

        public void setTexture(string name)
        {
            TextureName = name;
            // A null or empty name never calls AssetManager. TextureName still records the name
            // exactly as passed.
            m_texture = string.IsNullOrEmpty(name) ? TextureHandle.NULL : AssetManager.GetTexture(name);
        }

        public TextureHandle getTexture()
        {
            return m_texture;
        }

        public void ShowTexture(string name)
        {
            setTexture(name);
            show();
        }

        public void UseDefaultGraphic()
        {
            setTexture(Data.Graphic);
        }

        public void UseAlternateGraphic()
        {
            setTexture(Data.AlternateGraphic);
        }

        public void UseTertiaryGraphic()
        {
            setTexture(Data.TertiaryGraphic);
        }

        public override void clear()
        {
            // Clears both the handle and the name, so getArea falls back to the base area.
            m_texture = TextureHandle.NULL;
            TextureName = null;
        }

        public void Clear()
        {
            clear();
        }

        public void setJustification(Justification justification)
        {
            m_justification = justification;
        }

        /// <summary>
        /// Draws only this fraction (0 to 1) of the texture's width.
        /// </summary>
        public void setWidthFraction(float fraction)
        {
            // Out-of-range values are clamped, for example 1.5 to 1 and -0.2 to 0.
            m_widthFraction = MathHelper.Clamp(fraction, 0f, 1f);
        }

        protected Vector2 getDrawScaleVector()
        {
            float scale = getTotalScale();
            // For example, total scale 2 with StretchX 1.5, StretchY 1 and ScaleY 0.5 gives (3,
            // 1).
            return new Vector2(scale * StretchX, scale * StretchY * Data.ScaleY);
        }

        public override Rectangle getArea()
        {
            // Without a texture there is nothing to measure, so the base component's area is used.
            if (m_texture.IsNull) return base.getArea();
            Vector2 scale = getDrawScaleVector();
            // The width uses the width fraction, so a half-filled bar reports only its drawn half.
            return AreaAround(getDrawLocation(), m_texture.Width * scale.X * m_widthFraction, m_texture.Height * scale.Y, m_justification);
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            // Leaves before getting a drawable, so nothing is queued for hidden, empty, faded or
            // zero-width images.
            if (!m_isVisible || m_texture.IsNull || FadeOpacity <= 0f || m_widthFraction <= 0f)
            {
                return;
            }
            Vector2 scale = getDrawScaleVector();
            Vector2 location = getDrawLocation();
            DrawManager.getOrResetDrawable(ref m_drawable);
            m_drawable.Texture = m_texture;
            m_drawable.ScaleVector = scale;
            m_drawable.Color = getDrawColor(m_color);
            m_drawable.ScreenSpace = !m_useWorldLocation;
            // The drawable's Material is only set when the layout supplies one.
            if (Data.Material != null) m_drawable.Material = Data.Material;
            if (m_justification == Justification.CENTER)
            {
                // The origin is in texture pixels, so the texture's centre lands on the location.
                m_drawable.Origin = new Vector2(m_texture.Width / 2f, m_texture.Height / 2f);
            }
            else if (m_justification == Justification.RIGHT)
            {
                // Right justification puts the texture's top-right corner on the location.
                m_drawable.Origin = new Vector2(m_texture.Width, 0f);
            }
            if (m_widthFraction < 1f)
            {
                // For example, a 200-pixel texture at fraction 0.3 keeps width 60 and skips 140.
                // Forward fill takes source (0,0,60,h); backward fill takes (140,0,60,h).
                int width = (int)Math.Round(m_texture.Width * m_widthFraction);
                int skipped = m_texture.Width - width;
                m_drawable.SourceRectangle = FillBackwards
                    ? new Rectangle(skipped, 0, width, m_texture.Height)
                    : new Rectangle(0, 0, width, m_texture.Height);
                if (FillBackwards && m_justification == Justification.LEFT)
                {
                    // For a left-justified backward fill, moving right by the skipped pixels times
                    // the X scale (140 × 2 = 280 at scale 2) keeps the visible right-hand part
                    // where it sits in the full texture.
                    location.X += skipped * scale.X;
                }
            }
            m_drawable.Location = location;
            DrawManager.Draw(spriteBatch, ref m_drawable);
        }
    }
}
