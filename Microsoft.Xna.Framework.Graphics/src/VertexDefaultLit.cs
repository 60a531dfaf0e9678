using System.Runtime.InteropServices;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// The vertex of every sprite batch, 80 bytes (the stride OpenGLStateManager gives GL). The
    /// shader attribute of each field is named in VertexField; its offset is read from this layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct VertexDefaultLit
    {
        /// <summary>
        /// Render world position (SpriteBatchBase.CalcPositionInRenderWorldSpace), W = 1, so the
        /// camera matrix (u_modelView) takes it straight to clip space.
        /// </summary>
        public Vector4 Position;
        /// <summary>
        /// Unit surface normal in render world space.
        /// </summary>
        public Vector3 Normal;
        public Vector2 TextureCoordinate;
        /// <summary>
        /// Coordinate in the second texture; the first coordinate again when there is none.
        /// </summary>
        public Vector2 TextureCoordinate2;
        /// <summary>
        /// Position inside the quad, 0..1 from its top-left corner (for masks and rounded corners).
        /// </summary>
        public Vector2 TextureCoordinate3;
        /// <summary>
        /// Tint, four bytes R, G, B, A, normalized to 0..1 by GL.
        /// </summary>
        public Color Color;
        /// <summary>
        /// Ambient, Diffuse, Directionality of the mesh's Material.
        /// </summary>
        public Vector3 Material;
        /// <summary>
        /// World X, Y of the point the mesh was placed at.
        /// </summary>
        public Vector2 Origin;
        /// <summary>
        /// How far the mesh moves with the camera: 1 moves with the world.
        /// </summary>
        public float Parallax;
    }
}
