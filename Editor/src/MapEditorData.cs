/*
 * Keeps a map's data together with an editor-only placement and colour, and writes just those two
 * values to indented JSON and reads them back; the map data is not included. Bounds and Center are
 * computed from Origin and the map size.
 */
using FENRELIX.Code.DataStructures;
using Newtonsoft.Json.Linq;
using Microsoft.Xna.Framework;
using Newtonsoft.Json;

namespace Editor
{
    public sealed class MapEditorData
    {
        public const string Extension = ".editor_text";

        public string FilePath { get; private set; }

        /// <summary>
        /// Reads Data.Name, so Data must be set first.
        /// </summary>
        public string Id { get { return Data.Name; } }

        public MapData Data;
        public Point Origin;
        public Color Color;

        /// <summary>
        /// Built anew on each read: Origin (10,20) with Size (5,3) gives a rectangle at 10,20 that
        /// is 5 wide and 3 tall.
        /// </summary>
        public Rectangle Bounds { get { return new Rectangle(Origin.X, Origin.Y, Data.Size.X, Data.Size.Y); } }

        public Point Center { get { return Bounds.Center; } }

        public MapEditorData(string filePath, MapData data, Point origin, Color color)
        {
            FilePath = filePath;
            Data = data;
            Origin = origin;
            Color = color;
        }

        public string Serialize()
        {
            return
                JObject.FromObject(new { Origin = Origin, Color = new { R = Color.R, G = Color.G, B = Color.B, A = Color.A } }).ToString(Formatting.Indented);
        }

        public void Deserialize(string json)
        {
            var jo = JObject.Parse(json);
            JToken jt;

            // A missing key leaves the current value as it is, so partial JSON updates only the
            // keys it holds.
            if (jo.TryGetValue("Origin", out jt))
                Origin = jt.ToObject<Point>();

            // Once Color is present, it must contain all four R, G, B and A entries.
            if (jo.TryGetValue("Color", out jt))
                Color = new Color((int)jt["R"], (int)jt["G"], (int)jt["B"], (int)jt["A"]);
        }
    }
}
