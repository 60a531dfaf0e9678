/*
 * Holds the settings for using a thing: reach and height limits, what the user must meet, what
 * happens to the user and the thing, and counter, map and menu effects. Values start from the
 * constructor and are replaced by whatever the data sets. As an IPackageInfo it takes part in
 * resource collection. GetResources passes the whole object, with the shared visited set, to
 * PackageAttribute.GetResources, and the [Package] attribute sits on several of its string
 * properties.
 */
using System.Collections.Generic;
using FENRELIX.Code.Helpers;

namespace FENRELIX.Code.DataStructures
{
    /// <summary>
    /// How a thing can be used by a unit standing near it, read from its Interact element.
    /// </summary>
    public class InteractData : IPackageInfo
    {
        public int NumUses { get; set; }
        public float Cooldown { get; set; }
        public float Distance { get; set; }
        public float DistanceZ { get; set; }
        public float MaxZ { get; set; }
        public float AirborneMaxZ { get; set; }
        public int PlayerIndex { get; set; }
        public bool UseExtents { get; set; }
        public float OffsetX { get; set; }
        public float OffsetY { get; set; }
        public float ExtentOffsetY { get; set; }
        public float ArcDistance { get; set; }
        public bool CursorOnly { get; set; }
        public bool RequiresTouch { get; set; }
        public bool AutoActivate { get; set; }
        public float AutoUseDistance { get; set; }
        public bool AutoUseWhileMoving { get; set; }
        public float UseQueuedFlashDuration { get; set; }
        public bool ShowInfo { get; set; }
        public string InstructionId { get; set; }
        [Package]
        public string CurrentUseTargetAnimation { get; set; }
        public bool UseableWhenInvisible { get; set; }
        public bool NoUpwardVelocity { get; set; }
        public float NoEnemiesInDistance { get; set; }
        public bool RequiresHit { get; set; }
        [Package]
        public string RequiresHitGraphic { get; set; }
        public bool HasCollisionWhenRequiresHit { get; set; }
        public string RequiresAttached { get; set; }
        public bool RequiresNoPrevAttached { get; set; }
        public bool RequiresDiffPrevAttached { get; set; }
        public bool AttachOnUse { get; set; }
        public string ConfirmStringId { get; set; }
        [Package]
        public string UserAnimation { get; set; }
        public bool UserFaceTarget { get; set; }
        public float UserVelocity { get; set; }
        public float UserUpwardVelocity { get; set; }
        [Package]
        public string UserFx { get; set; }
        public float HealAmount { get; set; }
        public float HealFraction { get; set; }
        public bool HealUntilFull { get; set; }
        public float DamageAmount { get; set; }
        [Package]
        public string OnUseAnimation { get; set; }
        [Package]
        public string ToggleOffAnimation { get; set; }
        [Package]
        public string UnuseableAnimation { get; set; }
        public bool IsToggle { get; set; }
        [Package]
        public string VisualFx { get; set; }
        public SoundCue AudioFx { get; set; }
        public SoundCue AudioFx2 { get; set; }
        [Package]
        public string UsedFrontFx { get; set; }
        [Package]
        public string UsedBackFx { get; set; }
        public bool DestroyOnUse { get; set; }
        public bool DeleteOnUse { get; set; }
        public ProgressManager.CounterSet CounterSet { get; set; }
        public string CounterName { get; set; }
        public int CounterAddValue { get; set; }
        public string LoadMap { get; set; }
        public bool LoadPreviousMap { get; set; }
        public float LoadMapDelay { get; set; }
        public string OpenMenu { get; set; }
        public float OpenMenuDelay { get; set; }

        public InteractData()
        {
            // NumUses starts at int.MaxValue and MaxZ at float.MaxValue, so neither sets a
            // practical limit until the data changes it.
            NumUses = int.MaxValue;
            Distance = 50f;
            MaxZ = float.MaxValue;
            UseableWhenInvisible = true;
            // ArcDistance starts at 360 and UseableWhenInvisible starts true. The other flags
            // start false, so touch, hit and attachment requirements are all off unless the data
            // sets them.
            ArcDistance = 360f;
            UseQueuedFlashDuration = 0.25f;
            CounterAddValue = 1;
        }

        public void GetResources(Dictionary<string, ResourceInfo> resources, HashSet<IPackageInfo> visited)
        {
            // HashSet.Add returns false for an object already in visited. Each InteractData is
            // therefore walked at most once per collection, even when several things share it or
            // references loop back to it.
            if (visited.Add(this)) PackageAttribute.GetResources(this, resources, visited);
        }
    }
}
