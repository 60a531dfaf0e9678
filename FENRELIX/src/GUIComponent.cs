using System;
using FENRELIX.Code.GUI;
using FENRELIX.Code.GUI.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FENRELIX
{
    /// <summary>
    /// Base of every GUI element: a location in the native 1920x1080 screen (or the world), and
    /// the transitions every element shares, each eased toward its target in Update: opacity
    /// (FadeOpacity toward FadeTarget), scale (ScaleModifier toward ScaleTarget), colour (toward
    /// ColorTarget unless that is NO_COLOR) and location (toward MoveTarget unless that is zero);
    /// plus flashing, wobbling, selection and activation. Data holds what the screen's layout file
    /// gave it.
    /// </summary>
    public class GUIComponent
    {
        /// <summary>
        /// The edge of the screen a location keeps its distance to when the resolution changes.
        /// </summary>
        public enum Flush
        {
            NONE,
            LEFT,
            RIGHT,
            TOP,
            BOTTOM,
            CENTER,
        }

        /// <summary>
        /// The ColorTarget meaning "no colour transition".
        /// </summary>
        public static readonly Color NO_COLOR = new Color(1, 2, 3, 4);

        protected Vector2 m_location;
        protected bool m_isVisible = true;
        protected bool m_enabled = true;
        protected Color m_color = Color.White;
        protected bool m_useWorldLocation;
        protected GUIFlasher m_flasher = new GUIFlasher();
        protected float m_resolutionScale = 1f;
        private ComponentCommand m_command;
        private float m_fadeInDelay;
        private float m_wobbleTime;
        private float m_clickTime = -1f;

        public string Name { get; set; }
        public GUIComponentData Data { get; set; }
        public string DataValue { get; set; }
        public int DataValueInt { get; set; }
        public string TooltipId { get; set; }

        // Speeds set on the component; unset (null) they follow the layout data.
        private float? m_moveSpeed;
        private float? m_fadeSpeed;
        private float? m_scaleSpeed;
        private float? m_colorChangeSpeed;

        public Vector2 OriginalLocation { get; set; }
        public Vector2 MoveTarget { get; set; }

        public float MoveSpeed
        {
            get { return m_moveSpeed ?? Data.MoveSpeed; }
            set { m_moveSpeed = value; }
        }

        public float FadeOpacity { get; set; }
        public float FadeTarget { get; set; }

        public float FadeSpeed
        {
            get { return m_fadeSpeed ?? Data.FadeSpeed; }
            set { m_fadeSpeed = value; }
        }

        public float Scale { get; set; }
        public float ScaleModifier { get; set; }
        public float PrevScaleModifier { get; private set; }
        public float ScaleTarget { get; set; }

        public float ScaleSpeed
        {
            get { return m_scaleSpeed ?? Data.ScaleSpeed; }
            set { m_scaleSpeed = value; }
        }

        public Color ColorTarget { get; set; }

        public float ColorChangeSpeed
        {
            get { return m_colorChangeSpeed ?? Data.ColorChangeSpeed; }
            set { m_colorChangeSpeed = value; }
        }

        /// <summary>
        /// Left out of its owner's normal draw pass; the owner draws it itself.
        /// </summary>
        public bool SkipNormalDraw { get; set; }

        public float WobbleDistance { get; set; }
        public float WobbleSpeed { get; set; }
        public bool Pulse { get; set; }

        public Action OnActivated { get; set; }
        public bool RequireDoubleClick { get; set; }
        public bool HasMouseOver { get; set; }
        public bool Selected { get; private set; }

        public GUIComponent() : this(Vector2.Zero)
        {
        }

        public GUIComponent(Vector2 location)
        {
            Data = new GUIComponentData();
            m_location = location;
            OriginalLocation = location;
            MoveTarget = Vector2.Zero;
            FadeOpacity = 1f;
            FadeTarget = 1f;
            Scale = 1f;
            ScaleModifier = 1f;
            PrevScaleModifier = 1f;
            ScaleTarget = 1f;
            ColorTarget = NO_COLOR;
        }

        #region Layout data

        /// <summary>
        /// Takes the values the layout file gave this component: location, scale, opacity (when
        /// given), speeds, colour, flash range and hiding. Subclasses add their texture, text or
        /// animation.
        /// </summary>
        public virtual void ApplyData()
        {
            if (Data.Name != null && Name == null) Name = Data.Name;
            if (Data.HasLocation)
            {
                setLocation(Data.GetLocation());
                OriginalLocation = m_location;
            }
            Scale = Data.Scale;
            ScaleTarget = Data.ScaleTarget;
            ScaleModifier = Data.ScaleTarget;
            if (!float.IsNaN(Data.FadeTarget)) SetFade(Data.FadeTarget);
            m_moveSpeed = m_fadeSpeed = m_scaleSpeed = m_colorChangeSpeed = null;
            if (Data.Color != null) m_color = Data.GetColor();
            m_flasher.Min = Data.FlashMin;
            m_flasher.Max = Data.FlashMax;
            if (Data.TooltipId != null) TooltipId = Data.TooltipId;
            if (Data.Command != null) setCommand(Data.Command);
            if (!Data.Visible) m_isVisible = false;
        }

        #endregion

        #region Location

        public virtual Vector2 getLocation()
        {
            return m_location;
        }

        public virtual void setLocation(Vector2 location)
        {
            m_location = location;
            if (MoveTarget != Vector2.Zero) MoveTarget = location;
        }

        /// <summary>
        /// Where the layout put the component (its original location when the layout gave none).
        /// </summary>
        public Vector2 CalcDataLocation()
        {
            return Data.HasLocation ? ScaleForFlush(Data.GetLocation(), Flush.NONE) : OriginalLocation;
        }

        public void SetLocationX(float x)
        {
            setLocation(new Vector2(x, m_location.Y));
        }

        public void SetLocationY(float y)
        {
            setLocation(new Vector2(m_location.X, y));
        }

        /// <summary>
        /// Moves the component, its move target and its original location by shift.
        /// </summary>
        public virtual void shiftLocation(Vector2 shift)
        {
            m_location += shift;
            if (MoveTarget != Vector2.Zero) MoveTarget += shift;
            OriginalLocation += shift;
        }

        /// <summary>
        /// Back to the original location: sliding there when moveTarget, else at once.
        /// </summary>
        public void ResetLocation(bool moveTarget = false)
        {
            if (moveTarget)
            {
                InitMoveTarget(OriginalLocation);
                return;
            }
            setLocation(OriginalLocation);
            if (MoveTarget != Vector2.Zero) MoveTarget = OriginalLocation;
        }

        /// <summary>
        /// Starts a move to target; resetSpeed goes back to the layout's move speed.
        /// </summary>
        public void InitMoveTarget(Vector2 target, bool resetSpeed = true)
        {
            MoveTarget = target;
            if (resetSpeed) m_moveSpeed = null;
        }

        /// <summary>
        /// Makes the current location the place the component returns to after sliding away.
        /// </summary>
        public void SetDefaultMoveTarget()
        {
            MoveTarget = m_location;
            OriginalLocation = m_location;
        }

        public bool IsAtDestination()
        {
            return MoveTarget == Vector2.Zero || Vector2.DistanceSquared(m_location, MoveTarget) < 1f;
        }

        public bool IsAtOriginalLocation()
        {
            return Vector2.DistanceSquared(m_location, OriginalLocation) < 1f;
        }

        public void setScaledLocation(Vector2 location)
        {
            setLocation(ScaleForFlush(location, Flush.NONE));
        }

        public virtual void setScaledLocation(float x, float y, Flush flush)
        {
            setLocation(ScaleForFlush(new Vector2(x, y), flush));
        }

        public void scaleLocation(Flush flush)
        {
            setLocation(ScaleForFlush(m_location, flush));
        }

        /// <summary>
        /// A native location in scaled screen coordinates, keeping its distance to the flush edge
        /// in native units.
        /// </summary>
        protected static Vector2 ScaleForFlush(Vector2 native, Flush flush)
        {
            Vector2 ratio = GUIConstants.NATIVE_TO_SCALED_RATIO;
            Vector2 scaled = native * ratio;
            Vector2 size = GUIConstants.FULL_SCREEN;
            switch (flush)
            {
                case Flush.RIGHT:
                    scaled.X = size.X * ratio.X - (size.X - native.X);
                    break;
                case Flush.LEFT:
                    scaled.X = native.X;
                    break;
                case Flush.BOTTOM:
                    scaled.Y = size.Y * ratio.Y - (size.Y - native.Y);
                    break;
                case Flush.TOP:
                    scaled.Y = native.Y;
                    break;
            }
            return scaled;
        }

        public void useWorldLocation()
        {
            m_useWorldLocation = true;
        }

        public bool UseWorldLocation
        {
            get { return m_useWorldLocation; }
            set { m_useWorldLocation = value; }
        }

        /// <summary>
        /// Where the component is drawn: its location plus its wobble.
        /// </summary>
        protected Vector2 getDrawLocation()
        {
            if (WobbleDistance == 0f) return m_location;
            return m_location + new Vector2(0f, WobbleDistance * (float)Math.Sin(m_wobbleTime * WobbleSpeed * 60f * MathHelper.TwoPi));
        }

        #endregion

        #region Area and cursor

        /// <summary>
        /// The screen area the component covers: the layout's width and height about the location
        /// by justification.
        /// </summary>
        public virtual Rectangle getArea()
        {
            return AreaAround(m_location, Data.Width * Scale * ScaleModifier, Data.Height * Scale * ScaleModifier, Data.Justification);
        }

        public Rectangle GetArea()
        {
            return getArea();
        }

        protected static Rectangle AreaAround(Vector2 location, float width, float height, Justification justification)
        {
            float x = location.X;
            float y = location.Y;
            if (justification == Justification.CENTER)
            {
                x -= width / 2f;
                y -= height / 2f;
            }
            else if (justification == Justification.RIGHT)
            {
                x -= width;
            }
            return new Rectangle((int)x, (int)y, (int)Math.Ceiling(width), (int)Math.Ceiling(height));
        }

        public bool isUnderCursor()
        {
            if (!m_isVisible) return false;
            Cursor cursor = CursorManager.GetActiveCursor();
            return cursor != null && getArea().Contains(cursor.Location);
        }

        public bool IsWithinDistance(Vector2 location, float distance)
        {
            return Vector2.DistanceSquared(m_location, location) <= distance * distance;
        }

        public bool OriginalLocationContains(Vector2 location)
        {
            Rectangle area = getArea();
            area.X += (int)(OriginalLocation.X - m_location.X);
            area.Y += (int)(OriginalLocation.Y - m_location.Y);
            return area.Contains(location);
        }

        #endregion

        #region Visibility and enabling

        public bool IsVisible
        {
            get { return m_isVisible; }
        }

        public bool IsPhysicallyVisible()
        {
            return m_isVisible && FadeOpacity > 0f;
        }

        public void show()
        {
            m_isVisible = true;
        }

        public void hide()
        {
            m_isVisible = false;
        }

        public void enable()
        {
            m_enabled = true;
        }

        public void disable()
        {
            m_enabled = false;
        }

        public void Hide()
        {
            m_isVisible = false;
        }

        public void Unhide()
        {
            m_isVisible = true;
        }

        /// <summary>
        /// Enabled and visible on screen.
        /// </summary>
        public bool isUseable()
        {
            return m_enabled && IsPhysicallyVisible();
        }

        public void HideAndDisable()
        {
            m_isVisible = false;
            m_enabled = false;
        }

        public void ShowAndEnable()
        {
            m_isVisible = true;
            m_enabled = true;
        }

        #endregion

        #region Fading

        public void FadeIn()
        {
            FadeTarget = 1f;
        }

        public void FadeOut()
        {
            FadeTarget = 0f;
        }

        public void fadeInOverDuration(float seconds)
        {
            FadeTarget = 1f;
            if (seconds <= 0f) FadeOpacity = 1f;
            else FadeSpeed = 1f / seconds;
        }

        public void fadeOutOverDuration(float seconds)
        {
            FadeTarget = 0f;
            if (seconds <= 0f) FadeOpacity = 0f;
            else FadeSpeed = 1f / seconds;
        }

        /// <summary>
        /// Seconds before the component fades in; it stays at its opacity until then.
        /// </summary>
        public float FadeInDelay
        {
            get { return m_fadeInDelay; }
            set { m_fadeInDelay = value; }
        }

        public void ZeroFade()
        {
            FadeOpacity = 0f;
            FadeTarget = 0f;
        }

        public void SetFade(float opacity)
        {
            FadeOpacity = opacity;
            FadeTarget = opacity;
        }

        public void DefaultFadeSpeed()
        {
            m_fadeSpeed = null;
        }

        /// <summary>
        /// Jumps every transition to its target.
        /// </summary>
        public void CompleteTransitions()
        {
            FadeOpacity = FadeTarget;
            ScaleModifier = ScaleTarget;
            if (ColorTarget != NO_COLOR) m_color = ColorTarget;
            if (MoveTarget != Vector2.Zero) setLocation(MoveTarget);
        }

        #endregion

        #region Scale and colour

        public void setScale(float scale)
        {
            Scale = scale;
        }

        /// <summary>
        /// Scales the component by a resolution or HUD factor on top of its own scale.
        /// </summary>
        public virtual void modifyScale(float modifier)
        {
            m_resolutionScale = modifier;
        }

        public void resetResolutionScale()
        {
            m_resolutionScale = GUIConstants.getResolutionScale();
        }

        public void setColor(Color color)
        {
            m_color = color;
        }

        public Color getColor()
        {
            return m_color;
        }

        /// <summary>
        /// The colour to draw with: the component's colour at its opacity, flashed.
        /// </summary>
        protected Color getDrawColor(Color color)
        {
            float opacity = FadeOpacity * color.A / 255f;
            if (m_flasher.Active)
            {
                if (m_flasher.ColorLerp) color = LerpColor(color, m_flasher.Color, m_flasher.Value);
                else opacity *= m_flasher.Value;
            }
            return Functions.setOpacity(color, MathHelper.Clamp(opacity, 0f, 1f));
        }

        protected static Color LerpColor(Color a, Color b, float amount)
        {
            return new Color(MathHelper.Lerp(a.R, b.R, amount) / 255f, MathHelper.Lerp(a.G, b.G, amount) / 255f,
                MathHelper.Lerp(a.B, b.B, amount) / 255f, MathHelper.Lerp(a.A, b.A, amount) / 255f);
        }

        /// <summary>
        /// Scale, eased scale, resolution factor and pulse together.
        /// </summary>
        protected float getTotalScale()
        {
            float scale = Scale * ScaleModifier * m_resolutionScale;
            if (Pulse) scale *= GUIFlasher.getCurrentValue(1f, 1.25f, 0.025f);
            return scale;
        }

        #endregion

        #region Flashing

        public void flash(Color color, float cyclesPerSecond)
        {
            m_flasher.Start(color, cyclesPerSecond, -1f);
        }

        public void flashForDuration(Color color, float cyclesPerSecond, float seconds)
        {
            m_flasher.Start(color, cyclesPerSecond, seconds);
        }

        /// <summary>
        /// Starts flashing unless already flashing, so calling it every frame keeps one flash.
        /// </summary>
        public void continueFlashing(Color color, float cyclesPerSecond, float seconds = -1f)
        {
            if (m_flasher.Active)
            {
                m_flasher.Color = color;
                m_flasher.Speed = cyclesPerSecond;
                return;
            }
            m_flasher.Start(color, cyclesPerSecond, seconds);
        }

        /// <summary>
        /// Flashes with the layout's flash colour and speed; keeps a running flash.
        /// </summary>
        public void DefaultFlash()
        {
            continueFlashing(Data.GetFlashColor(), Data.FlashSpeed);
        }

        /// <summary>
        /// As DefaultFlash, restarted from the start of a cycle.
        /// </summary>
        public void FreshDefaultFlash()
        {
            m_flasher.Start(Data.GetFlashColor(), Data.FlashSpeed, -1f);
        }

        public void stopFlashing()
        {
            m_flasher.Stop();
        }

        public void setFlashRange(float min, float max)
        {
            m_flasher.Min = min;
            m_flasher.Max = max;
        }

        public void FlashExpireAfterCycle()
        {
            m_flasher.ExpireAfterCycle = true;
        }

        public void FlashAsColorLerp()
        {
            m_flasher.ColorLerp = true;
        }

        public void SyncFlashTiming(GUIComponent other)
        {
            m_flasher.SyncWith(other.m_flasher);
        }

        #endregion

        #region Commands, selection and activation

        public void setCommand(string type)
        {
            m_command = new ComponentCommand(type);
        }

        public void setCommandValue(string value)
        {
            m_command = new ComponentCommand(value);
        }

        public ComponentCommand getCommand()
        {
            return m_command;
        }

        public void clearCommand()
        {
            m_command = null;
        }

        /// <summary>
        /// Whether menu navigation may select the component: shown, enabled and able to do
        /// something when activated.
        /// </summary>
        public virtual bool isSelectable()
        {
            return m_isVisible && m_enabled && (OnActivated != null || m_command != null);
        }

        public virtual void onSelected(GUIComponent prevSelection)
        {
            Selected = true;
            ScaleTarget = Data.SelectedScale;
        }

        public virtual void onUnselected()
        {
            Selected = false;
            ScaleTarget = Data.ScaleTarget;
        }

        public virtual void OnMouseOver()
        {
            HasMouseOver = true;
        }

        public virtual void OnMouseOff()
        {
            HasMouseOver = false;
        }

        /// <summary>
        /// A click or select press on the component. With RequireDoubleClick only a second click
        /// within half a second of screen time activates it.
        /// </summary>
        public virtual void onClicked(PlayerIndex playerIndex)
        {
            if (RequireDoubleClick && ConfigOptions.UseMouse)
            {
                float now = ScreenManager.getElapsedTime();
                bool second = m_clickTime >= 0f && now - m_clickTime <= 0.5f;
                m_clickTime = second ? -1f : now;
                if (!second) return;
            }
            activate();
        }

        /// <summary>
        /// Raises the component's command and OnActivated and plays its action sound.
        /// </summary>
        public virtual void activate()
        {
            if (!m_enabled) return;
            if (m_command != null) m_command.Activated = true;
            if (Data.ActionSound != null) AudioManager.PlayCue(Data.ActionSound);
            if (OnActivated != null) OnActivated();
        }

        #endregion

        #region Update and draw

        public virtual void clear()
        {
        }

        /// <summary>
        /// Reads the component's text ids again (after a language change).
        /// </summary>
        public virtual void ResetText()
        {
        }

        public virtual void Update(GameTime gameTime)
        {
            Update((float)gameTime.ElapsedGameTime.TotalSeconds);
        }

        /// <summary>
        /// Eases every transition toward its target.
        /// </summary>
        public virtual void Update(float elapsedSeconds)
        {
            if (m_fadeInDelay > 0f)
            {
                m_fadeInDelay -= elapsedSeconds;
                if (m_fadeInDelay <= 0f)
                {
                    m_fadeInDelay = 0f;
                    FadeTarget = 1f;
                }
            }
            else
            {
                FadeOpacity = Functions.stepToward(FadeOpacity, FadeTarget, FadeSpeed * elapsedSeconds);
            }

            PrevScaleModifier = ScaleModifier;
            ScaleModifier = Functions.stepToward(ScaleModifier, ScaleTarget, ScaleSpeed * elapsedSeconds);

            if (ColorTarget != NO_COLOR && m_color != ColorTarget)
            {
                float amount = MathHelper.Clamp(ColorChangeSpeed * elapsedSeconds, 0f, 1f);
                m_color = amount >= 1f ? ColorTarget : LerpColor(m_color, ColorTarget, amount);
                if (Math.Abs(m_color.R - ColorTarget.R) + Math.Abs(m_color.G - ColorTarget.G) +
                    Math.Abs(m_color.B - ColorTarget.B) + Math.Abs(m_color.A - ColorTarget.A) <= 4)
                {
                    m_color = ColorTarget;
                }
            }

            if (MoveTarget != Vector2.Zero && m_location != MoveTarget)
            {
                // Moved through setLocation, so components with parts (a card slot) take them
                // along.
                Vector2 target = MoveTarget;
                float amount = MathHelper.Clamp(MoveSpeed * elapsedSeconds, 0f, 1f);
                Vector2 next = Vector2.Lerp(m_location, target, amount);
                setLocation(Vector2.DistanceSquared(next, target) < 0.25f ? target : next);
                MoveTarget = target;
            }

            if (WobbleDistance != 0f) m_wobbleTime += elapsedSeconds;
            m_flasher.Update(elapsedSeconds);
        }

        public virtual void Draw(SpriteBatch spriteBatch)
        {
        }

        #endregion
    }
}
