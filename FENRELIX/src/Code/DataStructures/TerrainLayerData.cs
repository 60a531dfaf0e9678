using Microsoft.Xna.Framework;

namespace FENRELIX.Code.DataStructures
{
    /// <summary>
    /// One terrain layer of a map: the things drawn in it get its colour (with opacity in the
    /// alpha), contrast and saturation.
    /// </summary>
    public class TerrainLayerData
    {
        public string Name { get; set; }
        public Color Color { get; set; }
        public float Contrast { get; set; }
        public float Saturation { get; set; }

        public TerrainLayerData(string name)
        {
            Name = name;
            Color = Color.White;
            Contrast = 1f;
            Saturation = 1f;
        }
    }
}
