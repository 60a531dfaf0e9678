
/*
 * Holds per-player unit settings: animation names, input and reticle tuning, hue mask adjustments,
 * sounds, control flags, team and phantom colors, and a partner unit name. read fills an instance
 * from a PlayerUnitData element, first from its attributes through SetAllPropertiesByName and then
 * from four color child elements, stopping at the matching end tag. The copy constructor applies
 * the parameterless defaults and then overwrites them through Copy, which assigns every property
 * one by one. GetResources, from IPackageInfo, marks the object visited and passes it to
 * PackageAttribute.GetResources together with the shared dictionary and set.
 */
namespace FENRELIX
{
    using System;
    using System.Collections.Generic;
    using System.Xml;

    using FENRELIX.Code.Helpers;

    using Microsoft.Xna.Framework;

    public class PlayerUnitData : IPackageInfo
    {
        private string mGetUpAnim;

        private string mHardLandAnim;

        private string mHardLandGetUpAnim;

        private string mOnLevelUpWeapon;

        private bool mNonActiveFaceNearestEnemy;

        private float mDoubleClickSpeed;

        private float mMinMoveDistance;

        private float mReticleMoveSpeed;

        private float mReticleMagnetismDistance;

        private float mReticleMagnetismSpeed;

        private float mReticleReMagnetizeTimeout;

        private float mReticleMoveDelay;

        private float mMaskHue;

        private float mMaskHue2;

        private float mMaskSaturationAddition;

        private float mMaskSaturationAddition2;

        private float mMaskValueAddition;

        private float mMaskValueAddition2;

        private SoundCue mInputSound;

        private bool mDisableHueMasks;

        private SoundCue mGainControlSound;

        private string mGainControlVfx;

        private int mPlayerIndex;

        private bool mAIControlled;

        private bool mAutoUseMoveOnly;

        private bool mCanAutoUse;

        private bool mCanAutoLock;

        private Color mTeamColor;

        private Color mTeamStartColor;

        private Color mTeamEndColor;

        private Color mPhantomOutlineColor;

        private float mPhantomGradientTop;

        private float mPhantomGradientBottom;

        private float mPhantomOutlineWidth;

        private string mPartner;

        /// <summary>
        /// Assigns all 35 properties from original by plain assignment, so nothing is cloned:
        /// strings are shared, and if SoundCue is a reference type both objects point at the same
        /// cue. Any property added to the class must be added here too, or copies keep the
        /// constructor value for it. Being protected, derived classes can call it as well.
        /// </summary>
        protected void PlayerUnitDataShallowCopy(PlayerUnitData original)
        {
            this.GetUpAnim = original.GetUpAnim;
            this.HardLandAnim = original.HardLandAnim;
            this.HardLandGetUpAnim = original.HardLandGetUpAnim;
            this.OnLevelUpWeapon = original.OnLevelUpWeapon;
            this.NonActiveFaceNearestEnemy = original.NonActiveFaceNearestEnemy;
            this.DoubleClickSpeed = original.DoubleClickSpeed;
            this.MinMoveDistance = original.MinMoveDistance;
            this.ReticleMoveSpeed = original.ReticleMoveSpeed;
            this.ReticleMagnetismDistance = original.ReticleMagnetismDistance;
            this.ReticleMagnetismSpeed = original.ReticleMagnetismSpeed;
            this.ReticleReMagnetizeTimeout = original.ReticleReMagnetizeTimeout;
            this.ReticleMoveDelay = original.ReticleMoveDelay;
            this.MaskHue = original.MaskHue;
            this.MaskHue2 = original.MaskHue2;
            this.MaskSaturationAddition = original.MaskSaturationAddition;
            this.MaskSaturationAddition2 = original.MaskSaturationAddition2;
            this.MaskValueAddition = original.MaskValueAddition;
            this.MaskValueAddition2 = original.MaskValueAddition2;
            this.InputSound = original.InputSound;
            this.DisableHueMasks = original.DisableHueMasks;
            this.GainControlSound = original.GainControlSound;
            this.GainControlVfx = original.GainControlVfx;
            this.PlayerIndex = original.PlayerIndex;
            this.AIControlled = original.AIControlled;
            this.AutoUseMoveOnly = original.AutoUseMoveOnly;
            this.CanAutoUse = original.CanAutoUse;
            this.CanAutoLock = original.CanAutoLock;
            this.TeamColor = original.TeamColor;
            this.TeamStartColor = original.TeamStartColor;
            this.TeamEndColor = original.TeamEndColor;
            this.PhantomOutlineColor = original.PhantomOutlineColor;
            this.PhantomGradientTop = original.PhantomGradientTop;
            this.PhantomGradientBottom = original.PhantomGradientBottom;
            this.PhantomOutlineWidth = original.PhantomOutlineWidth;
            this.Partner = original.Partner;
        }

