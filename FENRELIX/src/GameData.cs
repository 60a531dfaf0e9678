using System.Collections.Generic;
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.Helpers;
using FENRELIX.Code.Helpers.Serialization;

namespace FENRELIX
{
    /// <summary>
    /// Base of every named data entry read from the game data files. Organization is the name of
    /// the file the entry came from.
    /// </summary>
    public class GameData : IPackageInfo
    {
        /// <summary>
        /// The kind of thing a map thing is, as the editor and the map files name it.
        /// </summary>
        public enum Type
        {
            INVALID = -1,
            Invalid = INVALID,
            UNKNOWN = 0,
            ANY,
            MISC,
            OBSTACLE,
            UNIT,
            SPAWNPOINT,
            AREA,
            // Names of the same kind of thing (a map area) in different parts of the code.
            AREA_VOLUME = AREA,
            MapArea = AREA,
            CUSTOM = AREA + 3,
            TOPDOWNTILE,
        }

        public string m_name;

        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public string Organization { get; set; }

        public GameData()
        {
        }

        /// <summary>
        /// The map-thing kind that a data category spawns as: obstacles, units and map areas as
        /// themselves, animations as effects (MISC); other categories are UNKNOWN.
        /// </summary>
        public static Type ToThingType(GameDataType dataType)
        {
            switch (dataType)
            {
                case GameDataType.Obstacle: return Type.OBSTACLE;
                case GameDataType.Unit: return Type.UNIT;
                case GameDataType.MapArea: return Type.MapArea;
                case GameDataType.Animation: return Type.MISC;
                default: return Type.UNKNOWN;
            }
        }

        /// <summary>
        /// The data category a map-thing kind is read from; the reverse of ToThingType.
        /// </summary>
        public static GameDataType ToDataType(Type thingType)
        {
            switch (thingType)
            {
                case Type.OBSTACLE: return GameDataType.Obstacle;
                case Type.UNIT: return GameDataType.Unit;
                case Type.MapArea: return GameDataType.MapArea;
                case Type.MISC: return GameDataType.Animation;
                default: return GameDataType.Invalid;
            }
        }

        /// <summary>
        /// Takes every value of original. The base version copies each field of the runtime type
        /// by reflection, giving lists a new list of the same items.
        /// </summary>
        public virtual void Copy(GameData original)
        {
            GameDataReader.CopyFields(this, original);
        }

        protected void GameDataShallowCopy(GameData original)
        {
            m_name = original.m_name;
            Organization = original.Organization;
        }

        public virtual string getGraphicName()
        {
            return null;
        }

        public virtual ThingData getThingData()
        {
            return null;
        }

        public virtual void GetResources(Dictionary<string, ResourceInfo> resources, HashSet<IPackageInfo> visited)
        {
            if (!visited.Add(this))
            {
                return;
            }
            PackageAttribute.GetResources(this, resources, visited);
        }

        public override string ToString()
        {
            return m_name;
        }
    }
}
