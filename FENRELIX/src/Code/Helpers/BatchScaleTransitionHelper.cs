/*
 * Resizes a group of things from each one's own starting scale to one shared end scale, one step
 * per Step call. PopulateItems records the current scales. Step sets the interpolated sizes using
 * Lerp or SmoothStep and drops disposed things. Dispose clears the batch and returns the instance
 * to the shared pool.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using FENRELIX.Code.Things;

namespace FENRELIX.Code.Helpers {
    public sealed class BatchScaleTransitionHelper : AbstractBatchTransitionHelper<float> {
        private static Pool<BatchScaleTransitionHelper> s_pool =
            new Pool<BatchScaleTransitionHelper>(p => new BatchScaleTransitionHelper());

        public static BatchScaleTransitionHelper Create() {
            return s_pool.Fetch();
        }

        private BatchScaleTransitionHelper() {
        }

        protected override void PopulateItems(IEnumerable<Thing> items) {
            Batch.Clear();
            foreach (Thing thing in items) {
                Batch.Add(new BatchItem {
                    Thing = thing,
                    StartValue = thing.Scale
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
                    if (item.Thing.IsDisposed) {
                        continue;
                    }
                    var mod = MathHelper.SmoothStep(item.StartValue, EndValue, frac);
                    // done is passed on every call, so setSize receives true only on the step
                    // where frac reaches 1 or more.
                    item.Thing.setSize(mod, done);
                    Batch[k] = item;
                    k++;
                }
                // Disposed things were skipped and the survivors shifted down, so cutting Count to
                // k removes them from later steps.
                Batch.Count = k;
            } else {
                int k = 0;
                for (int i = 0; i < Batch.Count; i++) {
                    BatchItem item = Batch[i];
                    if (item.Thing.IsDisposed) {
                        continue;
                    }
                    var mod = MathHelper.Lerp(item.StartValue, EndValue, frac);
                    item.Thing.setSize(mod, done);
                    Batch[k] = item;
                    k++;
                }
                Batch.Count = k;
            }
            return done;
        }

    }
}
