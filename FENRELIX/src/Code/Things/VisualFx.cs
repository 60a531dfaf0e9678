/*
 * A pooled effect that one of the init overloads sets up again for each use, each overload first
 * calling Reset to clear the transforms, texture and flags left from the previous use. UpdateSelf
 * runs the transforms every frame and swaps finished ones for their Next. Once any transform has
 * been added, the effect dies when the list empties; an effect without transforms is destroyed
 * when its animation ends. Drawing goes through the base animation when there is one, and
 * otherwise through a single Drawable built from the texture. Dispose ends the transforms and
 * hands the object back to its pool for a later init.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FENRELIX.Code.DataStructures;
using FENRELIX.Rendering;

namespace FENRELIX.Code.Things
{
    /// <summary>
    /// A short-lived visual: an animation or a plain texture, optionally attached to a thing,
    /// changed over time by transforms (fade, scale, turn, move). It ends when its transforms
    /// finish or its animation ends, unless Immortal. Instances come from VisualFxFactory's pool.
    /// </summary>
    public class VisualFx : Thing
    {
        /// <summary>
        /// Pool that Dispose releases this instance to; it may be null, in which case the release
        /// is skipped.
        /// </summary>
        private readonly Pool<VisualFx> m_pool;
        private readonly List<Transform> m_transforms = new List<Transform>();
        private TextureHandle m_texture;
        /// <summary>
        /// Set by addTransform and cleared only by Reset. It decides whether the effect dies when
        /// its transform list empties or when its animation ends.
        /// </summary>
        private bool m_hadTransforms;
        /// <summary>
        /// Reused from draw to draw through DrawManager.getOrResetDrawable.
        /// </summary>
        private Drawable m_drawable;

        public bool Immortal { get; set; }
        public float AttachOffsetZ { get; set; }

        public VisualFx(Pool<VisualFx> pool) : base(Vector2.Zero)
        {
            m_pool = pool;
        }

        private void Reset(Vector2 location, float angle, MapThing mapThing)
        {
            Setup(location, null, mapThing);
            // Disposes transforms left from the previous use before dropping them.
            foreach (Transform transform in m_transforms) transform.Dispose();
            m_transforms.Clear();
            m_hadTransforms = false;
            // The default handle means no texture; PrepDraw and SubmitDraw test it with IsNull.
            m_texture = default(TextureHandle);
            Immortal = false;
            AttachOffsetZ = 0f;
            DrawLayer = DrawLayer.FLYING;
            Body.SetAngle(angle);
        }

        public void init(TextureHandle texture, Vector2 location, float angle)
        {
            Reset(location, angle, null);
            m_texture = texture;
        }

        public void init(TextureHandle texture, Vector2 location, int angle)
        {
            // Only converts the angle to float; its units are taken as given.
            init(texture, location, (float)angle);
        }

        public void init(string graphicName, Vector2 location, float angle)
        {
            Reset(location, angle, null);
            setupAnimation(graphicName);
        }

        public void init(string graphicName, Thing attachTo, float angle)
        {
            // With nothing to attach to, the effect is placed at the origin.
            Reset(attachTo != null ? attachTo.getLocation() : Vector2.Zero, angle, null);
            setupAnimation(graphicName);
            if (attachTo != null) AttachTo(attachTo, Vector2.Zero);
        }

        public void init(Vector2 location, float angle)
        {
            Reset(location, angle, null);
        }

        /// <summary>
        /// An effect placed in the map: graphic, scale, colour and flips from the map thing.
        /// </summary>
        public void init(MapThing mapThing)
        {
            // The map angle is in degrees and is converted to radians here.
            Reset(mapThing.Location, MathHelper.ToRadians(mapThing.Angle), mapThing);
            m_thingData = mapThing.ThingData;
            // m_thingData is set before Init so Init reads the map thing's data. The map thing's
            // name is used as the graphic only when Init set no animation.
            Init();
            if (m_animation == null) setupAnimation(mapThing.Name);
        }

        public void addTransform(Transform transform)
        {
            // A null transform is ignored and does not set m_hadTransforms.
            if (transform == null) return;
            m_transforms.Add(transform);
            m_hadTransforms = true;
        }

        /// <summary>
        /// Ends every running transform now and starts the ones chained to them.
        /// </summary>
        public void AdvanceTransforms()
        {
            // Walks backwards so RemoveAt does not shift unvisited items. Chained Next transforms
            // are appended past the loop's reach, so they start on the next UpdateSelf instead of
            // being ended here.
            for (int i = m_transforms.Count - 1; i >= 0; i--)
            {
                Transform transform = m_transforms[i];
                if (!transform.Started) transform.Begin();
                // A very large elapsed time drives the transform to its end state in one update.
                transform.update(float.MaxValue / 4);
                m_transforms.RemoveAt(i);
                if (transform.Next != null) m_transforms.Add(transform.Next);
            }
        }

        public void flash(Color color, float speed)
        {
            // Uses float.MaxValue as the duration, so the flash has no set end.
            flashForDuration(color, speed, float.MaxValue);
        }

        public void flipHorizontally()
        {
            Body.FlipHorizontally();
        }

        public void setZLocation(float z)
        {
            m_zLocation = z;
        }

        public void useScreenLocation()
        {
            UseScreenLocation = true;
        }

        public override LifeStatus UpdateSelf(float elapsedSeconds)
        {
            // Height follows the attached thing, plus AttachOffsetZ.
            if (AttachedTo != null) m_zLocation = AttachedTo.getZLocation() + AttachOffsetZ;
            for (int i = 0; i < m_transforms.Count; i++)
            {
                Transform transform = m_transforms[i];
                if (!transform.Started) transform.Begin();
                transform.update(elapsedSeconds);
                if (transform.finished())
                {
                    // A finished transform is replaced in its slot by its Next, which is not
                    // updated until the next frame because the loop moves on. With no Next the
                    // slot is removed and i steps back so the following item is not skipped.
                    m_transforms[i] = transform.Next;
                    transform.Dispose();
                    if (m_transforms[i] == null)
                    {
                        m_transforms.RemoveAt(i);
                        i--;
                    }
                }
            }
            // An Immortal effect stays alive even after all its transforms have finished.
            if (Immortal) return LifeStatus.ALIVE;
            // An effect dies once it has had transforms and every chain has finished; one that
            // never had any stays alive here and ends with its animation instead.
            if (m_hadTransforms && m_transforms.Count == 0) return LifeStatus.DEAD;
            return LifeStatus.ALIVE;
        }

        /// <summary>
        /// An effect without transforms lives as long as its animation.
        /// </summary>
        protected override void OnAnimationFinished()
        {
            base.OnAnimationFinished();
            // Immortal effects, and those that ever had a transform, outlive the end of their
            // animation.
            if (!Immortal && !m_hadTransforms) destroy();
        }

        public override void PrepDraw(Color color, int part = 0)
        {
            if (m_animation != null)
            {
                base.PrepDraw(color, part);
                return;
            }
            // With neither an animation nor a texture, nothing is prepared or drawn.
            if (m_texture.IsNull) return;
            DrawManager.getOrResetDrawable(ref m_drawable);
            m_drawable.Texture = m_texture;
            m_drawable.Location = getLocation();
            m_drawable.LocationZ = getZLocation();
            m_drawable.Rotation = getAngle();
            // The origin at the texture's centre makes rotation and scaling happen about the
            // middle of the texture.
            m_drawable.Origin = new Vector2(m_texture.Width * 0.5f, m_texture.Height * 0.5f);
            m_drawable.ScaleVector = new Vector2(Scale);
            m_drawable.SpriteEffect = Body.Flips;
            m_drawable.Color = color;
            m_drawable.ScreenSpace = UseScreenLocation;
            m_drawable.Parallax = GetParallaxAmount();
        }

        public override void SubmitDraw(SpriteBatch spriteBatch, float w)
        {
            if (m_animation != null)
            {
                base.SubmitDraw(spriteBatch, w);
                return;
            }
            // Matches PrepDraw: the Drawable is drawn only when it was filled from a texture.
            if (!m_texture.IsNull) DrawManager.Draw(spriteBatch, ref m_drawable);
        }

        protected override void Dispose(bool disposing)
        {
            foreach (Transform transform in m_transforms) transform.Dispose();
            m_transforms.Clear();
            base.Dispose(disposing);
            // Release comes last, after the transforms and the base object are torn down, so a
            // reused instance starts from a disposed state.
            if (m_pool != null) m_pool.Release(this);
        }
    }
}
