/*
 * Holds one slide's settings: a duration in frames, an asset path and frame, scale, and audio,
 * rumble and effect values. Outside the type and its subclasses only Comment is writable. An
 * instance comes from the parameterless constructor and is filled by a reader, after which
 * postRead normalizes FilePath. GetResources later collects what PackageAttribute finds on the
 * object, plus the texture that FilePath names, into a shared dictionary.
 */
using System.Collections.Generic;

using FENRELIX.Code.Helpers;
using FENRELIX.Code.Helpers.Serialization;
namespace FENRELIX
{

    public class SlideData : IPackageInfo
    {
        [DataEditorAlwaysSerialize]
        [PropertyOrder("Basic Info", -1, 0)]
        public int DurationFrames { get; protected set; }

        public int RandomDurationFramesMin { get; protected set; }

        public int RandomDurationFramesMax { get; protected set; }

        public float AdvanceRequireVolumeAbove { get; protected set; }

        public string FilePath { get; protected set; }

        public int Frame { get; protected set; }

        public float Scale { get; protected set; }

        public bool Airborne { get; protected set; }

        public float DangerDistance { get; protected set; }

        public float Rumble { get; protected set; }
        public float LeftRumble { get; protected set; }
        public float RightRumble { get; protected set; }

        [PropertyOrder("Audio", 1, 0)]
        public SoundCue Sound { get; protected set; }

        public string CharacterSound { get; protected set; }

        public SoundCue FootstepSound { get; protected set; }
        public string FootstepFxL { get; protected set; }
        public string FootstepFxR { get; protected set; }


        [Package]
        public string VisualFx { get; protected set; }

        public float SoundPlayChance { get; protected set; }

        public float DisableOwnerForDuration { get; protected set; }

        [PropertyOrder("Basic Info", -1, 0)]
        public string Comment { get; set; }

        #region GameData Functions
        /// <summary>
        /// Constructor for Loading
        /// </summary>
        public SlideData() : base()
        {
            // These defaults stay whenever the data omits them: one frame, unit scale and a sound
            // chance of 1. Every other property keeps its type default of zero, false or null.
            DurationFrames = 1;
            Scale = 1.0f;
            SoundPlayChance = 1.0f;
        }

        /// <summary>
        /// Called after Reader.Read - Used for preprocessing.
        /// </summary>
        public void postRead()
        {
            // A slide without a path is left as read.
            if(FilePath != null)
            {
                // Cleaning happens before interning, so the shared instance is the cleaned form
                // and slides with the same cleaned path share one string.
                FilePath = AssetManager.CleanPath(FilePath);
                FilePath = string.Intern(FilePath);
            }
        }

        /// <summary>
        /// Get's a list of resources for packaging or running
        /// </summary>
        /// <param name="resources">list to add resources to</param>
        public void GetResources(Dictionary<string, ResourceInfo> resources, HashSet<IPackageInfo> visited)
        {
            // SlideData overrides neither Equals nor GetHashCode, so the set tracks object
            // identity; a slide reached twice through shared references is processed once.
            if(visited.Contains(this))
            {
                return;
            }
            // Marked before handing off to PackageAttribute, so any route back to this object
            // during that call stops at the check above.
            visited.Add(this);

            //Handle annotations
            PackageAttribute.GetResources(this, resources, visited);
            // A slide with no path contributes only what the attribute scan added.
            if(FilePath == null) return;
            ResourceInfo rsInfo;
            string textureName = GameDataManager.GetTextureName(FilePath);
            // A path that yields no texture name adds nothing.
            if(textureName != null)
            {
                // An existing entry for the same name is kept, so only the first slide naming a
                // texture creates its TextureResource.
                if(!resources.TryGetValue(textureName, out rsInfo))
                {
                    resources[textureName] = new TextureResource(textureName);
                }
            }
        }

        #endregion GameData Functions

        public override string ToString()
        {
            // With Comment "Jump" this yields "Jump: FilePath: x.png, DurationFrames: 1"; without
            // one the prefix is omitted.
            if(!string.IsNullOrEmpty(Comment))
            {
                return string.Format("{0}: FilePath: {1}, DurationFrames: {2}", Comment, FilePath, DurationFrames);
            }
            return string.Format("FilePath: {0}, DurationFrames: {1}", FilePath, DurationFrames);
        }
    }
}
