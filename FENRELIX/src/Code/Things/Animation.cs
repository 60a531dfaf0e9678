/*
 * Plays one data-driven sprite animation and lets it be pooled, updated, sorted and drawn. Each
 * public Init resets the object through Defaults, sets Data, the location or owner, and the
 * textures, then calls the protected Init, which rolls the random values, works out the duration
 * and start point, and runs a zero-time update. Each frame, Update runs UpdateInternal, then
 * UpdateSound, then PostUpdate; they share m_timeRemaining, m_age, the cached m_fraction and the
 * UpdateResult flags. When CreateEntity has given the animation an entity, the m_...FromEntity
 * flags make UpdateInternal skip the work the systems now do, and WriteTimes and WriteTimeModifier
 * push every local jump in time or frame to that entity. PrepDraw must run before SubmitDraw; the
 * sort members feed SortScoreSystem through IRenderComponent.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.Helpers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AnimationDataDef = Valvanix.DataDef.AnimationDataDef;
using Valvanix.DataDef.AnimationDataDef;
using static FENRELIX.Code.Things.UpdateFlags;

namespace FENRELIX.Code.Things
{
    /// <summary>
    /// A played AnimationData: frame textures (FilePath0001, FilePath0002, ... or the slides'
    /// files) shown one after another at the data's PlaySpeed (frames per second) over its
    /// duration, plus the data's movement, rotation, scale, colour, shake and effects. Update runs
    /// UpdateInternal (timers, frame, transforms) then PostUpdate (effects, loop) and says whether
    /// it is still alive; PrepDraw fills the Drawable and SubmitDraw records it through
    /// DrawManager. Made, pooled and released by AnimationManager.
    /// </summary>
    public class Animation : IRenderComponent
    {
        /// <summary>
        /// Each Init compares the data's FilePath against this value. On a match, IsInvisible is
        /// set, so GetDrawColor returns Transparent and LoadContent passes false as the last
        /// argument of AssetManager.GetTexture.
        /// </summary>
        public const string BlankInvisible = "BlankInvisible";

        protected Material _material;
        /// <summary>
        /// PrepDraw increments this and only Defaults zeroes it. AssertPrepped requires it to be
        /// above zero, and UpdateGhosting captures no ghost while it is zero, because m_drawable
        /// would still hold the default drawable.
        /// </summary>
        protected int _prepped;
        /// <summary>
        /// While this is set, GetLocation, GetZLocation and GetAngle may read the owner, depending
        /// on the data's FromOwner settings, and ShiftLocation moves m_attachOffset instead of
        /// m_location.
        /// </summary>
        protected Thing m_attachedTo;
        protected Vector2 m_attachOffset;
        protected bool m_canceled;
        protected ColorMasker m_colorMasker;
        protected Dissolver m_dissolver;
        protected Drawable m_drawable;
        /// <summary>
        /// Seconds in one run. A value of zero or less means IsFinished never reports an end
        /// (unless cancelled), and UpdateAdvancement cycles frames at play speed instead of
        /// following Fraction.
        /// </summary>
        protected float m_duration;
        protected Flasher m_flasher;
        /// <summary>
        /// Cached linear progress, where -1 means stale. Every write to m_timeRemaining or
        /// m_duration sets it to -1, so the Fraction getter recomputes it on its next read.
        /// </summary>
        protected float m_fraction;
        protected Vector2 m_location;
        protected float m_angle;
        protected RenderMeshType m_meshType;
        protected Vector3 m_prevDrawLocation;
        protected Refracter m_refracter;
        protected float m_rotationZ;
        protected Rectangle? m_sourceRectangle;
        protected SpriteEffects m_spriteEffects;
        protected TextureHandle m_texture;
        /// <summary>
        /// Counts down in scaled seconds and may go below zero. Loop carries that overshoot into
        /// the next run.
        /// </summary>
        protected float m_timeRemaining;

        internal AnimationManager m_pool;
        /// <summary>
        /// One texture per frame index, from 0 to FrameCount-1. The array stays empty until
        /// LoadContent fills it, and until then GetTexture falls back to m_texture.
        /// </summary>
        private TextureHandle[] m_frames = new TextureHandle[0];
        /// <summary>
        /// StartFrame and EndFrame are indices into m_frames. EndFrame may be lower than
        /// StartFrame, and then playback walks the array downward.
        /// </summary>
        private int m_startFrame, m_endFrame, m_frame;
        /// <summary>
        /// m_age is the scaled time since start (Restart zeroes it) and drives play-speed cycling.
        /// m_startFraction is where in the run playback begins. m_fps is the data's PlaySpeed or a
        /// random pick.
        /// </summary>
        private float m_fractionalFrame, m_age, m_startFraction, m_fps;
        /// <summary>
        /// m_scale is set by callers (SetScale, SetRadius) and m_dataScale comes from the data;
        /// GetScale multiplies the two. m_offsetZ is added to the height in GetZLocation.
        /// </summary>
        private float m_scale, m_dataScale, m_alpha, m_parallax, m_offsetZ;
        private float m_rotation, m_rotationSpeed, m_angleChangeSpeed, m_velocity, m_upwardVelocity;
        /// <summary>
        /// m_color is the caller's tint, m_dataColor is written by UpdateColor, and
        /// m_drawColorMultiplier is a further factor. GetDrawColor multiplies all three with the
        /// body's colours.
        /// </summary>
        private Color m_color, m_dataColor, m_drawColorMultiplier;
        private Flasher m_ownerFlasher;
        private OffsetHelper m_shake;
        /// <summary>
        /// m_stopLooping makes ShouldLoop false, and it also lets a HoldLastFrame animation finish
        /// in IsFinished.
        /// </summary>
        private bool m_stopLooping, m_inverted;
        /// <summary>
        /// The interval timer counts down in seconds. The distance is the movement needed before
        /// the next distance-triggered spawn.
        /// </summary>
        private float m_vfxTimer, m_vfxDistance, m_ghostTimer;
        /// <summary>
        /// Stays null until the first distance check stores the current location as the reference
        /// point.
        /// </summary>
        private Vector2? m_prevVfxLocation;
        /// <summary>
        /// Spawns since start, or since the last Loop or Restart, checked against VisualFxCap.
        /// </summary>
        private int m_vfxCount;
        private float m_timeModifierFraction;
        // The data's Sound: the id AudioManager gave it, and whether it is still to start.
        private int m_soundId;
        /// <summary>
        /// Set at Init and on a ReplaySoundOnLoop loop. UpdateSound clears it when it fires, even
        /// when the cue is suppressed, so a suppressed sound is not retried on every frame.
        /// </summary>
        private bool m_soundPending;
        // What the entity's systems compute instead of UpdateInternal: frames at PlaySpeed, frames
        // from the fraction, height with upward velocity and gravity, movement along the heading.
        private bool m_framesFromPlaySpeed, m_framesFromFraction, m_zFromEntity, m_speedFromEntity;
        /// <summary>
        /// Each key is the ghost's age in seconds and each value a copy of the drawable as it stood
        /// when the ghost was captured.
        /// </summary>
        private readonly List<KeyValuePair<float, Drawable>> m_ghosts = new List<KeyValuePair<float, Drawable>>();

        /// <summary>
        /// Extra scale of the sprite's axes (e.g. a beam stretched to its length).
        /// </summary>
        public Vector2 ScaleVector;

        /// <summary>
        /// The body is made once per object and survives pooling; Defaults resets it instead of
        /// replacing it.
        /// </summary>
        public Animation() => OwnBody = new BodyComponent(null);

        public AnimationData Data { get; protected set; }
        /// <summary>
        /// Reads through this reference need Data to be set. Members that can run without Data
        /// (SortMode, Fraction, StopSound, getName) check Data before touching it.
        /// </summary>
        private ref readonly Valvanix.DataDef.AnimationDataDef.AnimationDataDef D => ref Data.Def;
        public Animation ChildAnimation { get; protected set; }
        public AnimHandle Handle { get; internal set; }
        /// <summary>
        /// The ECS entity carrying this animation's components, if one was made for it.
        /// </summary>
        public Entity Entity { get; set; }
        public BodyComponent OwnBody { get; private set; }
        public BodyComponent AttachedBody => m_attachedTo?.Body;
        public Thing AttachedTo => m_attachedTo;
        /// <summary>
        /// The height before m_offsetZ, the data's OffsetZ and any owner height are added.
        /// SetZLocation mirrors it into the entity's ZLocation.
        /// </summary>
        public float BaseZLocation { get; set; }
        public float BrightnessAdd { get; set; }
        public DrawLayer DrawLayer { get; set; }
        public MapThingGroupId GroupName { get; set; }
        public bool IsDisposed { get; private set; }
        public bool IsInvisible { get; protected set; }
        public bool SuppressSounds { get; protected set; }
        public LightType LightType { get; set; }
        public bool IsLight => LightType != LightType.None;
        public TextureHandle MaskedTexture { get; set; }
        public Vector2 Offset { get; set; }
        public Vector2 Origin { get; set; }
        public bool Paused { get; set; }
        /// <summary>
        /// While this is positive, UpdateInternal skips all work and decrements it once per call.
        /// </summary>
        public int PauseFrames { get; set; }
        public bool PlayBackwards { get; set; }
        public float PlaySpeedMultiplier { get; set; }
        /// <summary>
        /// 1 follows the world's slow motion, 0 ignores it.
        /// </summary>
        public float TimeModifierFraction
        {
            get { return m_timeModifierFraction; }
            // The setter writes straight through to the entity, so the systems use the new value
            // from their next run.
            set { m_timeModifierFraction = value; WriteTimeModifier(); }
        }
        public float RotationZ { get { return m_rotationZ; } set { m_rotationZ = value; } }
        /// <summary>
        /// UpdateInternal sets the Alive, Post and Looped flags here. PostUpdate reads them, and so
        /// does a parent's UpdateChild when this animation is its child.
        /// </summary>
        public UpdateFlags UpdateResult { get; protected set; }
        public bool UseScreenLocation { get; set; }
        public SortScore SortScore { get; set; }
        /// <summary>
        /// With no data this falls back to Isometric, which SortScoreSystem treats as neither
        /// Sorted nor FromParent, so it removes the entity's node from the group's graph.
        /// </summary>
        public AnimationDataDef.SortMode SortMode => Data != null ? Data.SortMode : AnimationDataDef.SortMode.Isometric;
        public MapThingGroupId DrawGroup => GetGroupName();
        /// <summary>
        /// Returned by ref, so a caller can change the prepared drawable in place before it is
        /// submitted.
        /// </summary>
        public ref Drawable Drawable => ref m_drawable;
        public virtual string DebugName => Data?.Name;

        public float TimeRemaining
        {
            get { return m_timeRemaining; }
            // Marks the cached fraction stale so the next read of Fraction uses the new time.
            set { m_timeRemaining = value; m_fraction = -1f; }
        }

        /// <summary>
        /// How far through its duration the animation is, 0..1 (0 while it has no duration).
        /// </summary>
        public float Fraction
        {
            get
            {
                if (m_fraction < 0f)
                {
                    // Example: duration 2 and 0.5 s remaining give 1 - 0.25 = 0.75. A negative
                    // remaining time clamps to 1.
                    m_fraction = m_duration > 0f ? MathHelper.Clamp(1f - m_timeRemaining / m_duration, 0f, 1f) : 0f;
                }
                // The cache keeps the linear value and SmoothStep is applied on each read. For
                // example, a linear 0.25 reads as 0.15625.
                return Data != null && D.SmoothStep ? MathHelper.SmoothStep(0f, 1f, m_fraction) : m_fraction;
            }
            set { m_fraction = value; }
        }

        public float FractionalFrame
        {
            get { return m_fractionalFrame; }
            set
            {
                m_fractionalFrame = value;
                // The floor is clamped between the lower and the higher of StartFrame and
                // EndFrame, so reversed ranges work too. Example: start 5, end 2, value 1.7 floors
                // to 1 and clamps to 2.
                m_frame = (int)MathHelper.Clamp((float)Math.Floor(value), Math.Min(m_startFrame, m_endFrame), Math.Max(m_startFrame, m_endFrame));
            }
        }

        /// <summary>
        /// The frame shown; setting it moves playback to that frame.
        /// </summary>
        public int Frame
        {
            get { return m_frame; }
            set
            {
                // Frames from start 0 to end 9 give count 10, so setting frame 5 moves time to
                // fraction 0.5. advanceToFraction then derives a frame from that time, and the
                // next line overwrites it with the exact requested frame.
                int count = Math.Abs(m_endFrame - m_startFrame) + 1;
                advanceToFraction(Math.Abs(value - m_startFrame) / (float)count);
                FractionalFrame = value;
                WriteTimes();
            }
        }

        #region Init

        /// <summary>
        /// Back to the state of a fresh animation, so a pooled one keeps nothing of its last use.
        /// </summary>
        protected void Defaults()
        {
            Data = null;
            ChildAnimation = null;
            // The entity must be destroyed before Entity is cleared below, because EntityOwner
            // looks the manager up from Entity.
            EntityOwner?.DestroyEntity(Entity);
            Entity = Entity.Null;
            // The body is reset in place, since it is shared for the object's whole life.
            OwnBody.Reset();
            BaseZLocation = BrightnessAdd = 0f;
            DrawLayer = DrawLayer.GROUND;
            GroupName = default(MapThingGroupId);
            IsDisposed = IsInvisible = SuppressSounds = Paused = PlayBackwards = UseScreenLocation = false;
            LightType = LightType.None;
            MaskedTexture = TextureHandle.NULL;
            Offset = Origin = Vector2.Zero;
            PauseFrames = 0;
            // The TimeModifierFraction setter also calls WriteTimeModifier; by this point Entity
            // has already been set to Null.
            PlaySpeedMultiplier = TimeModifierFraction = 1f;
            UpdateResult = Alive;
            ScaleVector = Vector2.One;
            _material = null;
            _prepped = 0;
            m_attachedTo = null;
            m_attachOffset = Vector2.Zero;
            m_canceled = m_stopLooping = m_inverted = false;
            m_colorMasker = null;
            m_dissolver = null;
            m_drawable = Drawable.Default;
            m_duration = m_timeRemaining = m_age = m_startFraction = m_fps = 0f;
            // Marks the cached fraction stale.
            m_fraction = -1f;
            m_location = Vector2.Zero;
            m_angle = m_rotation = m_rotationZ = m_rotationSpeed = m_angleChangeSpeed = 0f;
            m_velocity = m_upwardVelocity = m_offsetZ = 0f;
            m_meshType = RenderMeshType.SpriteDrawable;
            m_prevDrawLocation = Vector3.Zero;
            m_refracter = null;
            m_sourceRectangle = null;
            m_spriteEffects = SpriteEffects.None;
            m_texture = TextureHandle.NULL;
            m_frames = new TextureHandle[0];
            m_startFrame = m_endFrame = m_frame = 0;
            m_fractionalFrame = 0f;
            m_scale = m_dataScale = m_alpha = m_parallax = 1f;
            m_color = m_dataColor = m_drawColorMultiplier = Color.White;
            m_ownerFlasher = null;
            // These dispose any flasher or shake helper left over from the previous use and null
            // the fields.
            StopFlashing();
            StopShaking();
            m_vfxTimer = m_vfxDistance = m_ghostTimer = 0f;
            m_prevVfxLocation = null;
            m_vfxCount = 0;
            m_ghosts.Clear();
            m_framesFromPlaySpeed = m_framesFromFraction = m_zFromEntity = m_speedFromEntity = false;
        }

        /// <summary>
        /// Order matters: Defaults must clear the old state first, Data must be set before
        /// LoadContent and Init because both read D, and IsInvisible must be set before LoadContent
        /// because LoadContent passes !IsInvisible.
        /// </summary>
        public virtual void Init(AnimationData data, Vector2 location, float angle, bool suppressSounds = false)
        {
            Defaults();
            Data = data;
            m_angle = angle;
            m_location = location;
            IsInvisible = data.FilePath == BlankInvisible;
            SuppressSounds = suppressSounds;
            LoadContent();
            Init();
        }

        /// <summary>
        /// Attach copies the thing's current location and its first group name before the textures
        /// and data values are applied.
        /// </summary>
        public virtual void Init(AnimationData data, Thing attachTo, float angle, bool suppressSounds = false)
        {
            Defaults();
            Data = data;
            m_angle = angle;
            Attach(attachTo);
            IsInvisible = data.FilePath == BlankInvisible;
            SuppressSounds = suppressSounds;
            LoadContent();
            Init();
        }

        /// <summary>
        /// The heading comes from the spawner's current angle, or 0 without a spawner. GroupName is
        /// assigned after Attach, so groupId replaces the attached thing's group.
        /// </summary>
        public virtual void Init(AnimationData data, MapThingGroupId groupId, Vector2 location = default(Vector2),
            Thing attachTo = null, bool suppressSounds = false, Animation spawner = null)
        {
            Defaults();
            Data = data;
            m_location = location;
            m_angle = spawner != null ? spawner.GetAngle() : 0f;
            if (attachTo != null)
            {
                Attach(attachTo);
            }
            GroupName = groupId;
            IsInvisible = data.FilePath == BlankInvisible;
            SuppressSounds = suppressSounds;
            LoadContent();
            Init();
        }

        /// <summary>
        /// The data-driven start, after Data, location, angle and textures are set: random picks,
        /// start times, first frame, effects and the child animation.
        /// </summary>
        protected void Init()
        {
            ref readonly var d = ref D;
            // This needs LoadContent to have run: the origin is the first frame's centre shifted
            // by the data's OriginX and OriginY.
            Origin = GetFirstFrameTexture().getCenter() + new Vector2(d.OriginX, d.OriginY);
            // Rand returns min when max is not above min, so a random offset of 0 gives Rand(-0,
            // 0) = 0 and no random call is made.
            Offset = new Vector2(d.OffsetX + Rand(-d.RandomOffsetX, d.RandomOffsetX), d.OffsetY + Rand(-d.RandomOffsetY, d.RandomOffsetY));
            // The heading is the given angle plus the data's Angle plus a pick from AngleMin to
            // AngleMax.
            OwnBody.SetAngle(m_angle + d.Angle + Rand(d.AngleMin, d.AngleMax));
            m_rotation = d.RandomRotation ? Rand(-MathHelper.TwoPi, MathHelper.TwoPi) : 0f;
            m_rotationZ = d.RandomRotationZ ? Rand(0f, MathHelper.TwoPi) : 0f;
            m_rotationSpeed = d.RotationSpeed + Rand(d.RandomRotationSpeedMin, d.RandomRotationSpeedMax);
            m_angleChangeSpeed = d.AngleChangeSpeed + Rand(d.AngleChangeSpeedMin, d.AngleChangeSpeedMax);
            m_velocity = d.Velocity + Rand(d.VelocityMin, d.VelocityMax);
            m_upwardVelocity = d.UpwardVelocity + Rand(d.UpwardVelocityMin, d.UpwardVelocityMax);
            // A positive AlphaMax means a random alpha from the range; otherwise the fixed Alpha
            // is used. Scale on the next line follows the same rule.
            m_alpha = d.AlphaMax > 0f ? Rand(d.AlphaMin, d.AlphaMax) : d.Alpha;
            m_dataScale = d.ScaleMax > 0f ? Rand(d.ScaleMin, d.ScaleMax) : d.Scale;
            ScaleVector = new Vector2(d.ScaleX, d.ScaleY);
            PlayBackwards = d.PlayBackwards;
            // A data value of zero or less means 1, so the animation follows the world's slow
            // motion fully.
            TimeModifierFraction = d.TimeModifierFraction > 0f ? d.TimeModifierFraction : 1f;
            // Each axis is flipped when the data always flips it or when a coin flip wins its
            // random flip; the two results are ORed together.
            m_spriteEffects = (d.FlipHorizontal || (d.RandomFlipHorizontal && RandomMath.coinFlip()) ? SpriteEffects.FlipHorizontally : SpriteEffects.None)
                | (d.FlipVertical || (d.RandomFlipVertical && RandomMath.coinFlip()) ? SpriteEffects.FlipVertically : SpriteEffects.None);
            if (d.FlashSpeed > 0f && d.FlashAtStart) StartFlashing();
            if (d.Dissolve > 0f)
            {
                // The dissolver starts from the current world time.
                m_dissolver = new Dissolver(World.ElapsedTime, d.Dissolve);
            }
            if (d.DistortionStrength > 0f)
            {
                m_refracter = new Refracter(d.DistortionSpeed, d.DistortionStrength);
            }
            if (d.ShakeDistance > 0f)
            {
                m_shake = OffsetHelper.create(d.ShakeDistance, d.ShakeSpeed + Rand(d.RandomShakeSpeedMin, d.RandomShakeSpeedMax));
                m_shake.SpeedAcceleration = d.ShakeSpeedAcceleration;
                m_shake.DistanceAcceleration = d.ShakeDistanceAcceleration;
                if (d.ShakeDuration > 0f) m_shake.setDuration(d.ShakeDuration);
                if (d.ShakeHorizontal) m_shake.setHorizontal();
                if (d.ShakeVertical) m_shake.setVertical();
            }
            // setStartTimes must come first because it sets m_duration and m_startFraction.
            // Example: duration 2 with start fraction 0.25 leaves 1.5 s.
            setStartTimes();
            m_timeRemaining = m_duration * (1f - m_startFraction);
            // Both triggers start with a fresh random threshold, so no VFX is spawned on the first
            // update.
            m_vfxTimer = Rand(d.VisualFxIntervalMin, d.VisualFxIntervalMax);
            m_vfxDistance = Rand(d.VisualFxDistanceMin, d.VisualFxDistanceMax);
            InitMapThing();
            // Zero-time passes place the first frame, scale and colour before the first Update or
            // draw.
            UpdateAdvancement(0f);
            UpdateScale(0f);
            UpdateColor(0f);
            // A child or created animation that names this animation's own data is skipped;
            // otherwise each one would create another in turn.
            if (!string.IsNullOrEmpty(d.ChildAnimation) && d.ChildAnimation != Data.Name)
            {
                // The child comes from this animation's pool, or from the world pool when there is
                // none.
                ChildAnimation = AnimationManager.CreateCustom(d.ChildAnimation, GetLocation(), GetAngle(), m_pool ?? AnimationManager.World);
                // The child follows the same owner, so it stops taking its location from
                // UpdateChild.
                if (ChildAnimation != null && m_attachedTo != null) ChildAnimation.Attach(m_attachedTo);
            }
            if (!string.IsNullOrEmpty(d.CreateAnimation) && d.CreateAnimation != Data.Name)
            {
                (m_pool ?? AnimationManager.World).Create(d.CreateAnimation, GetLocation(), GetAngle());
            }
            // The sound can start right away when SoundAllowedAfterFrame is at or below the start
            // frame.
            m_soundPending = d.Sound != null;
            UpdateSound();
        }

        /// <summary>
        /// Draw and sort setup: group, layer and light type from the data and the owner.
        /// </summary>
        protected void InitMapThing()
        {
            // A null Name means neither an init parameter nor Attach set a group. The data's
            // GroupName is used next, then the Overlay group.
            if (GroupName.Name == null)
            {
                GroupName = !string.IsNullOrEmpty(D.GroupName) ? D.GroupName : MapThingGroup.Overlay;
            }
            if (m_attachedTo != null)
            {
                // An attached animation draws on its owner's layer.
                DrawLayer = m_attachedTo.DrawLayer;
            }
            if (!string.IsNullOrEmpty(D.Light))
            {
                LightType = LightType.Light;
            }
        }

        /// <summary>
        /// Picks the duration (data Duration, else DurationFrames or the frame count at PlaySpeed,
        /// or a random one) and where playback starts.
        /// </summary>
        protected void setStartTimes()
        {
            ref readonly var d = ref D;
            // The play speed is random when RandomPlaySpeedMax is positive; otherwise it is the
            // data's PlaySpeed.
            float fps = m_fps = d.RandomPlaySpeedMax > 0f ? Rand(d.RandomPlaySpeedMin, d.RandomPlaySpeedMax) : d.PlaySpeed;
            int frames = Math.Abs(m_endFrame - m_startFrame) + 1;
            // The first match wins. Example: no durations, PlaySpeed 10 and 20 frames give 2 s;
            // DurationFrames 5 gives 0.5 s; with no play speed the duration is 0, which never
            // ends.
            if (d.RandomDurationMax > 0f) m_duration = Rand(d.RandomDurationMin, d.RandomDurationMax);
            else if (d.Duration > 0f) m_duration = d.Duration;
            else if (fps > 0f && d.Slides != null && d.Slides.Count > 0) m_duration = Data.SlideFrames / fps;
            else if (fps > 0f) m_duration = (d.DurationFrames > 0 ? d.DurationFrames : frames) / fps;
            else m_duration = 0f;
            m_startFraction = d.RandomStartFraction ? Rand(0f, 1f) : d.StartFraction;
            // A random start frame replaces the start fraction with a whole number of frames over
            // the frame count, so playback starts on a frame boundary.
            if (d.RandomStartFrame && frames > 1)
            {
                m_startFraction = RandomMath.RandomInt(frames) / (float)frames;
            }
            // Marks the cached fraction stale.
            m_fraction = -1f;
        }

        /// <summary>
        /// Follows thing: location, height and angle come from it while attached.
        /// </summary>
        public void Attach(Thing thing)
        {
            // Passing null detaches the animation but keeps its last location and group.
            m_attachedTo = thing;
            if (thing != null)
            {
                m_location = thing.getLocation();
                GroupName = thing.getFirstGroupName();
            }
        }

        #endregion

        #region Update

        public LifeStatus Update(float elapsedSeconds)
        {
            UpdateInternal(elapsedSeconds);
            UpdateSound();
            LifeStatus status = PostUpdate(elapsedSeconds);
            // The end animation is only created when the animation died without being cancelled.
            if (status == LifeStatus.DEAD && !m_canceled && Data != null && !string.IsNullOrEmpty(D.CreateAnimationOnEnd))
            {
                (m_pool ?? AnimationManager.World).Create(D.CreateAnimationOnEnd, GetLocation(), GetAngle());
            }
            return status;
        }

        public virtual void UpdateInternal(float elapsedSeconds)
        {
            // While paused, no time passes, so UpdateResult carries no Post flag and PostUpdate
            // skips its effects.
            if (Paused || PauseFrames > 0)
            {
                PauseFrames--;
                UpdateResult = Alive;
                return;
            }
            // The child is updated before the parent. When it reports Dead (the child ended and
            // DieWithChild is set), the result lacks Alive, so PostUpdate returns DEAD.
            UpdateResult = UpdateChild(elapsedSeconds);
            if (UpdateResult == Dead) return;
            // With DieWithOwner, a dead owner cancels this animation at once.
            if (m_attachedTo != null && D.DieWithOwner && m_attachedTo.LifeStatus == LifeStatus.DEAD)
            {
                Cancel();
                UpdateResult = Dead;
                return;
            }
            // From here on every step uses the time scaled for TimeModifierFraction.
            elapsedSeconds = ScaleTime(elapsedSeconds);
            // Post tells PostUpdate that this frame got past the early returns, so VFX, ghosts and
            // loop handling run.
            UpdateResult = UpdateResult.Set(Post);
            if (Entity == Entity.Null)
            {
                // Without an entity the animation keeps its own time; with one the systems count
                // it down and the cache systems hand it back.
                m_timeRemaining -= elapsedSeconds * PlaySpeedMultiplier;
                m_fraction = -1f;
            }
            // When the entity computes the frame, only m_age advances here. In play-speed mode the
            // count the system produced is wrapped back into range; in fraction mode the frame is
            // left to the entity.
            if (m_framesFromPlaySpeed || m_framesFromFraction)
            {
                m_age += elapsedSeconds * PlaySpeedMultiplier;
                if (m_framesFromPlaySpeed) WrapFrame();
            }
            else
            {
                UpdateAdvancement(elapsedSeconds);
            }
            m_sourceRectangle = GetSourceRectangle();
            UpdateScale(elapsedSeconds);
            UpdateRotation(elapsedSeconds);
            UpdateTranslation(elapsedSeconds);
            UpdateShake(elapsedSeconds);
            UpdateColor(elapsedSeconds);
            m_flasher?.update(elapsedSeconds);
            UpdateResult = UpdateResult.Set(Alive);
            // A finished animation either loops, marking Looped for OnLoop, or loses Alive, which
            // makes PostUpdate return DEAD.
            if (!IsFinished()) return;
            if (!m_canceled && ShouldLoop())
            {
                Loop();
                UpdateResult = UpdateResult.Set(Looped);
            }
            else
            {
                UpdateResult = UpdateResult.Clear(Alive);
            }
        }

        public virtual LifeStatus PostUpdate(float elapsedSeconds)
        {
            // The child's UpdateInternal already ran in UpdateChild, so only its PostUpdate is run
            // here. A child that comes back dead is released.
            if (ChildAnimation != null && ChildAnimation.PostUpdate(elapsedSeconds) == LifeStatus.DEAD)
            {
                OnChildFinished();
            }
            if (UpdateResult.IsSet(Post))
            {
                // The parameter is raw world time, so it is scaled again the same way
                // UpdateInternal scaled it.
                elapsedSeconds = ScaleTime(elapsedSeconds);
                UpdateVfx(elapsedSeconds);
                UpdateGhosting(elapsedSeconds);
                if (m_flasher != null && m_flasher.hasExpired()) StopFlashing();
                if (UpdateResult.IsSet(Looped)) OnLoop();
            }
            return UpdateResult.IsSet(Alive) ? LifeStatus.ALIVE : LifeStatus.DEAD;
        }

        /// <summary>
        /// Undoes the world's slow motion by the part of it this animation ignores.
        /// </summary>
        private float ScaleTime(float elapsedSeconds)
        {
            // Example: World.SpeedModifier 0.5 with fraction 0 gives 0.5, so the elapsed time is
            // doubled and the animation keeps real speed. Fraction 0.5 gives 0.75. A factor of
            // zero or less leaves the time unchanged, avoiding a division by zero.
            if (TimeModifierFraction < 1f)
            {
                float speedModifier = MathHelper.Lerp(World.SpeedModifier, 1f, TimeModifierFraction);
                if (speedModifier > 0f) elapsedSeconds /= speedModifier;
            }
            return elapsedSeconds;
        }

        /// <summary>
        /// Updates the child (kept at this animation's location unless it follows a thing); Dead
        /// when the child ended and the data says to die with it.
        /// </summary>
        protected UpdateFlags UpdateChild(float elapsedSeconds)
        {
            if (ChildAnimation == null) return Alive;
            // A child with no owner of its own is moved each frame to this animation's location,
            // plus ChildOffsetY rotated by the heading when UseChildOffset is set.
            if (ChildAnimation.m_attachedTo == null)
            {
                Vector2 offset = D.UseChildOffset ? Functions.rotate(new Vector2(0f, D.ChildOffsetY), GetAngle()) : Vector2.Zero;
                ChildAnimation.m_location = GetLocation() + offset;
            }
            ChildAnimation.UpdateInternal(elapsedSeconds);
            return !ChildAnimation.UpdateResult.IsSet(Alive) && D.DieWithChild ? Dead : Alive;
        }

        protected virtual void OnChildFinished()
        {
            // The child goes back to its pool, and the null reference stops further updates and
            // draws of it.
            AnimationManager.ReleaseCustom(ChildAnimation);
            ChildAnimation = null;
        }

        /// <summary>
        /// Moves the frame: through StartFrame..EndFrame over the duration (reversed when playing
        /// backwards, there and back with PingPong), or round and round at PlaySpeed when the
        /// frames loop on their own (LoopFramesOnly, or no duration).
        /// </summary>
        protected void UpdateAdvancement(float elapsedSeconds)
        {
            // The frame count is inclusive: start 2 and end 5 give 4.
            m_age += elapsedSeconds * PlaySpeedMultiplier;
            int count = Math.Abs(m_endFrame - m_startFrame) + 1;
            float frame;
            // Play-speed branch example: fps 10, 4 frames, age 0.35 and start fraction 0 give 3.5
            // % 4 = 3.5; playing backwards turns this into 0.5.
            if ((D.LoopFramesOnly || m_duration <= 0f) && m_fps > 0f)
            {
                frame = (m_age * m_fps + m_startFraction * count) % count;
                if (PlayBackwards) frame = count - frame;
            }
            else
            {
                // Fraction branch example: s 0.5 over 4 frames gives 2. With PingPong, s 0.75
                // becomes 1 - |1.5 - 1| = 0.5.
                float s = Fraction;
                if (D.PingPong) s = 1f - Math.Abs(2f * s - 1f);
                if (PlayBackwards) s = 1f - s;
                frame = Data.Slides != null && Data.Slides.Count > 0 ? Data.GetSlideAt(s) : s * count;
            }
            // The cap keeps fraction 1 on the last frame instead of one past it: 4 becomes 3.999,
            // which floors to 3.
            frame = Math.Min(frame, count - 0.001f);
            // The offset is subtracted for a reversed range. Example: start 5, end 2 and offset
            // 1.5 give 3.5, shown as frame 3.
            FractionalFrame = m_startFrame + (m_endFrame >= m_startFrame ? frame : -frame);
        }

        /// <summary>
        /// Scale from the data: StartScale to EndScale (and per axis) over the animation.
        /// </summary>
        protected void UpdateScale(float elapsedSeconds)
        {
            ref readonly var d = ref D;
            float f = d.PingPongScale ? PingPong(Fraction, d.PhaseOffsetScale) : Fraction;
            // Each scale is only replaced when its Start or End value is non-zero; otherwise it
            // keeps the value set in Init.
            if (d.StartScale != 0f || d.EndScale != 0f) m_dataScale = MathHelper.Lerp(d.StartScale, d.EndScale, f);
            if (d.StartScaleX != 0f || d.EndScaleX != 0f) ScaleVector.X = MathHelper.Lerp(d.StartScaleX, d.EndScaleX, f);
            if (d.StartScaleY != 0f || d.EndScaleY != 0f) ScaleVector.Y = MathHelper.Lerp(d.StartScaleY, d.EndScaleY, f);
            // The body is updated here as part of the scale step.
            OwnBody.Update(elapsedSeconds);
        }

        /// <summary>
        /// Spin (RotationSpeed) turns the sprite; AngleChangeSpeed turns the heading it moves in.
        /// </summary>
        protected void UpdateRotation(float elapsedSeconds)
        {
            m_rotation += m_rotationSpeed * elapsedSeconds;
            OwnBody.AddAngle(m_angleChangeSpeed * elapsedSeconds);
            // The acceleration changes the turn speed after this frame's turn, so it takes effect
            // from the next frame.
            m_angleChangeSpeed += D.AngleChangeAcceleration * elapsedSeconds;
        }

        /// <summary>
        /// Velocity along the heading with acceleration, upward velocity with gravity; dies on
        /// touchdown if the data says so.
        /// </summary>
        protected void UpdateTranslation(float elapsedSeconds)
        {
            // When the entity carries Speed and Acceleration, its systems move the animation
            // instead.
            if (!m_speedFromEntity)
            {
                if (m_velocity != 0f)
                {
                    // The movement goes along the current heading. An attached animation moves its
                    // attach offset instead of its own location.
                    ShiftLocation(Functions.CalcUnitVector(GetAngle()) * m_velocity * elapsedSeconds);
                }
                m_velocity += D.Acceleration * elapsedSeconds;
            }
            if (!m_zFromEntity && (m_upwardVelocity != 0f || D.Gravity != 0f))
            {
                float oldZ = BaseZLocation;
                SetZLocation(BaseZLocation + m_upwardVelocity * elapsedSeconds);
                m_upwardVelocity -= D.Gravity * elapsedSeconds;
                // Only a crossing from above zero to zero or below counts, so an animation that
                // starts on the ground does not die at once.
                if (D.DieOnTouchdown && oldZ > 0f && BaseZLocation <= 0f) Cancel();
            }
        }

        protected void UpdateShake(float elapsedSeconds)
        {
            if (m_shake == null) return;
            m_shake.Update(elapsedSeconds);
            // A finished shake is disposed so GetShakeOffset returns zero.
            if (m_shake.isDone()) StopShaking();
        }

        /// <summary>
        /// Colour from the data: base colour and alpha, blended from the Start to the End values.
        /// </summary>
        protected void UpdateColor(float elapsedSeconds)
        {
            ref readonly var d = ref D;
            float f = d.PingPongColor ? PingPong(Fraction, d.PhaseOffsetColor) : Fraction;
            // The data's Color is the base; each channel is replaced when its Start or End value
            // is non-zero.
            Vector4 c = d.Color.ToVector4();
            if (d.StartRed != 0f || d.EndRed != 0f) c.X = MathHelper.Lerp(d.StartRed, d.EndRed, f);
            if (d.StartGreen != 0f || d.EndGreen != 0f) c.Y = MathHelper.Lerp(d.StartGreen, d.EndGreen, f);
            if (d.StartBlue != 0f || d.EndBlue != 0f) c.Z = MathHelper.Lerp(d.StartBlue, d.EndBlue, f);
            // Alpha is multiplied, either by the lerp or by the alpha picked in Init. Example:
            // alpha 1, StartAlpha 1, EndAlpha 0 and f 0.25 give 0.75.
            c.W *= d.StartAlpha != 0f || d.EndAlpha != 0f ? MathHelper.Lerp(d.StartAlpha, d.EndAlpha, f) : m_alpha;
            m_dataColor = new Color(c);
        }

        protected void UpdateVfx(float elapsedSeconds)
        {
            UpdateVfxTimeInterval(elapsedSeconds);
            UpdateVfxDistanceInterval();
        }

        /// <summary>
        /// Spawns the data's VisualFx every VisualFxIntervalMin..Max seconds.
        /// </summary>
        public void UpdateVfxTimeInterval(float elapsedSeconds)
        {
            if (string.IsNullOrEmpty(D.VisualFx) || D.VisualFxIntervalMax <= 0f) return;
            m_vfxTimer -= elapsedSeconds;
            if (m_vfxTimer > 0f) return;
            // Adding to the timer keeps the overshoot: -0.01 plus 0.5 gives 0.49. The 0.001 floor
            // keeps a zero interval from firing on every call; at most one spawn happens per call.
            m_vfxTimer += Math.Max(Rand(D.VisualFxIntervalMin, D.VisualFxIntervalMax), 0.001f);
            SpawnVfx();
        }

        /// <summary>
        /// Spawns the data's VisualFx each time the animation has moved VisualFxDistanceMin..Max.
        /// </summary>
        public void UpdateVfxDistanceInterval()
        {
            if (string.IsNullOrEmpty(D.VisualFx) || D.VisualFxDistanceMax <= 0f) return;
            Vector2 location = GetLocation();
            if (m_prevVfxLocation == null) m_prevVfxLocation = location;
            // A spawn happens once the animation is at least the rolled distance from where the
            // last spawn, or the first check, took place.
            if (Vector2.Distance(location, m_prevVfxLocation.Value) < m_vfxDistance) return;
            m_prevVfxLocation = location;
            m_vfxDistance = Rand(D.VisualFxDistanceMin, D.VisualFxDistanceMax);
            SpawnVfx();
        }

        private void SpawnVfx()
        {
            // VisualFxCap limits spawns per run (Loop and Restart reset the count), and
            // VisualFxFrameCap stops spawning after that frame.
            if (D.VisualFxCap > 0 && m_vfxCount >= D.VisualFxCap) return;
            if (D.VisualFxFrameCap > 0 && m_frame > D.VisualFxFrameCap) return;
            m_vfxCount++;
            float angle = D.VisualFxInheritAngle ? GetAngle() + D.VisualFxAngleOffset : D.VisualFxAngleOffset;
            // The spawn offset is rotated with the heading, so it stays in the same place relative
            // to the direction of travel.
            Vector2 location = GetLocation() + Functions.rotate(new Vector2(D.VisualFxOffsetX, D.VisualFxOffsetY), GetAngle());
            AnimationManager pool = m_pool ?? AnimationManager.World;
            // With KeepVisualFxAttached, the VFX is created on the same owner; otherwise it stays
            // where it was spawned.
            if (D.KeepVisualFxAttached && m_attachedTo != null) pool.Create(D.VisualFx, m_attachedTo, location, angle);
            else pool.Create(D.VisualFx, location, angle);
        }

        /// <summary>
        /// Every GhostInterval seconds a copy of the last drawn frame is kept and drawn fading out
        /// over GhostDuration.
        /// </summary>
        protected void UpdateGhosting(float elapsedSeconds)
        {
            // The list is walked backwards so RemoveAt does not skip the next entry. Each entry is
            // a struct pair, so it is replaced with its new age.
            for (int i = m_ghosts.Count - 1; i >= 0; i--)
            {
                float age = m_ghosts[i].Key + elapsedSeconds;
                if (age >= D.GhostDuration) m_ghosts.RemoveAt(i);
                else m_ghosts[i] = new KeyValuePair<float, Drawable>(age, m_ghosts[i].Value);
            }
            if (D.GhostInterval <= 0f || D.GhostDuration <= 0f || _prepped == 0) return;
            m_ghostTimer -= elapsedSeconds;
            if (m_ghostTimer > 0f) return;
            // Adding keeps the overshoot, so captures stay on the GhostInterval rhythm.
            m_ghostTimer += D.GhostInterval;
            // The copy drops its shader and extension index, so the ghost draws plainly and refers
            // to no DrawableExts entry.
            Drawable ghost = m_drawable;
            ghost.Shader = DrawManager.Shader.None;
            ghost.DrawableExtIndex = -1;
            m_ghosts.Add(new KeyValuePair<float, Drawable>(0f, ghost));
        }

        /// <summary>
        /// Starts the data's Sound once the frame reaches SoundAllowedAfterFrame; a suppressed
        /// animation stays silent unless its data has AllowSoundsSuppressed.
        /// </summary>
        private void UpdateSound()
        {
            // Nothing happens until a sound is pending and the frame has reached the allowed
            // frame.
            if (!m_soundPending || m_frame < D.SoundAllowedAfterFrame) return;
            m_soundPending = false;
            if (!SuppressSounds || D.AllowSoundsSuppressed) m_soundId = AudioManager.PlayCue3D(D.Sound, m_attachedTo);
        }

        /// <summary>
        /// Stops the sound this animation started (letting it fade out when the data says so).
        /// </summary>
        private void StopSound()
        {
            // When Data is already gone, the cue stops with no fade.
            if (m_soundId != 0) AudioManager.StopCue(m_soundId, Data != null ? D.StopSoundOnFinishFade : 0f);
            m_soundId = 0;
            m_soundPending = false;
        }

        public virtual bool IsFinished()
        {
            // Cancelling always ends the animation. With no duration, or while HoldLastFrame holds
            // and stopLooping has not been called, it never ends.
            if (m_canceled) return true;
            if (m_duration <= 0f || (D.HoldLastFrame && !m_stopLooping)) return false;
            return m_timeRemaining <= 0f;
        }

        public bool ShouldLoop() => D.Loop && !m_stopLooping;

        protected void Loop()
        {
            if (D.ReRandomizeOnLoop) setStartTimes();
            // The overshoot is carried into the next run: duration 2 with -0.1 s remaining gives
            // 1.9. An overshoot longer than a whole run (for example -3) restarts at the full 2.
            m_timeRemaining = m_timeRemaining + m_duration > 0f ? m_timeRemaining + m_duration : m_duration;
            m_fraction = -1f;
            m_vfxCount = 0;
            // The new time is pushed to the entity, since the systems would otherwise keep
            // counting from the old one.
            WriteTimes();
        }

        /// <summary>
        /// Each run after the first flashes (FlashSpeed blinks per second; once with
        /// FlashExpireAfterCycle) and, with ReplaySoundOnLoop, plays the sound again.
        /// </summary>
        protected virtual void OnLoop()
        {
            // A flasher is started on a loop only when none is running.
            if (D.FlashSpeed > 0f && m_flasher == null) StartFlashing();
            if (D.UnsuppressSoundsOnLoop) SuppressSounds = false;
            if (D.ReplaySoundOnLoop)
            {
                // The old cue is stopped before the new one starts, so loops do not stack sounds.
                StopSound();
                m_soundPending = D.Sound != null;
                UpdateSound();
            }
        }

        private void StartFlashing()
        {
            // With FlashExpireAfterCycle, the flasher expires after one cycle of 1/FlashSpeed
            // seconds (speed 4 gives 0.25 s); otherwise it gets float.MaxValue.
            m_flasher = FlasherFactory.create(Color.White, D.FlashSpeed, D.FlashExpireAfterCycle ? 1f / D.FlashSpeed : float.MaxValue);
        }

        public virtual void Restart()
        {
            // Cancel and stopLooping are always undone, but time and age are only reset when the
            // data has AllowRestart.
            m_canceled = m_stopLooping = false;
            m_vfxCount = 0;
            if (D.AllowRestart)
            {
                setStartTimes();
                m_timeRemaining = m_duration;
                m_age = 0f;
                WriteTimes();
            }
        }

        /// <summary>
        /// Ends the animation at its next update; it will not loop again.
        /// </summary>
        public void Cancel() => m_canceled = true;
        public void cancel() => Cancel();

        /// <summary>
        /// Lets a looping animation play to the end of its current run and finish.
        /// </summary>
        public void stopLooping() => m_stopLooping = true;

        public void TransferFrame(Animation other)
        {
            if (other == null) return;
            m_age = other.m_age;
            // The other animation's Fraction, which may be smoothed, becomes this animation's
            // remaining time. Example: duration 3 and other fraction 0.5 leave 1.5 s.
            m_timeRemaining = m_duration * (1f - other.Fraction);
            m_fraction = -1f;
            UpdateAdvancement(0f);
            WriteTimes();
        }

        public void advanceToFraction(float fraction)
        {
            // The fraction is clamped first, so 1.2 leaves 0 s remaining.
            m_timeRemaining = m_duration * (1f - MathHelper.Clamp(fraction, 0f, 1f));
            m_fraction = -1f;
            UpdateAdvancement(0f);
            WriteTimes();
        }

        /// <summary>
        /// For a backwards animation the last frame shown is the start frame.
        /// </summary>
        public bool IsOnLastFrame() => m_frame == (PlayBackwards ? m_startFrame : m_endFrame);
        public float GetDuration() => m_duration;

        public void StopFlashing()
        {
            m_flasher?.Dispose();
            m_flasher = null;
        }

        public void stopFlashing() => StopFlashing();
        public void stopRefracting() => m_refracter = null;

        private void StopShaking()
        {
            m_shake?.Dispose();
            m_shake = null;
        }

        /// <summary>
        /// Called by AnimationManager when the animation goes back to its pool.
        /// </summary>
        internal void Release()
        {
            // The child goes back to its pool before this animation's own state is cleared.
            if (ChildAnimation != null)
            {
                AnimationManager.ReleaseCustom(ChildAnimation);
                ChildAnimation = null;
            }
            StopFlashing();
            StopShaking();
            StopSound();
            m_ghosts.Clear();
            m_attachedTo = null;
            // The entity is destroyed before Entity is cleared, because EntityOwner reads Entity.
            // IsDisposed stays true until the next Init runs Defaults.
            EntityOwner?.DestroyEntity(Entity);
            Entity = Entity.Null;
            IsDisposed = true;
        }

        #endregion

        #region Entity

        /// <summary>
        /// Null when the entity is not alive, so WriteTimes, WriteTimeModifier, SetZLocation,
        /// Defaults and Release skip all entity work for an animation that has none.
        /// </summary>
        private EntityManager EntityOwner => EntityManager.IsAliveStatic(Entity) ? EntityManager.GetManager(Entity) : null;

        /// <summary>
        /// Gives the animation (and its child animations) an entity in manager holding the
        /// components the systems read: handle, times, height, and as the data asks the frame
        /// advance, play direction, slides, time modifier, upward velocity and gravity, speed.
        /// From then on the systems compute these and the cache systems copy them back.
        /// </summary>
        internal void CreateEntity(EntityManager manager)
        {
            // Children are given entities first, so ChildrenHaveEntities below can see them. Only
            // plain Animation children are included, not subclasses.
            if (ChildAnimation != null && ChildAnimation.GetType() == typeof(Animation)) ChildAnimation.CreateEntity(manager);
            ref readonly var d = ref D;
            int dir = m_endFrame >= m_startFrame ? 1 : -1;
            // This is the same condition as UpdateAdvancement's play-speed branch, so the system
            // takes over exactly the frames that branch would compute.
            m_framesFromPlaySpeed = (d.LoopFramesOnly || m_duration <= 0f) && m_fps > 0f;
            // Fraction mode is only used when the frame is linear in time. PingPong, SmoothStep
            // and slides keep the local UpdateAdvancement.
            m_framesFromFraction = !m_framesFromPlaySpeed && m_duration > 0f && !d.PingPong && !d.SmoothStep && (Data.Slides == null || Data.Slides.Count == 0);
            // Height moves to the entity only when it changes at all and every child in the chain
            // already has a live entity.
            m_zFromEntity = (m_upwardVelocity != 0f || d.Gravity != 0f) && ChildrenHaveEntities();
            m_speedFromEntity = m_velocity != 0f || d.Acceleration != 0f;
            // These three components are always present; the others are added only for the
            // features this animation uses.
            var types = new List<ComponentType> { typeof(AnimHandle), typeof(FENRELIX.TimeRemaining), typeof(ZLocation) };
            if (m_duration > 0f) types.AddRange(new ComponentType[] { typeof(Duration), typeof(AnimFraction) });
            if (m_timeModifierFraction < 1f) types.AddRange(new ComponentType[] { typeof(FENRELIX.TimeModifierFraction), typeof(ModifiedTime) });
            if (m_framesFromPlaySpeed || m_framesFromFraction) types.AddRange(new ComponentType[] { typeof(AnimFrame), typeof(FENRELIX.PlayBackwards) });
            if (m_framesFromPlaySpeed) types.AddRange(new ComponentType[] { typeof(DataPlaySpeed), typeof(FENRELIX.PlaySpeedMultiplier) });
            if (Data.Slides != null && Data.Slides.Count > 0) types.Add(typeof(SlideFrame));
            if (m_zFromEntity) types.AddRange(new ComponentType[] { typeof(UpwardVelocity), typeof(Gravity) });
            if (m_speedFromEntity) types.AddRange(new ComponentType[] { typeof(Speed), typeof(Acceleration) });
            Entity = manager.CreateEntity(types.ToArray());
            manager.SetComponentData(Entity, Handle);
            manager.SetComponentData(Entity, new ZLocation { Value = BaseZLocation });
            // The starting fraction uses the same formula as the Fraction getter, without
            // SmoothStep.
            if (m_duration > 0f) manager.SetComponentData(Entity, new AnimFraction { Value = MathHelper.Clamp(1f - m_timeRemaining / m_duration, 0f, 1f) });
            if (m_framesFromPlaySpeed || m_framesFromFraction)
            {
                // From the fraction the frame runs from StartFrame to one past EndFrame, as
                // UpdateAdvancement counts it.
                manager.SetComponentData(Entity, new AnimFrame { FractionalFrame = m_fractionalFrame, StartFrame = m_startFrame, EndFrame = m_framesFromFraction ? m_endFrame + dir : m_endFrame });
                manager.SetComponentData(Entity, new FENRELIX.PlayBackwards { Value = PlayBackwards });
            }
            if (m_framesFromPlaySpeed) manager.SetComponentData(Entity, new FENRELIX.PlaySpeedMultiplier { Value = PlaySpeedMultiplier });
            // The slide component holds the current frame and the data's frame count.
            if (Data.Slides != null && Data.Slides.Count > 0) manager.SetComponentData(Entity, new SlideFrame { Current = m_frame, Count = Data.FrameCount });
            if (m_zFromEntity)
            {
                manager.SetComponentData(Entity, new UpwardVelocity { Value = m_upwardVelocity });
                manager.SetComponentData(Entity, new Gravity { Value = d.Gravity });
            }
            if (m_speedFromEntity)
            {
                manager.SetComponentData(Entity, new Speed { Value = m_velocity });
                manager.SetComponentData(Entity, new Acceleration { Value = d.Acceleration });
            }
            // The time modifier is written before the times, and both run after the entity exists
            // so EntityOwner can find it.
            WriteTimeModifier();
            WriteTimes();
        }

        /// <summary>
        /// UpwardVelocitySystem raises the whole child chain with the animation, so every child
        /// needs an entity for the height to move there.
        /// </summary>
        private bool ChildrenHaveEntities()
        {
            // The whole chain is walked, not just the first child.
            for (Animation child = ChildAnimation; child != null; child = child.ChildAnimation)
            {
                if (!EntityManager.IsAliveStatic(child.Entity)) return false;
            }
            return true;
        }

        /// <summary>
        /// Hands the times and frame set here (start, loop, restart, jumps) to the entity.
        /// </summary>
        private void WriteTimes()
        {
            EntityManager manager = EntityOwner;
            if (manager == null) return;
            manager.SetComponentData(Entity, new FENRELIX.TimeRemaining { Value = m_timeRemaining });
            // Duration is only written when the entity was created with it, which CreateEntity
            // does only for a positive duration.
            if (manager.HasComponent(Entity, typeof(Duration))) manager.SetComponentData(Entity, new Duration { Value = m_duration });
            if (m_framesFromPlaySpeed)
            {
                // The speed is signed, negative for a reversed range, so the system counts toward
                // EndFrame.
                manager.SetComponentData(Entity, new DataPlaySpeed { Value = m_endFrame >= m_startFrame ? m_fps : -m_fps });
                // The component is a struct, so it is read, changed and written back as a whole.
                AnimFrame frame = manager.GetComponentData<AnimFrame>(Entity);
                frame.FractionalFrame = m_fractionalFrame;
                manager.SetComponentData(Entity, frame);
            }
        }

        /// <summary>
        /// A fraction below 1 lets the entity's time follow less of the world's slow motion.
        /// </summary>
        private void WriteTimeModifier()
        {
            EntityManager manager = EntityOwner;
            // Nothing is written when the fraction is 1 or more and the entity never had the
            // component, so unmodified animations stay without it. The value is clamped to 1.
            if (manager == null || (m_timeModifierFraction >= 1f && !manager.HasComponent(Entity, typeof(FENRELIX.TimeModifierFraction)))) return;
            manager.SetComponentData(Entity, new FENRELIX.TimeModifierFraction { Value = Math.Min(m_timeModifierFraction, 1f) });
            // A ModifiedTime is set only when the entity has none.
            if (!manager.HasComponent(Entity, typeof(ModifiedTime))) manager.SetComponentData(Entity, new ModifiedTime());
        }

        /// <summary>
        /// PlaySpeedUpdateSystem counts frames on without end; looping frames go round between
        /// StartFrame and EndFrame.
        /// </summary>
        private void WrapFrame()
        {
            // Example: start 0, end 3, frame 5.2 gives offset 5.2, wrapped to 1.2. An offset of
            // -0.5 wraps to (-0.5 % 4 + 4) % 4 = 3.5. Reversed: start 5, end 2, frame 0.6 gives
            // 4.4, wrapped to 0.4, so frame 4.6.
            int count = Math.Abs(m_endFrame - m_startFrame) + 1;
            int dir = m_endFrame >= m_startFrame ? 1 : -1;
            float frame = (m_fractionalFrame - m_startFrame) * dir;
            // A frame already in range is left alone and nothing is written to the entity.
            if (frame >= 0f && frame < count) return;
            frame = (frame % count + count) % count;
            FractionalFrame = m_startFrame + dir * Math.Min(frame, count - 0.001f);
            // The wrapped frame is pushed back so the system keeps counting from inside the range.
            WriteTimes();
        }

        #endregion

        #region Setters

        public void SetLocation(Vector2 location, bool includeChild = false)
        {
            // m_location is only used while the animation does not follow an owner's location.
            m_location = location;
            if (includeChild && ChildAnimation != null) ChildAnimation.SetLocation(location, true);
        }

        public void setLocation(Vector2 location) => SetLocation(location);

        public void ShiftLocation(Vector2 shift)
        {
            // While attached, the shift goes into the attach offset, which GetLocation adds to the
            // owner's location.
            if (m_attachedTo != null) m_attachOffset += shift;
            else m_location += shift;
        }

        public void SetZLocation(float z, bool includeChild = false)
        {
            BaseZLocation = z;
            // The entity's ZLocation is kept in step, because the systems read the height from
            // there.
            EntityOwner?.SetComponentData(Entity, new ZLocation { Value = z });
            if (includeChild && ChildAnimation != null) ChildAnimation.SetZLocation(z, true);
        }

        public void setZLocation(float z) => SetZLocation(z);
        public void SetOffsetZ(float offsetZ) => m_offsetZ = offsetZ;
        public void SetAttachOffset(Vector2 offset) => m_attachOffset = offset;
        public void SetAngle(float angle) => OwnBody.SetAngle(angle);
        public void setAngle(float angle) => SetAngle(angle);
        public void SetScale(float scale) => m_scale = scale;
        public void setScale(float scale) => SetScale(scale);

        /// <summary>
        /// Scales the sprite so its ScaleRadius covers radius.
        /// </summary>
        public void SetRadius(float radius) => m_scale = D.ScaleRadius > 0f ? radius / D.ScaleRadius : 1f;

        /// <summary>
        /// The tint the animation is drawn with (the owner's colour), and the owner's flasher to
        /// show when the animation has none of its own.
        /// </summary>
        public void SetColor(Color color, Flasher ownerFlasher = null)
        {
            // The owner flasher is replaced too, and is cleared when none is passed.
            m_color = color;
            m_ownerFlasher = ownerFlasher;
        }

        /// <summary>
        /// Unlike SetColor, this leaves the owner flasher as it is.
        /// </summary>
        public void setColor(Color color) => m_color = color;
        public void SetDrawColorMultiplier(Color color) => m_drawColorMultiplier = color;

        public void SetParallax(float parallax, bool includeChild = false)
        {
            m_parallax = parallax;
            if (includeChild && ChildAnimation != null) ChildAnimation.SetParallax(parallax, true);
        }

        public void setParallax(float parallax) => SetParallax(parallax);
        public void setSpriteEffects(SpriteEffects spriteEffects) => m_spriteEffects = spriteEffects;

        /// <summary>
        /// Inverts mirroring: a mirrored animation then faces the other way.
        /// </summary>
        public void SetInversion(bool inverted) => m_inverted = inverted;
        public void setMeshType(RenderMeshType meshType) => m_meshType = meshType;
        public void SetMaterial(Material material) => _material = material;
        public void useScreenLocation() => UseScreenLocation = true;

        #endregion

        #region Getters

        public string getName() => Data?.Name;
        public string GetFilePath() => Data.FilePath;
        public MapThingGroupId GetGroupName() => GroupName;
        /// <summary>
        /// Any behaviour other than Ignore counts as following.
        /// </summary>
        private bool Follows(FromOwnerBehavior behavior) => m_attachedTo != null && behavior != FromOwnerBehavior.Ignore;

        public Vector2 GetLocation()
        {
            return Follows(D.LocationFromOwner) ? m_attachedTo.getLocation() + m_attachOffset : m_location;
        }

        public float GetZLocation()
        {
            float z = BaseZLocation + m_offsetZ + D.OffsetZ;
            // Height is the base plus m_offsetZ plus the data's OffsetZ, plus the owner's height
            // when the data follows it.
            return Follows(D.LocationZFromOwner) ? z + m_attachedTo.getZLocation() : z;
        }

        /// <summary>
        /// Heading: the owner's angle when the data takes it, else the animation's own.
        /// </summary>
        public float GetAngle()
        {
            // Only Take uses the owner's angle, unlike location and height, where any value other
            // than Ignore follows.
            float angle = m_attachedTo != null && D.AngleFromOwner == FromOwnerBehavior.Take ? m_attachedTo.getAngle() : OwnBody.Angle;
            if (D.StartAngle != 0f || D.EndAngle != 0f)
            {
                // The data's angle sweep is added over the run, ping-ponged when the data says so.
                angle += MathHelper.Lerp(D.StartAngle, D.EndAngle, D.PingPongAngle ? PingPong(Fraction, D.PhaseOffsetAngle) : Fraction);
            }
            // The body's AngleModifier is added last, on top of either source.
            return angle + OwnBody.AngleModifier;
        }

        /// <summary>
        /// The drawn angle adds the sprite's spin to the heading, so spinning does not change the
        /// direction of travel.
        /// </summary>
        public float GetDrawAngle() => GetAngle() + m_rotation;
        public float GetScale() => m_scale * m_dataScale;

        public float GetDrawScale(bool useParentScale = false)
        {
            float scale = GetScale() * OwnBody.Scale * OwnBody.ScaleModifier;
            // The owner body's scale multiplies in when the caller or the data asks for it.
            if ((useParentScale || D.UseParentScale) && AttachedBody != null) scale *= AttachedBody.Scale;
            return scale;
        }

        public Vector2 GetDrawScaleVector()
        {
            // These per-axis factors are kept apart from the uniform GetDrawScale.
            return ScaleVector * OwnBody.ScaleVector * new Vector2(OwnBody.ScaleXModifier, OwnBody.ScaleYModifier);
        }

        /// <summary>
        /// The attached body's squash values are used when there is one, else the animation's own.
        /// </summary>
        public float GetSquashStretchAngle() => (AttachedBody ?? OwnBody).SquashStretchAngle;
        public float GetSquashStretchScale() => (AttachedBody ?? OwnBody).SquashStretchScale;

        public float GetParallaxAmount()
        {
            // The owner's parallax is used when UseAttachedParallax is set and there is an owner.
            return D.UseAttachedParallax && m_attachedTo != null ? m_attachedTo.GetParallaxAmount() : m_parallax;
        }

        public Vector2 GetShakeOffset() => m_shake != null ? m_shake.Offset : Vector2.Zero;

        /// <summary>
        /// How far the sprite is raised on screen by its height.
        /// </summary>
        public float GetYShift() => -Functions.CalcZShift(GetZLocation());
        /// <summary>
        /// Gives the same value as GetYShift.
        /// </summary>
        public float GetDrawLocRelOffsetY() => -Functions.CalcZShift(GetZLocation());

        /// <summary>
        /// Where the sprite is drawn for an animation at location: plus the scaled offset
        /// (mirrored with the sprite when the data says so) and the shake.
        /// </summary>
        public Vector2 GetDrawLocation(Vector2 location, float parallax = 1f)
        {
            // The offset grows with the draw scale and flips sideways with a mirrored sprite when
            // FlipOffset is set.
            Vector2 offset = Offset * GetDrawScale();
            if (D.FlipOffset && ShouldMirror()) offset.X = -offset.X;
            return location + offset + GetShakeOffset();
        }

        public bool GetDrawUseScreenLocation() => UseScreenLocation;
        public RenderMeshType GetDrawMeshType() => m_meshType;

        /// <summary>
        /// The ambient light the sprite takes: the data's or set material's, else the body's
        /// (below zero: the material default).
        /// </summary>
        public float GetDrawMaterial()
        {
            // The data's material wins over one set through SetMaterial.
            Material material = Data.Material ?? _material;
            return material != null ? material.Ambient : OwnBody.Ambient;
        }

        /// <summary>
        /// Faces left when the data mirrors and the heading points left (the other way when
        /// inverted).
        /// </summary>
        public bool ShouldMirror()
        {
            if (!D.Mirror) return false;
            // The heading points left when its cosine is negative, meaning between a quarter and
            // three quarters of a turn.
            bool left = Math.Cos(GetAngle()) < 0;
            // Example: heading left with neither inversion gives true != false, so the sprite
            // mirrors. MirrorInverted and m_inverted both set cancel each other out.
            return left != (D.MirrorInverted != m_inverted);
        }

        public SpriteEffects GetDrawSpriteEffects()
        {
            // Flips are combined with XOR, so the same flip from two sources cancels out.
            SpriteEffects effects = m_spriteEffects ^ OwnBody.Flips;
            if (D.UseAttachedSpriteEffects && AttachedBody != null) effects ^= AttachedBody.Flips;
            return ShouldMirror() ? effects ^ SpriteEffects.FlipHorizontally : effects;
        }

        public Color GetDrawColor()
        {
            if (IsInvisible) return Color.Transparent;
            // The caller's tint, the data colour, the body's base and modifier colours and the
            // multiplier are multiplied together.
            Color color = Functions.MultiplyColors(m_color, m_dataColor);
            color = Functions.MultiplyColors(color, Functions.MultiplyColors(OwnBody.BaseColor, OwnBody.ColorModifier));
            return Functions.MultiplyColors(color, m_drawColorMultiplier);
        }

        public Flasher GetDrawFlasher()
        {
            // The animation's own flasher comes first, then the owner's flasher, then the attached
            // thing's flasher when the data allows it.
            if (m_flasher != null) return m_flasher;
            if (m_ownerFlasher != null) return m_ownerFlasher;
            return D.UseAttachedFlasher ? m_attachedTo?.Flasher : null;
        }

        public float GetDesaturation() => MathHelper.Lerp(D.DesaturationStart, D.DesaturationEnd, Fraction);
        public Vector3 GetHsv() => OwnBody.Hsv + new Vector3(D.Hue, D.Saturation, D.Value);
        public bool ShouldAddColor() => D.AddColor;

        /// <summary>
        /// The whole frame texture is drawn; frames are separate textures.
        /// </summary>
        public Rectangle? GetSourceRectangle() => null;

        public virtual TextureHandle GetTexture()
        {
            // The frame is clamped to the array, so an out-of-range m_frame shows the nearest end.
            return m_frames.Length > 0 ? m_frames[Math.Max(0, Math.Min(m_frame, m_frames.Length - 1))] : m_texture;
        }

        public virtual TextureHandle GetFirstFrameTexture()
        {
            return m_frames.Length > 0 ? m_frames[Math.Max(0, Math.Min(m_startFrame, m_frames.Length - 1))] : m_texture;
        }

        public TextureHandle getFirstFrameTexture() => GetFirstFrameTexture();

        /// <summary>
        /// Loads the frame textures and picks the frame range (EndFrame 0 = the last frame).
        /// </summary>
        public virtual void LoadContent()
        {
            int count = Data.FrameCount;
            m_frames = new TextureHandle[count];
            for (int i = 0; i < count; i++)
            {
                // Frame names are numbered from 1 while indices start at 0.
                m_frames[i] = AssetManager.GetTexture(Data.getFrameName(i + 1), Data.Name, !IsInvisible);
            }
            m_texture = m_frames[0];
            // Example: FrameCount 10 with EndFrame 0 or 15 both give end 9; StartFrame is clamped
            // the same way.
            m_startFrame = Math.Max(0, Math.Min(D.StartFrame, count - 1));
            m_endFrame = D.EndFrame > 0 ? Math.Max(0, Math.Min(D.EndFrame, count - 1)) : count - 1;
            m_frame = m_startFrame;
        }

        /// <summary>
        /// The texture's size at the location less the origin, unscaled and unrotated.
        /// </summary>
        public virtual Rectangle GetUnscaledArea()
        {
            TextureHandle texture = GetTexture();
            if (texture.IsNull) return Rectangle.Empty;
            // This uses m_location directly, not GetLocation, so an attached animation's owner is
            // not included.
            return new Rectangle((int)(m_location.X - Origin.X + Offset.X), (int)(m_location.Y - Origin.Y + Offset.Y), texture.Width, texture.Height);
        }

        /// <summary>
        /// Screen-space box of the drawn sprite around location: scaled, squashed and grown to hold
        /// the rotated sprite.
        /// </summary>
        public virtual Rectangle GetDrawBounds(Vector2 location = default(Vector2), float zLocation = 0f, float parallax = 1f)
        {
            TextureHandle texture = GetTexture();
            if (texture.IsNull) return Rectangle.Empty;
            location = GetDrawLocation(location, parallax);
            // The box is raised by the height's screen shift times the parallax.
            location.Y -= Functions.CalcZShift(zLocation) * parallax;
            Vector2 scale = GetDrawScaleVector() * GetDrawScale();
            // The origin is scaled with the sprite, so the box stays anchored where the sprite is
            // drawn.
            location -= Origin * scale;
            var rect = new Rectangle((int)location.X, (int)location.Y, (int)(texture.Width * scale.X), (int)(texture.Height * scale.Y));
            if (GetSquashStretchScale() > 1f)
            {
                rect = Functions.SquashAndStretchRectangle(GetSquashStretchScale(), GetSquashStretchAngle(), GetDrawLocRelOffsetY(), ref rect);
            }
            float rotation = GetDrawAngle();
            // The box grows to hold the rotated sprite. Example: 100 by 20 turned a quarter turn
            // has half extents 10 and 50, giving 20 by 100.
            if (rotation != 0f)
            {
                float cos = Math.Abs((float)Math.Cos(rotation));
                float sin = Math.Abs((float)Math.Sin(rotation));
                float halfWidth = rect.Width * 0.5f;
                float halfHeight = rect.Height * 0.5f;
                rect = Functions.GetBoundingRectangle(rect.Center.ToVector2(), cos * halfWidth + sin * halfHeight, sin * halfWidth + cos * halfHeight);
            }
            return rect;
        }

        public Rectangle GetDrawBounds(float parallax) => GetDrawBounds(GetLocation(), 0f, parallax);
        /// <summary>
        /// SortScoreSystem uses this box, which includes the height and the parallax, as the node's
        /// DrawArea.
        /// </summary>
        public Rectangle GetSortDrawBounds() => GetDrawBounds(GetLocation(), GetZLocation(), GetParallaxAmount());
        public Rectangle getScreenArea() => GetSortDrawBounds();

        public Bounds Bounds
        {
            get
            {
                Vector2 location = GetLocation();
                // The bounds are taken at the current location and full height.
                return Bounds.FromLocation(ref location, GetZLocation());
            }
        }

        /// <summary>
        /// The Y is cut to an int. SortScoreSystem itself reads GetLocation().Y as a float for
        /// animations.
        /// </summary>
        public int SecondarySortKey => (int)GetLocation().Y;

        /// <summary>
        /// Draw order within a layer: lower on screen and higher up draws later.
        /// </summary>
        public void UpdateSortScore()
        {
            // Bits from 40 up hold the layer, bits 10 to 39 hold Y plus 2^20, and bits 0 to 9 hold
            // Z plus 512 clamped to 0..1023. Example: layer 2, Y 100, Z 0 give (2 << 40) |
            // (1048676 << 10) | 512. The layer outranks Y, and Y outranks Z.
            ulong y = (ulong)Math.Max(0, (long)(GetLocation().Y + (1 << 20)));
            ulong z = (ulong)MathHelper.Clamp(GetZLocation() + 512, 0, 1023);
            SortScore = new SortScore { Value = ((ulong)DrawLayer << 40) | (y << 10) | z };
        }

        /// <summary>
        /// The comparison is only on the packed score built by UpdateSortScore, so that must have
        /// run for both components.
        /// </summary>
        public int CompareTo(IRenderComponent other) => SortScore.Value.CompareTo(other.SortScore.Value);

        #endregion

        #region Draw

        /// <summary>
        /// Fills the drawable from the animation's current state; SubmitDraw then records it.
        /// </summary>
        public virtual void PrepDraw()
        {
            // The counter is increased with an atomic increment.
            Interlocked.Increment(ref _prepped);
            float drawScale = GetDrawScale();
            m_prevDrawLocation.XY = GetLocation();
            m_prevDrawLocation.Z = GetZLocation();
            // Screen-space animations add the offset, shake and height shift here; an unattached
            // one also adds its attach offset. World animations go through GetDrawLocation
            // instead.
            if (UseScreenLocation)
            {
                Vector2 offset = Offset * drawScale + GetShakeOffset();
                if (m_attachedTo == null) offset += m_attachOffset;
                m_prevDrawLocation.XY += offset;
                m_prevDrawLocation.Y += GetYShift();
            }
            else
            {
                m_prevDrawLocation.XY = GetDrawLocation(m_prevDrawLocation.XY, 1f);
            }
            // The drawable is fetched or reset before every field is written.
            DrawManager.getOrResetDrawable(ref m_drawable);
            m_drawable.Texture = GetTexture();
            m_drawable.Location = m_prevDrawLocation.XY;
            m_drawable.LocationZ = m_prevDrawLocation.Z;
            m_drawable.Origin = Origin;
            m_drawable.SourceRectangle = m_sourceRectangle;
            m_drawable.ScaleVector = GetDrawScaleVector() * drawScale;
            m_drawable.PostRotateScaleVector = new Vector2(D.PostRotateScaleX, D.PostRotateScaleY);
            m_drawable.Rotation = GetDrawAngle();
            m_drawable.RotationZ = m_rotationZ;
            m_drawable.SquashStretchAngle = GetSquashStretchAngle();
            m_drawable.SquashStretchScale = GetSquashStretchScale();
            m_drawable.IsometricSkew = D.IsometricSkew;
            m_drawable.SpriteEffect = GetDrawSpriteEffects();
            m_drawable.YOffset = GetDrawLocRelOffsetY();
            m_drawable.MeshType = m_meshType;
            m_drawable.Material = Data.Material ?? _material;
            m_drawable.Ambient = OwnBody.Ambient;
            m_drawable.ScreenSpace = UseScreenLocation;
            // Screen-space drawing ignores parallax.
            m_drawable.Parallax = UseScreenLocation ? 1f : GetParallaxAmount();
            m_drawable.Color = GetDrawColor();
            m_drawable.Hsv = GetHsv();
            Flasher flasher = GetDrawFlasher();
            float desaturation = GetDesaturation();
            // One shader applies, in this order of priority.
            if (m_colorMasker != null)
            {
                // SetShader reserves a DrawableExts slot. Only the color mask, dissolve, refract
                // and flasher shaders use one.
                int ext = SetShader(DrawManager.Shader.ColorMask);
                RenderCommands.DrawableExts[ext].ReplaceHue = m_colorMasker.Hue;
                RenderCommands.DrawableExts[ext].ReplaceHue2 = m_colorMasker.Hue2;
                RenderCommands.DrawableExts[ext].SaturationAddition = m_colorMasker.SaturationAddition;
                RenderCommands.DrawableExts[ext].SaturationAddition2 = m_colorMasker.SaturationAddition2;
                RenderCommands.DrawableExts[ext].ValueAddition = m_colorMasker.ValueAddition;
                RenderCommands.DrawableExts[ext].ValueAddition2 = m_colorMasker.ValueAddition2;
                RenderCommands.DrawableExts[ext].BrightnessAdd = BrightnessAdd;
                RenderCommands.DrawableExts[ext].EmissiveLight = m_colorMasker.EmissiveLighting;
            }
            else if (m_dissolver != null && !m_dissolver.hasExpired())
            {
                RenderCommands.DrawableExts[SetShader(DrawManager.Shader.Dissolve)].Fraction = m_dissolver.getFraction();
            }
            else if (m_refracter != null && !m_refracter.hasExpired())
            {
                RenderCommands.DrawableExts[SetShader(DrawManager.Shader.Refract)].DisplacementScroll = m_refracter.getOffset();
            }
            else if (flasher != null && !flasher.hasExpired())
            {
                int ext = SetShader(ShouldAddColor() ? DrawManager.Shader.FlasherAddColor : DrawManager.Shader.Flasher);
                RenderCommands.DrawableExts[ext].LerpColor = flasher.getFlashedOpacityColor();
            }
            else if (desaturation > 0f)
            {
                // The desaturation amount lowers the opacity: 0.3 gives 0.7.
                m_drawable.Shader = DrawManager.Shader.Desaturate;
                m_drawable.Color = m_drawable.Color.setOpacity(1f - desaturation);
            }
            else if (ShouldAddColor())
            {
                m_drawable.Shader = DrawManager.Shader.AddColor;
            }
            else if (!MaskedTexture.IsNull)
            {
                m_drawable.Shader = DrawManager.Shader.AlphaMask;
                m_drawable.Data = TextureHandleManager.Get(MaskedTexture);
            }
            else if (IsLight)
            {
                m_drawable.Shader = LightType == LightType.LightAndShadow ? DrawManager.Shader.LightAndShadow : DrawManager.Shader.Light;
            }
            // The child is prepared right after, so the child call in SubmitDraw finds prepared
            // data.
            ChildAnimation?.PrepDraw();
        }

        private int SetShader(DrawManager.Shader shader)
        {
            // The shader and a fresh extension index are stored on the drawable, and the index is
            // returned so the caller can fill that slot.
            m_drawable.Shader = shader;
            m_drawable.DrawableExtIndex = DrawManager.GetDrawableExtIndex();
            return m_drawable.DrawableExtIndex;
        }

        protected void AssertPrepped()
        {
            // _prepped is only zeroed by Defaults, so this passes once PrepDraw has run at least
            // once since Init.
            System.Diagnostics.Debug.Assert(_prepped > 0, "PrepDraw must run before SubmitDraw: " + DebugName);
        }

        /// <summary>
        /// Records the prepared drawable (after its fading ghosts) and the child's, at sort depth w.
        /// </summary>
        public virtual void SubmitDraw(SpriteBatch spriteBatch, float w)
        {
            AssertPrepped();
            // Ghosts are recorded before the animation at the same depth w, so the animation is
            // submitted after its trail.
            foreach (KeyValuePair<float, Drawable> pair in m_ghosts)
            {
                Drawable ghost = pair.Value;
                ghost.W = w;
                // Ghosts fade with age. Example: alpha 255, age 0.25 and GhostDuration 1 give 0.75
                // opacity.
                ghost.Color = ghost.Color.setOpacity(ghost.Color.A / 255f * (1f - pair.Key / D.GhostDuration));
                DrawManager.Draw(spriteBatch, ref ghost);
            }
            m_drawable.W = w;
            DrawManager.Draw(spriteBatch, ref m_drawable);
            ChildAnimation?.SubmitDraw(spriteBatch, w);
        }

        /// <summary>
        /// Passes a null SpriteBatch to DrawManager.Draw.
        /// </summary>
        public virtual void SubmitDraw(float w) => SubmitDraw(null, w);

        /// <summary>
        /// Draws only this animation, not its child.
        /// </summary>
        public virtual void SubmitDrawBottomOnly(SpriteBatch spriteBatch, float w)
        {
            AssertPrepped();
            m_drawable.W = w;
            DrawManager.Draw(spriteBatch, ref m_drawable);
        }

        public virtual void SubmitDrawBottomOnly(float w) => SubmitDrawBottomOnly(null, w);

        public void Draw(SpriteBatch spriteBatch, float w = 0f)
        {
            // Prepares and submits in one call, keeping the order that AssertPrepped requires.
            PrepDraw();
            SubmitDraw(spriteBatch, w);
        }

        #endregion

        /// <summary>
        /// When max is not above min, min is returned without a random call: Rand(3, 3) gives 3 and
        /// Rand(5, 2) gives 5.
        /// </summary>
        private static float Rand(float min, float max) => max > min ? RandomMath.RandomFloat(min, max) : min;

        /// <summary>
        /// 0 to 1 and back over one run, starting at phaseOffset.
        /// </summary>
        private static float PingPong(float fraction, float phaseOffset)
        {
            // Example: fraction 0.8 with phase 0.5 wraps to 0.3, giving 1 - |0.6 - 1| = 0.6.
            float f = Functions.wrap(fraction + phaseOffset, 0f, 1f);
            return 1f - Math.Abs(2f * f - 1f);
        }

        public override string ToString()
        {
            // The owner is added to the text only when the animation is attached.
            return "Animation " + DebugName + (m_attachedTo != null ? ", " + m_attachedTo : string.Empty);
        }
    }
}
