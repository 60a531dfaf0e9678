/*
 * Turns a VisualFx at a fixed rate: create stores target, rate and duration, start zeroes the
 * elapsed time, and each update shifts the angle by rate times the frame's seconds. A
 * float.MaxValue duration never adds to the elapsed time, so finished stays false.
 */
namespace FENRELIX.Code.Things
{
    /// <summary>
    /// Turns a VisualFx at a steady rate (radians per second) for a duration; float.MaxValue runs
    /// for the effect's whole life.
    /// </summary>
    public class RotationTransform : Transform
    {
        private static int s_created;

        private float m_speed;
        private float m_duration;
        private float m_elapsed;

        public static RotationTransform create(VisualFx target, float radiansPerSecond, float duration)
        {
            RotationTransform transform = new RotationTransform();
            transform.init(target);
            transform.m_speed = radiansPerSecond;
            transform.m_duration = duration;
            // Counts every create call; logPoolStats reports the total.
            s_created++;
            return transform;
        }

        public static void logPoolStats()
        {
            Log.Info("{0}: {1} created", typeof(RotationTransform).Name, s_created);
        }

        public override void start()
        {
            m_elapsed = 0f;
        }

        public override void update(float elapsedSec)
        {
            VisualFx fx = m_target as VisualFx;
            // At 2 radians per second, a 0.25 s frame turns the effect 0.5 radians.
            fx.shiftAngle(m_speed * elapsedSec);
            if (m_duration != float.MaxValue) m_elapsed += elapsedSec;
        }

        public override bool finished()
        {
            return m_elapsed >= m_duration;
        }
    }
}
