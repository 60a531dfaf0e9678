/*
 * Moves a VisualFx's Scale toward a target over a duration, supplying only the getter and setter
 * that ValueTransform's interpolation reads at start and writes each update; create counts each
 * instance for logPoolStats.
 */
namespace FENRELIX.Code.Things
{
    /// <summary>
    /// Scales a VisualFx to a target scale over a duration.
    /// </summary>
    public class ScaleTransform : ValueTransform
    {
        private static int s_created;

        public static ScaleTransform create(VisualFx target, float scale, float duration)
        {
            ScaleTransform transform = new ScaleTransform();
            transform.init(target, scale, duration);
            s_created++;
            return transform;
        }

        public static void logPoolStats()
        {
            Log.Info("{0}: {1} created", typeof(ScaleTransform).Name, s_created);
        }

        /// <summary>
        /// Read once at start as the starting point of the interpolation.
        /// </summary>
        protected override float GetValue()
        {
            return Fx.Scale;
        }

        protected override void SetValue(float value)
        {
            Fx.Scale = value;
        }
    }
}
