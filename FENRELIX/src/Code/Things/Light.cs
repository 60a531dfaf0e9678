/*
 * Draws a light sprite that follows either a Thing or another Animation, or sits at the origin
 * when attached to neither. Init picks the attachment and light type on an instance that may be
 * reused. PrepDraw copies color, scale, parallax and depth from a parent animation into the
 * light's own Animation before it is submitted. The bounds and location queries forward to
 * whichever parent is set, checking the Thing first. GetDrawBoundsWithParallax builds a rotated
 * texture box, cached by rotation and scale, and widens it for stretching and parallax.
 * ReleaseAnim returns the animation to AnimationManager and tells World about an attached light
 * going away.
 */
using Valvanix.DataDef;
using AnimationDataDef = Valvanix.DataDef.AnimationDataDef;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FENRELIX.Code.DataStructures;
using FENRELIX.Rendering;
using System;
using DataDef = Valvanix.DataDef.AnimationDataDef;
using FENRELIX.Code.Helpers;

namespace FENRELIX.Code.Things
{
    public class Light : IRenderComponent
    {
        /// <summary>
        /// _lastRotation and _lastScale key the cached _extents, the half size of the rotated
        /// texture box. The extents are recomputed only when either key changes.
        /// </summary>
        private float _lastRotation = 0;
        private Vector2 _lastScale = Vector2.Zero;
        private Vector2 _extents = Vector2.Zero;

        public Animation Anim { get; private set; }  // Animation to display
        /// <summary>
        /// Falls back to Entity.Null while no animation is held.
        /// </summary>
        public Entity Entity => Anim?.Entity ?? Entity.Null;

        public AnimationDataDef.SortMode SortMode { get; set; }
        
        public MapThingGroupId DrawGroup => GetGroupName();

        public Thing AttachedTo { get; private set; } // thing to attach to
        public Animation AttachedToAnim { get; private set; } // thing to attach to

        public float OpacityMultiplier { get; set; }
        /// <summary>
        /// Only a Thing attachment can cast shadows; a light on an animation, or an unattached
        /// light, never does.
        /// </summary>
        public bool CreatesShadow => (AttachedTo != null && AttachedTo.CreatesShadows() == true);

        public SortScore SortScore { get; set; }
        public int Id { get; private set; }
        /// <summary>
        /// Resolves to the nearest Thing: the direct one, else the parent animation's Thing, else
        /// the parent animation itself. An unattached light uses a point at GetLocation, which is
        /// the origin with depth 0.
        /// </summary>
        public Bounds Bounds
        {
            get
            {
                if (AttachedTo != null)
                {
                    return AttachedTo.Bounds;
                }
                else if (AttachedToAnim != null)
                {
                    Thing thing = AttachedToAnim.AttachedTo;
                    if (thing != null)
                    {
                        return thing.Bounds;
                    }
                    else
                    {
                        return AttachedToAnim.Bounds;
                    }
                }
                else
                {
                    Vector2 loc = GetLocation();
                    return Bounds.FromLocation(ref loc, GetZLocation());
                }
            }
        }

        /// <summary>
        /// Uses the same lookup order as Bounds. With no parent, the key is the truncated Y of
        /// GetLocation, which is 0.
        /// </summary>
        public int SecondarySortKey
        {
            get
            {
                if (AttachedTo != null)
                {
                    return AttachedTo.SecondarySortKey;
                }
                else if (AttachedToAnim != null)
                {
                    Thing thing = AttachedToAnim.AttachedTo;
                    if (thing != null)
                    {
                        return thing.SecondarySortKey;
                    }
                    else
                    {
                        return AttachedToAnim.SecondarySortKey;
                    }
                }
                else
                {
                    Vector2 loc = GetLocation();
                    return (int)loc.Y;
                }
            }
        }

        public Light()
        {
            Defaults();
        }

        /// <summary>
        /// The attachments are nulled before ReleaseAnim, so this path only returns the animation
        /// and never calls World.OnDisposed. _lastRotation starts at float.MinValue so the first
        /// GetTextureArea call with a real rotation misses the cache and computes extents.
        /// </summary>
        private void Defaults()
        {
            AttachedTo = null;
            AttachedToAnim = null;
            ReleaseAnim();
            _extents = Vector2.Zero;
            _lastRotation = float.MinValue;
            _lastScale = Vector2.Zero;
            OpacityMultiplier = 1.0f;
            Id = -1;
            SortMode = AnimationDataDef.SortMode.Isometric;
        }

