/*
 * Describes how named meter channels modify rendering fields, and loads those descriptions from
 * XML. Each MeteringEntry ties one MeteringField to a channel name, with ranges for the meter
 * input, a multiplier and an addition, plus pulse settings; MeteringData keeps a list of them.
 * read applies the Metering element's attributes, then adds one entry per node named Entry until
 * the next node named Metering. It then calls postRead, which sets AlwaysUpdate when any entry has
 * a nonzero PulseIntensity. Copy duplicates value and string fields by reflection and gives the
 * copy its own list holding the same entry objects.
 */
namespace FENRELIX.Code.DataStructures
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Reflection;
    using System.Xml;

    using FENRELIX.Code.Helpers.Serialization;

    using Newtonsoft.Json;

    public class MeteringEntry
    {
        public enum MeteringField
        {
            None = 0,

            Scale = 1,

            MaterialAmbient = 2,

            ColorMaskEmissiveRatio = 3,

            ColorMaskRatio = 4,

            ChildAnimOpacity = 5,

            /// <summary>
            /// COUNT follows ChildAnimOpacity and so equals 6, one past the last real field.
            /// </summary>
            COUNT
        };

        private MeteringField field;

        private string meteringChannel;

        private float meteringValueBase;

        private float meterMin;

        private float meterMax;

        private float multiplierMin;

        private float multiplierMax;

        private float additionMin;

        private float additionMax;

        private float pulsePeriod;

        private float pulseIntensity;

        private bool pulseIsMin;

        /// <summary>
        /// Without XML input an entry targets no field and uses a meter range of 0 to 1, a
        /// multiplier range of 1 to 1 and an addition range of 0 to 0; MeteringValueBase starts at
        /// float.MinValue.
        /// </summary>
        public MeteringEntry()
        {
            this.Field = MeteringField.None;
            this.MeteringChannel = "";
            this.MeterMin = 0;
            this.MeterMax = 1;
            this.MultMin = 1;
            this.MultMax = 1;
            this.AddMin = 0;
            this.AddMax = 0;
            this.MeteringValueBase = float.MinValue;
        }

        public MeteringEntry(MeteringEntry other)
        {
            this.Field = other.Field;
            this.MeteringChannel = other.MeteringChannel;
            this.MeterMin = other.MeterMin;
            this.MeterMax = other.MeterMax;
            this.MultMin = other.MultMin;
            this.MultMax = other.MultMax;
            this.AddMin = other.AddMin;
            this.AddMax = other.AddMax;
            this.MeteringValueBase = other.MeteringValueBase;
        }

        public MeteringField Field { get { return this.field; } set { this.field = value; } }

        [ReadAsRawString]
        public string MeteringChannel { get { return this.meteringChannel; } set { this.meteringChannel = value; } }

        public float MeteringValueBase { get { return this.meteringValueBase; } set { this.meteringValueBase = value; } }

        public float MeterMin { get { return this.meterMin; } set { this.meterMin = value; } }

        public float MeterMax { get { return this.meterMax; } set { this.meterMax = value; } }

        public float MultMin { get { return this.multiplierMin; } set { this.multiplierMin = value; } }

        public float MultMax { get { return this.multiplierMax; } set { this.multiplierMax = value; } }

        public float AddMin { get { return this.additionMin; } set { this.additionMin = value; } }

        public float AddMax { get { return this.additionMax; } set { this.additionMax = value; } }

        public float PulsePeriod { get { return this.pulsePeriod; } set { this.pulsePeriod = value; } }

        public float PulseIntensity { get { return this.pulseIntensity; } set { this.pulseIntensity = value; } }

        public bool PulseIsMin { get { return this.pulseIsMin; } set { this.pulseIsMin = value; } }
    }

    public class MeteringData
    {
        /// <summary>
        /// Filled once by the static constructor with the instance fields of MeteringData, public
        /// and private, which here are entries and alwaysUpdate; BindingFlags.Instance leaves this
        /// static field out.
        /// </summary>
        private static FieldInfo[] fieldsOfClass;

        // Full schedule for the ramp to be modified based on meters
        private List<MeteringEntry> entries;

        private bool alwaysUpdate;
        #region Properties

        [ItemName("Entry")]
        public List<MeteringEntry> Entries { get { return this.entries; } set { this.entries = value; } }

        /// <summary>
        /// JsonIgnore keeps it out of Json.NET output and Browsable(false) hides it from property
        /// grids; its value is derived by postRead from the entries.
        /// </summary>
        [JsonIgnore]
        [Browsable(false)]
        public bool AlwaysUpdate 
        { 
            get { return this.alwaysUpdate; } 
            set { this.alwaysUpdate = value; } 
        }
        #endregion
        static MeteringData()
        {
            fieldsOfClass = typeof(MeteringData).GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
        }

        public MeteringData()
        {
            this.Entries = new List<MeteringEntry>();
        }

        public MeteringData(MeteringData original)
        {
            Copy(original);
        }

        /// <summary>
        /// original is read unconditionally, fields first and then Entries, so it must not be null.
        /// </summary>
        public void Copy(MeteringData original)
        {
            foreach (var f in fieldsOfClass)
            {
                // Only value types and strings pass this test, so alwaysUpdate is copied here and
                // the entries list is not.
                if (f.FieldType.IsValueType || f.FieldType == typeof(string))
                    f.SetValue(this, f.GetValue(original));
            }
            // The new list holds the same MeteringEntry objects as original. Editing an entry's
            // properties therefore shows in both objects, while adding or removing entries affects
            // only this copy.
            this.Entries = new List<MeteringEntry>(original.Entries);
        }

        /// <summary>
        /// Only ever sets AlwaysUpdate to true, so a flag that is already true stays true even if
        /// no entry pulses.
        /// </summary>
        private void postRead()
        {
            foreach (MeteringEntry entry in this.Entries)
            {
                if (entry.PulseIntensity != 0)
                {
                    this.AlwaysUpdate = true;
                }
            }
        }

        public static void read(MeteringData data, XmlTextReader reader)
        {
            // Skip reading metering as part of ramp property.
            if (reader.Name.Equals("Metering"))
            {
                // data is handed to SetAllPropertiesByName while the reader is still on the
                // Metering element, before any entry is read.
                reader.SetAllPropertiesByName(data);
            }
            // Reading stops at the first later node named Metering, normally the closing tag, or
            // at the end of input.
            while (reader.Read())
            {
                // End of metering
                if (reader.Name.Equals("Metering"))
                {
                    // postRead runs before returning, so AlwaysUpdate reflects every entry read.
                    data.postRead();
                    return;
                }
                // Each node named Entry adds a fresh entry holding constructor defaults,
                // overwritten by whatever SetAllPropertiesByName applies from that node.
                if (reader.Name.Equals("Entry"))
                {
                    MeteringEntry entry = new MeteringEntry();
                    reader.SetAllPropertiesByName(entry);
                    data.Entries.Add(entry);
                }
            }
            // Reached when input runs out with no later Metering node; AlwaysUpdate is still
            // derived.
            data.postRead();
        }
    }
}
