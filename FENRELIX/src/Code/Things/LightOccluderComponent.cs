/*
 * Keeps a light-occluding polygon for a thing and turns it into a drawable for the renderer.
 * SetupGeometry builds the polygon from the thing's occluder points, or copies the thing's own
 * geometry when there are none. GetOccluderDrawable shifts a copy of the polygon for parallax and
 * hands its points to a drawable extension slot.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FENRELIX.Code.DataStructures;
using FENRELIX.Rendering;
using System.Collections.Generic;

namespace FENRELIX.Code.Things
{
    public sealed class LightOccluderComponent : ThingComponent
    {
        public Polygon Geometry { get; set; }

        public LightOccluderComponent(Thing owner) : base(owner)
        {
        }

        /// <summary>
        /// Transforms around the owner's location in a fixed order: scale, horizontal flip,
        /// vertical flip, then rotation by the negated body angle (0.5 rad becomes -0.5), and only
        /// when the owner allows rotating geometry. Missing data or an empty point list falls back
        /// to a clone of the owner's geometry.
        /// </summary>
        public static Polygon SetupGeometry(Thing owner)
        {
            ThingData data = owner.m_thingData;
            if (data != null && data.OccluderPoints.Count > 0)
            {
                Polygon geometry;
                const float angle = 0;
                geometry = Polygon.Create(owner.Location, data.OccluderPoints, angle);
                if (owner.Body.Scale != 1.0f)
                {
                    geometry.Scale(owner.Location, owner.Body.Scale);
                }
                if (owner.Body.Flips.HasFlag(SpriteEffects.FlipHorizontally))
                {
                    geometry.FlipHorizontal(owner.Location);
                }
                if (owner.Body.Flips.HasFlag(SpriteEffects.FlipVertically))
                {
                    geometry.FlipVertical(owner.Location);
                }
                float radian = owner.Body.Angle * -1;
                if (owner.ShouldRotateGeometry())
                { 
                    geometry.Rotate(owner.Location, radian);
                }
                return geometry;
            }
            return owner.Geometry.Clone();
        }

        public void SetupGeometry()
        {
            Geometry = SetupGeometry(Owner);
        }

        public static void GetOccluderDrawable(Polygon polygon, float parallax, Vector2 drawLocation, float angle, ref Drawable drawable)
        {
            // Works on a clone that is disposed at the end of the block, so the caller's polygon
            // is never offset. The points are copied into a new list before that happens.
            using (polygon = polygon.Clone())
            {

            if (parallax != 1)
            {
                // Maps the draw location to the screen at this parallax and back to the world at
                // parallax 1; the difference moves the polygon to match.
                Vector2 paraPoint = Camera.WorldToScreenParallax(drawLocation, parallax);
                Vector2 realPoint = Camera.ScreenToWorldParallax(paraPoint, 1);
                Vector2 shift = realPoint - drawLocation;
                polygon.Offset(shift);
            }

            drawable.Texture = AssetManager.GetBlankTexture();
            drawable.Color = Color.Red;
            drawable.Rotation = -angle;
            drawable.ScreenSpace = false;
                drawable.Origin = polygon.Points[0];
            int drawableExtIndex = DrawManager.GetDrawableExtIndex(); 
            drawable.DrawableExtIndex = drawableExtIndex;
            RenderCommands.DrawableExts[drawableExtIndex].Data = new List<Vector2>(polygon.Points);
            }
        }

        public void GetOccluderDrawable(ref Drawable drawable)
        {
            Polygon geometry = Geometry;
            float parallax = Owner.GetParallaxAmount();
            Vector2 drawLocation = Owner.getDrawLocationCurrent(1);
            // The drawable is not rotated here; any rotation is already in the polygon from
            // SetupGeometry.
            const float angle = 0;
            GetOccluderDrawable(geometry, parallax, drawLocation, angle, ref drawable);
        }

        public override void Reset()
        {

        }
    }
}
