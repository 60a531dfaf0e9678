using System;
using System.Collections.Generic;
using System.Xml;
using Microsoft.Xna.Framework;
using FENRELIX.Code.Helpers;
using FENRELIX.Code.Platform;

namespace FENRELIX.Code.DataStructures
{
    /**
     *  A DamageFieldData specifies an object that dolls damage over an area (duration or permanent).  The DamageFieldData
     *  can specify any number of effects to occur in area and/or upon the death of the damage field, and on the targets
     *  upon the hit/death of the damage field.
     */
    public class DamageFieldData : GameData
    {
        /**
        * Serialized Properties
        */
        private string m_groupName;
        private string m_graphic;                   //The 2D spritesheet used for visual effect of the damagefield, will be stretched if the radius demands this
        private string m_deathFx;                   //the death sound/effect played when this damage field expires
        private string m_hitFx;                     //The damage visual effect played on any target struct by damagefield
        private float m_duration;                   //How long the DamageField should exists in game before it destoys itself
        private float m_damage;                     //The amount of damage each target will recieve
        private float m_sourceDamageMultiplier;     //The multiplier of the source's later boosted damage
        private float m_radius;                     //The radius of the damage field
        private float m_radiusScaleX;               //Scales the circle horizontally
        private float m_radiusScaleY;
        private float m_immunityDuration;           //When eached, the damage duration, the time duration until the space can deal damage again.
        private float m_randomStartDelay;           //The random time until the damagefield objects starts inflicting damage.
        private float m_damageInterval;             //The duration between the infliction of damage to anynone within the radius.
        private float m_effectInterval;             //The duration between the execution of an effect to all units within the radius.
        private float m_maxZ;                       //The height above the translation (z position) that the damage field is applied (i.e. the tallest unit it will hit)
        private bool m_ignoreDodging;               //Ignore dodging before applying damage (all heroes.)
        private bool m_affectsFriends;              //Does this damage field affect friendly units?
        private bool m_affectsEnemies;              //Does this damage field affect enemies units?
        private bool m_affectsSelf;                 //Is there any special effect for self hitting?
        private float m_selfDamageMultiplier;       //The amount of damage continuous damage if the source hits
        private string m_ownerHitGraphic;
        private float m_ownerHitFlashSpeed;
        private float m_ownerHitFlashIntensity;
        private float m_ownerHitFlashRed;
        private float m_ownerHitFlashGreen;
        private float m_ownerHitFlashBlue;          //The flash tone effect applied on each hit by each owner if it's not Null.
	    private SoundCue m_deathSound;              //The sound to play at the center of the damagefield when this damage field expires

        /// <summary>
        /// Copies the scalar and string settings plus the DeathSound reference. The effect lists
        /// are copied separately by Copy.
        /// </summary>
        protected void DamageFieldDataShallowCopy(DamageFieldData original)
        {
            GroupName = original.GroupName;
            Graphic = original.Graphic;
            DeathFx = original.DeathFx;
            HitFx = original.HitFx;
            Duration = original.Duration;
            Damage = original.Damage;
            SourceDamageMultiplier = original.SourceDamageMultiplier;
            Radius = original.Radius;
            RadiusScaleX = original.RadiusScaleX;
            RadiusScaleY = original.RadiusScaleY;
            ImmunityDuration = original.ImmunityDuration;
            RandomStartDelay = original.RandomStartDelay;
            DamageInterval = original.DamageInterval;
            EffectInterval = original.EffectInterval;
            MaxZ = original.MaxZ;
            IgnoreDodging = original.IgnoreDodging;
            AffectsFriends = original.AffectsFriends;
            AffectsEnemies = original.AffectsEnemies;
            AffectsSelf = original.AffectsSelf;
            SelfDamageMultiplier = original.SelfDamageMultiplier;
            OwnerHitGraphic = original.OwnerHitGraphic;
            OwnerHitFlashSpeed = original.OwnerHitFlashSpeed;
            OwnerHitFlashIntensity = original.OwnerHitFlashIntensity;
            OwnerHitFlashRed = original.OwnerHitFlashRed;
            OwnerHitFlashGreen = original.OwnerHitFlashGreen;
            OwnerHitFlashBlue = original.OwnerHitFlashBlue;
            // Both objects end up referring to the same SoundCue object.
            DeathSound = original.DeathSound;
        }

        public string GroupName { get { return m_groupName; } protected set { m_groupName = value; } }

        [Package]
        public string Graphic { get { return m_graphic; } private set { m_graphic = value; } }

        [Package]
        public string DeathFx { get { return m_deathFx; } private set { m_deathFx = value; } }

        [Package]
        public string HitFx { get { return m_hitFx; } private set { m_hitFx = value; } }

