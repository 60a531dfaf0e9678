namespace FENRELIX.Code.Things
{
    /// <summary>
    /// Scrolls its thing's drawing by Speed per second and wraps back after Offset (scaled by
    /// parallax); WrapSystem steps it.
    /// </summary>
    public sealed class WrapComponent : ThingComponent
    {
        public float Offset { get; set; }
        public float Speed { get; set; }
        public float Shift { get; set; }

        public WrapComponent(Thing owner, float offset, float speed) : base(owner)
        {
            Offset = offset;
            Speed = speed;
        }

        public override void Reset()
        {
            Shift = 0f;
        }
    }
}
