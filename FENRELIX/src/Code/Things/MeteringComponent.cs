using System.Collections.Generic;
using FENRELIX.Code.DataStructures;

namespace FENRELIX.Code.Things
{
    /// <summary>
    /// Drives fields of its thing (scale, ambient, colour-mask ratios, child opacity) from audio
    /// meters; MeteringSystem reads FieldsToUpdate each update.
    /// </summary>
    public sealed class MeteringComponent : ThingComponent
    {
        /// <summary>
        /// One metered field: its data, the field's value when metering started and the last
        /// meter fraction applied.
        /// </summary>
        public sealed class FieldEntry
        {
            public MeteringEntry DataEntry;
            public float BaseValueFloat;
            public float PrevT = -1f;
        }

        public MeteringData Data { get; private set; }
        public List<FieldEntry> FieldsToUpdate { get; private set; }
        public int LastWorkFrame { get; set; }

        public MeteringComponent(Thing owner, MeteringData data) : base(owner)
        {
            Data = data;
            FieldsToUpdate = new List<FieldEntry>();
            foreach (MeteringEntry entry in data.Entries)
            {
                FieldsToUpdate.Add(new FieldEntry { DataEntry = entry, BaseValueFloat = ReadBaseValue(owner, entry) });
            }
        }

        private static float ReadBaseValue(Thing owner, MeteringEntry entry)
        {
            if (entry.MeteringValueBase != 0f) return entry.MeteringValueBase;
            switch (entry.Field)
            {
                case MeteringEntry.MeteringField.Scale: return owner.Scale;
                case MeteringEntry.MeteringField.MaterialAmbient: return owner.Material != null ? owner.Material.Ambient : 1f;
                case MeteringEntry.MeteringField.ColorMaskRatio: return owner.ColorMaskRatio;
                case MeteringEntry.MeteringField.ColorMaskEmissiveRatio: return owner.ColorMaskEmissiveRatio;
                default: return 1f;
            }
        }

        public override void Reset()
        {
            LastWorkFrame = 0;
            if (FieldsToUpdate != null)
            {
                foreach (FieldEntry entry in FieldsToUpdate) entry.PrevT = -1f;
            }
        }
    }
}