        public float Duration { get { return m_duration; } private set { m_duration = value; } }

        public float Damage { get { return m_damage; } private set { m_damage = value; } }

        public float SourceDamageMultiplier { get { return m_sourceDamageMultiplier; } private set { m_sourceDamageMultiplier = value; } }

        public float Radius { get { return m_radius; } private set { m_radius = value; } }

        /// <summary>
        /// Unlike most settings, these have public setters, so they can change after loading.
        /// Copies made earlier keep their old values.
        /// </summary>
        public float RadiusScaleX { get { return m_radiusScaleX; } set { m_radiusScaleX = value; } }

        public float RadiusScaleY { get { return m_radiusScaleY;} set { m_radiusScaleY = value; } }

        public float ImmunityDuration { get { return m_immunityDuration; } private set { m_immunityDuration = value; } }

        public float RandomStartDelay { get { return m_randomStartDelay; } private set { m_randomStartDelay = value; } }

        public float DamageInterval { get { return m_damageInterval; } private set { m_damageInterval = value; } }

        public float EffectInterval { get { return m_effectInterval; } private set { m_effectInterval = value; } }

        public float MaxZ { get { return m_maxZ; } private set { m_maxZ = value; } }

        public bool IgnoreDodging { get { return m_ignoreDodging; } private set { m_ignoreDodging = value; } }

        public bool AffectsFriends { get { return m_affectsFriends; } set { m_affectsFriends = value; } }

        public bool AffectsEnemies { get { return m_affectsEnemies; } set { m_affectsEnemies = value; } }

        public bool AffectsSelf { get { return m_affectsSelf; } set { m_affectsSelf = value; } }

        public float SelfDamageMultiplier { get { return m_selfDamageMultiplier; } set { m_selfDamageMultiplier = value; } }

        [Package]
        public string OwnerHitGraphic { get { return m_ownerHitGraphic; } private set { m_ownerHitGraphic = value; } }

        public float OwnerHitFlashSpeed { get { return m_ownerHitFlashSpeed; } set { m_ownerHitFlashSpeed = value; } }

        public float OwnerHitFlashIntensity { get { return m_ownerHitFlashIntensity; } set { m_ownerHitFlashIntensity = value; } }

        public float OwnerHitFlashRed { get { return m_ownerHitFlashRed; } set { m_ownerHitFlashRed = value; } }

        public float OwnerHitFlashGreen { get { return m_ownerHitFlashGreen; } set { m_ownerHitFlashGreen = value; } }

        public float OwnerHitFlashBlue { get { return m_ownerHitFlashBlue; } set { m_ownerHitFlashBlue = value; } }

        public SoundCue DeathSound { get { return m_deathSound; } protected set { m_deathSound = value; } }

        /// <summary>
        /// Public and filled directly by readDamageFieldXml and Copy, so anything that gets hold of
        /// the instance can change them.
        /// </summary>
        public List<EffectData> m_effects = new List<EffectData>();
        public List<GlobalEffectData> m_globalEffects = new List<GlobalEffectData>();

        public DamageFieldData() : base()
        {
            // Defaults used by any field that does not override them: it hits units up to 10 above
            // its z position and hits enemies only. Self damage is unscaled (1.0), and the flash
            // tint starts at white (1, 1, 1).
            MaxZ = 10.0f;
            AffectsEnemies = true;
            SelfDamageMultiplier = 1.0f;
            OwnerHitFlashRed = 1.0f;
            OwnerHitFlashGreen = 1.0f;
            OwnerHitFlashBlue = 1.0f;
        }

        public DamageFieldData(DamageFieldData original) : this()
        {
            // this() sets the defaults first, then Copy overwrites every one of them with the
            // original's values.
            Copy(original);
        }

        override public void Copy(GameData original)
        {
            DamageFieldData ability = original as DamageFieldData;
            if (ability == null)
            {
                // A null original is not caught here, because original.GetType() throws a
                // NullReferenceException before the ArgumentException can be built.
                throw new ArgumentException("original is not of type DamageFieldData: " + original.GetType(), "original");
            }
            Copy(ability);
        }

        public void Copy(DamageFieldData original)
        {
            // The base GameData fields are copied first, then the damage-field fields. Both
            // overwrite whatever this instance held, including constructor defaults.
            GameDataShallowCopy(original);

            //Copy damagefield properties
            DamageFieldDataShallowCopy(original);

            //Copy effects
            m_effects.Clear();
            foreach (EffectData effectData in original.m_effects)
            {
                // Adds copies of the EffectData objects, so activateEffect on a copy leaves the
                // original's effects as they were.
                EffectData effectCopy = new EffectData();
                effectCopy.Copy(effectData);
                m_effects.Add(effectCopy);
            }

            //Copy global effects
            m_globalEffects.Clear();
            foreach (GlobalEffectData globalEffectData in original.m_globalEffects)
            {
                // Shares the same GlobalEffectData objects with the original.
                m_globalEffects.Add(globalEffectData);
            }
        }

