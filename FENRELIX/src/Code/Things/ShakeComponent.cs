using Microsoft.Xna.Framework;

namespace FENRELIX.Code.Things
{
    /// <summary>
    /// A running shake of its thing; ShakeSystem steps the offset and drops it when done.
    /// </summary>
    public sealed class ShakeComponent : ThingComponent
    {
        public OffsetHelper ShakeOffset { get; set; }

        public ShakeComponent(Thing owner) : base(owner)
        {
        }

        public bool IsShaking
        {
            get { return ShakeOffset != null; }
        }

        public override void Reset()
        {
            if (ShakeOffset != null) ShakeOffset.Dispose();
            ShakeOffset = null;
        }
    }
}
