using System.IO;
using System.Linq;
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.Things;

namespace FENRELIX
{
    /// <summary>
    /// The map's links to the world: effects added to it, the sandbox test and world names.
    /// </summary>
    public partial class Map
    {
        public const string SANDBOX_PREFIX = "Sandbox";

        /// <summary>
        /// Puts a visual effect into the running world.
        /// </summary>
        public void addVisualFx(VisualFx fx)
        {
            World.AddVisualFx(fx);
        }

        /// <summary>
        /// A map shown in a view of the given screen size (the editor's render view).
        /// </summary>
        public Map(MapData mapData, MapBackground background, Microsoft.Xna.Framework.Vector2 origin, Microsoft.Xna.Framework.Rectangle view)
            : this(mapData, background, origin)
        {
            Camera.setSize(view.Width, view.Height);
        }

        public void LoadData(MapData mapData)
        {
            Load(mapData);
        }

        public void load(MapData mapData)
        {
            Load(mapData);
        }

        /// <summary>
        /// Whether the current map is a sandbox map.
        /// </summary>
        public static bool InSandbox()
        {
            string name = World.getMap().getName();
            return name != null && name.StartsWith(SANDBOX_PREFIX);
        }

        /// <summary>
        /// The world a map belongs to: the letters its file name starts with, e.g. "Campaign" for
        /// "Campaign02.map_text".
        /// </summary>
        public static string WorldName(string mapName)
        {
            if (string.IsNullOrEmpty(mapName)) return string.Empty;
            string name = Path.GetFileNameWithoutExtension(mapName);
            return new string(name.TakeWhile(char.IsLetter).ToArray());
        }
    }
}
