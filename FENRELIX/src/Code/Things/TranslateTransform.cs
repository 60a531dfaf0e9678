/*
 * Moves a translatable target toward an end point. It either eases over a fixed duration, or moves
 * at a speed that eases from a start value to an end value as distance is covered. Instances come
 * from a pool of 768 registered when the type is first used; they are set up through create and
 * init and go back to that pool on Dispose. start re-reads the target's location as the start
 * point. update advances the target each frame and can wrap it around the camera's expanded area.
 * finished reports arrival by exact equality with the end point.
 */
using System;
using Microsoft.Xna.Framework;

namespace FENRELIX.Code.Things
{
    internal class TranslateTransform : Transform
    {
        static Pool<TranslateTransform> s_pool = null;

        static TranslateTransform()
        {
            s_pool = new Pool<TranslateTransform>(768, delegate(Pool<TranslateTransform> p) 
                { 
                    return new TranslateTransform(p);
                });
            PoolManager.add(s_pool);
        }

        public static TranslateTransform create(ITranslatable target, Vector2 end, float startSpeed, float endSpeed)
        {
            TranslateTransform vfx = s_pool.Fetch();
            vfx.init(target, end, startSpeed, endSpeed);
            return vfx;
        }

        public static TranslateTransform create(ITranslatable target, Vector2 end, float duration)
        {
            TranslateTransform vfx = s_pool.Fetch();
            vfx.init(target, end, duration);
            return vfx;
        }

        public static void logPoolStats()
        {
        }

        public bool CameraWrap { get; set; }

        Vector2 m_endLocation;
        Vector2 m_startLocation;
        Vector2 m_dir;
        float m_speed;
        float m_startSpeed;
        float m_endSpeed;
        /// <summary>
        /// Progress is a ratio of squared distances, so it measures squared distance covered, not
        /// plain distance.
        /// </summary>
        float m_totalDistanceSqrd;
        float m_duration;
        float m_elapsed;
        Pool<TranslateTransform> m_pool;

        public TranslateTransform(Pool<TranslateTransform> pool)
        {
            m_pool = pool;
        }

        public void init(ITranslatable target, Vector2 end, float duration)
        {
            init(target);
            // A positive m_duration is what makes update take the eased-duration path instead of
            // the speed path.
            m_duration = duration;
            m_elapsed = 0;

            m_endLocation = end;
            m_startLocation = target.Location;
            m_dir = m_endLocation - m_startLocation;
            m_dir.Normalize();

            m_totalDistanceSqrd = Functions.distanceSqrd(m_startLocation, m_endLocation);

            CameraWrap = false;
        }

        public void init(ITranslatable target, Vector2 end, float startSpeed, float endSpeed)
        {
            init(target);

            m_endLocation = end;
            m_startLocation = target.Location;
            m_speed = startSpeed;
            m_startSpeed = startSpeed;
            m_endSpeed = endSpeed;
            m_dir = m_endLocation - m_startLocation;
            m_dir.Normalize();

            m_totalDistanceSqrd = Functions.distanceSqrd(m_startLocation, m_endLocation);

            // Both overloads reset wrapping; CameraWrap is set after init when wanted.
            CameraWrap = false;
        }

        protected override void defaults()
        {
            base.defaults();
            m_endLocation = Vector2.Zero;
            m_startLocation = Vector2.Zero;
            m_dir = Vector2.Zero;
            m_speed = 0;
            m_startSpeed = 0;
            m_endSpeed = 0;
            m_totalDistanceSqrd = 0;
            m_duration = 0;
            m_elapsed = 0;
        }

        public override void start()
        {
            m_elapsed = 0;
            // start recomputes the path from wherever the target is when the transform begins, so
            // the start captured in init can be replaced.
            ITranslatable t = m_target as ITranslatable;
            m_startLocation = t.Location;
            m_dir = m_endLocation - m_startLocation;
            m_dir.Normalize();

            m_totalDistanceSqrd = Functions.distanceSqrd(m_startLocation, m_endLocation);
        }

