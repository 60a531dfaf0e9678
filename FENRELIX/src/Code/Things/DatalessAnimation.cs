/*
 * Draws one static texture, loaded by path, as an Animation that uses
 * AnimationData.DatalessDefault instead of loaded animation data. It is placed either at a fixed
 * location or attached to a Thing. Both setups clean and intern the path, load the texture and
 * take the origin from it. Updates only report it alive, while PostUpdate restarts the _part
 * counter that PrepDraw advances. PrepDraw fills the Drawable with location, scale and a shader,
 * and SubmitDraw comes after it to send that Drawable to DrawManager, with any child animation
 * following the same path.
 */
using FENRELIX.Code.DataStructures;
using FENRELIX.Rendering;
using Microsoft.Xna.Framework;
using System;

namespace FENRELIX.Code.Things
{
    public sealed class DatalessAnimation : Animation
    {
        /// <summary>
        /// Counts PrepDraw calls since the last PostUpdate and is the second part of the
        /// DrawableHandle built from the attached Thing's Id; two PrepDraw calls between updates
        /// use parts 0 and 1.
        /// </summary>
        private int _part;

        public string TexturePath { get; private set; }

        /// <summary>
        /// The cleaned texture path doubles as the debug name handed to AssetManager.GetTexture in
        /// LoadContent.
        /// </summary>
        public override string DebugName => TexturePath;

        /// <summary>
        /// Empty, so calling this overload sets nothing up; the texture-path overloads below do the
        /// setup.
        /// </summary>
        public override void Init(AnimationData data, MapThingGroupId groupId, Vector2 location = default,
            Thing attachTo = null, bool suppressSounds = false, Animation spawner = null)
        {
        }

        /// <summary>
        /// Defaults run first so earlier state is reset before the dataless data and location are
        /// assigned; TexturePath has to be set before LoadContent, which reads it.
        /// </summary>
        public void Init(string texturePath, Vector2 location, Vector2 offset)
        {
            Defaults();
            Data = AnimationData.DatalessDefault;
            m_location = location;
            Offset = offset;
            TexturePath = AssetManager.CleanPath(texturePath);
            // Interning makes instances with the same cleaned path share one string object.
            TexturePath = string.Intern(TexturePath);
            LoadContent();
            InitMapThing();
            _part = 0;
        }
        
        /// <summary>
        /// Same steps as the location overload, except the position comes from attaching to a
        /// Thing, which lets PrepDraw build a handle from that Thing's Id.
        /// </summary>
        public void Init(string texturePath, Thing attachTo, Vector2 offset)
        {
            Defaults();
            Data = AnimationData.DatalessDefault;
            Attach(attachTo);
            Offset = offset;
            TexturePath = AssetManager.CleanPath(texturePath);
            TexturePath = string.Intern(TexturePath);
            LoadContent();
            InitMapThing();
            _part = 0;
        }

        /// <summary>
        /// There is nothing to advance, so each update just reports Alive.
        /// </summary>
        public override void UpdateInternal(float elapsedSeconds)
        {
            UpdateResult = UpdateFlags.Alive;
        }

        /// <summary>
        /// Restarting _part here makes the handle parts count from 0 again after each update; the
        /// status returned is always ALIVE.
        /// </summary>
        public override LifeStatus PostUpdate(float elapsedSeconds)
        {
            _part = 0;
            return LifeStatus.ALIVE;
        }

