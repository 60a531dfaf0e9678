/*
 * Holds the tunable collision, physics, effect and interaction settings for one obstacle kind, and
 * loads a list of them from an XML file. ReadXml walks the file node by node. Each Obstacle
 * element creates a new instance whose organization is the file name, and its attributes go
 * through the name, inherit and clear-list handling or through SetPropertyByName. Later child
 * elements such as Life, Thing, Upgrade or PlayerUnitData fill the most recently created instance.
 * Copying runs in two layers: ObstacleDataShallowCopy assigns this class's plain properties, and
 * Copy then rebuilds the nested ThingData, LifeData, upgrade list and PlayerUnitData.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Runtime.CompilerServices; 
using FENRELIX.Code.DataStructures; 
using FENRELIX.Code.Platform;
using FENRELIX.Code.Helpers; 
using FENRELIX.Code.Helpers.Serialization; 

namespace FENRELIX
{
  /// <summary>
  /// Most setters are protected or private, so after construction the values change only through
  /// the constructor, the copy methods, subclasses and the static SetPropertyByName, which as a
  /// member of this class can reach private setters.
  /// </summary>
  [SetPropertyByName] 
  public class ObstacleData : GameData
  {
    /// <summary>
    /// Filled by ReadXml from Thing, Interact, Light3D, Metering and ColorMask child elements, and
    /// returned by both getGraphicName and getThingData.
    /// </summary>
    private FENRELIX.Code.DataStructures.ThingData thingData;

    [ItemName("Thing")]
    public FENRELIX.Code.DataStructures.ThingData ThingData
    {
      get { return thingData; }
      set { thingData = value; }
    }

    /// <summary>
    /// Filled by ReadXml from Life child elements; the constructor always creates an instance, so
    /// the reader can write into it without a null check.
    /// </summary>
    private FENRELIX.Code.DataStructures.LifeData lifeData;

    [ItemName("Life")]
    public FENRELIX.Code.DataStructures.LifeData LifeData
    {
      get { return lifeData; }
      set { lifeData = value; }
    }
    
    /// <summary>
    /// Defaults to true in the constructor, as does StopsProjectiles, so an obstacle blocks both
    /// unless the XML says otherwise.
    /// </summary>
    private bool stopsUnits;
    public bool StopsUnits
    {
      get { return stopsUnits; }
      set { stopsUnits = value; }
    }
    
    private bool stopsProjectiles;
    public bool StopsProjectiles
    {
      get { return stopsProjectiles; }
      set { stopsProjectiles = value; }
    }

    private bool canPenetrateIfInvulnerable; 
    public bool CanPenetrateIfInvulnerable
    {
      get { return canPenetrateIfInvulnerable; }
      set { canPenetrateIfInvulnerable = value; }
    }
    
    private float reflection;
    public float Reflection
    {
      get { return reflection; }
      // From here on most setters are protected, so only this class and subclasses can change the
      // value after construction.
      protected set { reflection = value; }
    }
    
    private float tallness; 
    public float Tallness
    {
      get { return tallness; } 
      protected set { tallness = value; }
    }

    private float maxUpwardVelocityToCollide;
    public float MaxUpwardVelocityToCollide
    {
      get { return maxUpwardVelocityToCollide; }
      protected set { maxUpwardVelocityToCollide = value; }
    }

    private bool playerControlled;
    public bool PlayerControlled
    {
      get { return playerControlled; }
      protected set { playerControlled = value; }
    }

    private bool trackPlayer;
    public bool TrackPlayer
    {
      get { return trackPlayer; }
      protected set { trackPlayer = value; }
    }

    /// <summary>
    /// The only name returned by GetNonInheritedMemberNames; it defaults to true and is still
    /// copied by ObstacleDataShallowCopy.
    /// </summary>
    [NoInherit] 
    public bool DisplayInEditor { get; set; }
        
    private float collisionDamage;
    public float CollisionDamage
    {
      get { return collisionDamage; }
      protected set { collisionDamage = value; }
    }
    
    /// <summary>
    /// Defaults to -1 in the constructor and is the only property read as an integer rather than a
    /// float or string.
    /// </summary>
    private Int32 collisionDamagePlayerIndex; 
    public Int32 CollisionDamagePlayerIndex
    {
      get { return collisionDamagePlayerIndex; }
      protected set { collisionDamagePlayerIndex = value; }
    }

    private float collisionBounce;
    public float CollisionBounce
    {
      get { return collisionBounce; }
      protected set { collisionBounce = value; }
    }

    /// <summary>
    /// Defaults to 1 in the constructor, while most other floats start at 0.
    /// </summary>
    private float collisionVelocityRetention;
    public float CollisionVelocityRetention
    {
      get { return collisionVelocityRetention; }
      protected set { collisionVelocityRetention = value; }
    }
    
    private float collisionKnockback;
    public float CollisionKnockback
    {
      get { return collisionKnockback; }
      protected set { collisionKnockback = value; }
    }
    
    private float collisionKnockbackCap;
    public float CollisionKnockbackCap
    {
      get { return collisionKnockbackCap; }
      protected set { collisionKnockbackCap = value; }
    }
    
    /// <summary>
    /// Defaults to 1 in the constructor.
    /// </summary>
    private float blockedCellImpulseMultiplier;
    public float BlockedCellImpulseMultiplier
    {
      get { return blockedCellImpulseMultiplier; }
      protected set { blockedCellImpulseMultiplier = value; }
    }

    private float velocityAbsorbtionFraction;
    public float VelocityAbsorbtionFraction
    {
      get { return velocityAbsorbtionFraction; }
      protected set { velocityAbsorbtionFraction = value; }
    }

    /// <summary>
    /// An XML value of the literal text "null" is stored as a null reference rather than as that
    /// text.
    /// </summary>
    private string collisionFx;
    [Package]
    public string CollisionFx
    {
      get { return collisionFx; }
      protected set { collisionFx = value; }
    }
    
    private float collisionFxShift;
    public float CollisionFxShift
    {
      get { return collisionFxShift; }
      protected set { collisionFxShift = value; }
    }

    private string collisionGraphic;
    [Package]
    public string CollisionGraphic
    {
      get { return collisionGraphic; }
      protected set { collisionGraphic = value; }
    }

    /// <summary>
    /// Has no case of its own in SetPropertyByName, as is also true of ImpactSound, so any XML
    /// value reaches it through the default branch.
    /// </summary>
    private SoundCue collisionSound;
    public SoundCue CollisionSound
    {
      get { return collisionSound; }
      protected set { collisionSound = value; }
    }
    
    private float collisionSoundInterval; 
    public float CollisionSoundInterval
    {
      get { return collisionSoundInterval; }
      protected set { collisionSoundInterval = value; }
    }

    private SoundCue impactSound;
    public SoundCue ImpactSound
    {
      get { return impactSound; }
      protected set { impactSound = value; }
    }
    
    private bool haltedByFluid;
    public bool HaltedByFluid
    {
      get { return haltedByFluid; }
      protected set { haltedByFluid = value; }
    }
    
    private float minCollisionInterval;
    public float MinCollisionInterval
    {
      get { return minCollisionInterval; }
      protected set { minCollisionInterval = value; }
    }
    
    /// <summary>
    /// Defaults to 150 in the constructor and has a private setter, so subclasses cannot change it
    /// directly.
    /// </summary>
    private float maxCollisionZ; 
    public float MaxCollisionZ
    {
      get { return maxCollisionZ; }
      private set { maxCollisionZ = value; }
    }
    
    private bool causeGroundShift; 
    public bool CauseGroundShift
    {
      get { return causeGroundShift; }
      protected set { causeGroundShift = value; }
    }
    
    private float vacuumStrength; 
    public float VacuumStrength
    {
      get { return vacuumStrength; }
      private set { vacuumStrength = value; }
    }

    private float vacuumDistance; 
    public float VacuumDistance
    {
      get { return vacuumDistance; }
      private set { vacuumDistance = value; }
    }
    
    private float magnetism; 
    public float Magnetism
    {
      get { return magnetism; }
      set { magnetism = value; }
    }

    /// <summary>
    /// Defaults to 20 in the constructor.
    /// </summary>
    private float maxMagnetismZ; 
    public float MaxMagnetismZ
    {
      get { return maxMagnetismZ; }
      private set { maxMagnetismZ = value; }
    }
    
    private bool magnetismRequireHit; 
    public bool MagnetismRequireHit
    {
      get { return magnetismRequireHit; }
      set { magnetismRequireHit = value; }
    }
    
    private bool interactRequireHit; 
    public bool InteractRequireHit
    {
      get { return interactRequireHit; }
      set { interactRequireHit = value; }
    }
    
    private bool autoLockable; 
    public bool AutoLockable
    {
      get { return autoLockable; }
      set { autoLockable = value; }
    }

    /// <summary>
    /// Like the other string settings, an XML value of "null" becomes a null reference.
    /// </summary>
    private string spawnAttached; 
    public string SpawnAttached
    {
      get { return spawnAttached; }
      set { spawnAttached = value; }
    }
    
    private bool isMapAreaWall; 
    public bool IsMapAreaWall
    {
      get { return isMapAreaWall; }
      private set { isMapAreaWall = value; }
    }

    private bool blockFluid; 
    public bool BlockFluid
    {
      get { return blockFluid; }
      private set { blockFluid = value; }
    }

    private float spawnDamage; 
    public float SpawnDamage
    {
      get { return spawnDamage; }
      private set { spawnDamage = value; }
    }
    
    private float landOnDamage; 
    public float LandOnDamage
    {
      get { return landOnDamage; }
      private set { landOnDamage = value; }
    }
    
    private string checkUseAnimation; 
    public string CheckUseAnimation
    {
      get { return checkUseAnimation; }
      private set { checkUseAnimation = value; }
    }
    
    private string checkUseGroup; 
    public string CheckUseGroup
    {
      get { return checkUseGroup; }
      private set { checkUseGroup = value; }
    }
    
    private string checkUseGroup2; 
    public string CheckUseGroup2
    {
      get { return checkUseGroup2; }
      private set { checkUseGroup2 = value; }
    }

    /// <summary>
    /// Has no explicit case in SetPropertyByName, so an XML value can reach it only through the
    /// default branch.
    /// </summary>
    private float gridAreaInflation;
    [Obsolete("Not needed now that there's a draw grid manager")]
    public float GridAreaInflation
    {
      get { return gridAreaInflation; }
      private set { gridAreaInflation = value; }
    }
    
    /// <summary>
    /// Starts as an empty list in the constructor. ReadXml appends one entry per Upgrade element,
    /// and Copy clears it and refills it in place, so the list object itself is never swapped.
    /// </summary>
    private List<UpgradeData> upgrades; 
    [ItemName("Upgrade")]
    public List<UpgradeData> Upgrades
    {
      get { return upgrades; }
      protected set { upgrades = value; }
    }

    /// <summary>
    /// Stays null unless a PlayerUnitData element is read or a copied original has one.
    /// </summary>
    private PlayerUnitData playerUnitData;
    public PlayerUnitData PlayerUnitData
    {
      get { return playerUnitData; }
      protected set { playerUnitData = value; }
    }

    /// <summary>
    /// Chains to the organization constructor with an empty organization, so all the defaults still
    /// apply.
    /// </summary>
    public ObstacleData() : this("")
    {
    }

    /// <summary>
    /// Sets the defaults that an Obstacle element's attributes later override. Nested objects are
    /// created here so that ReadXml and Copy can write into them directly.
    /// </summary>
    public ObstacleData(string organization)
    {
      Organization = organization;
      DisplayInEditor = true;
      ThingData = new ThingData();
      LifeData = new LifeData();
      StopsUnits = true; 
      StopsProjectiles = true; 
      Tallness = 85;
      MaxCollisionZ = 150; 
      MaxMagnetismZ = 20; 
      CollisionVelocityRetention = 1; 
      CollisionDamagePlayerIndex = -1; 
      BlockedCellImpulseMultiplier = 1; 
      Upgrades = new List<UpgradeData>(); 
    }

    /// <summary>
    /// The chained constructor runs first and sets every default and nested object; Copy then
    /// overwrites them with the original's values.
    /// </summary>
    public ObstacleData(ObstacleData original) : this(original.Organization)
    {
      Copy(original);
    }

    /// <summary>
    /// A non-ObstacleData argument throws ArgumentException. A null argument also fails: "as"
    /// yields null and original.GetType() then throws a NullReferenceException.
    /// </summary>
    public override void Copy(GameData original)
    {
      ObstacleData data = original as ObstacleData;
      if (data == null) throw new ArgumentException("original is not of type ObstacleData: " + original.GetType(), "original"); 
      // Because data is typed as ObstacleData, this resolves to the ObstacleData overload rather
      // than calling itself again.
      Copy(data); 
    }

    public void Copy(ObstacleData original)
    {
      // Base-class fields are assigned first, then this class's scalar and string properties, then
      // the nested objects below.
      GameDataShallowCopy(original);
      ObstacleDataShallowCopy(original);
      ThingData.Copy(original.ThingData); 
      LifeData.Copy(original.LifeData);
      // Clearing first stops upgrades already present on this instance from surviving next to the
      // original's.
      Upgrades.Clear();
      Upgrades.AddList(original.Upgrades);

      // Resetting to null first means an earlier PlayerUnitData is dropped when the original has
      // none.
      PlayerUnitData = null;
      if (original.PlayerUnitData != null)
      {
        // A new PlayerUnitData is built from the original's, so this instance does not hold the
        // original's object.
        PlayerUnitData = new PlayerUnitData(original.PlayerUnitData); 
      }
    }

    /// <summary>
    /// The graphic name comes from the nested ThingData, so it is whatever the Thing element
    /// supplied.
    /// </summary>
    public override string getGraphicName()
    {
      return this.ThingData.Graphic; 
    }

    public override ThingData getThingData()
    {
      return this.ThingData; 
    }

    /// <summary>
    /// Sets one property from the reader's current attribute, matching on its exact name. A boolean
    /// is true only when the text is exactly "true", so "True" or "1" give false. A string equal to
    /// "null" becomes a null reference. Names with no case fall through to the generic setter in
    /// the default branch.
    /// </summary>
    public static void SetPropertyByName(XmlReader reader, ObstacleData data, string fileName)
    {
      string val; 
      switch (reader.Name)
      {
        //attributes
        case "StopsUnits":
          val = reader.ReadContentAsString();
          // For example, StopsUnits="false" or StopsUnits="yes" both give false, overriding the
          // constructor's default of true.
          data.StopsUnits = val != "true" ? false : true;
          break;
        case "StopsProjectiles":
          val = reader.ReadContentAsString();
          data.StopsProjectiles = val != "true" ? false : true;
          break;
        case "CanPenetrateIfInvulnerable":
          val = reader.ReadContentAsString();
          data.CanPenetrateIfInvulnerable = val != "true" ? false : true;
          break;
        case "Reflection":
          // ReadContentAsFloat throws if the attribute text is not a valid number, which aborts
          // ReadXml for the whole file.
          data.Reflection = reader.ReadContentAsFloat();
          break;
        case "Tallness":
          data.Tallness = reader.ReadContentAsFloat();
          break;
        case "MaxUpwardVelocityToCollide":
          data.MaxUpwardVelocityToCollide = reader.ReadContentAsFloat();
          break;
        case "PlayerControlled":
          val = reader.ReadContentAsString();
          data.PlayerControlled = val != "true" ? false : true;
          break;
        case "TrackPlayer":
          val = reader.ReadContentAsString();
          data.TrackPlayer = val != "true" ? false : true;
          break;
        case "DisplayInEditor":
          val = reader.ReadContentAsString();
          data.DisplayInEditor = val != "true" ? false : true;
          break;
        case "CollisionDamage":
          data.CollisionDamage = reader.ReadContentAsFloat();
          break;
        case "CollisionDamagePlayerIndex":
          // Read as an integer, so a value like "1.5" would not parse here.
          data.CollisionDamagePlayerIndex = reader.ReadContentAsInt();
          break; 
        case "CollisionBounce":
          data.CollisionBounce = reader.ReadContentAsFloat();
          break;
        case "CollisionVelocityRetention":
          data.CollisionVelocityRetention = reader.ReadContentAsFloat();
          break;
        case "CollisionKnockback":
          data.CollisionKnockback = reader.ReadContentAsFloat();
          break;

        case "CollisionKnockbackCap":
          data.CollisionKnockbackCap = reader.ReadContentAsFloat();
          break;
        case "BlockedCellImpulseMultiplier":
          data.BlockedCellImpulseMultiplier = reader.ReadContentAsFloat();
          break;
 		case "VelocityAbsorbtionFraction":
          data.VelocityAbsorbtionFraction = reader.ReadContentAsFloat();
          break;
        case "CollisionFx":
          val = reader.ReadContentAsCleanString();
          data.CollisionFx = val == "null" ? null : val;
          break;
        case "CollisionFxShift":
          data.CollisionFxShift = reader.ReadContentAsFloat(); 
          break;
        case "CollisionGraphic":
          val = reader.ReadContentAsCleanString();
          data.CollisionGraphic = val == "null" ? null : val;
          break;
        case "CollisionSoundInterval":
          data.CollisionSoundInterval = reader.ReadContentAsFloat();
          break;
        case "HaltedByFluid":
          val = reader.ReadContentAsString();
          data.HaltedByFluid = val != "true" ? false : true;
          break;
        case "MinCollisionInterval":
          data.MinCollisionInterval = reader.ReadContentAsFloat();
          break;
        case "MaxCollisionZ":
          data.MaxCollisionZ = reader.ReadContentAsFloat();
          break;
        case "CauseGroundShift":
          val = reader.ReadContentAsString();
          data.CauseGroundShift = val != "true" ? false : true;
          break; 
        case "VacuumStrength":
          data.VacuumStrength = reader.ReadContentAsFloat(); 
          break; 
        case "VacuumDistance":
          data.VacuumDistance = reader.ReadContentAsFloat(); 
          break; 
        case "Magnetism":
          data.Magnetism = reader.ReadContentAsFloat(); 
          break; 
        case "MaxMagnetismZ":
          data.MaxMagnetismZ = reader.ReadContentAsFloat(); 
          break; 
        case "MagnetismRequireHit":
          val = reader.ReadContentAsString(); 
          data.MagnetismRequireHit = val != "true" ? false : true ; 
          break;
        case "InteractRequireHit":
          val = reader.ReadContentAsString(); 
          data.InteractRequireHit = val != "true" ? false : true ; 
          break;
        case "AutoLockable":
          val = reader.ReadContentAsString(); 
          data.AutoLockable = val != "true" ? false : true; 
          break;
        case "SpawnAttached":
          val = reader.ReadContentAsCleanString();
          data.SpawnAttached = val == "null" ? null : val;
          break;
        case "IsMapAreaWall":
          val = reader.ReadContentAsString(); 
          data.IsMapAreaWall = val != "true" ? false : true; 
          break;
        case "BlockFluid":
          val = reader.ReadContentAsString(); 
          data.BlockFluid = val != "true" ? false : true; 
          break;
        case "SpawnDamage":
          data.SpawnDamage = reader.ReadContentAsFloat(); 
          break;
        case "LandOnDamage":
          data.LandOnDamage = reader.ReadContentAsFloat(); 
          break;
        case "CheckUseAnimation":
          val = reader.ReadContentAsCleanString();
          data.CheckUseAnimation = val == "null" ? null : val;
          break;
        case "CheckUseGroup":
          val = reader.ReadContentAsCleanString();
          data.CheckUseGroup = val == "null" ? null : val;
          break;
        case "CheckUseGroup2":
          val = reader.ReadContentAsCleanString();
          data.CheckUseGroup2 = val == "null" ? null : val;
          break;

        default:
          // Handles attributes this switch does not name, which includes inherited GameData
          // properties and the settings with no case above.
          XmlReaderExtensions.SetPropertyByName(reader, data, fileName);
          break;
      }
    }

    /// <summary>
    /// Builds a fresh one-element array on each call, naming the property marked [NoInherit] above.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static string[] GetNonInheritedMemberNames()
    {
      string[] fieldNames = new string[] { "DisplayInEditor" };  
      return fieldNames; 
    }

    /// <summary>
    /// Copies this class's plain properties one by one; the nested ThingData, LifeData, Upgrades
    /// and PlayerUnitData are left to Copy, which handles each separately.
    /// </summary>
    protected void ObstacleDataShallowCopy(ObstacleData original)
    {
      StopsUnits = original.StopsUnits;
      StopsProjectiles = original.StopsProjectiles;
      CanPenetrateIfInvulnerable = original.CanPenetrateIfInvulnerable;
      Reflection = original.Reflection;
      Tallness = original.Tallness;
      MaxUpwardVelocityToCollide = original.MaxUpwardVelocityToCollide;
      PlayerControlled = original.PlayerControlled;
      TrackPlayer = original.TrackPlayer;
      DisplayInEditor = original.DisplayInEditor;
      CollisionDamage = original.CollisionDamage;
      CollisionDamagePlayerIndex = original.CollisionDamagePlayerIndex;
      CollisionBounce = original.CollisionBounce;
      CollisionVelocityRetention = original.CollisionVelocityRetention;
      CollisionKnockback = original.CollisionKnockback;
      CollisionKnockbackCap = original.CollisionKnockbackCap;
      BlockedCellImpulseMultiplier = original.BlockedCellImpulseMultiplier;
      VelocityAbsorbtionFraction = original.VelocityAbsorbtionFraction;
      CollisionFx = original.CollisionFx;
      CollisionFxShift = original.CollisionFxShift;
      CollisionGraphic = original.CollisionGraphic;
      CollisionSound = original.CollisionSound;
      CollisionSoundInterval = original.CollisionSoundInterval;
      ImpactSound = original.ImpactSound;
      HaltedByFluid = original.HaltedByFluid;
      MinCollisionInterval = original.MinCollisionInterval;
      MaxCollisionZ = original.MaxCollisionZ;
      CauseGroundShift = original.CauseGroundShift;
      VacuumStrength = original.VacuumStrength;
      VacuumDistance = original.VacuumDistance;
      Magnetism = original.Magnetism;
      MaxMagnetismZ = original.MaxMagnetismZ;
      MagnetismRequireHit = original.MagnetismRequireHit;
      InteractRequireHit = original.InteractRequireHit;
      AutoLockable = original.AutoLockable;
      SpawnAttached = original.SpawnAttached;
      IsMapAreaWall = original.IsMapAreaWall;
      BlockFluid = original.BlockFluid; 
      SpawnDamage = original.SpawnDamage;
      LandOnDamage = original.LandOnDamage;
      CheckUseAnimation = original.CheckUseAnimation;
      CheckUseGroup = original.CheckUseGroup;
      CheckUseGroup2 = original.CheckUseGroup2;
    }

    /// <summary>
    /// Returns the obstacles in the order they appear in the file. The organization name is the
    /// file name without its extension, so "Walls.xml" yields "Walls" for every entry.
    /// </summary>
    public static List<ObstacleData> ReadXml(string fileName)
    {
      string orgName = PlatformFile.GetFileNameWithoutExtension(fileName); 
      List<ObstacleData> dataList = new List<ObstacleData>(); 
      // The using block disposes the reader even if a parse step throws.
      using (XmlTextReader reader = PlatformFile.CreateXmlTextReader(fileName))
      {
        // Holds the most recent Obstacle. Every Life, Thing, Upgrade or other child element
        // applies to it, so such elements must come after an Obstacle element, or data is still
        // null when they are read.
        ObstacleData data = null;
        while (reader.Read())
        {
          switch (reader.NodeType)
          {
            case XmlNodeType.Element:
              if (reader.Name.Equals("Obstacle"))
              {
                data = new ObstacleData(orgName);
                // Walks the Obstacle element's attributes in document order, so the order of Name,
                // InheritFrom and other attributes decides which object each one lands on.
                while (reader.MoveToNextAttribute())
                {
                  if (reader.Name.Equals("Name") || reader.Name == "Id")
                  {
                    data.Name = reader.ReadContentAsCleanString();
                    // The name is checked against the entries already in dataList, so only earlier
                    // obstacles in the same file are compared.
                    XmlGameDataReader.CheckDupes<ObstacleData>(GameDataType.Obstacle, data.Name, dataList, fileName);
                  }
                  else if (reader.Name.Equals("InheritFrom"))
                  {
                    // Replaces data with the returned object, so attributes that come after
                    // InheritFrom are set on that object.
                    data = reader.InheritFrom<ObstacleData>(data, dataList, fileName);
                  }
                  else
                  {
                    // When ClearList handles the attribute it is consumed, and SetPropertyByName
                    // is skipped for it.
                    if (reader.ClearList<ObstacleData>(data, fileName))
                    {
                      continue; 
                    }
                    SetPropertyByName(reader, data, fileName);
                  }
                }
                // Added before its child elements are read. Because the list holds the same
                // reference, the later Life, Thing and Upgrade reads still update this entry.
                dataList.Add(data);
              }
              else if (reader.Name.Equals("Life"))
              {
                // Reads into the LifeData object the constructor created, not a new one.
                LifeData.Read(data.LifeData, reader, fileName);
              }
              else if (reader.Name.Equals("Thing"))
              {
                ThingData.Read(data.ThingData, reader, fileName);
              }
              else if (reader.Name.Equals("Upgrade"))
              {
                // Each Upgrade element yields a new entry. The existing list is passed to Read
                // before the new entry is appended, so the entry is not yet part of the list while
                // it is read.
                UpgradeData upgradeData = new UpgradeData();  
                UpgradeData.Read(upgradeData, data.Upgrades, reader);
                data.Upgrades.Add(upgradeData);
              }
              else if (reader.Name.Equals("Interact"))
              {
                ThingData.ReadInteract(data.ThingData, reader);
              }
              else if (reader.Name.Equals("Light3D"))
              {
                ThingData.ReadLight3D(data.ThingData, reader);
              }
              else if (reader.Name.Equals("Metering"))
              {
                ThingData.ReadMetering(data.ThingData, reader);
              }
              else if (reader.Name.Equals("ColorMask"))
              {
                ThingData.ReadColorMask(data.ThingData, reader);
              }
              else if (reader.Name.Equals("PlayerUnitData"))
              {
                // Built from the current value, which is null the first time, and then filled by
                // read; a second PlayerUnitData element therefore starts from the first one's
                // values.
                data.PlayerUnitData = new PlayerUnitData(data.PlayerUnitData);
                PlayerUnitData.read(data.PlayerUnitData, reader);
              }
              break;
            // Text and end-element nodes are ignored; nesting is tracked only through the latest
            // Obstacle held in data.
            case XmlNodeType.Text:
              break;
            case XmlNodeType.EndElement:
              break;
        }
        }
      }
      // Empty if the file has no Obstacle elements.
      return dataList; 
    }
  }
}