        /// <summary>
        /// String properties with the Package attribute are the ones marked for PackageAttribute,
        /// whose GetResources the GetResources method below calls with this object. Some pass a
        /// GameDataType, such as Weapon for OnLevelUpWeapon and Unit for Partner.
        /// </summary>
        [Package]
        public string GetUpAnim { get { return this.mGetUpAnim; } protected set { this.mGetUpAnim = value; } }

        [Package]
        public string HardLandAnim { get { return this.mHardLandAnim; } protected set { this.mHardLandAnim = value; } }

        [Package]
        public string HardLandGetUpAnim { get { return this.mHardLandGetUpAnim; } protected set { this.mHardLandGetUpAnim = value; } }

        [Package(GameDataType.Weapon)]
        public string OnLevelUpWeapon { get { return this.mOnLevelUpWeapon; } protected set { this.mOnLevelUpWeapon = value; } }

        /// <summary>
        /// Setters from here down to ReticleMoveDelay are protected, so outside code can read these
        /// values but only this class and its subclasses can assign them directly.
        /// </summary>
        public bool NonActiveFaceNearestEnemy { get { return this.mNonActiveFaceNearestEnemy; } protected set { this.mNonActiveFaceNearestEnemy = value; } }

        public float DoubleClickSpeed { get { return this.mDoubleClickSpeed; } protected set { this.mDoubleClickSpeed = value; } }

        public float MinMoveDistance { get { return this.mMinMoveDistance; } protected set { this.mMinMoveDistance = value; } }

        public float ReticleMoveSpeed { get { return this.mReticleMoveSpeed; } protected set { this.mReticleMoveSpeed = value; } }

        public float ReticleMagnetismDistance { get { return this.mReticleMagnetismDistance; } protected set { this.mReticleMagnetismDistance = value; } }

        public float ReticleMagnetismSpeed { get { return this.mReticleMagnetismSpeed; } protected set { this.mReticleMagnetismSpeed = value; } }

        public float ReticleReMagnetizeTimeout { get { return this.mReticleReMagnetizeTimeout; } protected set { this.mReticleReMagnetizeTimeout = value; } }

        public float ReticleMoveDelay { get { return this.mReticleMoveDelay; } protected set { this.mReticleMoveDelay = value; } }

        /// <summary>
        /// The six mask values have public setters, unlike most neighbouring properties, so any
        /// caller may change them after loading.
        /// </summary>
        public float MaskHue { get { return this.mMaskHue; } set { this.mMaskHue = value; } }

        public float MaskHue2 { get { return this.mMaskHue2; } set { this.mMaskHue2 = value; } }

        public float MaskSaturationAddition { get { return this.mMaskSaturationAddition; } set { this.mMaskSaturationAddition = value; } }

        public float MaskSaturationAddition2 { get { return this.mMaskSaturationAddition2; } set { this.mMaskSaturationAddition2 = value; } }

        public float MaskValueAddition { get { return this.mMaskValueAddition; } set { this.mMaskValueAddition = value; } }

        public float MaskValueAddition2 { get { return this.mMaskValueAddition2; } set { this.mMaskValueAddition2 = value; } }

        public SoundCue InputSound { get { return this.mInputSound; } protected set { this.mInputSound = value; } }

        /// <summary>
        /// The setter is private, and within this class only PlayerUnitDataShallowCopy assigns it
        /// directly.
        /// </summary>
        public bool DisableHueMasks { get { return this.mDisableHueMasks; } private set { this.mDisableHueMasks = value; } }

        public SoundCue GainControlSound { get { return this.mGainControlSound; } set { this.mGainControlSound = value; } }

        [Package]
        public string GainControlVfx { get { return this.mGainControlVfx; } protected set { this.mGainControlVfx = value; } }

        /// <summary>
        /// Defaults to 1 in the constructor, not 0.
        /// </summary>
        public int PlayerIndex { get { return this.mPlayerIndex; } set { this.mPlayerIndex = value; } }
        /// <summary>
        /// The unit this player unit fights beside; a weapon card goes to the unit whose data names one.
        /// </summary>
        [Package(GameDataType.Unit)]
        public string Partner { get { return this.mPartner; } protected set { this.mPartner = value; } }

        public bool AIControlled { get { return this.mAIControlled; } set { this.mAIControlled = value; } }

        public bool AutoUseMoveOnly { get { return this.mAutoUseMoveOnly; } protected set { this.mAutoUseMoveOnly = value; } }

        public bool CanAutoUse { get { return this.mCanAutoUse; } protected set { this.mCanAutoUse = value; } }