        /// <summary>
        /// Reinitializes the instance and returns it for chaining. AttachedTo must be assigned
        /// before the light type is chosen, because CreatesShadow reads it.
        /// </summary>
        public Light Init(Animation animation, Thing attachedTo, int id)
        {
            Defaults();
            AttachedTo = attachedTo;
            Anim = animation;
            Anim.LightType = CreatesShadow ? LightType.DirectionalShadow : LightType.Point;
            Id = id;
            // A visible thing sorts isometrically; an invisible one sorts by perspective Y.
            SortMode = attachedTo.isVisible() ? AnimationDataDef.SortMode.Isometric : AnimationDataDef.SortMode.PerspectiveY;
            return this;
        }

        /// <summary>
        /// A light attached to an animation always gets sort mode FromParent and light type Light
        /// from this overload.
        /// </summary>
        public Light Init(Animation animation, Animation attachedToAnim, int id)
        {
            Defaults();
            AttachedToAnim = attachedToAnim;
            Anim = animation;
            Anim.LightType = LightType.Light;
            Id = id;
            SortMode = AnimationDataDef.SortMode.FromParent;
            return this;
        }

        /// <summary>
        /// Builds the axis-aligned box around a texture rotated by rotation, using absolute cos and
        /// sin to rotate the half extents. A 64 by 32 texture at scale 1 has half extents (32, 16);
        /// at 90 degrees they become about (16, 32), and at 45 degrees both are about 33.9.
        /// Location is applied after the cache, so moving without rotating or rescaling reuses it.
        /// A missing texture gives a zero-size box at drawLocation.
        /// </summary>
        private Rectangle GetTextureArea(Vector2 drawLocation, Vector2 drawScale, float rotation)
        {
            Rectangle result;
            if (_lastRotation != rotation || _lastScale != drawScale)
            {
                _lastRotation = rotation;
                _lastScale = drawScale;
                TextureHandle textureHandle = Anim.GetFirstFrameTexture();
                if (textureHandle.IsNull)
                {
                    _extents = Vector2.Zero;
                }
                else
                {
                    _extents = new Vector2(textureHandle.Width * drawScale.X * 0.5f, textureHandle.Height * drawScale.Y * 0.5f);

                    float cos = Math.Abs((float)Math.Cos(rotation));
                    float sin = Math.Abs((float)Math.Sin(rotation));

                    float width = _extents.X;
                    float height = _extents.Y;

                    _extents.X = cos * width + sin * height;
                    _extents.Y = sin * width + cos * height;
                }
            }

            result = Functions.getBoundBox(drawLocation - _extents, drawLocation + _extents);

            return result;
        }

        /// <summary>
        /// A Thing attachment uses the thing's first group name; an unattached light draws in the
        /// Overlay group.
        /// </summary>
        public MapThingGroupId GetGroupName()
        {
            if (AttachedTo != null)
            {
                return AttachedTo.getFirstGroupName();
            }
            else if (AttachedToAnim != null)
            {
                return AttachedToAnim.GetGroupName();
            }
            else
            {
                return MapThingGroup.Overlay;
            }
        }

        public void PrepDraw()
        {
            Vector2 drawLocation = GetDrawLocation();
            PrepDraw(drawLocation);
        }

