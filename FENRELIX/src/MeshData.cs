namespace FENRELIX
{
    /// <summary>
    /// A textured triangle mesh in a drawable's Data: x, y pairs, u, v pairs and vertex indices
    /// (three per triangle).
    /// </summary>
    public sealed class MeshData
    {
        public float[] Vertices;
        public float[] UVs;
        public int[] Triangles;
    }
}