        public override void PrepDraw()
        {
            // Outside the editor, when attached to a Thing with a non-negative Id, the drawable
            // gets a handle keyed by that Id and the current _part.
            if (!World.IN_EDITOR && AttachedTo != null && AttachedTo.Id >= 0)
            {
                Drawable.Handle = new DrawableHandle(AttachedTo.Id, _part);
            }
            
            float scale = GetDrawScale(true);
            Vector2 scaleVector = GetDrawScaleVector();
            m_prevDrawLocation.XY = GetLocation();
            m_prevDrawLocation.Z = GetZLocation();
            // Screen-space draws add Offset scaled by the draw scale, plus shake, then the Y
            // shift; Offset (10,0) at scale 2 moves the sprite 20 to the right. Otherwise
            // GetDrawLocation places it with parallax 1.
            if (UseScreenLocation)
            {
                Vector2 offset = Offset * scale;
                offset += GetShakeOffset();
                m_prevDrawLocation.XY = m_prevDrawLocation.XY + offset;

                m_prevDrawLocation.Y += GetYShift();
            }
            else
            {
                m_prevDrawLocation.XY = GetDrawLocation(m_prevDrawLocation.XY, 1f);
            }

            float rotation = GetDrawAngle();
            TextureHandle texture = GetTexture();
            DrawManager.getOrResetDrawable(ref Drawable);
            Drawable.Texture = texture;
            Drawable.Location = m_prevDrawLocation.XY;
            Drawable.Origin = Origin;
            Drawable.ScaleVector = Vector2.Multiply(scaleVector, scale);
            Drawable.PostRotateScaleVector = new Vector2(Data.PostRotateScaleX, Data.PostRotateScaleY);
            Drawable.Rotation = rotation;
            Drawable.RotationZ = RotationZ;
            Drawable.SquashStretchAngle = GetSquashStretchAngle();
            Drawable.SquashStretchScale = GetSquashStretchScale();
            Drawable.IsometricSkew = Data.IsometricSkew;
            Drawable.SpriteEffect = GetDrawSpriteEffects();
            Drawable.YOffset = GetDrawLocRelOffsetY();
            Drawable.MeshType = GetDrawMeshType();
            Drawable.Ambient = GetDrawMaterial();
            Drawable.ScreenSpace = GetDrawUseScreenLocation();
            // Screen-space draws get parallax 1.
            Drawable.Parallax = UseScreenLocation ? 1f : GetParallaxAmount();
            Drawable.Color = GetDrawColor();
            Drawable.Hsv = GetHsv();
            float desaturation = GetDesaturation();
            Flasher flasher = GetDrawFlasher();
            // Shaders go by priority: color mask, then an unexpired dissolver, an unexpired
            // flasher, desaturation, added color, then the two light types; when none applies,
            // Shader is not assigned here. Branches needing extra parameters reserve a slot in
            // RenderCommands.DrawableExts and store its index on the Drawable.
            if (m_colorMasker != null)
            {
                Drawable.Shader = DrawManager.Shader.ColorMask;
                int index = DrawManager.GetDrawableExtIndex();
                Drawable.DrawableExtIndex = index;
                RenderCommands.DrawableExts[index].ReplaceHue = m_colorMasker.Hue;
                RenderCommands.DrawableExts[index].ReplaceHue2 = m_colorMasker.Hue2;
                RenderCommands.DrawableExts[index].SaturationAddition = m_colorMasker.SaturationAddition;
                RenderCommands.DrawableExts[index].SaturationAddition2 = m_colorMasker.SaturationAddition2;
                RenderCommands.DrawableExts[index].ValueAddition = m_colorMasker.ValueAddition;
                RenderCommands.DrawableExts[index].ValueAddition2 = m_colorMasker.ValueAddition2;
                RenderCommands.DrawableExts[index].BrightnessAdd = BrightnessAdd;
                RenderCommands.DrawableExts[index].EmissiveLight = m_colorMasker.EmissiveLighting;
            }
            else if (m_dissolver != null && !m_dissolver.hasExpired(World.ElapsedTime))
            {
                Drawable.Shader = DrawManager.Shader.Dissolve;
                int index = DrawManager.GetDrawableExtIndex();
                Drawable.DrawableExtIndex = index;
                RenderCommands.DrawableExts[index].Fraction = m_dissolver.getFraction(World.ElapsedTime);
            }
            else if (flasher != null && !flasher.hasExpired())
            {
                Drawable.Shader = ShouldAddColor() ? DrawManager.Shader.FlasherAddColor : DrawManager.Shader.Flasher;
                Drawable.Color = GetDrawColor();
                int index = DrawManager.GetDrawableExtIndex();
                Drawable.DrawableExtIndex = index;
                RenderCommands.DrawableExts[index].LerpColor = flasher.getFlashedOpacityColor();
            }
            else if (desaturation > 0f)
            {
                Drawable.Shader = DrawManager.Shader.Desaturate;
                // Opacity falls as desaturation rises: a desaturation of 0.25 passes 0.75 to
                // setOpacity.
                Drawable.Color = GetDrawColor().setOpacity(1f - desaturation);
            }
            else if (ShouldAddColor())
            {
                Drawable.Shader = DrawManager.Shader.AddColor;
            }
            else if (LightType == LightType.Light)
            {
                Drawable.Shader = DrawManager.Shader.Light;
            }
            else if (LightType == LightType.LightAndShadow)
            {
                Drawable.Shader = DrawManager.Shader.LightAndShadow;
            }
            // Under the same condition as the handle assignment above, the handle is flagged dirty
            // and static once every field has been written.
            if (!World.IN_EDITOR && AttachedTo != null && AttachedTo.Id >= 0)
            {
                Drawable.Handle.IsDirty = true;
                Drawable.Handle.IsStatic = true;
            }
            if (ChildAnimation != null)
            {
                ChildAnimation.PrepDraw();
            }
            // Advanced after the child is prepared, so the next PrepDraw before PostUpdate uses a
            // new part.
            ++_part;
        }

