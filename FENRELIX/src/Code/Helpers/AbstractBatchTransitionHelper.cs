using System.Collections.Generic;
using FENRELIX.Code.Things;

namespace FENRELIX.Code.Helpers
{
    /// <summary>
    /// Moves one value of a batch of Things from each Thing's start value to EndValue over
    /// Duration seconds of world time; subclasses say which value and apply it in Step.
    /// </summary>
    public abstract class AbstractBatchTransitionHelper<T> : IBatchTransitionHelper
    {
        public struct BatchItem
        {
            public Thing Thing;
            public T StartValue;
        }

        protected readonly WorkList<BatchItem> Batch = new WorkList<BatchItem>();

        public T EndValue { get; protected set; }
        public float Duration { get; protected set; }
        public bool SmoothStep { get; protected set; }

        private float _startTime;

        /// <summary>
        /// Takes the start values from the Things now and starts the clock.
        /// </summary>
        public void Init(IEnumerable<Thing> items, T endValue, float duration, bool smoothStep)
        {
            EndValue = endValue;
            Duration = duration;
            SmoothStep = smoothStep;
            _startTime = World.ElapsedTime;
            PopulateItems(items);
        }

        /// <summary>
        /// 0 at the start, 1 (and beyond) once Duration has passed; 1 for a zero duration.
        /// </summary>
        protected float GetFraction()
        {
            if (Duration <= 0f)
            {
                return 1f;
            }
            return (World.ElapsedTime - _startTime) / Duration;
        }

        protected abstract void PopulateItems(IEnumerable<Thing> items);

        public abstract bool Step();

        public abstract void Dispose();
    }
}
