using FENRELIX.Code;
using System.Reflection;
using Newtonsoft.Json;
using FENRELIX.Code.DataStructures;

namespace FENRELIX.Rendering
{
    /// <summary>
    /// The fields are public and mutable so that BloomComponent can blend them in place during a
    /// transition.
    /// </summary>
    public class BloomSettings
    {
        /// <summary>
        /// Name of this bloom setting
        /// </summary>
        public string Name {get; private set;}
        
        /// <summary>
        /// If a pixel in the 'glow' map has a brightness higher than this it will cause bloom to occur
        /// Set to something > 1 to turn bloom off
        /// </summary>
        public float BloomThreshold;

        /// <summary>
        /// How much blurring to do on the 'glow' map
        /// </summary>
        public float BlurAmount;

        /// <summary>
        /// Multiplier
        /// </summary>
        public float BloomIntensity;

        /// <summary>
        /// Multiplier to apply to the original frame
        /// </summary>
        public float BaseIntensity;

        /// <summary>
        /// Multiplier to apply color saturation of the blurred 'glow'
        /// </summary>
        public float BloomSaturation;

        /// <summary>
        /// Multiplier to apply to color saturation of the original frame
        /// </summary>
        public float BaseSaturation;


        /// <summary>
        /// These values are exactly the ones isOff tests for.
        /// </summary>
        public BloomSettings()
            : this(null, 0, 0, 0, 1f, 1f, 1f)
        {
        }
        public BloomSettings(string name, float bloomThreshold, float blurAmount, float bloomIntensity, float baseIntensity, float bloomSaturation, float baseSaturation)
        {
            Name = name;
            BloomThreshold = bloomThreshold;
            BlurAmount = blurAmount;
            BloomIntensity = bloomIntensity;
            BaseIntensity = baseIntensity;
            BloomSaturation = bloomSaturation;
            BaseSaturation = baseSaturation;
        }

        /// <summary>
        /// Reflection copies every instance field, including the hidden backing field of Name, so
        /// any field added later is copied without changes here. original must not be null.
        /// </summary>
        public BloomSettings(BloomSettings original)
        {
            FieldInfo[] info = GetType().GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            foreach (FieldInfo field in info)
            {
                field.SetValue(this, field.GetValue(original));
            }
        }

        public BloomSettings(ILoadData loadData)
        {
            load(loadData);
        }

        public BloomSettings(BloomData bloomData)
        {
            Name = bloomData.Name;
            BloomThreshold = bloomData.BloomThreshold;
            BlurAmount = bloomData.BlurAmount;
            BloomIntensity = bloomData.BloomIntensity;
            BaseIntensity = bloomData.BaseIntensity;
            BloomSaturation = bloomData.BloomSaturation;
            BaseSaturation = bloomData.BaseSaturation;
        }

        /// <summary>
        /// Values are read in a fixed order: the name, then these six floats in this sequence. The
        /// stored data must follow the same order.
        /// </summary>
        public void load(ILoadData loadData)
        {
            Name = loadData.loadString();
            BloomThreshold = loadData.loadFloat();
            BlurAmount = loadData.loadFloat();
            BloomIntensity = loadData.loadFloat();
            BaseIntensity = loadData.loadFloat();
            BloomSaturation = loadData.loadFloat();
            BaseSaturation = loadData.loadFloat();
        }

        public bool isOff()
        {
            // Exact float comparison. A finished transition assigns its target copy directly, so
            // an "Off" target still matches exactly.
            if (BloomThreshold == 0 && BlurAmount == 0 && BloomIntensity == 0 && BaseIntensity == 1 && BloomSaturation == 1 && BaseSaturation == 1)
            {
                return true;
            }
            return false;
        }

        public override bool Equals(object obj)
        {
            BloomSettings that = obj as BloomSettings;
            if (that == null)
                return false;
            // Name is not compared, so two presets with different names but the same numbers count
            // as equal.
            return
                 BloomThreshold == that.BloomThreshold &&
                 BlurAmount == that.BlurAmount &&
                 BloomIntensity == that.BloomIntensity &&
                 BaseIntensity == that.BaseIntensity &&
                 BloomSaturation == that.BloomSaturation &&
                 BaseSaturation == that.BaseSaturation;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public static BloomSettings getSettings(string name)
        {
            BloomData data = GameDataManager.GetBloomData(name);
            if (data == null)
            {
                // A missing preset asserts only in DEBUG builds. In all builds it falls back to
                // the default settings, which count as off.
                System.Diagnostics.Debug.Assert(false, "Bloom setting '" + name + "' does not exist.");
                return new BloomSettings();
            }
            return new BloomSettings(data);
        }

    }
}
