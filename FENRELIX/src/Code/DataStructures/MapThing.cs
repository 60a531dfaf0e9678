/*
 * Describes one placed map thing as plain settings that JSON stores; members marked JsonIgnore are
 * worked out on demand. The ThingData property looks up the thing's data by DataType and Name and
 * caches it in m_thingData. setupEditorHelpers clears that cache and can build the Anim the editor
 * draws with. Group membership is an ordered name list whose first entry counts as the thing's
 * first group. Drawing runs in a chain: getDrawLocation, then getWorldArea boxing the texture
 * around that point, then getScreenArea mapping the box through parallax and zoom. UpdateSortScore
 * packs position, height and modifier into one ordered number.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Newtonsoft.Json;
using FENRELIX.Code.Helpers;
using FENRELIX.Code.Things;

namespace FENRELIX.Code.DataStructures
{
    /// <summary>
    /// One placed thing in a map file: what it is (data type and name), where (location, height,
    /// offset, angle in degrees, scale, flips), how it draws and behaves (colour, parallax, draw
    /// layer, visibility, collision, activation, AIs) and which groups and parent it belongs to.
    /// It is read from and written to the map's thing file; the world builds a Thing from it.
    /// </summary>
    public class MapThing
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public GameData.Type DataType { get; set; }
        /// <summary>
        /// A field rather than a property, so callers can change Location.X or Location.Y in place
        /// and += works on it directly.
        /// </summary>
        public Vector2 Location;
        public float OffsetZ { get; set; }
        public Vector2 Offset { get; set; }
        public Vector2 Origin { get; set; }
        public float Angle { get; set; }
        public float Scale { get; set; }
        public float SkewAngle { get; set; }
        public bool FlipHorizontal { get; set; }
        public bool FlipVertical { get; set; }
        public bool Invert { get; set; }
        public Color Color { get; set; }
        public Material Material { get; set; }
        /// <summary>
        /// Both start at 1, so GetPrevParallaxAmount gives 1 until the amount has been set to
        /// something else.
        /// </summary>
        private float m_parallaxAmount = 1f;
        private float m_prevParallaxAmount = 1f;

        /// <summary>
        /// Setting it keeps the old value for GetPrevParallaxAmount.
        /// </summary>
        public float ParallaxAmount
        {
            get { return m_parallaxAmount; }
            set
            {
                // The old value is saved before the new one is stored. Setting the same value
                // twice leaves both equal, and copyAttributes also goes through this setter.
                m_prevParallaxAmount = m_parallaxAmount;
                m_parallaxAmount = value;
            }
        }

        public float Ambient { get; set; }
        public float Hue { get; set; }
        public float Saturation { get; set; }
        public float Value { get; set; }
        public float SkewScale { get; set; }
        public bool FallIn { get; set; }
        public DrawLayer DrawLayer { get; set; }
        public string CustomDrawLayer { get; set; }
        public int DrawTerrainLayer { get; set; }
        public int SortModifier { get; set; }
        public ulong SortScore { get; set; }
        public bool Visible { get; set; }
        public bool Selectable { get; set; }
        public bool Frozen { get; set; }
        public bool Collision { get; set; }
        public bool Active { get; set; }
        public bool ActivateAtRange { get; set; }
        public float ActivationRange { get; set; }
        public bool UseAsFx { get; set; }
        public bool UseMoveAI { get; set; }
        public bool UseTargetAI { get; set; }
        public bool UseAttackAI { get; set; }
        public float RotationSpeed { get; set; }
        public string Comments { get; set; }
        public int AttachToID { get; set; }
        public int PrevAttachToID { get; set; }
        public List<int> AttachedIDs { get; set; }
        public List<string> GroupNames { get; set; }
        public List<Vector2> Points { get; set; }
        public Color LightColor { get; set; }
        public float LightIntensity { get; set; }
        public float LightRadius { get; set; }
        public float LightZ { get; set; }

        /// <summary>
        /// Raised when an editor changes the thing through OnMapThingChanged.
        /// </summary>
        public event Action<MapThing> ChangedHandler;

        /// <summary>
        /// Cache behind the ThingData property; null means the data has not been looked up yet.
        /// </summary>
        private ThingData m_thingData;

        /// <summary>
        /// Kept out of JSON. Only setupEditorHelpers creates it, and the same method releases the
        /// previous one.
        /// </summary>
        [JsonIgnore]
        public Animation Anim { get; set; }

        /// <summary>
        /// The lists start empty rather than null, so the group and point methods can use them at
        /// once. Ambient starts at -1, while Hue, Saturation and Value start at 0.
        /// </summary>
        public MapThing()
        {
            Scale = 1f;
            SkewScale = 1f;
            Ambient = -1f;
            Color = Color.White;
            ParallaxAmount = 1f;
            DrawLayer = DrawLayer.GROUND;
            Visible = true;
            Selectable = true;
            Collision = true;
            Active = true;
            UseMoveAI = true;
            UseTargetAI = true;
            UseAttackAI = true;
            LightColor = Color.White;
            AttachedIDs = new List<int>();
            GroupNames = new List<string>();
            Points = new List<Vector2>();
        }

        public MapThing(GameData.Type type, string name, Vector2 location, MapThingGroupId groupId, int id) : this()
        {
            DataType = type;
            Name = name;
            Location = location;
            Id = id;
            // An empty or null group name adds no group, so the thing starts ungrouped.
            if (!string.IsNullOrEmpty(groupId.Name)) GroupNames.Add(groupId.Name);
            // A thing the level editor places or pastes draws through its animation.
            if (World.IN_EDITOR) setupEditorHelpers(true);
        }

        /// <summary>
        /// Converts the GameDataType to a GameData.Type with GameData.ToThingType and passes it on
        /// to the constructor above.
        /// </summary>
        public MapThing(GameDataType type, string name, Vector2 location, MapThingGroupId groupId, int id)
            : this(GameData.ToThingType(type), name, location, groupId, id)
        {
        }

        /// <summary>
        /// Copies with the same id as original.
        /// </summary>
        public MapThing(MapThing original) : this(original, original.Id)
        {
        }

        /// <summary>
        /// A copy of original under a new id; attachment links are not copied.
        /// </summary>
        public MapThing(MapThing original, int id) : this()
        {
            Name = original.Name;
            DataType = original.DataType;
            // The cached data object is shared, not looked up again. In the editor,
            // setupEditorHelpers then clears it, so there the copy looks up its data itself.
            m_thingData = original.m_thingData;
            // copyAttributes builds new group and point lists, so changing the copy's groups
            // leaves original's untouched. AttachToID stays 0, so the copy is a root.
            copyAttributes(original);
            Id = id;
            if (World.IN_EDITOR) setupEditorHelpers(true);
        }

        /// <summary>
        /// The thing data of the named entry of that kind, or null.
        /// </summary>
        public static ThingData getThingData(GameData.Type type, string name)
        {
            GameData data = GameDataManager.getData(type, name);
            return data != null ? data.getThingData() : null;
        }

        [JsonIgnore]
        public ThingData ThingData
        {
            // Only a non-null result is cached; while the lookup gives null, every read repeats
            // it.
            get { return m_thingData ?? (m_thingData = getThingData(DataType, Name)); }
            set { m_thingData = value; }
        }

        [JsonIgnore]
        public TextureHandle Texture
        {
            get
            {
                // The offset and center the lookup fills are thrown away, and each read asks
                // AssetManager again.
                Vector2 offset = Vector2.Zero, center = Vector2.Zero;
                return AssetManager.GetThingTexture(DataType, Name, ref offset, ref center);
            }
        }

        [JsonIgnore]
        public bool IsRoot
        {
            // AttachToID starts at 0, so a new thing is a root until it is attached to a positive
            // id.
            get { return AttachToID <= 0; }
        }

        /// <summary>
        /// Takes every setting of other except its id, kind (name and type) and attachments.
        /// </summary>
        public void copyAttributes(MapThing other)
        {
            // Beyond those, SortScore, Anim, m_thingData and the ChangedHandler subscribers are
            // not copied and stay as they were on this thing.
            Location = other.Location;
            OffsetZ = other.OffsetZ;
            Offset = other.Offset;
            Origin = other.Origin;
            Angle = other.Angle;
            Scale = other.Scale;
            SkewAngle = other.SkewAngle;
            FlipHorizontal = other.FlipHorizontal;
            FlipVertical = other.FlipVertical;
            Invert = other.Invert;
            Color = other.Color;
            Material = other.Material;
            // Because this goes through the setter, it moves this thing's own amount into the
            // previous slot before taking other's.
            ParallaxAmount = other.ParallaxAmount;
            DrawLayer = other.DrawLayer;
            CustomDrawLayer = other.CustomDrawLayer;
            DrawTerrainLayer = other.DrawTerrainLayer;
            SortModifier = other.SortModifier;
            Visible = other.Visible;
            Selectable = other.Selectable;
            Frozen = other.Frozen;
            Collision = other.Collision;
            Active = other.Active;
            ActivateAtRange = other.ActivateAtRange;
            ActivationRange = other.ActivationRange;
            UseAsFx = other.UseAsFx;
            UseMoveAI = other.UseMoveAI;
            UseTargetAI = other.UseTargetAI;
            UseAttackAI = other.UseAttackAI;
            RotationSpeed = other.RotationSpeed;
            Ambient = other.Ambient;
            Hue = other.Hue;
            Saturation = other.Saturation;
            Value = other.Value;
            SkewScale = other.SkewScale;
            FallIn = other.FallIn;
            Comments = other.Comments;
            LightColor = other.LightColor;
            LightIntensity = other.LightIntensity;
            LightRadius = other.LightRadius;
            LightZ = other.LightZ;
            // Fresh lists, so the two things never share a group or point list.
            GroupNames = new List<string>(other.GroupNames);
            Points = new List<Vector2>(other.Points);
        }

        public void CopyAttributes(MapThing other)
        {
            copyAttributes(other);
        }

        [JsonIgnore]
        public Vector3 Hsv
        {
            get { return new Vector3(Hue, Saturation, Value); }
        }

        /// <summary>
        /// A map thing that gives light.
        /// </summary>
        [JsonIgnore]
        public bool IsLight
        {
            // Both radius and intensity must be above 0; either at 0 or below means no light.
            get { return LightRadius > 0f && LightIntensity > 0f; }
        }

        public float GetPrevParallaxAmount()
        {
            return m_prevParallaxAmount;
        }

        public void OnMapThingChanged()
        {
            // Subscribers run at once, in order, on the calling thread; with none subscribed it
            // does nothing.
            if (ChangedHandler != null) ChangedHandler(this);
        }

        public void setupEditorHelpers(bool createAnimation)
        {
            // Clears the cached data even when no animation is made, so the next ThingData read
            // looks up by the current DataType and Name.
            m_thingData = null;
            if (!createAnimation) return;
            // A previous animation goes back to AnimationManager before a new one replaces it.
            if (Anim != null) AnimationManager.ReleaseCustom(Anim);
            ThingData data = ThingData;
            // Uses the data's Graphic when there is data with a non-empty Graphic, and otherwise
            // the thing's Name.
            string graphic = data != null && !string.IsNullOrEmpty(data.Graphic) ? data.Graphic : Name;
            // Angle is stored in degrees and converted to radians here.
            Anim = AnimationManager.CreateCustom(graphic, Location, MathHelper.ToRadians(Angle), AnimationManager.World);
        }

        public void GetResources(Dictionary<string, Dictionary<string, ResourceInfo>> mapThingResources, HashSet<IPackageInfo> visited)
        {
            Dictionary<string, ResourceInfo> resources;
            // There is one resource bucket per thing name, with a null Name filed under the empty
            // string, so things of the same name share a bucket.
            if (!mapThingResources.TryGetValue(Name ?? string.Empty, out resources))
            {
                resources = new Dictionary<string, ResourceInfo>();
                mapThingResources[Name ?? string.Empty] = resources;
            }
            GameData data = GameDataManager.getData(DataType, Name);
            // The bucket is made even when no data is found, so it can stay empty. Because the
            // visited set is shared, data reached before adds nothing again.
            if (data != null) data.GetResources(resources, visited);
        }

        #region Identity and groups

        public int getID()
        {
            return Id;
        }

        public string getName()
        {
            return Name;
        }

        public string getFirstGroupName()
        {
            // Null when the thing is in no group.
            return GroupNames.Count > 0 ? GroupNames[0] : null;
        }

        /// <summary>
        /// The first group as a group id (getFirstGroupName gives its name).
        /// </summary>
        public MapThingGroupId GetFirstGroupName()
        {
            // Returns the string through MapThingGroupId's implicit conversion from string, which
            // also receives null when there is no group.
            return getFirstGroupName();
        }

        /// <summary>
        /// Puts the thing in groupName in place of its first group.
        /// </summary>
        public void setGroupName(string groupName)
        {
            // With no groups the name is added; otherwise only the first entry is replaced and
            // later groups stay.
            if (GroupNames.Count == 0) GroupNames.Add(groupName);
            else GroupNames[0] = groupName;
        }

        public bool HasGroup(MapThingGroupId groupId)
        {
            // Matches by the group id's Name only.
            return GroupNames.Contains(groupId.Name);
        }

        public bool HasGroup(List<MapThingGroupId> groupIds)
        {
            // Returns true on the first match; an empty list gives false.
            foreach (MapThingGroupId id in groupIds)
            {
                if (HasGroup(id)) return true;
            }
            return false;
        }

        public bool RenameGroup(MapThingGroupId oldGroupId, MapThingGroupId newGroupId)
        {
            // Only the first entry with the old name is renamed. Returns false when the thing is
            // not in that group.
            int index = GroupNames.IndexOf(oldGroupId.Name);
            if (index < 0) return false;
            GroupNames[index] = newGroupId.Name;
            return true;
        }

        /// <summary>
        /// Adds the thing to a group, as its first group when first is set.
        /// </summary>
        public void AddToGroup(MapThingGroupId groupId, bool first)
        {
            // Removing first means an existing membership is moved to the front or end instead of
            // being entered twice.
            GroupNames.Remove(groupId.Name);
            if (first) GroupNames.Insert(0, groupId.Name);
            else GroupNames.Add(groupId.Name);
        }

        public void RemoveFromGroup(MapThingGroupId groupId)
        {
            // Does nothing when the thing is not in the group.
            GroupNames.Remove(groupId.Name);
        }

        #endregion

        #region Location, scale and drawing

        public Vector2 getLocation()
        {
            return Location;
        }

        public float getLocationX()
        {
            return Location.X;
        }

        public float getLocationY()
        {
            return Location.Y;
        }

        public float getZLocation()
        {
            return OffsetZ;
        }

        public void setLocation(Vector2 location)
        {
            Location = location;
        }

        public void setLocation(float x, float y)
        {
            Location = new Vector2(x, y);
        }

        public void SetLocation(Vector2 location)
        {
            Location = location;
        }

        public void ShiftLocation(Vector2 shift)
        {
            Location += shift;
        }

        public void move(Vector2 shift)
        {
            Location += shift;
        }

        public void setScale(float scale)
        {
            Scale = scale;
        }

        public void SetScale(float scale)
        {
            Scale = scale;
        }

        /// <summary>
        /// Scales the stored Scale, not the draw scale; for example, 2 and then 0.5 gives back the
        /// starting value.
        /// </summary>
        public void MultiplyScale(float scalar)
        {
            Scale *= scalar;
        }

        public void SetLocationX(float x)
        {
            Location = new Vector2(x, Location.Y);
        }

        public void SetLocationY(float y)
        {
            Location = new Vector2(Location.X, y);
        }

        public void SetDrawLayer(DrawLayer drawLayer)
        {
            DrawLayer = drawLayer;
        }

        /// <summary>
        /// Things on a custom terrain layer are drawn by that layer.
        /// </summary>
        public bool drawWithTerrain()
        {
            // A null or empty CustomDrawLayer leaves the thing on its DrawLayer.
            return !string.IsNullOrEmpty(CustomDrawLayer);
        }

        public SpriteEffects getSpriteEffects()
        {
            SpriteEffects effects = SpriteEffects.None;
            // The flags combine, so setting both flips gives both effects.
            if (FlipHorizontal) effects |= SpriteEffects.FlipHorizontally;
            if (FlipVertical) effects |= SpriteEffects.FlipVertically;
            return effects;
        }

        /// <summary>
        /// The map thing's scale times its data's average scale.
        /// </summary>
        public float getDrawScale()
        {
            ThingData data = ThingData;
            // With no data, the data scale is 1.
            float dataScale = data != null ? Functions.GetAverageValue(data.Scale, data.MinScale, data.MaxScale) : 1f;
            // A data scale at 0 or below also counts as 1. For example, Scale 2 with data scale 0
            // gives 2, and with 1.5 gives 3.
            return Scale * (dataScale > 0 ? dataScale : 1f);
        }

        /// <summary>
        /// Where the sprite is drawn in the world: location plus the scaled offset, raised by the
        /// height.
        /// </summary>
        public Vector2 getDrawLocation()
        {
            // Offset is scaled by Scale only, not the draw scale. Location (100, 200), Offset (10,
            // 0) and Scale 2 give (120, 200) before the height shift.
            Vector2 location = Location + Offset * Scale;
            location.Y -= Functions.calcZShift(OffsetZ);
            return location;
        }

        public Vector2 getScreenLocation()
        {
            return Functions.WorldToScreenParallax(getDrawLocation(), ParallaxAmount);
        }

        /// <summary>
        /// The world area the sprite covers, from its texture and draw scale.
        /// </summary>
        public Rectangle getWorldArea()
        {
            TextureHandle texture = Texture;
            float scale = getDrawScale();
            // A null texture gives a 16 by 16 box, and sizes are truncated to whole units.
            int width = texture.IsNull ? 16 : (int)(texture.Width * scale);
            int height = texture.IsNull ? 16 : (int)(texture.Height * scale);
            Vector2 draw = getDrawLocation() - Origin * scale;
            // The box is centred on the draw point less Origin times scale. A 64 by 32 texture at
            // scale 0.5, drawn at (100, 50) with zero origin, gives (84, 42, 32, 16). Any size
            // below 1 is raised to 1.
            return new Rectangle((int)(draw.X - width / 2), (int)(draw.Y - height / 2), Math.Max(1, width), Math.Max(1, height));
        }

        public Rectangle getScreenArea()
        {
            Rectangle world = getWorldArea();
            Vector2 topLeft = Functions.WorldToScreenParallax(new Vector2(world.X, world.Y), ParallaxAmount);
            // Only the top-left corner goes through the parallax mapping; width and height are
            // just multiplied by Camera.Zoom.
            return new Rectangle((int)topLeft.X, (int)topLeft.Y, (int)(world.Width * Camera.Zoom), (int)(world.Height * Camera.Zoom));
        }

        public Rectangle CalcSelectionArea()
        {
            return getScreenArea();
        }

        public Vector2 CalcSelectionLocation()
        {
            return getScreenLocation();
        }

        /// <summary>
        /// Draw order from position: lower and higher things later, plus the sort modifier.
        /// </summary>
        public void UpdateSortScore()
        {
            // Adding 2^20 keeps Y positive for any Y above -1048576, and Y is truncated to whole
            // units. Shifting left 10 then leaves room for the height term, which is OffsetZ plus
            // 512 clamped to 0..1023.
            long y = (long)(Location.Y + (1 << 20));
            // Multiplying by 16 leaves 16 steps for SortModifier, so a modifier of 16 equals one
            // unit of height. Y 0 and OffsetZ 0 give (1048576 * 1024 + 512) * 16 = 17179877376,
            // and a negative total becomes 0.
            SortScore = (ulong)Math.Max(0, ((y << 10) + (long)MathHelper.Clamp(OffsetZ + 512, 0, 1023)) * 16 + SortModifier);
        }

        /// <summary>
        /// Attached things sort right after their root, in attachment order.
        /// </summary>
        public void UpdateSortScore(ulong rootSortScore, int iteration)
        {
            // Attached thing number n gets the root's score plus n. A negative iteration counts as
            // 0, and an iteration of 16 or more reaches the range of the next height step above
            // the root.
            SortScore = rootSortScore + (ulong)Math.Max(0, iteration);
        }

        #endregion

        public override string ToString()
        {
            // For example "Tree #12"; a null Name gives just " #12".
            return Name + " #" + Id;
        }
    }
}