        /// <summary>
        /// Only a parent animation feeds values here. For Thing attachments and unattached lights
        /// the color stays white, and the light's own animation keeps its location and scale.
        /// </summary>
        private void PrepDraw(Vector2 drawLocation)
        {
            Color attachedColor = Color.White;
            float attachedScale = 1;
            float attachedAngle = 0;
            float squashAngle = 0;
            float squash = 1;
            Vector2 postScale = Vector2.One;
            float attachedZLocation = 0f;
            float attachedParallaxAmount = 1f;
            SpriteEffects spriteEffects = SpriteEffects.None;
            if (AttachedToAnim != null)
            {
                attachedColor = AttachedToAnim.GetDrawColor();

                if (Anim != null)
                {
                    attachedScale = AttachedToAnim.GetScale();
                }
                else
                {
                    attachedScale *= AttachedToAnim.GetDrawScale();
                }

                if(AttachedToAnim.Data.AngleFromOwner == DataDef.FromOwnerBehavior.Take)
                {
                    attachedAngle = (float)AttachedToAnim.GetAngle();
                }

                spriteEffects = AttachedToAnim.OwnBody.Flips;
                attachedParallaxAmount = AttachedToAnim.GetParallaxAmount();
                attachedZLocation = AttachedToAnim.GetZLocation();

                if (AttachedToAnim.AttachedBody != null)
                {
                    squashAngle = AttachedToAnim.AttachedBody.SquashStretchAngle;
                    squash = AttachedToAnim.AttachedBody.SquashStretchScale;
                }
                postScale = new Vector2(AttachedToAnim.Data.PostRotateScaleX, AttachedToAnim.Data.PostRotateScaleY);
                Anim.SetColor(attachedColor, null);
                Anim.SetLocation(drawLocation);
                Anim.SetScale(attachedScale);
                Anim.SetParallax(attachedParallaxAmount, false);
                Anim.SetZLocation(attachedZLocation, false);
            }
            // Opacity is the parent's alpha fraction times OpacityMultiplier: alpha 204 (0.8) with
            // a multiplier of 0.5 gives 0.4. With no parent animation, the opacity is
            // OpacityMultiplier alone.
            attachedColor = Functions.setOpacity(attachedColor, ((float)attachedColor.A / 255.0f) * OpacityMultiplier);
            Anim.SetColor(attachedColor, null);
            Anim.PrepDraw();
            Anim.Drawable.Handle.Id = (uint)Id;
        }

        public void SubmitDraw(float weight)
        {
            Anim.SubmitDraw(weight);
        }

        /// <summary>
        /// PrepDraw must run before SubmitDraw; this method does both in that order.
        /// </summary>
        public void Draw(float weight)
        {
            PrepDraw();
            SubmitDraw(weight);
        }

        /// <summary>
        /// Sort bounds come from the parent rather than from the light's own texture; an unattached
        /// light gets Rectangle.Empty.
        /// </summary>
        public Rectangle GetSortDrawBounds()
        {
            if (AttachedTo != null)
            {
                return AttachedTo.GetDrawBoundsWithParallax();
            }
            else if (AttachedToAnim != null)
            {
                return AttachedToAnim.GetDrawBounds(AttachedToAnim.GetParallaxAmount());
            }
            else
            {
                return Rectangle.Empty;
            }
        }

        public Rectangle GetDrawBoundsWithParallax(bool forWorstCase)
        {
            Vector2 drawLocation = GetDrawLocation();
            float drawScale = Anim.GetDrawScale();
            Vector2 drawScaleVector = Anim.GetDrawScaleVector();
            float angle = 0;
            float parallax = 1;
            float squash = 1;
            float squashAndStretchAngle = 0;
            float squashAndStretchY = 0;
            // The draw location is lifted by the Z shift of the parent's depth times parallax, and
            // the texture is then boxed at the combined scale and the parent's angle.
            if (AttachedTo != null)
            {
                angle = (float)AttachedTo.getAngle();
                parallax = AttachedTo.GetParallaxAmount();
                squashAndStretchAngle = AttachedTo.Body.SquashStretchAngle;
                squash = AttachedTo.Body.SquashStretchScale;
                squashAndStretchY = AttachedTo.getDrawLocRelOffsetY();
                drawLocation.Y -= Functions.CalcZShift(AttachedTo.getZLocation()) * parallax;
            }
            else if (AttachedToAnim != null)
            {
                drawScale *= AttachedToAnim.GetDrawScale();
                angle = (float)AttachedToAnim.GetAngle();
                parallax = AttachedToAnim.GetParallaxAmount();
                squashAndStretchAngle = AttachedToAnim.GetSquashStretchAngle();
                squash = AttachedToAnim.GetSquashStretchScale();
                squashAndStretchY = AttachedToAnim.GetDrawLocRelOffsetY();
                drawLocation.Y -= Functions.CalcZShift(AttachedToAnim.GetZLocation()) * parallax;
            }
            Rectangle result = GetTextureArea(drawLocation, drawScaleVector * drawScale, angle);
            // Only a stretch above 1 grows the box; squash values at or below 1 leave the box as
            // computed.
            if (squash > 1.0f)
            {
                result = Functions.SquashAndStretchRectangle(squash, squashAndStretchAngle, squashAndStretchY, ref result);
            }

            // The box grows by the screen size divided by zoom plus the box's own size, each
            // multiplied by parallax minus 1, plus 1 pixel. With parallax 1.5, zoom 2 and a box
            // 100 wide, the width grows by Camera.WIDTH * 0.25 + 51 and X moves left by half of
            // that. forWorstCase divides by the minimum zoom instead, which gives the largest
            // growth.
            if (parallax > 1)
            {
                float sizeChange = (parallax - 1) / (forWorstCase ? Camera.MIN_GAME_ZOOM : Camera.Zoom);
                int widthGrow = (int)(Camera.WIDTH * sizeChange + result.Width * (parallax - 1) + 1);
                int heightGrow = (int)(Camera.HEIGHT * sizeChange + result.Height * (parallax - 1) + 1);
                result.X -= widthGrow / 2;
                result.Width += widthGrow;
                result.Y -= heightGrow / 2;
                result.Height += heightGrow;
            }

            return result;
        }