        public override void update(float elapsedSec)
        {
            ITranslatable t = m_target as ITranslatable;

            if (m_duration > 0)
            {
                // Elapsed time is capped at the duration, so the fraction reaches exactly 1 and
                // SmoothStep lands on the end point, which finished compares exactly.
                m_elapsed = Math.Min(m_elapsed + elapsedSec, m_duration);
                float percentPast = m_elapsed / m_duration;
                t.Location = Vector2.SmoothStep( m_startLocation, m_endLocation, percentPast);
            }
            else
            {
                float distance = m_speed * elapsedSec;
                t.Location += m_dir * distance;

                float currentDistanceSqrd = Functions.distanceSqrd(m_startLocation, t.Location);
                // Example: start (0,0) and end (10,0), with the target at (5,0). The ratio is
                // 25/100 = 0.25, so the speed is eased a quarter of the way while half the
                // distance is covered.
                float pctTraveled = currentDistanceSqrd / m_totalDistanceSqrd;

                if (m_startSpeed != m_endSpeed)
                {
                    m_speed = MathHelper.SmoothStep(m_startSpeed, m_endSpeed, pctTraveled);
                }

                // Once the ratio reaches 1 the target is snapped to the end point. This removes
                // any overshoot and makes finished true.
                if (pctTraveled >= 1.0f)
                {
                    t.Location = m_endLocation;
                }
            }

            // Wrapping shifts start and end by the same offset as the target. The path keeps its
            // shape and progress while the target reappears on the far side.
            if (CameraWrap)
            {
                Vector2 pos = cameraWrap(t.Location);

                if (pos != t.Location)
                {
                    Vector2 offset = Vector2.Subtract(pos, t.Location);
                    m_startLocation = Vector2.Add(m_startLocation, offset);
                    m_endLocation = Vector2.Add(m_endLocation, offset);

                    t.Location = pos;
                }
            }
        }

        private Vector2 cameraWrap(Vector2 location)
        {
            Vector2 newLocation = location;
            Rectangle thingRectangle;

            Thing t = m_target as Thing;

            if (t != null)
            {
                TextureHandle th = t.getTexture();
                // A Thing's footprint is a square whose side is its larger texture side times its
                // scale. Other targets use a 1 by 1 rectangle at the location.
                int diam = (int)(Math.Max(th.Width, th.Height) * t.Scale);
                Point point = new Point(diam, diam);
                thingRectangle = Functions.getRectangle(location, point);
            }
            else
            {
                thingRectangle = new Rectangle((int)location.X, (int)location.Y, 1, 1);
            }

            Rectangle expandedArea = Camera.GetExpandedArea();
            // A target that is entirely past one edge is placed half its size beyond the opposite
            // edge, so it re-enters from outside the area. The vertical checks do the same.
            if (thingRectangle.Left > expandedArea.Right)
            {
                newLocation.X = expandedArea.Left - (thingRectangle.Width * 0.5f);
            }
            else if (thingRectangle.Right < expandedArea.Left)
            {
                newLocation.X = expandedArea.Right + (thingRectangle.Width * 0.5f);
            }

            if (thingRectangle.Bottom < expandedArea.Top)
            {
                newLocation.Y = expandedArea.Bottom + (thingRectangle.Height * 0.5f);
            }
            else if (thingRectangle.Top > expandedArea.Bottom)
            {
                newLocation.Y = expandedArea.Top - (thingRectangle.Height * 0.5f);
            }

            return newLocation;
        }

        public override bool finished()
        {
            ITranslatable t = m_target as ITranslatable;
            // Speed mode reaches this through the snap to the end point, and duration mode through
            // the capped fraction.
            return t.Location.Equals(m_endLocation);
        }

        protected override void Dispose(bool disposing)
        {
            m_pool.Release(this);
        }
    }
}