        public bool CanAutoLock { get { return this.mCanAutoLock; } protected set { this.mCanAutoLock = value; } }

        /// <summary>
        /// The team and phantom properties have private setters. read assigns the four colors from
        /// child elements, while PhantomGradientTop, PhantomGradientBottom and PhantomOutlineWidth
        /// are assigned directly in this class only by the copy.
        /// </summary>
        public Color TeamColor { get { return this.mTeamColor; } private set { this.mTeamColor = value; } }

        public Color TeamStartColor { get { return this.mTeamStartColor; } private set { this.mTeamStartColor = value; } }

        public Color TeamEndColor { get { return this.mTeamEndColor; } private set { this.mTeamEndColor = value; } }

        public Color PhantomOutlineColor { get { return this.mPhantomOutlineColor; } private set { this.mPhantomOutlineColor = value; } }

        public float PhantomGradientTop { get { return this.mPhantomGradientTop; } private set { this.mPhantomGradientTop = value; } }

        public float PhantomGradientBottom { get { return this.mPhantomGradientBottom; } private set { this.mPhantomGradientBottom = value; } }

        public float PhantomOutlineWidth { get { return this.mPhantomOutlineWidth; } private set { this.mPhantomOutlineWidth = value; } }

        /// <summary>
        /// Sets the three values that differ from their type defaults: DoubleClickSpeed -1,
        /// PlayerIndex 1 and CanAutoUse true. Every other property starts as null, zero, false or
        /// an all-zero Color.
        /// </summary>
        public PlayerUnitData()
        {
            this.DoubleClickSpeed = -1;
            this.PlayerIndex = 1;
            this.CanAutoUse = true;
        }

        /// <summary>
        /// this() runs first, so a null original still yields the constructor defaults rather than
        /// all-zero values.
        /// </summary>
        public PlayerUnitData(PlayerUnitData original)
            : this()
        {
            Copy(original);
        }

        public void Copy(PlayerUnitData original)
        {
            // A null original is ignored and the current values stay.
            if (original != null)
            {
                this.PlayerUnitDataShallowCopy(original);
            }
        }
        /// <summary>
        /// Gets all resources that this is dependent on.
        /// </summary>
        /// <param name="resources">Dictionary to place found resources in.</param>
        /// <param name="visited">Objects that have already been examined in the search.</param>
        public void GetResources(Dictionary<string, ResourceInfo> resources, HashSet<IPackageInfo> visited)
        {
            // The visited set stops repeat work and endless recursion when objects refer to each
            // other in a cycle. This object is added before the delegate call, so a cycle that
            // leads back here returns at once.
            if (visited.Contains(this))
                return;

            visited.Add(this);

            PackageAttribute.GetResources(this, resources, visited);
        }
        /// <summary>
        /// Expects the reader on the PlayerUnitData start element, and on a normal return leaves it
        /// on that element's end tag.
        /// </summary>
        public static void read(PlayerUnitData playerUnitData, XmlTextReader reader)
        {
            // Debug.Assert checks only in debug builds; release builds carry on regardless.
            System.Diagnostics.Debug.Assert(reader.NodeType == XmlNodeType.Element);
            // Attributes of the start element are applied before any child is read, so anything a
            // color child element sets wins over what the attributes set.
            reader.SetAllPropertiesByName(playerUnitData);
            // If input ends before the closing tag, Read returns false and the method returns with
            // whatever was read so far.
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (reader.Name == "PhantomOutlineColor")
                        {
                            // Passes default(Color), with every channel zero, as ReadColor's
                            // second argument, while the three team colors pass the property's
                            // current value.
                            playerUnitData.PhantomOutlineColor = reader.ReadColor(default(Color));
                        }
                        else if (reader.Name == "TeamColor")
                        {
                            playerUnitData.TeamColor = reader.ReadColor(playerUnitData.TeamColor);
                        }
                        else if (reader.Name == "TeamStartColor")
                        {
                            playerUnitData.TeamStartColor = reader.ReadColor(playerUnitData.TeamStartColor);
                        }
                        else if (reader.Name == "TeamEndColor")
                        {
                            playerUnitData.TeamEndColor = reader.ReadColor(playerUnitData.TeamEndColor);
                        }
                        // Elements with other names are passed over without consuming them, so
                        // their children also come through this loop and are matched by name the
                        // same way.
                        break;
                    case XmlNodeType.EndElement:
                        // Only the end tag named PlayerUnitData stops the loop; end tags of the
                        // color elements and any others are passed over.
                        if (reader.Name == "PlayerUnitData")
                        {
                            // Done!
                            return;
                        }
                        break;
                }
            }
        }
    }
}