        /*
        * Returns all the resources that an DamageFieldData object will use
        */
        public override void GetResources(Dictionary<string, ResourceInfo> resources, HashSet<Helpers.IPackageInfo> visited)
        {
            // The visited set stops repeated work and endless recursion when effects lead back to
            // this field. It must be filled before the children are walked.
            if (visited.Contains(this))
                return;
            visited.Add(this);

            // Collects the resource names from the properties marked [Package], namely Graphic,
            // DeathFx, HitFx and OwnerHitGraphic.
            Helpers.PackageAttribute.GetResources(this, resources, visited);
            foreach (EffectData effectData in m_effects)
            {
                effectData.GetResources(resources, visited);
            }
            foreach (GlobalEffectData globalEffectData in m_globalEffects)
            {
                globalEffectData.GetResources(resources, visited);
            }
        }

        /*
         * Read Damage Field XML
         */
        public static List<DamageFieldData> readDamageFieldXml(String fileName)
        {
            // Holds only the fields closed by a DamageField end tag or self-closed, so a field left
            // unclosed at the end of the file is never returned.
            List<DamageFieldData> output = new List<DamageFieldData>();
            using (XmlTextReader reader = PlatformFile.CreateXmlTextReader(fileName))
            {
                // Starts non-null, so Effect or GlobalEffect elements that come before the first
                // DamageField are attached to this throwaway object and then dropped.
                DamageFieldData current = new DamageFieldData();

                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            if (reader.Name.Equals("DamageField"))
                            {
                                // Each DamageField element starts from the constructor defaults,
                                // and its attributes are applied in document order.
                                current = new DamageFieldData();
                                while (reader.MoveToNextAttribute())
                                {
                                    if (reader.Name.Equals("Name"))
                                    {
                                        current.Name = reader.ReadContentAsCleanString();
                                        // Checks only against fields already completed earlier in
                                        // this file, so a name is a duplicate only of entries
                                        // parsed above it.
                                        Helpers.Serialization.XmlGameDataReader.CheckDupes(GameDataType.DamageField, current.Name, output, fileName);
                                    }
                                    else if (reader.Name.Equals("InheritFrom"))
                                    {
                                        // Replaces current with whatever InheritFrom returns. Only
                                        // entries already in output can serve as parents, so a
                                        // parent must appear earlier in the file. Attributes after
                                        // InheritFrom then override the inherited values.
                                        current = XmlReaderExtensions.InheritFrom(reader, current, output, fileName);
                                    }
                                    else
                                    {
                                        reader.SetPropertyByName(current);
                                    }
                                }
                                // A self-closed DamageField has no end tag, so it is complete here.
                                reader.MoveToElement();
                                if (reader.IsEmptyElement)
                                {
                                    output.Add(current);
                                    current = null;
                                }
                            }
                            else if (reader.Name.Equals("Effect"))
                            {
                                // current is null between a DamageField end tag and the next start
                                // tag, so stray effects there are skipped rather than attached.
                                if (current == null)
                                {
                                    continue;
                                }
                                EffectData effect = new EffectData();
                                EffectData.read(effect, reader);
                                // Effects keep their XML order within their owning field.
                                current.m_effects.Add(effect);
                            }
                            else if (reader.Name.Equals("GlobalEffect"))
                            {
                                if (current == null)
                                {
                                    continue;
                                }
                                GlobalEffectData effect = new GlobalEffectData();
                                GlobalEffectData.read(effect, reader);
                                current.m_globalEffects.Add(effect);
                            }
                            break;
                        case XmlNodeType.Text:
                            break;
                        case XmlNodeType.EndElement:
                            if (reader.Name.Equals("DamageField"))
                            {
                                output.Add(current);
                                // Cleared so later elements cannot reach a field that is already
                                // in output.
                                current = null;
                            }
                            break;
                        case XmlNodeType.Attribute:
                            break;
                        default:
                            break;
                    }
                }
            }
            return output;
        }

        /*
         * Activate effect with parameter name
         */
        public void activateEffect(String name)
        {
            // Every effect with a matching name is switched on, not just the first one. An unknown
            // name changes nothing, and an effect whose Name is null throws.
            foreach (EffectData effect in m_effects)
            {
                if (effect.Name.Equals(name))
                {
                    effect.Active = true;
                }
            }
        }
    }
}