        /// <summary>
        /// The location queries below share one order: the Thing parent, then the animation parent,
        /// then a neutral value (origin, parallax 1, draw origin, depth 0).
        /// </summary>
        public Vector2 GetLocation()
        {
            if (AttachedTo != null)
            {
                return AttachedTo.getLocation();
            }
            else if (AttachedToAnim != null)
            {
                return AttachedToAnim.GetLocation();
            }
            else
            {
                return Vector2.Zero;
            }
        }

        public float GetParallaxAmount()
        {
            if (AttachedTo != null)
            {
                return AttachedTo.GetParallaxAmount();
            }
            else if (AttachedToAnim != null)
            {
                return AttachedToAnim.GetParallaxAmount();
            }
            else
            {
                return 1;
            }
        }

        public Vector2 GetDrawLocation()
        {
            if (AttachedTo != null)
            {
                return AttachedTo.getDrawLocation(AttachedTo.getLocation(), AttachedTo.GetParallaxAmount());
            }
            else if (AttachedToAnim != null)
            {
                return AttachedToAnim.GetDrawLocation(AttachedToAnim.GetLocation(), AttachedToAnim.GetParallaxAmount());
            }
            else
            {
                return Vector2.Zero;
            }
        }

        public float GetZLocation()
        {
            if (AttachedTo != null)
            {
                return AttachedTo.getZLocation();
            }
            else if (AttachedToAnim != null)
            {
                return AttachedToAnim.GetZLocation();
            }
            else
            {
                return 0f;
            }
        }

        /// <summary>
        /// World is told only while an attachment is still set. The animation goes back to
        /// AnimationManager and is nulled, so the light has no animation until Init runs again.
        /// </summary>
        public void ReleaseAnim()
        {
            if (AttachedTo != null || AttachedToAnim != null)
            {
                World.OnDisposed(this);
            }
            if (Anim != null)
            {
                AnimationManager.Release(Anim);
                Anim = null;
            }
        }

        public LifeStatus Update(float elapsedSeconds)
        {
            // The light type is re-evaluated from CreatesShadow on every update, so a thing that
            // starts or stops casting shadows switches the light between DirectionalShadow and
            // Point.
            Anim.LightType = CreatesShadow ? LightType.DirectionalShadow : LightType.Point;
            return Anim.Update(elapsedSeconds);
        }

        public void UpdateSortScore()
        {
        }

        /// <summary>
        /// Sorts ascending by SortScore.Value. The ulongs are compared rather than subtracted,
        /// because their difference cannot be returned as a signed int.
        /// </summary>
        public int CompareTo(IRenderComponent other)
        {
            ulong myScore = SortScore.Value;
            ulong otherScore = other.SortScore.Value;
            if (myScore < otherScore)
            {
                return -1;
            }
            else if (otherScore < myScore)
            {
                return 1;
            }
            return 0;
        }

        public override string ToString()
        {
            if (AttachedTo != null)
            {
                return string.Format("{0} {1}", Anim?.ToString() ?? "null", AttachedTo);
            }
            else if (AttachedToAnim != null)
            {
                // For animation parents, the parent's IsDisposed flag is included in the text.
                return string.Format("{0} {1} {2}", Anim?.ToString() ?? "null", AttachedToAnim, AttachedToAnim.IsDisposed);
            }
            else
            {
                return string.Format("{0}", Anim?.ToString() ?? "null");
            }
        }
    }
}
