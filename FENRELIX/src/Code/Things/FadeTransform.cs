/*
 * Connects a VisualFx's Opacity to ValueTransform through GetValue and SetValue, so the base class
 * drives the fade. create also counts each instance it makes.
 */
namespace FENRELIX.Code.Things
{
    /// <summary>
    /// Fades a VisualFx's opacity to a target over a duration.
    /// </summary>
    public class FadeTransform : ValueTransform
    {
        /// <summary>
        /// Counts every transform made by create and is never reset. logPoolStats reports this
        /// count.
        /// </summary>
        private static int s_created;

        public static FadeTransform create(VisualFx target, float opacity, float duration)
        {
            FadeTransform transform = new FadeTransform();
            transform.init(target, opacity, duration);
            s_created++;
            return transform;
        }

        public static void logPoolStats()
        {
            Log.Info("{0}: {1} created", typeof(FadeTransform).Name, s_created);
        }

        protected override float GetValue()
        {
            return Fx.Opacity;
        }

        protected override void SetValue(float value)
        {
            Fx.Opacity = value;
        }
    }
}
