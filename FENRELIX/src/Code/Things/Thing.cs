/*
 * Models a world object whose state is reset by Setup, filled from its ThingData and MapThing by
 * Init, advanced once per frame by Update, and drawn through PrepDraw followed by SubmitDraw. The
 * constructors create the body and text components and call Setup, but they never call Init, so
 * scale, colour, animation, collision shape, tallness and occluder only exist once Init has run.
 * The location, angle and scale setters keep the collision Area and occluder shape in step and
 * flag the draw sort score as changed. A thing can ride on a carrier: AttachTo and Detach keep the
 * carrier's rider list and the rider's AttachedTo in pairs, and Update moves each rider to the
 * carrier's location plus its offset.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.Helpers;
using FENRELIX.Rendering;

namespace FENRELIX.Code.Things
{
    /// <summary>
    /// Base of everything placed in the world: a location and height, a body (angle, scale,
    /// colour, flips), a collision shape, an animation that draws it, optional components
    /// (physics, interaction, text, ...), group names and an attachment to another thing.
    /// Update runs UpdateSelf and then the animation; PrepDraw/SubmitDraw draw the animation and
    /// the front animations over it.
    /// </summary>
    public abstract class Thing : IRenderComponent, ITranslatable, IDisposable
    {
        /// <summary>
        /// Ids for things that do not come from a map thing start here, above any map id.
        /// </summary>
        private const int FIRST_RUNTIME_ID = 1 << 24;
        /// <summary>
        /// A static counter shared by every thing. Setup takes the next value and increments it for
        /// each thing without a map thing, including each pooled reuse, so a reused runtime thing
        /// gets a fresh id.
        /// </summary>
        private static int s_nextRuntimeId = FIRST_RUNTIME_ID;

        /// <summary>
        /// Set by Setup, either from the map thing's id or from the shared runtime counter.
        /// </summary>
        public int Id { get; protected set; }
        public MapThing m_mapThing;
        public ThingData m_thingData;
        public Animation m_animation;
        public float m_zLocation;
        protected Vector2 m_location;
        protected string m_name;
        protected string m_defaultGraphic;
        protected bool m_dead;
        /// <summary>
        /// SetAnimation sets this when a temporary animation should give way to the default
        /// graphic. OnAnimationFinished reads it, and setDefaultAnimation and Setup clear it.
        /// </summary>
        private bool m_revertToDefault;
        /// <summary>
        /// The collision shape, built by SetupGeometry. It is null until Init runs, so getArea and
        /// Bounds fall back to the bare location until then.
        /// </summary>
        private Area m_geometry;
        /// <summary>
        /// Extra animations drawn after the main one with the thing's transform. Each one is
        /// released through AnimationManager when it finishes, when it is cancelled by name, or
        /// when the thing is disposed.
        /// </summary>
        private readonly List<Animation> m_frontAnims = new List<Animation>();
        /// <summary>
        /// Holds each component at most once, because AddComponent skips nulls and duplicates.
        /// </summary>
        private readonly List<IThingComponent> m_components = new List<IThingComponent>();
        private readonly List<string> m_groupNames = new List<string>();
        private Flasher m_flasher;
        private bool m_desaturated;
        /// <summary>
        /// Factor applied to the alpha of the front animations in PrepDraw. At 1 they are exactly
        /// as opaque as the main animation.
        /// </summary>
        private float m_childOpacity = 1f;
        /// <summary>
        /// The offset from the carrier's location that an attached thing keeps. Update and
        /// ReelInAttachment both read it.
        /// </summary>
        private Vector2 m_attachOffset;
        /// <summary>
        /// This thing's riders. Each entry's AttachedTo points back to this thing, and Detach
        /// removes the entry again.
        /// </summary>
        private readonly List<Thing> m_attachedThings = new List<Thing>();

        public MapThing MapThing { get { return m_mapThing; } }
        public Animation Anim { get { return m_animation; } }
        /// <summary>
        /// Created once in the constructor; Setup resets it in place rather than replacing it.
        /// </summary>
        public BodyComponent Body { get; private set; }
        public PhysicsComponent Physics { get; private set; }
        public MagnetismComponent Magnetism { get; private set; }
        public MeteringComponent Metering { get; private set; }
        public ShakeComponent Shake { get; private set; }
        public VacuumComponent Vacuum { get; private set; }
        public WrapComponent Wrap { get; private set; }
        public TextComponent Text { get; private set; }
        public LightOccluderComponent Occluder { get; private set; }
        public Interact Interaction { get; protected set; }
        public Flasher Flasher { get { return m_flasher; } }

        /// <summary>
        /// Setup and ClearGridRecord clear this list; nothing in this class adds to it.
        /// </summary>
        public List<int> GridSquares { get; private set; }
        public DrawLayer DrawLayer { get; set; }
        public bool Visible { get; set; }
        public bool VisibleInPlanning { get; set; }
        public bool UseScreenLocation { get; set; }
        public bool IsDisposed { get; private set; }
        public float Parallax { get; set; }
        public float TimeModifierFraction { get; set; }
        /// <summary>
        /// Scales the elapsed time that Update hands to UpdateSelf, the body, the animations and
        /// the flasher. A value of 0.5 runs the thing at half speed.
        /// </summary>
        public float ElapsedTimeMultiplier { get; set; }
        public Color ColorMultiplier { get; set; }
        public float ColorMaskRatio { get; set; }
        public float ColorMaskEmissiveRatio { get; set; }
        public Material Material { get; set; }
        public bool DrawVfxOnTop { get; set; }
        public float Tallness { get; protected set; }
        public Thing AttachedTo { get; private set; }
        /// <summary>
        /// The last carrier, kept by Detach after the link is broken.
        /// </summary>
        public Thing PrevAttachedTo { get; private set; }
        public SortScore SortScore { get; set; }
        public Valvanix.DataDef.AnimationDataDef.SortMode SortMode { get; set; }

        protected Thing(Vector2 location) : this(location, null, null)
        {
        }

        protected Thing(Vector2 location, ThingData data, MapThing mapThing)
        {
            // GridSquares, Body and Text must exist before Setup runs, because Setup clears and
            // resets them.
            GridSquares = new List<int>();
            Body = new BodyComponent(this);
            Text = new TextComponent(this);
            // Body and Text go into the component list like any other component, so GetComponents
            // and HasComponent find them.
            AddComponent(Body);
            AddComponent(Text);
            // Init is not called here, so the body scale, animation and collision shape stay unset
            // until it runs.
            Setup(location, data, mapThing);
        }

        /// <summary>
        /// Puts the thing back to a fresh state for a location, data and map thing; pooled
        /// subclasses call it on reuse.
        /// </summary>
        protected void Setup(Vector2 location, ThingData data, MapThing mapThing)
        {
            IsDisposed = false;
            m_dead = false;
            m_location = location;
            m_zLocation = 0;
            m_thingData = data;
            m_mapThing = mapThing;
            // A map thing supplies its own id. Otherwise the shared counter hands out the next
            // runtime id, so the first runtime thing gets 16777216, the next 16777217, and so on.
            Id = mapThing != null ? mapThing.Id : s_nextRuntimeId++;
            // A null name makes GetName fall back to the default graphic and then to the class
            // name.
            m_name = mapThing != null ? mapThing.Name : null;
            DrawLayer = DrawLayer.GROUND;
            Visible = true;
            VisibleInPlanning = true;
            UseScreenLocation = false;
            Parallax = 1f;
            TimeModifierFraction = 1f;
            ElapsedTimeMultiplier = 1f;
            ColorMultiplier = Color.White;
            // The mask ratios and the material come from the data. Without data they become 0, 0
            // and null.
            ColorMaskRatio = data != null ? data.ColorMaskRatio : 0f;
            ColorMaskEmissiveRatio = data != null ? data.ColorMaskEmissiveRatio : 0f;
            Material = data != null ? data.Material : null;
            DrawVfxOnTop = false;
            Tallness = 0f;
            AttachedTo = null;
            PrevAttachedTo = null;
            SortMode = Valvanix.DataDef.AnimationDataDef.SortMode.Isometric;
            m_desaturated = false;
            m_childOpacity = 1f;
            m_revertToDefault = false;
            // Groups are cleared first, so a reused thing drops the groups of its earlier life
            // before the map thing's groups are added.
            m_groupNames.Clear();
            GridSquares.Clear();
            // The components are reset in place, so the same instances stay in m_components across
            // reuse.
            Body.Reset();
            Text.Reset();
            // Map thing values override the defaults set above: height offset, parallax,
            // visibility and group names.
            if (mapThing != null)
            {
                m_zLocation = mapThing.OffsetZ;
                Parallax = mapThing.ParallaxAmount;
                Visible = mapThing.Visible;
                ResetGroups(mapThing.GroupNames);
            }
        }

        /// <summary>
        /// Builds the parts that come from the data and map thing: body, animation, shape,
        /// interaction, metering and light occluder.
        /// </summary>
        protected void Init()
        {
            // Scale and angle are collected from the data and the map thing and applied to the
            // body once, further down.
            float scale = 1f;
            float angle = 0f;
            if (m_thingData != null)
            {
                // Averages Scale, MinScale and MaxScale through Functions.GetAverageValue. A zero
                // or negative result is replaced by 1, so the data cannot produce a collapsed or
                // mirrored scale.
                scale = Functions.GetAverageValue(m_thingData.Scale, m_thingData.MinScale, m_thingData.MaxScale);
                if (scale <= 0) scale = 1f;
                angle = m_thingData.StartAngle;
                // A default Color in the data counts as unset and becomes white.
                Body.SetColor(m_thingData.Color == default(Color) ? Color.White : m_thingData.Color);
                if (m_thingData.Interact != null) Interaction = new Interact(this, m_thingData.Interact);
                // A metering component is added only when the data lists at least one entry.
                if (m_thingData.Metering != null && m_thingData.Metering.Entries != null && m_thingData.Metering.Entries.Count > 0)
                {
                    AddComponent(new MeteringComponent(this, m_thingData.Metering));
                }
            }
            if (m_mapThing != null)
            {
                // The map scale multiplies the data scale: a data scale of 2 and a map scale of
                // 1.5 give 3.
                scale *= m_mapThing.Scale;
                // The map angle is in degrees and replaces the data's start angle unconditionally,
                // even when the map angle is 0.
                angle = MathHelper.ToRadians(m_mapThing.Angle);
                // The map colour is applied only when it is not the default, so the data colour
                // stays otherwise.
                if (m_mapThing.Color != default(Color)) Body.SetColor(m_mapThing.Color);
                SpriteEffects flips = SpriteEffects.None;
                if (m_mapThing.FlipHorizontal) flips |= SpriteEffects.FlipHorizontally;
                if (m_mapThing.FlipVertical) flips |= SpriteEffects.FlipVertically;
                Body.SetSpriteEffects(flips);
                if (m_mapThing.Material != null) Material = m_mapThing.Material;
                DrawLayer = m_mapThing.DrawLayer;
                SetBodyLookFromMapThing();
            }
            // Scale and angle go onto the body before the animation is created, because
            // ChangeAnimation reads getAngle. They also come before SetupGeometry, which scales
            // and rotates the shape by the body's values.
            Body.SetScale(scale);
            Body.SetAngle(angle);
            string graphic = m_thingData != null ? m_thingData.Graphic : null;
            // Without a graphic there is no animation, so PrepDraw and SubmitDraw do nothing and
            // the draw bounds fall back to the shape.
            if (!string.IsNullOrEmpty(graphic)) setupAnimation(graphic);
            // The shape is built before InitTallness, which measures getArea on the new shape.
            SetupGeometry();
            InitTallness();
            InitLightOccluder(m_thingData, m_mapThing);
        }

        #region Components

        /// <summary>
        /// Adds a component, fills the matching typed property (Physics, Magnetism, ...) and lets
        /// the world put the thing into the systems that need it.
        /// </summary>
        public void AddComponent(IThingComponent component)
        {
            // Nulls and components already present are ignored, so adding the same instance twice
            // leaves one entry.
            if (component == null || m_components.Contains(component)) return;
            m_components.Add(component);
            // Only these six kinds fill a typed property. Body, Text and any other kind are
            // reached only through the list.
            if (component is PhysicsComponent) Physics = (PhysicsComponent)component;
            else if (component is MagnetismComponent) Magnetism = (MagnetismComponent)component;
            else if (component is MeteringComponent) Metering = (MeteringComponent)component;
            else if (component is ShakeComponent) Shake = (ShakeComponent)component;
            else if (component is VacuumComponent) Vacuum = (VacuumComponent)component;
            else if (component is WrapComponent) Wrap = (WrapComponent)component;
            // World.MarkDirty is called only when Body and Text both exist.
            if (Body != null && Text != null) World.MarkDirty(this);
        }

        public void RemoveComponent(IThingComponent component)
        {
            // A component that is not in the list returns early without marking the world dirty.
            if (!m_components.Remove(component)) return;
            // A typed property is cleared only when it points to this exact instance.
            if (component == Physics) Physics = null;
            else if (component == Magnetism) Magnetism = null;
            else if (component == Metering) Metering = null;
            else if (component == Shake) Shake = null;
            else if (component == Vacuum) Vacuum = null;
            else if (component == Wrap) Wrap = null;
            World.MarkDirty(this);
        }

        /// <summary>
        /// Appends matches to the caller's list without clearing it first, in the order the
        /// components were added.
        /// </summary>
        public void GetComponents<T>(List<T> result) where T : class, IThingComponent
        {
            foreach (IThingComponent component in m_components)
            {
                T typed = component as T;
                if (typed != null) result.Add(typed);
            }
        }

        /// <summary>
        /// IsInstanceOfType also matches subclasses and interfaces, so asking for a base type finds
        /// derived components.
        /// </summary>
        public bool HasComponent(Type type)
        {
            foreach (IThingComponent component in m_components)
            {
                if (type.IsInstanceOfType(component)) return true;
            }
            return false;
        }

        #endregion

        #region Identity and groups

        public int getID()
        {
            return Id;
        }

        public MapThing getMapThing()
        {
            return m_mapThing;
        }

        /// <summary>
        /// Uses the map thing's name if there is one, then the default graphic, then the runtime
        /// class name.
        /// </summary>
        public virtual string GetName()
        {
            return m_name ?? m_defaultGraphic ?? GetType().Name;
        }

        public List<string> getGroupNames()
        {
            return m_groupNames;
        }

        public string getFirstGroupName()
        {
            // Returns the group added first, which after Setup is the map thing's first non-empty
            // name. DrawGroup is based on it.
            return m_groupNames.Count > 0 ? m_groupNames[0] : null;
        }

        public void ResetGroups(List<string> groupNames)
        {
            m_groupNames.Clear();
            // A null list leaves the thing in no group.
            if (groupNames != null) AddToGroup(groupNames);
        }

        public void AddToGroup(List<string> groupNames)
        {
            foreach (string name in groupNames) AddToGroup(name);
        }

        public void AddToGroup(string groupName)
        {
            // Empty names and duplicates are skipped, so the list behaves as a set kept in
            // insertion order.
            if (!string.IsNullOrEmpty(groupName) && !m_groupNames.Contains(groupName)) m_groupNames.Add(groupName);
        }

        public bool hasGroupName(string groupName)
        {
            // A null name never matches.
            return groupName != null && m_groupNames.Contains(groupName);
        }

        public bool hasGroupName(MapThingGroupId groupId)
        {
            return hasGroupName(groupId.Name);
        }

        public bool hasGroupName(List<string> groupNames)
        {
            // True if any of the names matches; an empty list gives false.
            foreach (string name in groupNames)
            {
                if (hasGroupName(name)) return true;
            }
            return false;
        }

        public bool hasGroupName(List<MapThingGroupId> groupIds)
        {
            foreach (MapThingGroupId id in groupIds)
            {
                if (hasGroupName(id.Name)) return true;
            }
            return false;
        }

        public MapThingGroupId DrawGroup
        {
            // When the thing has no groups, this asks the group manager with a null name.
            get { return World.GroupManager.GetDrawGroupName(getFirstGroupName()); }
        }

        #endregion

        #region Location, height, angle, scale

        public Vector2 Location
        {
            get { return m_location; }
            // Goes through SetLocation, so the shape, occluder and sort score follow the move.
            set { SetLocation(value); }
        }

        public Vector2 getLocation()
        {
            return m_location;
        }

        public virtual void SetLocation(Vector2 location)
        {
            // The shape and occluder are shifted by the difference instead of being rebuilt.
            // Moving from (10,5) to (13,1) shifts both by (3,-4).
            Vector2 shift = location - m_location;
            m_location = location;
            // A zero shift leaves both shapes untouched.
            if (m_geometry != null && shift != Vector2.Zero) m_geometry.shiftLocationNoPreciseLocation(shift);
            if (Occluder != null && Occluder.Geometry != null && shift != Vector2.Zero) Occluder.Geometry.Offset(shift);
            // OnMoved runs even when the location did not actually change.
            OnMoved();
        }

        public void shiftLocation(Vector2 shift)
        {
            SetLocation(m_location + shift);
        }

        /// <summary>
        /// Called after every location change so managers can refile the thing in the grid.
        /// </summary>
        protected virtual void OnMoved()
        {
            // An override that skips this base call stops location changes from flagging the sort
            // score.
            MarkSortScoreChanged();
        }

        public float getZLocation()
        {
            return m_zLocation;
        }

        public virtual void ShiftZLocation(float shift, bool updateSort)
        {
            // With updateSort false the sort score is not flagged, even though UpdateSortScore
            // reads the height.
            m_zLocation += shift;
            if (updateSort) MarkSortScoreChanged();
        }

        public void ShiftZLocation(float shift)
        {
            ShiftZLocation(shift, true);
        }

        public virtual bool isOnGround()
        {
            // Ground level is the physics resting height, or 0 without physics. The 0.01 tolerance
            // means a resting height of 2 and a height of 2.005 still count as grounded.
            float restingZ = Physics != null ? Physics.RestingZ : 0f;
            return m_zLocation <= restingZ + 0.01f;
        }

        public float getAngle()
        {
            return Body.Angle;
        }

        public virtual void setAngle(float angle)
        {
            // The shape is rotated by the change the body actually applied, read back after
            // SetAngle, rather than by the requested value.
            float previous = Body.Angle;
            Body.SetAngle(angle);
            if (ShouldRotateGeometry() && m_geometry != null && previous != Body.Angle)
            {
                // The rotation is negated, as in SetupGeometry. Turning from 0 to 0.5 rotates the
                // shape by -0.5.
                m_geometry.rotate(-(Body.Angle - previous));
            }
            MarkSortScoreChanged();
        }

        public void shiftAngle(float amount)
        {
            // A zero amount skips the setter, so the sort score is not flagged.
            if (amount != 0) setAngle(Body.Angle + amount);
        }

        public float Scale
        {
            get { return Body.Scale; }
            // Setting the property always rebuilds the collision shape.
            set { SetScale(value, true); }
        }

        public float getScale()
        {
            return Body.Scale;
        }

        public void SetScale(float scale, bool rebuildGeometry)
        {
            Body.SetScale(scale);
            // Without a rebuild, the body scale changes but the collision shape keeps its old
            // size.
            if (rebuildGeometry) SetupGeometry();
            MarkSortScoreChanged();
        }

        /// <summary>
        /// done is passed through as rebuildGeometry.
        /// </summary>
        public void setSize(float scale, bool done)
        {
            SetScale(scale, done);
        }

        #endregion

        #region Colour and visibility

        public Color Color
        {
            get
            {
                // Multiplies the body's base colour by its modifier and then by ColorMultiplier,
                // using Functions.MultiplyColors.
                Color color = Functions.MultiplyColors(Body.BaseColor, Body.ColorModifier);
                return Functions.MultiplyColors(color, ColorMultiplier);
            }
        }

        public float Opacity
        {
            // Reading takes the alpha of the combined Color, so it reflects the modifier and
            // ColorMultiplier. Writing only changes the body opacity, clamped to 0..1.
            get { return Color.A / 255f; }
            set { Body.SetOpacity(MathHelper.Clamp(value, 0f, 1f)); }
        }

        public void setupColor(Color color)
        {
            Body.SetColor(color);
        }

        /// <summary>
        /// The map thing's tint, ambient and skew on the body: HSV adds to the data's, a negative
        /// ambient keeps the data's, and the skew is the squash and stretch.
        /// </summary>
        public void SetBodyLookFromMapThing()
        {
            // Needs m_mapThing to be set; Init calls this only inside its map-thing branch. A data
            // HSV of (0.1,0,0) plus a map HSV of (0.05,0.2,0) gives (0.15,0.2,0).
            Body.Hsv = (m_thingData != null ? new Vector3(m_thingData.Hue, m_thingData.Saturation, m_thingData.Value) : Vector3.Zero) + m_mapThing.Hsv;
            // A map ambient of 0.3 is used as is. A map ambient of -1 with data present gives the
            // data's ambient. Without data, the map value is used even when it is negative.
            Body.SetAmbient(m_mapThing.Ambient >= 0f || m_thingData == null ? m_mapThing.Ambient : m_thingData.Ambient);
            // The map skew angle is in degrees and is converted before it reaches the body.
            Body.SetSquashStretchAngle(MathHelper.ToRadians(m_mapThing.SkewAngle));
            Body.SetSquashStretchScale(m_mapThing.SkewScale);
        }

        public void desaturate()
        {
            // Only ever set to true here, and only Setup clears it. While set, PrepDraw
            // desaturates the draw colour.
            m_desaturated = true;
        }

        public void setAnimChildOpacity(float opacity)
        {
            m_childOpacity = opacity;
        }

        public bool isVisible()
        {
            // The data's Invisible flag hides the thing whatever Visible says.
            return Visible && (m_thingData == null || !m_thingData.Invisible);
        }

        public bool IsPhysicallyVisible()
        {
            // Also needs an animation and an opacity above zero.
            return isVisible() && m_animation != null && Opacity > 0f;
        }

        public bool IsOnCamera()
        {
            // Screen-space things always count as on camera; all others test their area against
            // the camera.
            return UseScreenLocation || Camera.intersects(getArea());
        }

        public bool CreatesShadows()
        {
            return m_thingData != null && !string.IsNullOrEmpty(m_thingData.Shadow);
        }

        public float GetParallaxAmount()
        {
            return Parallax;
        }

        public void AdjustParallax(float parallax)
        {
            Parallax = parallax;
            MarkSortScoreChanged();
        }

        public void flashForDuration(Color color, float speed, float duration)
        {
            // Only one flasher is active at a time: the old one is disposed before it is replaced.
            // Update disposes a flasher once it has expired.
            if (m_flasher != null) m_flasher.Dispose();
            m_flasher = FlasherFactory.create(color, speed, duration);
        }

        #endregion

        #region Animation

        /// <summary>
        /// Sets the graphic this thing shows by default and starts it.
        /// </summary>
        public void setupAnimation(string graphicName)
        {
            // The name is remembered as the default graphic, which setDefaultAnimation,
            // SetAnimation and GetName read.
            m_defaultGraphic = graphicName;
            ChangeAnimation(graphicName);
        }

        public void setDefaultAnimation()
        {
            // The revert flag is cleared, so finishing the default animation does not trigger
            // another revert.
            m_revertToDefault = false;
            ChangeAnimation(m_defaultGraphic);
        }

        /// <summary>
        /// Plays a named animation in place of the current one. With revertWhenDone it goes back
        /// to the default graphic once it finishes.
        /// </summary>
        public void SetAnimation(string name, bool restartIfPlaying, bool revertWhenDone)
        {
            if (string.IsNullOrEmpty(name)) return;
            // Without restartIfPlaying, asking for the animation already showing keeps it running
            // and leaves the revert flag as it was.
            if (!restartIfPlaying && m_animation != null && getAnimationName() == name) return;
            ChangeAnimation(name);
            // Asking for the default graphic never sets the flag.
            m_revertToDefault = revertWhenDone && name != m_defaultGraphic;
        }

        public void cancelAnimation(string name)
        {
            // Does nothing unless the named animation is the one currently playing.
            if (!string.IsNullOrEmpty(name) && getAnimationName() == name) setDefaultAnimation();
        }

        public string getAnimationName()
        {
            // Falls back to the default graphic name, then to an empty string, when there is no
            // animation or its data is missing.
            return m_animation != null && m_animation.Data != null ? m_animation.Data.Name : m_defaultGraphic ?? string.Empty;
        }

        private void ChangeAnimation(string name)
        {
            // The old animation is released first, even when the new name is empty, which leaves
            // the thing with no animation.
            ReleaseAnimation();
            if (string.IsNullOrEmpty(name)) return;
            // Created at the current location and angle. SyncAnimation then copies the rest of the
            // transform.
            m_animation = AnimationManager.CreateCustom(name, m_location, getAngle(), AnimationManager.World);
            if (m_animation != null) SyncAnimation(m_animation);
            MarkSortScoreChanged();
        }

        private void ReleaseAnimation()
        {
            if (m_animation != null)
            {
                AnimationManager.ReleaseCustom(m_animation);
                m_animation = null;
            }
        }

        public void AddFrontAnim(Animation animation)
        {
            // Nulls are dropped. Several animations with the same name are allowed, and
            // CancelFrontAnimation removes all of them.
            if (animation != null) m_frontAnims.Add(animation);
        }

        public void CancelFrontAnimation(string name)
        {
            // Walks backwards, so RemoveAt does not skip the element that moves into the freed
            // slot.
            for (int i = m_frontAnims.Count - 1; i >= 0; i--)
            {
                Animation anim = m_frontAnims[i];
                if (anim.Data != null && anim.Data.Name == name)
                {
                    AnimationManager.ReleaseCustom(anim);
                    m_frontAnims.RemoveAt(i);
                }
            }
        }

        public bool HasFrontAnimation(string name)
        {
            foreach (Animation anim in m_frontAnims)
            {
                if (anim.Data != null && anim.Data.Name == name) return true;
            }
            return false;
        }

        public TextureHandle getTexture()
        {
            // Returns the default handle when there is no animation.
            return m_animation != null ? m_animation.GetFirstFrameTexture() : default(TextureHandle);
        }

        /// <summary>
        /// Copies location, height, angle, scale and colour onto an animation before it updates
        /// or draws.
        /// </summary>
        private void SyncAnimation(Animation anim)
        {
            anim.SetLocation(m_location);
            anim.SetZLocation(m_zLocation, false);
            anim.setAngle(getAngle());
            // The drawn scale is the base scale times ScaleModifier, so 2 and 1.1 draw at 2.2. The
            // collision shape uses only the base scale.
            anim.SetScale(Body.Scale * Body.ScaleModifier);
            anim.SetParallax(Parallax, false);
            // The tint, ambient and squash the thing's body holds (from its map thing) draw with it.
            anim.OwnBody.Hsv = Body.Hsv;
            anim.OwnBody.SetAmbient(Body.Ambient);
            anim.OwnBody.SetSquashStretchAngle(Body.SquashStretchAngle);
            anim.OwnBody.SetSquashStretchScale(Body.SquashStretchScale);
        }

        #endregion

        #region Shape

        public Polygon Geometry
        {
            // Null when there is no shape yet.
            get { return m_geometry != null ? m_geometry.getPolygon() : null; }
        }

        public Area getGeometry()
        {
            return m_geometry;
        }

        /// <summary>
        /// Rebuilds the collision shape from the data's points at the current location, scale,
        /// flips and angle.
        /// </summary>
        public void SetupGeometry()
        {
            // The previous Area is disposed before it is replaced. Body must be set, because the
            // shape reads its scale, flips and angle.
            if (m_geometry != null) m_geometry.Dispose();
            // The shape is built at the location, then scaled, flipped and rotated, in that order.
            m_geometry = Area.create(m_location, m_thingData, this, 0f);
            // A scale of exactly 1 skips the scaling call.
            if (Body.Scale != 1f) m_geometry.scale(Body.Scale);
            m_geometry.flip(Body.IsFlippedHorizontally(), Body.IsFlippedVertically());
            // A negated angle, matching setAngle, so later turns add up consistently.
            if (ShouldRotateGeometry() && Body.Angle != 0) m_geometry.rotate(-Body.Angle);
            MarkSortScoreChanged();
        }

        /// <summary>
        /// Moves the shape so that its centre sits on the location.
        /// </summary>
        public void CenterGeometry()
        {
            // Offsets the polygon by the location minus its centre. A centre of (12,8) with a
            // location of (10,10) moves it by (-2,2).
            if (m_geometry != null) m_geometry.getPolygon().Offset(m_location - m_geometry.getPolygon().Center);
        }

        public virtual bool ShouldRotateGeometry()
        {
            // Without data, the shape turns with the thing.
            return m_thingData == null || m_thingData.RotateGeometry;
        }

        public virtual Rectangle getArea()
        {
            if (m_geometry != null) return m_geometry.getArea();
            // Without a shape, returns a 1 by 1 rectangle at the truncated location: (3.7,-2.2)
            // gives x 3, y -2.
            return new Rectangle((int)m_location.X, (int)m_location.Y, 1, 1);
        }

        public void InitTallness()
        {
            Rectangle area = getArea();
            // The longer side of the area plus the data's height offset: a 40 by 64 area with
            // OffsetZ 10 gives 74.
            Tallness = Math.Max(area.Width, area.Height) + (m_thingData != null ? m_thingData.OffsetZ : 0f);
        }

        public void InitLightOccluder(ThingData data, MapThing mapThing)
        {
            // Any existing occluder is removed and disposed first, so calling this again rebuilds
            // it.
            if (Occluder != null)
            {
                RemoveComponent(Occluder);
                Occluder.Dispose();
                Occluder = null;
            }
            // An occluder is created only when the data lists at least one occluder point.
            if (data != null && data.OccluderPoints != null && data.OccluderPoints.Count > 0)
            {
                Occluder = new LightOccluderComponent(this);
                // The occluder's shape is built before it is added as a component.
                Occluder.SetupGeometry();
                AddComponent(Occluder);
            }
        }

        public bool hasLineOfMovementAccurate(Vector2 from, Vector2 to)
        {
            // Passes the thing as a Unit when it is one, and null otherwise.
            Unit unit = this as Unit;
            return GridManager.HasLineOfMovement(from, to, unit, true);
        }

        #endregion

        #region Drawing and sorting

        public Vector2 getDrawLocation(Vector2 location, float parallax)
        {
            // The data offset scales with the body, so an offset of (0,-8) at scale 2 draws 16
            // pixels higher.
            Vector2 offset = m_thingData != null ? m_thingData.Offset * Body.Scale : Vector2.Zero;
            return location + offset;
        }

        public Vector2 getDrawLocationCurrent(float parallax)
        {
            return getDrawLocation(m_location, parallax);
        }

        /// <summary>
        /// How far up the drawn sprite sits from the location because of its height.
        /// </summary>
        public float getDrawLocRelOffsetY()
        {
            // Negated, so a raised thing gets a negative Y offset and moves up the screen.
            return -Functions.calcZShift(m_zLocation);
        }

        protected virtual Rectangle GetDrawBoundsInternal()
        {
            // Uses the animation's bounds at the current parallax; without an animation it uses
            // the shape's area.
            if (m_animation != null) return m_animation.GetDrawBounds(Parallax);
            return getArea();
        }

        /// <summary>
        /// Draw bounds raised by the height and grown for layers with parallax above 1, which
        /// slide past the camera faster than the world.
        /// </summary>
        public Rectangle GetDrawBoundsWithParallax(bool forWorstCase = false)
        {
            Rectangle result = GetDrawBoundsInternal();
            // The bounds are raised by the height shift times the parallax.
            result.Y -= (int)(Functions.calcZShift(m_zLocation) * Parallax);
            if (Parallax > 1)
            {
                // forWorstCase divides by Camera.MIN_GAME_ZOOM instead of the current zoom. At
                // parallax 1.5 and zoom 2, sizeChange is 0.25.
                float sizeChange = (Parallax - 1) / (forWorstCase ? Camera.MIN_GAME_ZOOM : Camera.Zoom);
                // With a camera width of 800 and a bounds width of 100, the growth is 800*0.25 +
                // 100*0.5 + 1 = 251.
                int widthGrow = (int)(Camera.WIDTH * sizeChange + result.Width * (Parallax - 1) + 1);
                int heightGrow = (int)(Camera.HEIGHT * sizeChange + result.Height * (Parallax - 1) + 1);
                // Half of the growth goes on each side, so the rectangle stays centred.
                result = new Rectangle(result.X - widthGrow / 2, result.Y - heightGrow / 2, result.Width + widthGrow, result.Height + heightGrow);
            }
            return result;
        }

        public Rectangle GetSortDrawBounds()
        {
            // Sorting uses the current zoom, not the worst case.
            return GetDrawBoundsWithParallax(false);
        }

        public Entity Entity
        {
            // Entity.Null when there is no animation.
            get { return m_animation != null ? m_animation.Entity : Entity.Null; }
        }

        public Bounds Bounds
        {
            get
            {
                Polygon polygon = Geometry;
                if (polygon != null && polygon.Points.Count > 0)
                {
                    // The box spans heights from the thing's height up to that height plus
                    // Tallness.
                    return Bounds.FromPolygon(polygon, m_zLocation, m_zLocation + Tallness, Parallax);
                }
                Vector2 location = m_location;
                return Bounds.FromLocation(ref location, m_zLocation);
            }
        }

        public int SecondarySortKey
        {
            // The Y location, truncated toward zero.
            get { return (int)m_location.Y; }
        }

        public virtual bool ShouldDrawVfxOnTop()
        {
            return DrawVfxOnTop;
        }

        /// <summary>
        /// Draw order within a layer: lower Y first, then lower height, so things further down the
        /// screen and higher up draw on top.
        /// </summary>
        public void UpdateSortScore()
        {
            // Y is shifted by 1 << 20 (1048576) so negative positions stay positive, and anything
            // below -1048576 clamps to 0.
            ulong y = (ulong)Math.Max(0, (long)(m_location.Y + (1 << 20)));
            // The height plus 512, clamped to 0..1023, fills the low 10 bits. For example, a
            // height of 0 gives 512.
            ulong z = (ulong)MathHelper.Clamp(m_zLocation + 512, 0, 1023);
            // The layer sits from bit 40, so it outranks Y and height. Layer 2 at Y 100 and height
            // 0 packs to (2 << 40) | (1048676 << 10) | 512.
            SortScore = new SortScore { Value = ((ulong)DrawLayer << 40) | (y << 10) | z };
        }

        public int CompareTo(IRenderComponent other)
        {
            // Compares only the stored packed value, so the result is only as fresh as the last
            // UpdateSortScore.
            return SortScore.Value.CompareTo(other.SortScore.Value);
        }

        public void MarkSortScoreChanged()
        {
            // Disposed things are never reported to the world.
            if (!IsDisposed) World.MarkSortScoreChanged(this);
        }

        public void InvalidatePrep()
        {
            MarkSortScoreChanged();
        }

        /// <summary>
        /// Readies the animation and front animations for drawing with the given colour.
        /// </summary>
        public virtual void PrepDraw(Color color, int part = 0)
        {
            if (m_animation == null) return;
            // Desaturation applies to the colour passed in, and from there also to the front
            // animations.
            if (m_desaturated) color = Functions.desaturateColor(color, 1f);
            // The transform is copied before colouring and preparing, so the draw uses the current
            // location, height and scale.
            SyncAnimation(m_animation);
            // Only the main animation gets the flasher; the front animations are given null.
            m_animation.SetColor(color, m_flasher);
            m_animation.PrepDraw();
            foreach (Animation anim in m_frontAnims)
            {
                SyncAnimation(anim);
                // Front animations take the same colour with alpha times m_childOpacity. An alpha
                // of 200 with a child opacity of 0.5 gives an opacity of about 0.39.
                anim.SetColor(Functions.setOpacity(color, color.A / 255f * m_childOpacity), null);
                anim.PrepDraw();
            }
        }

        public virtual void SubmitDraw(SpriteBatch spriteBatch, float w)
        {
            // Without a main animation, the front animations are not submitted either.
            if (m_animation == null) return;
            m_animation.SubmitDraw(w);
            foreach (Animation anim in m_frontAnims) anim.SubmitDraw(w);
        }

        public void SubmitDraw(SpriteBatch spriteBatch)
        {
            SubmitDraw(spriteBatch, 1f);
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            // Draws with the combined Color at full weight.
            PrepDraw(Color);
            SubmitDraw(spriteBatch, 1f);
        }

        public virtual void DrawExtents(SpriteBatch spriteBatch)
        {
            Polygon polygon = Geometry;
            if (polygon != null && polygon.Points.Count > 1)
            {
                DrawManager.DrawPolygon(spriteBatch, AssetManager.GetBlankTexture(), polygon.Points, Color.Red, 0, false);
            }
        }

        public void DrawHighlight(Color color)
        {
            // The highlight colour is multiplied into the thing's own Color.
            PrepDraw(Functions.MultiplyColors(Color, color));
            SubmitDraw(null, 1f);
        }

        public void DrawOutline(Color color, float thickness, float threshold)
        {
            Rectangle bounds = GetDrawBoundsWithParallax(false);
            // Draws the parallax draw bounds as a rectangle, with threshold used as the colour's
            // opacity.
            DrawManager.DrawRectangle(null, new RectangleF(bounds.X, bounds.Y, bounds.Width, bounds.Height), Functions.setOpacity(color, threshold));
        }

        #endregion

        #region Attachments

        public void AttachTo(Thing target, Vector2 offset)
        {
            // Detaching first keeps a thing in at most one carrier's list.
            Detach();
            AttachedTo = target;
            m_attachOffset = offset;
            if (target != null)
            {
                target.m_attachedThings.Add(this);
                // Snaps straight to the carrier plus the offset. A null target leaves the thing
                // detached with the new offset stored.
                SetLocation(target.getLocation() + offset);
            }
        }

        public void Detach()
        {
            if (AttachedTo == null) return;
            AttachedTo.m_attachedThings.Remove(this);
            // The old carrier is kept before the link is cleared.
            PrevAttachedTo = AttachedTo;
            AttachedTo = null;
        }

        /// <summary>
        /// The things currently attached to this one.
        /// </summary>
        public List<Thing> GetAttachedThings()
        {
            return m_attachedThings;
        }

        /// <summary>
        /// The height above the carrier an attached thing rides at; angle receives the carrier's
        /// facing. Airborne carriers hold it a little higher.
        /// </summary>
        public float GetAttachmentZTarget(out float angle, bool airborne)
        {
            // Without a carrier, the thing's own data and angle are used.
            Thing carrier = AttachedTo ?? this;
            angle = carrier.getAngle();
            float z = carrier.m_thingData != null ? carrier.m_thingData.OverheadOffset : 0f;
            // Airborne raises the height by a quarter: an OverheadOffset of 40 gives 50.
            return airborne ? z * 1.25f : z;
        }

        /// <summary>
        /// Pulls an attached thing back to its carrier: across the ground at xySpeed and in height
        /// at zSpeed, both per call.
        /// </summary>
        public void ReelInAttachment(float xySpeed, float zSpeed)
        {
            if (AttachedTo == null) return;
            Vector2 target = AttachedTo.getLocation() + m_attachOffset;
            // SetLocation keeps the shape, occluder and sort score in step with each step.
            SetLocation(Functions.stepToward(m_location, target, xySpeed));
            float angle;
            // Always uses the grounded target, never the airborne one.
            float zTarget = AttachedTo.getZLocation() + GetAttachmentZTarget(out angle, false);
            // The step is applied as a difference through ShiftZLocation, so the sort score is
            // flagged too.
            ShiftZLocation(Functions.stepToward(m_zLocation, zTarget, zSpeed) - m_zLocation, true);
        }

        #endregion

        #region Use

        public Vector2 getUseLocation(bool includeHeight = false)
        {
            if (!includeHeight) return m_location;
            // Height lifts the point up the screen by the same calcZShift used for drawing.
            return new Vector2(m_location.X, m_location.Y - Functions.calcZShift(m_zLocation));
        }

        public float getUseDistance()
        {
            // 0 when the thing has no interaction.
            return Interaction != null ? Interaction.Data.Distance : 0f;
        }

        public bool isUseableBy(Unit user)
        {
            // Needs an interaction, that interaction to be enabled, and its own check to pass.
            return Interaction != null && Interaction.Enabled && Interaction.isUseableBy(user);
        }

        public void onUseable()
        {
            if (Interaction != null) Interaction.onUseable();
        }

        public void onUnuseable()
        {
            if (Interaction != null) Interaction.onUnuseable();
        }

        #endregion

        #region Life cycle

        public virtual bool isAlive()
        {
            // False once the thing is destroyed or disposed.
            return !m_dead && !IsDisposed;
        }

        public LifeStatus LifeStatus
        {
            get { return isAlive() ? LifeStatus.ALIVE : LifeStatus.DEAD; }
        }

        /// <summary>
        /// One frame: time scaling, attachment follow, UpdateSelf, body transitions, animation and
        /// flasher. A thing that is dead after this is removed by its manager.
        /// </summary>
        public virtual LifeStatus Update(float elapsedSeconds)
        {
            // A disposed thing reports DEAD without updating anything.
            if (IsDisposed) return LifeStatus.DEAD;
            elapsedSeconds *= ElapsedTimeMultiplier;
            if (AttachedTo != null)
            {
                // A disposed carrier is dropped. Otherwise SetLocation is called only when the
                // rider has drifted from the carrier plus its offset.
                if (AttachedTo.IsDisposed) Detach();
                else if (AttachedTo.getLocation() + m_attachOffset != m_location) SetLocation(AttachedTo.getLocation() + m_attachOffset);
            }
            // m_dead overrides whatever UpdateSelf returned, so a destroy during this frame takes
            // effect immediately.
            LifeStatus status = UpdateSelf(elapsedSeconds);
            if (m_dead) status = LifeStatus.DEAD;
            Body.Update(elapsedSeconds);
            // Subclasses that step their main animation themselves skip this block, but their
            // front animations are still stepped below.
            if (m_animation != null && !UpdatesAnimationItself)
            {
                SyncAnimation(m_animation);
                // A finished main animation is not released here. OnAnimationFinished decides, and
                // by default it only reverts when the flag is set.
                if (m_animation.Update(elapsedSeconds) == LifeStatus.DEAD) OnAnimationFinished();
            }
            // Walks backwards so that finished animations can be removed during the loop.
            for (int i = m_frontAnims.Count - 1; i >= 0; i--)
            {
                Animation anim = m_frontAnims[i];
                SyncAnimation(anim);
                if (anim.Update(elapsedSeconds) == LifeStatus.DEAD)
                {
                    AnimationManager.ReleaseCustom(anim);
                    m_frontAnims.RemoveAt(i);
                }
            }
            if (m_flasher != null)
            {
                m_flasher.update(elapsedSeconds);
                // An expired flasher is disposed and cleared, which ends the flash colour on the
                // next PrepDraw.
                if (m_flasher.hasExpired())
                {
                    m_flasher.Dispose();
                    m_flasher = null;
                }
            }
            return status;
        }

        /// <summary>
        /// True for things that step their main animation themselves in UpdateSelf.
        /// </summary>
        protected virtual bool UpdatesAnimationItself
        {
            get { return false; }
        }

        /// <summary>
        /// The main animation ended: a temporary one gives way to the default graphic.
        /// </summary>
        protected virtual void OnAnimationFinished()
        {
            if (m_revertToDefault) setDefaultAnimation();
        }

        public virtual LifeStatus UpdateSelf(float elapsedSec)
        {
            // The base thing never dies on its own.
            return LifeStatus.ALIVE;
        }

        public virtual void OnTouchdown(float prevUpwardVelocity, float upwardVelocity)
        {
            if (m_thingData != null && m_thingData.TouchdownSound != null)
            {
                // Plays only when the data names a touchdown sound.
                AudioManager.PlayCue3D(m_thingData.TouchdownSound, this);
            }
        }

        /// <summary>
        /// Kills the thing; its manager removes it on its next update.
        /// </summary>
        public virtual void destroy(bool suppressDeathWeapon = false, bool clearSource = false)
        {
            // The base only sets m_dead; Update then reports DEAD.
            m_dead = true;
        }

        public void Destroy()
        {
            // Same as Delete, which calls destroy with both flags true.
            Delete();
        }

        /// <summary>
        /// Removes the thing without death effects.
        /// </summary>
        public virtual void Delete()
        {
            destroy(true, true);
        }

        protected virtual bool isOverPit()
        {
            return false;
        }

        protected virtual void ClearGridRecord()
        {
            GridSquares.Clear();
        }

        public void Dispose()
        {
            // A second call returns early, so cleanup runs only once.
            if (IsDisposed) return;
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The world is told before any of the thing's state is torn down.
            World.OnDisposed(this);
            ReleaseAnimation();
            foreach (Animation anim in m_frontAnims) AnimationManager.ReleaseCustom(anim);
            m_frontAnims.Clear();
            if (m_flasher != null)
            {
                m_flasher.Dispose();
                m_flasher = null;
            }
            if (m_geometry != null)
            {
                m_geometry.Dispose();
                m_geometry = null;
            }
            Text.Reset();
            // Leaves its own carrier, then detaches every rider. The loop walks backwards because
            // each Detach removes that rider from m_attachedThings.
            Detach();
            for (int i = m_attachedThings.Count - 1; i >= 0; i--) m_attachedThings[i].Detach();
            m_dead = true;
            // From here on isAlive is false, Update returns DEAD at once and MarkSortScoreChanged
            // does nothing.
            IsDisposed = true;
        }

        #endregion

        public override string ToString()
        {
            // The name and id, for example "Crate #16777216".
            return GetName() + " #" + Id;
        }

        public virtual string ToShortString()
        {
            return GetName() + "#" + Id;
        }
    }
}
