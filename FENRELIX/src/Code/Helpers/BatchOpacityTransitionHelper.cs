/*
 * Fades a group of things from each one's own starting opacity to one shared end opacity, one step
 * per Step call. PopulateItems records each thing's current alpha as a fraction from 0 to 1. Step
 * sets the interpolated opacity and drops disposed things. Dispose empties the batch and returns
 * the instance to a shared pool.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using FENRELIX.Code.Things;

namespace FENRELIX.Code.Helpers {
    public sealed class BatchOpacityTransitionHelper : AbstractBatchTransitionHelper<float> {
        private static Pool<BatchOpacityTransitionHelper> s_pool =
            new Pool<BatchOpacityTransitionHelper>(p => new BatchOpacityTransitionHelper());

        /// <summary>
        /// Instances come only from the pool because the constructor is private, so a fetched
        /// instance may be one that was used and released before.
        /// </summary>
        public static BatchOpacityTransitionHelper Create() {
            return s_pool.Fetch();
        }

        private BatchOpacityTransitionHelper() {
        }

        protected override void PopulateItems(IEnumerable<Thing> items) {
            Batch.Clear();
            foreach (Thing thing in items) {
                Batch.Add(new BatchItem {
                    Thing = thing,
                    StartValue = thing.ColorMultiplier.A / 255f
                });
            }
        }

        public override void Dispose() {
            Batch.Reset();
            s_pool.Release(this);
        }

        public override bool Step() {
            float frac = GetFraction();
            bool done = frac >= 1f;
            if (SmoothStep) {
                int k = 0;
                for (int i = 0; i < Batch.Count; i++) {
                    BatchItem item = Batch[i];
                    var mod = MathHelper.SmoothStep(item.StartValue, EndValue, frac);
                    if (item.Thing.IsDisposed) {
                        continue;
                    }
                    item.Thing.ColorMultiplier = Functions.setOpacity(item.Thing.ColorMultiplier, mod);
                    // k is the write index: surviving items are copied down over disposed ones in
                    // their original order, and the count is then cut to k, so a disposed thing is
                    // dropped now and never visited again.
                    Batch[k] = item;
                    k++;
                }
                Batch.Count = k;
            } else {
                int k = 0;
                for (int i = 0; i < Batch.Count; i++) {
                    BatchItem item = Batch[i];
                    var mod = MathHelper.Lerp(item.StartValue, EndValue, frac);
                    if (item.Thing.IsDisposed) {
                        continue;
                    }
                    item.Thing.ColorMultiplier = Functions.setOpacity(item.Thing.ColorMultiplier, mod);
                    Batch[k] = item;
                    k++;
                }
                Batch.Count = k;
            }
            return done;
        }

    }
}
