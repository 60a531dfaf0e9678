/*
 * Builds visual effects from one shared pool, which initPool must create before any factory method
 * runs, since every path fetches from it. The create overloads fetch and initialise an effect. The
 * other helpers add transforms for fading ghosts, movement between two points, and rotating map
 * decorations. logPoolStats forwards to the transform types' own pool reporting.
 */
using FENRELIX.Code.DataStructures;

using Microsoft.Xna.Framework;


namespace FENRELIX.Code.Things
{
    public static class VisualFxFactory
    {
        static Pool<VisualFx> s_pool = null;

        public static void initPool()
        {
            s_pool = new Pool<VisualFx>(768, delegate(Pool<VisualFx> p) 
            { 
                return new VisualFx(p);
            });
            PoolManager.add(s_pool);
        }

        public static void logPoolStats()
        {
            FloatTransform.logPoolStats();
            FadeTransform.logPoolStats();
            ScaleTransform.logPoolStats();
            RotationTransform.logPoolStats();
            TranslateTransform.logPoolStats();
        }

        /// <summary>
        /// Each create overload checks its own input before fetching, so a null texture or empty
        /// name returns null without taking a pooled effect.
        /// </summary>
        public static VisualFx create(TextureHandle texture, Vector2 location, float angle)
        {
            if (!texture.IsNull)
            {
                VisualFx vfx = s_pool.Fetch();
                vfx.init(texture, location, angle);
                return vfx;
            }

            return null;
        }

        public static VisualFx create(string graphicName, Thing attachTo, float angle)
        {
            if (!string.IsNullOrEmpty(graphicName))
            {
                VisualFx vfx = s_pool.Fetch();
                vfx.init(graphicName, attachTo, angle);
                return vfx;
            }

            return null;
        }

        public static VisualFx create(string graphicName, Vector2 location, float angle)
        {
            if (!string.IsNullOrEmpty(graphicName))
            {
                VisualFx vfx = s_pool.Fetch();
                vfx.init(graphicName, location, angle);
                return vfx;
            }

            return null;
        }

        /// <summary>
        /// This overload has no input to check and always fetches.
        /// </summary>
        public static VisualFx create(Vector2 location, float angle)
        {
            VisualFx vfx = s_pool.Fetch();
            vfx.init(location, angle);
            return vfx;
        }

        /// <summary>
        /// The null check comes before the opacity and scale setters, so they never run on a null
        /// result. The ghost then fades from startOpacity to zero over the given duration.
        /// </summary>
        public static VisualFx createGhostFx(TextureHandle texture, float startOpacity, Vector2 location, float angle, float duration, float scale, bool mirror)
        {
            if (!texture.IsNull)
            {
                VisualFx vfx = VisualFxFactory.create(texture, location, angle);
                vfx.Opacity = startOpacity;
                vfx.Scale = scale;
                if (mirror)
                {
                    vfx.flipHorizontally();
                }
                FadeTransform fade = FadeTransform.create(vfx, 0, duration);
                vfx.addTransform(fade);

                return vfx;
            }

            return null;
        }

        public static VisualFx createGhostFx(string graphicName, float startOpacity, Vector2 location, float angle, float duration, float scale, bool mirror)
        {
            if (!string.IsNullOrEmpty(graphicName))
            {
                VisualFx vfx = VisualFxFactory.create(graphicName, location, angle);
                vfx.Opacity = startOpacity;
                vfx.Scale = scale;
                if (mirror)
                {
                    vfx.flipHorizontally();
                }
                FadeTransform fade = FadeTransform.create(vfx, 0, duration);
                vfx.addTransform(fade);

                return vfx;
            }

            return null;
        }

        /// <summary>
        /// A non-positive duration becomes one second. The distance divided by it gives a constant
        /// speed, so 300 units over 0.5 s gives 600.
        /// </summary>
        public static VisualFx uiCollectOverTimeFx(TextureHandle texture, Vector2 start, Vector2 end, Color color, float duration)
        {
            if (duration <= 0)
            {
                duration = 1;
            }
            float speed = (float)Functions.distance(start, end) / duration;
            return uiCollectAtSpeedFx(texture, start, end, color, speed);
        }

        public static VisualFx uiCollectAtSpeedFx(TextureHandle texture, Vector2 start, Vector2 end, Color color, float speed)
        {
            VisualFx vfx = s_pool.Fetch();
            vfx.init(texture, start, 0);
            vfx.ColorMultiplier = color;
            vfx.useScreenLocation();
            // Equal start and end speeds keep the move at one steady speed with no easing.
            TranslateTransform t = TranslateTransform.create(vfx, end, speed, speed);
            vfx.addTransform(t);


            return vfx;
        }

        public static VisualFx teleportAtSpeedFx(TextureHandle texture, Vector2 start, Vector2 end, float speed)
        {
            VisualFx vfx = s_pool.Fetch();
            vfx.init(texture, start, 0);
            TranslateTransform t = TranslateTransform.create(vfx, end, speed, speed);
            vfx.addTransform(t);
            return vfx;
        }

        public static VisualFx teleportOverTimeFx(TextureHandle texture, Vector2 start, Vector2 end, float duration)
        {
            if (duration <= 0)
            {
                duration = 1;
            }
            float speed = (float)Functions.distance(start, end) / duration;
            return teleportAtSpeedFx(texture, start, end, speed);
        }

        /// <summary>
        /// A flashSpeed of zero or less skips the flash.
        /// </summary>
        public static VisualFx teleportOverTimeFx(TextureHandle texture, Vector2 start, Vector2 end, float duration, Color flashColor, float flashSpeed)
        {
            VisualFx vfx = teleportOverTimeFx(texture, start, end, duration);

            if (flashSpeed > 0)
            {
                vfx.flash(flashColor, flashSpeed);
            }

            return vfx;
        }

        /// <summary>
        /// Map decorations are marked Immortal. When their map thing has a rotation speed, they
        /// spin under a transform whose duration is float.MaxValue.
        /// </summary>
        public static VisualFx createMapFx(MapThing mapThing)
        {
            // load up a new VisualFx with our static pool
            VisualFx vfx = s_pool.Fetch();
            vfx.init(mapThing);
            vfx.Immortal = true;

            // Add a rotation visual fx if necessary
            if (mapThing.RotationSpeed != 0)
            {
                float rotationDelta = 0;
                // The rotation speed is converted from degrees to radians, jittered within plus or
                // minus 0.17453294, and given a random sign. For example, 90 gives about 1.571
                // plus jitter, turning in either direction.
                rotationDelta = MathHelper.ToRadians(mapThing.RotationSpeed) + Deterministic.RandomFloat(-0.17453294f, 0.17453294f, 251);
                rotationDelta *= Deterministic.RandomSignFlip(254);

                RotationTransform rotationTransform = RotationTransform.create(vfx as VisualFx, rotationDelta, float.MaxValue);
                vfx.addTransform(rotationTransform);
            }

            return vfx;
        }
    }
}
