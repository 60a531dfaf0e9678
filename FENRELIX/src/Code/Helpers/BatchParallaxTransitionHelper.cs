/*
 * Moves a group of things from each one's own starting parallax to one shared end parallax, and
 * can also carry their scale and Z location along so they keep their on-screen size and position.
 * PopulateItems records each thing's parallax and empties the scale list, so MatchScale must run
 * after it to fill that list. Step then advances both lists by the same fraction and removes
 * disposed things from each. Dispose resets both lists and returns the instance to the shared
 * pool.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using FENRELIX.Code.Things;

namespace FENRELIX.Code.Helpers {
    public sealed class BatchParallaxTransitionHelper : AbstractBatchTransitionHelper<float> {
        private static Pool<BatchParallaxTransitionHelper> s_pool =
            new Pool<BatchParallaxTransitionHelper>(p => new BatchParallaxTransitionHelper());

        /// <summary>
        /// Holds the start and target scale and Z location for one thing; MatchScale fills it and
        /// Step reads it.
        /// </summary>
        private struct MatchScaleInfo {
            public Thing Thing;
            public float StartScale;
            public float EndScale;
            public float StartZ;
            public float EndZ;
        };

        public static BatchParallaxTransitionHelper Create() {
            return s_pool.Fetch();
        }

        /// <summary>
        /// This is kept apart from Batch because only things whose parallax actually changes get an
        /// entry, and it is reused across pool cycles.
        /// </summary>
        private WorkList<MatchScaleInfo> _matchScaleBatch = new WorkList<MatchScaleInfo>();

        private BatchParallaxTransitionHelper() {
        }

        protected override void PopulateItems(IEnumerable<Thing> items) {
            Batch.Clear();
            _matchScaleBatch.Clear();
            foreach (Thing thing in items) {
                Batch.Add(new BatchItem {
                    Thing = thing,
                    StartValue = thing.Parallax
                });
            }
        }

        public override void Dispose() {
            Batch.Reset();
            _matchScaleBatch.Reset();
            s_pool.Release(this);
        }

        /// <summary>
        /// For each item in the batch that is not at the current parallax, this
        /// computes the scale at the target parallax that would retain its
        /// original on-screen size, and the Z location at the target parallax
        /// that retains the item's on-screen position.
        /// The smooth transition should then be done across all info in the
        /// MatchScale batch by the same amount as the Parallax batch.
        /// </summary>
        public void MatchScale() {
            _matchScaleBatch.Clear();
            for (int i = 0; i < Batch.Count; i++) {
                var item = Batch[i];
                // This is the ratio of start parallax to end parallax, so EndValue must already be
                // set when this runs. Going from parallax 2 to 1 gives 2, so a scale of 1.5 ends
                // at 3 and a Z of 10 ends at 20.
                float scaleRatio = item.StartValue / EndValue;
                if (scaleRatio != 1) {
                    _matchScaleBatch.Add(new MatchScaleInfo {
                        Thing = item.Thing,
                        StartScale = item.Thing.Scale,
                        EndScale = item.Thing.Scale * scaleRatio,
                        StartZ = item.Thing.m_zLocation,
                        EndZ = item.Thing.m_zLocation * scaleRatio
                    });
                }
            }
        }

        public override bool Step() {
            float frac = GetFraction();
            // done is fixed before the loops run, so the step that reaches the end still writes
            // the final values in both lists before returning true.
            bool done = frac >= 1f;
            if (SmoothStep) {
                int k = 0;
                for (int i = 0; i < Batch.Count; i++) {
                    BatchItem item = Batch[i];
                    if (item.Thing.IsDisposed) {
                        continue;
                    }
                    var mod = MathHelper.SmoothStep(item.StartValue, EndValue, frac);
                    item.Thing.AdjustParallax(mod);
                    Batch[k] = item;
                    k++;
                }
                Batch.Count = k;
                k = 0;
                // This loop runs over the scale list with the same frac as the parallax loop
                // above, so size, Z and parallax move together.
                for (int i = 0; i < _matchScaleBatch.Count; i++) {
                    var item = _matchScaleBatch[i];
                    if (item.Thing.IsDisposed) {
                        continue;
                    }
                    var scale = MathHelper.SmoothStep(item.StartScale, item.EndScale, frac);
                    item.Thing.setSize(scale, done);
                    var z = MathHelper.SmoothStep(item.StartZ, item.EndZ, frac);
                    // ShiftZLocation takes an offset, so the target Z is turned into a difference
                    // from the current Z: a current Z of 12 and a target of 14 give a shift of 2.
                    item.Thing.ShiftZLocation(z - item.Thing.m_zLocation, done);
                    _matchScaleBatch[k] = item;
                    k++;
                }
                // The scale list is compacted separately, so a disposed thing drops out of both
                // lists.
                _matchScaleBatch.Count = k;
            } else {
                int k = 0;
                for (int i = 0; i < Batch.Count; i++) {
                    BatchItem item = Batch[i];
                    if (item.Thing.IsDisposed) {
                        continue;
                    }
                    var mod = MathHelper.Lerp(item.StartValue, EndValue, frac);
                    item.Thing.AdjustParallax(mod);
                    Batch[k] = item;
                    k++;
                }
                Batch.Count = k;
                k = 0;
                for (int i = 0; i < _matchScaleBatch.Count; i++) {
                    var item = _matchScaleBatch[i];
                    if (item.Thing.IsDisposed) {
                        continue;
                    }
                    var scale = MathHelper.Lerp(item.StartScale, item.EndScale, frac);
                    item.Thing.setSize(scale, done);
                    var z = MathHelper.Lerp(item.StartZ, item.EndZ, frac);
                    item.Thing.ShiftZLocation(z - item.Thing.m_zLocation, done);
                    _matchScaleBatch[k] = item;
                    k++;
                }
                _matchScaleBatch.Count = k;
            }
            return done;
        }

    }
}
