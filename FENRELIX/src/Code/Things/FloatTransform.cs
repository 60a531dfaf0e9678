namespace FENRELIX.Code.Things
{
    /// <summary>
    /// Raises a VisualFx's attach height to a target over a duration, so it floats up from what it is attached to.
    /// </summary>
    public class FloatTransform : ValueTransform
    {
        private static int s_created;

        public static FloatTransform create(VisualFx target, float offsetZ, float duration)
        {
            FloatTransform transform = new FloatTransform();
            transform.init(target, offsetZ, duration);
            s_created++;
            return transform;
        }

        public static void logPoolStats()
        {
            Log.Info("{0}: {1} created", typeof(FloatTransform).Name, s_created);
        }

        protected override float GetValue()
        {
            return Fx.AttachOffsetZ;
        }

        protected override void SetValue(float value)
        {
            Fx.AttachOffsetZ = value;
        }
    }
}