        /// <summary>
        /// Submits the Drawable that PrepDraw filled, with the given W, and then the child's, so
        /// the child is drawn after the parent.
        /// </summary>
        public override void SubmitDraw(float w)
        {
            Drawable.W = w;
            DrawManager.Draw(ref Drawable, null);
            if (ChildAnimation != null)
            {
                ChildAnimation.SubmitDraw(w);
            }
        }

        /// <summary>
        /// Like SubmitDraw, but the child animation is left out.
        /// </summary>
        public override void SubmitDrawBottomOnly(float w)
        {
            Drawable.W = w;
            DrawManager.Draw(ref Drawable, null);
        }

        public override Rectangle GetDrawBounds(Vector2 location = default, float zLocation = 0, float parallax = 1)
        {                                                                     
            // Starts from the parallaxed draw location, raised by the Z shift scaled by the same
            // parallax.
            location = GetDrawLocation(location, parallax);
            location.Y -= Functions.CalcZShift(zLocation) * parallax;

            float scale = GetDrawScale(true);
            TextureAtlasEntry entry = TextureHandleManager.Get(m_texture);
            // Without an atlas entry for the texture, the bounds are an empty rectangle.
            if (entry == null)
            {
                return Rectangle.Empty;
            }
            Rectangle sourceRect = entry.GetSourceRect();
            Vector2 origin = entry.GetOrigin(Origin, GetDrawSpriteEffects(), sourceRect);
            Vector2 s = entry.Scale * scale;
            // Steps back from the origin to the top-left corner: a 64x32 source at entry scale
            // (1,1) and draw scale 2 with origin (32,16) moves back by (64,32) and spans 128x64.
            location -= origin * s;
            var rect = new Rectangle((int) location.X, (int) location.Y,
                (int) (sourceRect.Width * s.X), (int) (sourceRect.Height * s.Y));

            float squashAmount = GetSquashStretchScale();
            // Squash and stretch is applied only when its scale exceeds 1.
            if (squashAmount > 1f)
            {
                rect = Functions.SquashAndStretchRectangle(squashAmount, GetSquashStretchAngle(), GetDrawLocRelOffsetY(), ref rect);
            }

            float rotation = GetDrawAngle();
            // A rotated rectangle is replaced by GetBoundingRectangle around its center, given
            // |cos|w+|sin|h and |sin|w+|cos|h from the half sizes; at 90 degrees a 128x64 rect
            // passes about 32 and 64.
            if (rotation != 0f)
            {
                float cos = (float) Math.Abs(Math.Cos(rotation));
                float sin = (float) Math.Abs(Math.Sin(rotation));

                float width = rect.Width * 0.5f;
                float height = rect.Height * 0.5f;
                rect = Functions.GetBoundingRectangle(rect.Center.ToVector2(), cos * width + sin * height, 
                    sin * width + cos * height);
            }
            return rect;
        }

        public override Rectangle GetUnscaledArea()
        {
            if (m_texture.IsNull)
            {
                return Rectangle.Empty;
            }

            // Uses the raw location, origin and texture size with no scale, parallax or rotation:
            // location (100,50), origin (16,16), a 32x32 texture and Offset (4,0) give
            // (88,34,32,32).
            var rect = new Rectangle((int) (m_location.X - Origin.X), (int) (m_location.Y - Origin.Y),
                m_texture.Width, m_texture.Height);
            rect.X += (int) Offset.X;
            rect.Y += (int) Offset.Y;
            return rect;
        }

        public override TextureHandle GetTexture()
        {
            return m_texture;
        }

        public override void LoadContent()
        {
            // Loads by the cleaned path and takes Origin from getCenter of the texture; PrepDraw,
            // GetDrawBounds and GetUnscaledArea all use that Origin.
            m_texture = AssetManager.GetTexture(TexturePath, DebugName, true);
            Origin = m_texture.getCenter();
        }

        public override TextureHandle GetFirstFrameTexture()
        {
            return GetTexture();
        }

        public override string ToString()
        {
            string s = $"DatalessAnimation TexturePath = {TexturePath}";
            if (AttachedTo != null)
            {
                s += ", ";
                s += AttachedTo.ToString();
            }

            return s;
        }
    }
}
