using System;
using FENRELIX.Code.Things;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FENRELIX
{
    /// <summary>
    /// A line between two points, in screen or world space: plain (Color, Width), or textured
    /// (a texture, or the current frame of an animation) stretched along it or repeated as dashes
    /// of DashLength with DashSpacing between. Fraction draws only that part of it (from the end
    /// with ReverseDraw); with a DrawTime, new vertices draw out over that many seconds.
    /// </summary>
    public class GUIComponentLine : GUIComponent
    {
        private Vector2 m_start;
        private Vector2 m_end;
        private TextureHandle m_texture = TextureHandle.NULL;
        private Animation m_anim;
        private float m_sinceVertices;
        private Drawable m_drawable;

        public Color Color { get; set; }
        public float Width { get; set; }
        public float DashLength { get; set; }
        public float DashSpacing { get; set; }
        public float Fraction { get; set; }
        public bool ReverseDraw { get; set; }
        public float DrawTime { get; set; }

        public GUIComponentLine(Vector2 start) : this(start, start)
        {
        }

        public GUIComponentLine(Vector2 start, Vector2 end) : base(start)
        {
            m_start = start;
            m_end = end;
            Color = Color.White;
            Width = 2f;
            Fraction = 1f;
        }

        public override void ApplyData()
        {
            base.ApplyData();
            if (Data.Color != null) Color = Data.GetColor();
            if (Data.Graphic != null) setTexture(Data.Graphic);
        }

        /// <summary>
        /// Moves the line; changed vertices start drawing out again when DrawTime is set.
        /// </summary>
        public void setVertices(Vector2 start, Vector2 end)
        {
            if (start != m_start || end != m_end) m_sinceVertices = 0f;
            m_start = start;
            m_end = end;
            m_location = start;
        }

        public void setTexture(TextureHandle texture)
        {
            m_texture = texture;
        }

        public void setTexture(string name)
        {
            m_texture = string.IsNullOrEmpty(name) ? TextureHandle.NULL : AssetManager.GetTexture(name);
        }

        /// <summary>
        /// Textures the line with the named animation's current frame.
        /// </summary>
        public void SetAnimation(string name)
        {
            if (m_anim != null && m_anim.getName() == name) return;
            if (m_anim != null) AnimationManager.ReleaseCustom(m_anim);
            m_anim = string.IsNullOrEmpty(name) ? null : AnimationManager.CreateCustom(name, m_start, 0f, AnimationManager.World);
        }

        /// <summary>
        /// How much of the line has drawn out since its vertices last changed (1 without a
        /// DrawTime).
        /// </summary>
        public float CalcDrawFraction()
        {
            if (DrawTime <= 0f) return 1f;
            return MathHelper.Clamp(m_sinceVertices / DrawTime, 0f, 1f);
        }

        public override void Update(float elapsedSeconds)
        {
            base.Update(elapsedSeconds);
            m_sinceVertices += elapsedSeconds;
            if (m_anim != null && m_anim.Update(elapsedSeconds) == LifeStatus.DEAD)
            {
                AnimationManager.ReleaseCustom(m_anim);
                m_anim = null;
            }
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            if (!m_isVisible || FadeOpacity <= 0f) return;
            float fraction = MathHelper.Clamp(Fraction, 0f, 1f) * CalcDrawFraction();
            if (fraction <= 0f) return;
            Vector2 start = ReverseDraw ? m_end : m_start;
            Vector2 end = ReverseDraw ? m_start : m_end;
            Vector2 delta = (end - start) * fraction;
            float length = delta.Length();
            if (length <= 0f) return;
            float angle = (float)Math.Atan2(delta.Y, delta.X);
            Color color = getDrawColor(Color);

            TextureHandle texture = m_anim != null ? m_anim.GetTexture() : m_texture;
            if (texture.IsNull)
            {
                DrawManager.DrawLine(start, angle, length, Width, color, !m_useWorldLocation);
                return;
            }

            float dash = DashLength > 0f ? DashLength : length;
            float step = dash + Math.Max(0f, DashSpacing);
            Vector2 direction = delta / length;
            for (float along = 0f; along < length; along += step)
            {
                float piece = Math.Min(dash, length - along);
                DrawManager.getOrResetDrawable(ref m_drawable);
                m_drawable.Texture = texture;
                m_drawable.Location = start + direction * along;
                m_drawable.Rotation = angle;
                m_drawable.Origin = new Vector2(0f, texture.Height / 2f);
                m_drawable.ScaleVector = new Vector2(piece / Math.Max(1, texture.Width), Width / Math.Max(1, texture.Height));
                m_drawable.Color = color;
                m_drawable.ScreenSpace = !m_useWorldLocation;
                if (Data.Material != null) m_drawable.Material = Data.Material;
                DrawManager.Draw(spriteBatch, ref m_drawable);
            }
        }
    }
}
