namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// How a drawn surface takes light, each part 0..1: Ambient scales the ambient light, Diffuse
    /// scales the lights, Directionality is how much the light direction matters against the
    /// surface normal. Goes into each vertex as VertexDefaultLit.Material.
    /// </summary>
    public class Material
    {
        /// <summary>
        /// Shared instance used when a draw names no material.
        /// </summary>
        public static readonly Material Default = new Material();

        public Material()
            : this(1f, 1f, 0.5f)
        {
        }

        public Material(float ambient, float diffuse, float directionality)
        {
            Set(ambient, diffuse, directionality);
        }

        public float Ambient { get; set; }
        public float Diffuse { get; set; }
        public float Directionality { get; set; }

        public void Set(float ambient, float diffuse, float directionality)
        {
            Ambient = ambient;
            Diffuse = diffuse;
            Directionality = directionality;
        }
    }
}
