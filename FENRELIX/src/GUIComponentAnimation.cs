using FENRELIX.Code.Things;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FENRELIX
{
    /// <summary>
    /// Plays a named animation (a custom animation of AnimationManager) at the component's
    /// location, updating and drawing it itself. A finished animation is released and the
    /// component shows nothing until the next one. The layout's Graphic, AlternateGraphic and
    /// TertiaryGraphic are the animations it switches between.
    /// </summary>
    public class GUIComponentAnimation : GUIComponent
    {
        private float m_angle;

        public Animation Anim { get; private set; }

        /// <summary>
        /// Applies ScaleModifier to the width only (a line stretched toward its target).
        /// </summary>
        public bool ScaleModifierOnlyX { get; set; }

        public GUIComponentAnimation() : this(Vector2.Zero)
        {
        }

        public GUIComponentAnimation(Vector2 location) : base(location)
        {
        }

        public override void ApplyData()
        {
            base.ApplyData();
            if (Data.Graphic != null) setAnimation(Data.Graphic);
        }

        /// <summary>
        /// Starts the named animation at startFrame; with keepIfPlaying a running animation of
        /// that name goes on instead of restarting. A null or empty name just ends the current one.
        /// </summary>
        public void setAnimation(string name, int startFrame = 0, bool keepIfPlaying = false)
        {
            if (keepIfPlaying && Anim != null && Anim.getName() == name) return;
            cancelAnimation();
            if (string.IsNullOrEmpty(name)) return;
            Anim = AnimationManager.CreateCustom(name, getDrawLocation(), m_angle, AnimationManager.World);
            if (Anim == null) return;
            if (!m_useWorldLocation) Anim.useScreenLocation();
            if (startFrame > 0) Anim.Frame = startFrame;
            SyncAnim();
        }

        /// <summary>
        /// The name of the playing animation, or null.
        /// </summary>
        public string GetAnimName()
        {
            return Anim != null ? Anim.getName() : null;
        }

        public void PlayDefaultAnimation()
        {
            setAnimation(Data.Graphic);
        }

        public void PlayAlternateAnimation()
        {
            setAnimation(Data.AlternateGraphic);
        }

        public void PlayTertiaryAnimation()
        {
            setAnimation(Data.TertiaryGraphic);
        }

        public void cancelAnimation()
        {
            if (Anim == null) return;
            Anim.cancel();
            AnimationManager.ReleaseCustom(Anim);
            Anim = null;
        }

        public override void clear()
        {
            cancelAnimation();
        }

        public void Clear()
        {
            cancelAnimation();
        }

        public void setAngle(float angle)
        {
            m_angle = angle;
        }

        /// <summary>
        /// Shows or hides this component as other is shown or hidden, at its opacity.
        /// </summary>
        public void SyncVisibility(GUIComponent other)
        {
            if (other.IsVisible) show();
            else hide();
            FadeTarget = other.FadeTarget;
            FadeOpacity = other.FadeOpacity;
        }

        private void SyncAnim()
        {
            float scale = getTotalScale();
            Anim.setLocation(getDrawLocation());
            Anim.setAngle(m_angle);
            if (ScaleModifierOnlyX)
            {
                Anim.ScaleVector = new Vector2(Scale * ScaleModifier * m_resolutionScale, Scale * m_resolutionScale);
            }
            else
            {
                Anim.setScale(scale);
            }
            Anim.setColor(getDrawColor(m_color));
        }

        public override Rectangle getArea()
        {
            if (Anim == null) return base.getArea();
            TextureHandle texture = Anim.GetTexture();
            if (texture.IsNull) return base.getArea();
            float scale = getTotalScale();
            return AreaAround(getDrawLocation(), texture.Width * scale, texture.Height * scale, Justification.CENTER);
        }

        public override void Update(float elapsedSeconds)
        {
            base.Update(elapsedSeconds);
            if (Anim == null) return;
            SyncAnim();
            if (Anim.Update(elapsedSeconds) == LifeStatus.DEAD)
            {
                AnimationManager.ReleaseCustom(Anim);
                Anim = null;
            }
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            if (!m_isVisible || Anim == null || FadeOpacity <= 0f) return;
            SyncAnim();
            Anim.Draw(spriteBatch);
        }
    }
}
